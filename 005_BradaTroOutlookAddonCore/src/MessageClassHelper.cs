using System;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides helper methods to deal with message classes.
    /// </summary>
    public static class MessageClassHelper
    {

        /// <summary>
        /// Determines whether the specified message type is an instance of <c>IPM.Note</c> or derived.
        /// </summary>
        /// <param name="messageClass">The message class to check (e.g. from Outlook.MailItem.MessageClass).</param>
        /// <param name="allowDerived">
        /// If <c>true</c> this method also returns <c>true</c> for derived message classes like <c>IPM.Note.MyNoteClass</c>;
        /// otherwise only for an exact match.
        /// </param>
        /// <returns><c>true</c> if the specified message type is an <c>IPM.Note</c> or derived; <c>false</c> otherwise.</returns>
        public static bool IsNote(this string messageClass, bool allowDerived = true)
        {
            return IsCompatible("IPM.Note", messageClass, allowDerived);
        }

        /// <summary>
        /// Determines whether the specified message type is an instance of <c>IPM.Document</c> or derived.
        /// </summary>
        /// <param name="messageClass">The message class to check (e.g. from Outlook.MailItem.MessageClass).</param>
        /// <param name="allowDerived">
        /// If <c>true</c> this method also returns <c>true</c> for derived message classes like <c>IPM.Document.MyDocumentClass</c>;
        /// otherwise only for an exact match.
        /// </param>
        /// <returns><c>true</c> if the specified message type is an <c>IPM.Document</c> or derived; <c>false</c> otherwise.</returns>
        public static bool IsDocument(this string messageClass, bool allowDerived = true)
        {
            return IsCompatible("IPM.Document", messageClass, allowDerived);
        }

        /// <summary>
        /// Determines whether the specified message type is an instance of <c>IPM.Appointment</c> or derived.
        /// </summary>
        /// <param name="messageClass">The message class to check (e.g. from Outlook.MailItem.MessageClass).</param>
        /// <param name="allowDerived">
        /// If <c>true</c> this method also returns <c>true</c> for derived message classes like <c>IPM.Appointment.MyAppointmentClass</c>;
        /// otherwise only for an exact match.
        /// </param>
        /// <returns><c>true</c> if the specified message type is an <c>IPM.Appointment</c> or derived; <c>false</c> otherwise.</returns>
        public static bool IsAppointment(this string messageClass, bool allowDerived = true)
        {
            // Items of class IPM.OLE.Class and its derivatives also count as appointments.
            return IsCompatible("IPM.Appointment", messageClass, allowDerived)
                || IsCompatible("IPM.OLE.Class", messageClass, allowDerived); // https://stackoverflow.com/questions/19199161/determining-the-type-of-an-outlook-mailitem-item
        }

        /// <summary>
        /// Determines whether the specified message type is an instance of <c>IPM.Schedule</c> or derived (meeting request).
        /// </summary>
        /// <param name="messageClass">The message class to check (e.g. from Outlook.MailItem.MessageClass).</param>
        /// <param name="allowDerived">
        /// If <c>true</c> this method also returns <c>true</c> for derived message classes like <c>IPM.Schedule.MyScheduleClass</c>;
        /// otherwise only for an exact match.
        /// </param>
        /// <returns><c>true</c> if the specified message type is an <c>IPM.Schedule</c> or derived; <c>false</c> otherwise.</returns>
        public static bool IsMeetingRequest(this string messageClass, bool allowDerived = true)
        {
            return IsCompatible("IPM.Schedule", messageClass, allowDerived);
        }

        /// <summary>
        /// Determines whether the specified message type is an instance of <c>REPORT.IPM.Note</c> or derived (report item).
        /// </summary>
        /// <param name="messageClass">The message class to check (e.g. from Outlook.MailItem.MessageClass).</param>
        /// <param name="allowDerived">
        /// If <c>true</c> this method also returns <c>true</c> for derived message classes like <c>REPORT.IPM.Note.MyReportItemClass</c>;
        /// otherwise only for an exact match.
        /// </param>
        /// <returns><c>true</c> if the specified message type is an <c>REPORT.IPM.Note</c> or derived; <c>false</c> otherwise.</returns>
        public static bool IsReportItem(string messageClass, bool allowDerived = true)
        {
            return IsCompatible("REPORT.IPM.Note", messageClass, allowDerived);
        }

        /// <summary>
        /// Determines whether the specified message class is compatible to a reference message class.
        /// </summary>
        /// <param name="requiredMessageClass">The reference message class to check compatibility with.</param>
        /// <param name="actualMessageClass">The actual message class.</param>
        /// <param name="allowDerived">
        /// If <c>true</c> this method also returns <c>true</c> for derived message classes like <c>IPM.Schedule.MyScheduleClass</c>;
        /// otherwise only for an exact match.
        /// </param>
        /// <returns><c>true</c> if the message class is compatible to the reference message class; <c>false</c> otherwise.</returns>
        private static bool IsCompatible(string requiredMessageClass, string actualMessageClass, bool allowDerived)
        {
            // A null message class throws instead of returning false, so callers must check values
            // that can be missing.
            if (actualMessageClass == null)
            {
                throw new ArgumentNullException("actualMessageClass");
            }
            // Message classes are compared ignoring case. Example: "ipm.note" matches "IPM.Note".
            bool exactMatch = actualMessageClass.Equals(requiredMessageClass, StringComparison.OrdinalIgnoreCase);
            if (exactMatch)
            {
                return true;
            }
            if (allowDerived)
            {
                // The trailing dot is required so "IPM.Notes" is not taken as derived from
                // "IPM.Note", while "IPM.Note.Custom" is.
                string baseRequired = requiredMessageClass + ".";
                bool derivedMatch = actualMessageClass.StartsWith(baseRequired, StringComparison.OrdinalIgnoreCase);
                if (derivedMatch)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
