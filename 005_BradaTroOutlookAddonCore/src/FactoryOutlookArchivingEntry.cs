/*
 * Turns Outlook items into archiving entries that record an ID, entry ID, store ID, message class
 * and size; the items can be object-model items or Redemption RDOMail objects. An item is first
 * matched by its runtime type or cast, and then its message class is checked with
 * MessageClassHelper; an item that fails either test gives null. Appointment-class items become
 * CalendarArchivingEntry objects, and most of these also carry a start date. The Selection
 * overloads walk a selection, keep only the non-null entries and number them in order, and can
 * stop once a time budget is spent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using Redemption;


namespace BradaTro.Outlook.Addon.Core
{
    public class FactoryOutlookArchivingEntry
    {

        /// <summary>
        /// Returns null when the item matches none of the handled types or its message class is
        /// rejected. The id argument is stored unchanged as the entry's ID.
        /// </summary>
        public static OutlookArchivingEntry CreateFrom(Object outlookItem, String id = "0")
        {
            OutlookArchivingEntry outlookArchivingEntry = null;
            // This MailItem test is a standalone if, so the ReportItem, Document, Appointment and
            // Meeting chain below is still evaluated for every input. A match in that chain would
            // replace the entry built here.
            if (outlookItem is MailItem)
            {
                MailItem outlookMailItem = (MailItem)outlookItem;
                string messageClass = outlookMailItem.MessageClass;
                if (MessageClassHelper.IsNote(messageClass, true) || MessageClassHelper.IsMeetingRequest(messageClass, true))
                {
                    outlookArchivingEntry = new OutlookArchivingEntry
                    {
                        ID = id,
                        EntryID = outlookMailItem.EntryID,
                        StoreID = outlookMailItem.GetStoreID(),
                        MessageClass = messageClass,
                        MessageSize = outlookMailItem.Size
                    };
                }

            }

            if (outlookItem is ReportItem)
            {
                ReportItem reportItem = (ReportItem)outlookItem;
                string messageClass = reportItem.MessageClass;
                if (MessageClassHelper.IsReportItem(messageClass, true))
                {
                    outlookArchivingEntry = new OutlookArchivingEntry
                    {
                        ID = id,
                        EntryID = reportItem.EntryID,
                        StoreID = reportItem.GetStoreID(),
                        MessageClass = messageClass,
                        MessageSize = reportItem.Size
                    };
                }
            }
            else
            {
                if (outlookItem is DocumentItem)
                {
                    DocumentItem document = (DocumentItem)outlookItem;
                    string messageClass = document.MessageClass;
                    if (MessageClassHelper.IsDocument(messageClass, true))
                    {
                        outlookArchivingEntry = new OutlookArchivingEntry
                        {
                            ID = id,
                            EntryID = document.EntryID,
                            StoreID = document.GetStoreID(),
                            MessageClass = messageClass,
                            MessageSize = document.Size
                        };
                    }
                }
                else
                {
                    if (outlookItem is AppointmentItem)
                    {
                        AppointmentItem appointmentItem = (AppointmentItem)outlookItem;
                        // Here the message class comes from the GetMessageClass extension rather
                        // than from a MessageClass property, as it does for the other item types.
                        string messageClass = appointmentItem.GetMessageClass();
                        if (MessageClassHelper.IsAppointment(messageClass, true))
                        {
                            outlookArchivingEntry = new CalendarArchivingEntry
                            {
                                ID = id,
                                EntryID = appointmentItem.EntryID,
                                StoreID = appointmentItem.GetStoreID(),
                                MessageClass = messageClass,
                                MessageSize = appointmentItem.Size,
                                CalendarStartDate = appointmentItem.Start
                            };
                        }
                    }
                    else
                    {
                        if (outlookItem is MeetingItem)
                        {
                            MeetingItem meetingItem = (MeetingItem)outlookItem;
                            string messageClass = meetingItem.MessageClass;
                            if (MessageClassHelper.IsAppointment(messageClass, true))
                            {
                                // A meeting item with an appointment class gets a calendar entry,
                                // but CalendarStartDate is not set here.
                                outlookArchivingEntry = new CalendarArchivingEntry
                                {
                                    ID = id,
                                    EntryID = meetingItem.EntryID,
                                    StoreID = meetingItem.GetStoreID(),
                                    MessageClass = messageClass,
                                    MessageSize = meetingItem.Size,
                                };
                            }
                            // This test is independent of the appointment test above. When a
                            // message class passes both, this plain entry replaces the calendar
                            // entry built above.
                            if (MessageClassHelper.IsMeetingRequest(messageClass, true))
                            {
                                outlookArchivingEntry = new OutlookArchivingEntry
                                {
                                    ID = id,
                                    EntryID = meetingItem.EntryID,
                                    StoreID = meetingItem.GetStoreID(),
                                    MessageClass = messageClass,
                                    MessageSize = meetingItem.Size,
                                };
                            }
                        }
                    }
                }
            }

            return outlookArchivingEntry;
        }
   
        
        /// <summary>
        /// The timeout is TimeSpan.MaxValue, so the elapsed-time check effectively never ends the
        /// walk early, and the completion flag is discarded.
        /// </summary>
        public static IList<OutlookArchivingEntry> CreateFrom(Selection selection)
        {
            bool completed;
            return CreateFrom(selection, TimeSpan.MaxValue, out completed);
        }

        /// <summary>
        /// completed is true when Foreach returns true or when every item in the selection was
        /// visited. The time check runs after the current item has been converted, so an item whose
        /// conversion exceeds the budget still keeps its entry.
        /// </summary>
        public static IList<OutlookArchivingEntry> CreateFrom(Selection selection, TimeSpan timeout, out bool completed)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // selectionIndex counts every item visited. archivingIndex counts only accepted
            // entries and supplies their IDs, so the IDs run without gaps. Example: for items A, B
            // and C where B is rejected, A gets ID "0" and C gets ID "1".
            int selectionIndex = 0;
            int archivingIndex = 0;
            IList<OutlookArchivingEntry> archivingEntries = new List<OutlookArchivingEntry>();
            completed = selection.Foreach(outlookItem =>
            {
                selectionIndex++;
                OutlookArchivingEntry archivingEntry = CreateFrom(outlookItem, archivingIndex.ToString());
                if (archivingEntry != null)
                {
                    archivingEntries.Add(archivingEntry);
                    archivingIndex++;
                }
                
                // Evaluates to false once the elapsed time reaches the timeout; Foreach receives
                // this value as the callback's result.
                return stopwatch.Elapsed < timeout;
            });
            
            // The run also counts as complete when the visited count equals selection.Count. For
            // example, a timeout that expires on the fifth of five items still gives completed =
            // true.
            completed = completed || selectionIndex == selection.Count;
            
            return archivingEntries;
        }

        /// <summary>
        /// Reads the store ID from the item itself and passes it to the overload that takes the
        /// store ID explicitly.
        /// </summary>
        public static OutlookArchivingEntry CreateFrom(RDOMail mailItem, string id = "0")
        {
            string storeID = mailItem.GetStoreID();
            return CreateFrom(mailItem, storeID, id);                   
        }

        /// <summary>
        /// Here only the message class decides the result. Note, document, meeting-request and
        /// report classes give a plain entry, appointment classes give a calendar entry, and any
        /// other class gives null.
        /// </summary>
        public static OutlookArchivingEntry CreateFrom(RDOMail mailItem, string storeID, String id = "0")
        {
            OutlookArchivingEntry outlookArchivingEntry = null;
            var messageClass = mailItem.MessageClass;
            if (MessageClassHelper.IsNote(messageClass, true) || 
                MessageClassHelper.IsDocument(messageClass, true) || 
                MessageClassHelper.IsMeetingRequest(messageClass, true) ||
                MessageClassHelper.IsReportItem(messageClass, true))
            {
                outlookArchivingEntry = new OutlookArchivingEntry
                {
                    ID = id,
                    EntryID = mailItem.EntryID,
                    StoreID = storeID,
                    MessageClass = messageClass,
                    MessageSize = mailItem.Size
                };
            }
            else
            {
                // An appointment-class item is cast first to RDOAppointmentItem and then to
                // RDOMeetingItem to read Start; if it is neither, the method returns null.
                // Calendar entries take StoreID from mailItem.GetStoreID() rather than from the
                // storeID argument.
                if (MessageClassHelper.IsAppointment(messageClass, true))
                {
                    RDOAppointmentItem appointmentItem = mailItem as RDOAppointmentItem;
                    if (appointmentItem != null)
                    {
                        outlookArchivingEntry = new CalendarArchivingEntry
                        {
                            ID = id,
                            EntryID = mailItem.EntryID,
                            StoreID = mailItem.GetStoreID(),
                            MessageClass = messageClass,
                            MessageSize = mailItem.Size,
                            CalendarStartDate = appointmentItem.Start
                        };
                    }
                    else
                    {
                        RDOMeetingItem meetingItem = mailItem as RDOMeetingItem;
                        if (meetingItem != null)
                        {
                            outlookArchivingEntry = new CalendarArchivingEntry
                            {
                                ID = id,
                                EntryID = mailItem.EntryID,
                                StoreID = mailItem.GetStoreID(),
                                MessageClass = messageClass,
                                MessageSize = mailItem.Size,
                                CalendarStartDate = meetingItem.Start
                            };
                        }
                    }
                 
                }
            }

            return outlookArchivingEntry;
        }
    }
}
