/*
 * An exception that carries a localization key and an event-log ID. GetLocalizedMessage looks up
 * the key and a format string in SimpleStrings and falls back to the raw key, then to the base
 * Message. The key and event ID are carried through serialization by GetObjectData and the
 * serialization constructor; the two format keys are not written.
 */
using System;
using System.Text;
using LANDETRO.Common.Localization;
using System.Runtime.Serialization;

namespace LANDETRO.Common
{
    [Serializable()]
    [System.CLSCompliant(true)]
    public class LocalizedException : Exception,ISerializable
    {
        #region "Protected member variables"
            /// <summary>
            /// Protected defaults that subclasses can replace; strLocalizedID is the key that
            /// GetLocalizedMessage looks up.
            /// </summary>
            protected string strLocalizedID = "ERROR.Generic";
            protected string strLocalizedFormat = "ERROR.FORMAT";
            protected string strLocalizedFormatExtended = "ERROR.FORMATEX";
            protected int iEventID = 4000;
        #endregion
        #region "Constructors"
        public LocalizedException():base(){}
        public LocalizedException(string message) : base(message) { }
        public LocalizedException(string message, Exception inner) : base(message, inner) { }
        public LocalizedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These names must match those written in GetObjectData, or GetValue throws
            // SerializationException.
            this.strLocalizedID = (string)info.GetValue("strLocalizedID", typeof(System.String));
            this.iEventID = (int)info.GetValue("iEventID", typeof(System.Int32));
        }
        #endregion
        #region "ISerializable"
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("strLocalizedID",this.strLocalizedID);
            info.AddValue("iEventID", this.iEventID);
        }
        #endregion
        #region "Public member functions"
        public virtual string GetLocalizedMessage() {
            SimpleStrings theStrings = new SimpleStrings();
            ((System.ComponentModel.ISupportInitialize)theStrings).BeginInit();
            ((System.ComponentModel.ISupportInitialize)theStrings).EndInit();
            // The extended format is used only when there is an inner exception, so its {1} slot
            // can show that exception's message.
            string strFormat = theStrings.GetString(this.InnerException == null ? this.strLocalizedFormat : this.strLocalizedFormatExtended);
            string strMessage = "";
            string strLocalized = theStrings.GetString(this.strLocalizedID);
            // A missing translation falls back to the key itself, for example "ERROR.Generic".
            if (string.IsNullOrEmpty(strLocalized))
                strLocalized = this.strLocalizedID;

            if (strFormat != null && strFormat != "")
            {
                // With format "{0}: {1}" and inner message "x", the result is the localized text,
                // then ": x"; with no inner exception, {1} is null and formats as empty.
                strMessage = string.Format(strFormat, strLocalized, this.InnerException == null ? null : this.InnerException.Message);
            }
            else
            {
                strMessage = strLocalized;
            }
            //if the message is empty place the exception message.
            if (strMessage == null || strMessage == "") strMessage = this.Message;
            return strMessage;
        }
        /// <summary>
        /// Returns 4000 unless a subclass changes iEventID.
        /// </summary>
        public virtual int GetMessageEventLogID()
        {
            return this.iEventID;
        }
        #endregion
    }
}
