/*
 * Extension methods over the Redemption RDO object model that hand each COM object (parent, store,
 * attachments, recipients, folders, items, session lookups, temporary messages) to a caller's
 * delegate through MarshalHelper.UsingComObject, so callers never keep those objects beyond the
 * delegate. Every Action overload adapts its action with ReturnTrue and forwards to the Func
 * overload, so one code path does the work. The Foreach family walks 1-based RDO collections and
 * stops as soon as the function returns false; the folder and item walkers build on it. Address
 * helpers layer fallbacks from the SMTP property to plain address fields and merge recipient,
 * sender and sent-on-behalf addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static BradaTro.Web.Services.Base.User;
using System.Reflection;
using Redemption;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace BradaTro.Outlook.Addon.Core
{
    public static class RedemptionExtensions
    {
        #region trace categories

        /// <summary>
        /// Trace category written only by the store enumeration, when one store fails and is
        /// skipped.
        /// </summary>
        private const string traceCatStores = "Outlook.Addon.Stores";
        /// <summary>
        /// Trace category for the address-entry lookups, which log each failed attempt and the
        /// fallback taken.
        /// </summary>
        private const string traceCatEmailAddresses = "Outlook.Addon.EmailAddresses";

        #endregion

        #region mail item things

        public static void UsingParent(this RDOMail mailItem, Action<object> action)
        {
            mailItem.UsingParent(action.ReturnTrue());
        }

        /// <summary>
        /// The parent is passed as a plain object, because a message's parent is not typed here;
        /// the function's result is returned after MarshalHelper.UsingComObject has run it.
        /// </summary>
        public static TResult UsingParent<TResult>(this RDOMail mailItem, Func<object, TResult> function)
        {
            return MarshalHelper.UsingComObject(mailItem.Parent, function);
        }

        public static void UsingStore(this RDOMail mailItem, Action<RDOStore> action)
        {
            mailItem.UsingStore(action.ReturnTrue());
        }

        public static TResult UsingStore<TResult>(this RDOMail mailItem, Func<RDOStore, TResult> function)
        {
            return MarshalHelper.UsingComObject(mailItem.Store, store => function(store));
        }

        public static void UsingStore(this RDOFolder folder, Action<RDOStore> action)
        {
            folder.UsingStore(action.ReturnTrue());
        }

        public static TResult UsingStore<TResult>(this RDOFolder folder, Func<RDOStore, TResult> function)
        {
            return MarshalHelper.UsingComObject(folder.Store, store => function(store));
        }

        /// <summary>
        /// Easy to use wrapper around messages stored on `RDOMail.Store.EntryID`.
        /// </summary>
        /// <param name="mailItem">To be wrapped `RDOMail` item.</param>
        /// <returns>String containing actual StoreID.</returns>
        public static string GetStoreID(this RDOMail mailItem)
        {
            // The store is only reached inside UsingStore, so the entry ID string is the only
            // value that outlives the call.
            return mailItem.UsingStore(store => store.EntryID);
        }

        public static void UsingAttachments(this RDOMail mailItem, Action<RDOAttachments> action)
        {
            mailItem.UsingAttachments(action.ReturnTrue());
        }

        public static TResult UsingAttachments<TResult>(this RDOMail mailItem, Func<RDOAttachments, TResult> function)
        {
            return MarshalHelper.UsingComObject(mailItem.Attachments, attachments => function(attachments));
        }

        public static void UsingRecipients(this RDOMail mailItem, Action<RDORecipients> action)
        {
            mailItem.UsingRecipients(action.ReturnTrue());
        }

        public static TResult UsingRecipients<TResult>(this RDOMail mailItem, Func<RDORecipients, TResult> function)
        {
            return MarshalHelper.UsingComObject(mailItem.Recipients, recipients => function(recipients));
        }    

        #endregion
        
        #region RDO items iteration

        public static void Foreach(this RDOItems items, Action<RDOMail> action)
        {
            items.Foreach(action.ReturnTrue());
        }

        /// <summary>
        /// RDO collections are indexed from 1, so Range(1, Count) yields indexes 1..Count. All
        /// stops at the first false: with 3 items and false returned for item 2, item 3 is never
        /// fetched and the result is false. An empty collection returns true without calling the
        /// function. Count is read once, before the walk.
        /// </summary>
        public static bool Foreach(this RDOItems items, Func<RDOMail, bool> function)
        {
            return Enumerable.Range(1, items.Count).All(i => MarshalHelper.UsingComObject(items[i], item => function(item)));
        }

        public static void Foreach(this RDOFolders folders, Action<RDOFolder> action)
        {
            folders.Foreach(action.ReturnTrue());
        }

        public static bool Foreach(this RDOFolders folders, Func<RDOFolder, bool> function)
        {
            return Enumerable.Range(1, folders.Count).All(i => MarshalHelper.UsingComObject(folders[i], folder => function(folder))); 
        }

        public static void Foreach(this RDOAttachments attachments, Action<RDOAttachment> action)
        {
            attachments.Foreach(action.ReturnTrue());
        }

        public static bool Foreach(this RDOAttachments attachments, Func<RDOAttachment, bool> function)
        {
            return Enumerable.Range(1, attachments.Count).All(i => MarshalHelper.UsingComObject(attachments[i], attachment => function(attachment))); 
        }

        public static void Foreach(this RDORecipients recipients, Action<RDORecipient> action)
        {
            recipients.Foreach(action.ReturnTrue());
        }

        public static bool Foreach(this RDORecipients recipients, Func<RDORecipient, bool> function)
        {
            return Enumerable.Range(1, recipients.Count).All(i => MarshalHelper.UsingComObject(recipients[i], recipient => function(recipient))); 
        }

        public static void Foreach(this RDOStores stores, Action<RDOStore> action)
        {
            stores.Foreach(action.ReturnTrue());
        }

        /// <summary>
        /// Unlike the other Foreach overloads, a store that throws while being fetched or processed
        /// does not end the walk.
        /// </summary>
        public static bool Foreach(this RDOStores stores, Func<RDOStore, bool> function, bool reportArchiveAssistantError = false)
        {
            return Enumerable.Range(1, stores.Count).All(i =>
                {
                    try
                    {
                        return MarshalHelper.UsingComObject(stores[i], store => function(store));
                    }
                    catch (Exception ex)
                    {
                        // The whole exception text is traced under the stores category, then the
                        // loop moves on to the next index.
                        Trace.WriteLine(" Store enumeration failed with [" + ex + "], skipping", traceCatStores); 
                        
                        if (reportArchiveAssistantError)
                        {
                            // Only callers that pass reportArchiveAssistantError = true push a
                            // general error status; the Action overload never does, since it uses
                            // the default false.
                            StatusCoordinator.Instance.UpdateStatus(ArchiveStatus.ErrorGeneral); 
                        }
                        
                        // Returning true keeps All going, so a failing store counts as handled and
                        // the overall result stays true unless the function itself returns false.
                        return true; 
                    }
                });
        }

        #endregion

        #region general accessors

        /// <summary>
        /// The stored BodyFormat is cast to rdoBodyFormat and passed to the overload below, so the
        /// body comes back in the format the message declares.
        /// </summary>
        public static string GetBodyInFormat(this RDOMail mailItem)
        {
            var rdoBodyFormat = (rdoBodyFormat)mailItem.BodyFormat;
            return mailItem.GetBodyInFormat(rdoBodyFormat);
        }

        public static string GetBodyInFormat(this RDOMail mailItem, rdoBodyFormat bodyFormat)
        {
            // HTML and rich text each read their own property; any other value, plain text
            // included, falls back to Body.
            switch (bodyFormat)
            {
                case rdoBodyFormat.olFormatHTML:
                    return mailItem.HTMLBody;

                case rdoBodyFormat.olFormatRichText:
                    return mailItem.RTFBody;

                default:
                    return mailItem.Body;
            }
        }

        /// <summary>
        /// Sums FileSize across attachments by capturing the running total in the delegate; an
        /// empty collection gives 0.
        /// </summary>
        public static int GetTotalFileSize(this RDOAttachments attachments)
        {
            var attachmentsSize = 0;

            attachments.Foreach(delegate (RDOAttachment attachment)
            {
                attachmentsSize += attachment.FileSize;
            });

            return attachmentsSize;
        }

        public static int GetItemsCount(this RDOFolder folder)
        {
            return MarshalHelper.UsingComObject(folder.Items, items => items.Count);
        }

        /// <summary>
        /// Tries the recipient's address entry first, then falls back to the recipient's own
        /// Address; the result may still be null or empty when both are unset.
        /// </summary>
        public static string GetEmailAddress(this RDORecipient recipient)
        {
            string emailAddress = null;

            try
            {
                // A null AddressEntry is tolerated inside the delegate, leaving emailAddress null
                // for the fallback below.
                MarshalHelper.UsingComObject(recipient.AddressEntry, addressEntry =>
                {
                    if (addressEntry != null)
                    {
                        emailAddress = addressEntry.GetEmailAddress();
                    }
                });
            }
            catch (COMException)
            {
                // ambiguous address
            }

            // Reached when the entry was null, threw a COMException, or gave no address.
            if (string.IsNullOrEmpty(emailAddress))
            {
                emailAddress = recipient.Address;
            }

            return emailAddress;
        }

        /// <summary>
        /// Returns null for a null entry; otherwise tries the primary SMTP property, then the
        /// entry's Address, tracing each failure instead of throwing.
        /// </summary>
        public static string GetEmailAddress(this RDOAddressEntry addressEntry)
        {
            string emailAddress = null;

            if (addressEntry == null)
            {
                return emailAddress;
            }

            // first try SMTP address
            try
            {
                // The indexer reads a MAPI property; the `as` cast turns a non-string value into
                // null, which falls through to the fallback like a missing value.
                emailAddress = addressEntry[MAPITags.PR_PrimarySMTPAddress_A] as string;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error retrieving SMTP email address (PR_SMTP_ADDRESS_A)." + Environment.NewLine + ex, traceCatEmailAddresses);
            }
                
            if (!string.IsNullOrEmpty(emailAddress))
            {
                return emailAddress;
            }

            // fallback to standard email address

            try
            {
                emailAddress = addressEntry.Address;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error retrieving standard email address (PR_EMAIL_ADDRESS)." + Environment.NewLine + ex, traceCatEmailAddresses);
            }

            // Both attempts gave nothing, so the null or empty value is returned as is after
            // tracing.
            if (string.IsNullOrEmpty(emailAddress))
            {
                Trace.WriteLine("Could not determine email address.", traceCatEmailAddresses);
                return emailAddress;
            }

            Trace.WriteLine(string.Format("Falling back to standard email address (PR_EMAIL_ADDRESS): \"{0}\".", emailAddress), traceCatEmailAddresses);
            return emailAddress;
        }

        /// <summary>
        /// Recipients only; sender and sent-on-behalf are left out.
        /// </summary>
        public static string[] GetRecipientsAddresses(this RDOMail rdoMail)
        {
            return GetEmailAddresses(rdoMail, true, false, false);
        }

        /// <summary>
        /// Sender plus sent-on-behalf, with no recipients.
        /// </summary>
        public static string[] GetSendersAddresses(this RDOMail rdoMail)
        {
            return GetEmailAddresses(rdoMail, false, true, true);
        }

        public static string GetSenderAddress(this RDOMail rdoMail)
        {
            // Only the sender is asked for, so the array holds at most one entry and
            // FirstOrDefault gives null when no sender address was found.
            var senderAddresses = rdoMail.GetEmailAddresses(false, true, false);
            return (senderAddresses.FirstOrDefault());
        }

        /// <summary>
        /// Builds the list in a fixed order: recipients, then sender, then sent-on-behalf. Null or
        /// empty addresses are skipped, and duplicates among recipients are kept.
        /// </summary>
        public static string[] GetEmailAddresses(this RDOMail rdoMail, bool includeRecipients = true, bool includeSender = true, bool includeSentOnBehalfOf = true)
        {
            var emailAddresses = new List<string>();

            if (includeRecipients)
            {
                // The recipients collection and each recipient are scoped by UsingRecipients and
                // Foreach, and only the address strings are kept in the list.
                rdoMail.UsingRecipients(recipients => recipients.Foreach(delegate(RDORecipient recipient)
                {                    
                    var name = recipient.GetEmailAddress(); 

                    if (!string.IsNullOrEmpty(name))
                    {
                        emailAddresses.Add(name);
                    }
                }));
            }

            // Declared outside the branches so the sent-on-behalf check can compare against the
            // sender even when the sender branch did not run, in which case it stays null.
            string senderAddress = null; 
            string sentOnBehalfOfAddress = null; 

            if (includeSender)
            {
                // The sender's address entry is asked first; its SMTP-first lookup comes from
                // GetEmailAddress(RDOAddressEntry).
                MarshalHelper.UsingComObject(rdoMail.Sender, sender =>
                {
                    if (sender != null)
                    {
                        senderAddress = sender.GetEmailAddress();
                    }
                });

                if (string.IsNullOrEmpty(senderAddress))
                {
                    // Falls back to the message's own sender address field when the address entry
                    // gave nothing.
                    senderAddress = rdoMail.SenderEmailAddress;
                }

                if (!string.IsNullOrEmpty(senderAddress))
                {
                    emailAddresses.Add(senderAddress);
                }
            }

            if (includeSentOnBehalfOf)
            {
                MarshalHelper.UsingComObject(rdoMail.SentOnBehalfOf, sentOnBehalfOf =>
                {
                    if (sentOnBehalfOf != null)
                    {
                        sentOnBehalfOfAddress = sentOnBehalfOf.GetEmailAddress();
                    }
                });

                if (string.IsNullOrEmpty(sentOnBehalfOfAddress))
                {
                    sentOnBehalfOfAddress = rdoMail.SentOnBehalfOfEmailAddress;
                }

                if (!string.IsNullOrEmpty(sentOnBehalfOfAddress) && !string.Equals(sentOnBehalfOfAddress, senderAddress, StringComparison.OrdinalIgnoreCase))
                {
                    emailAddresses.Add(sentOnBehalfOfAddress);
                }
            }

            return emailAddresses.ToArray();
        }

        #endregion

        #region folder navigation

        /// <summary>
        /// Easy to use wrapper which goes through the direct child folders of the folder.
        /// </summary>
        public static void ForeachChild(this RDOFolder folder, Action<RDOFolder> action)
        {
            folder.ForeachChild(action.ReturnTrue());
        }

        /// <summary>
        /// Walks only the direct children through the Folders collection; the bool is false when
        /// the function stopped the walk.
        /// </summary>
        public static bool ForeachChild(this RDOFolder folder, Func<RDOFolder, bool> function)
        {
            return MarshalHelper.UsingComObject(folder.Folders, childFolders => childFolders.Foreach(function));
        }

        public static void ForeachDescendant(this RDOFolder folder, Action<RDOFolder> action)
        {
            folder.ForeachDescendant(action.ReturnTrue());
        }

        public static void ForeachDescendantAndSelf(this RDOFolder folder, Action<RDOFolder> action)
        {
            folder.ForeachDescendantAndSelf(action.ReturnTrue());
        }

        /// <summary>
        /// Recurses through each child's own subtree, so a folder's children are visited but not
        /// the folder itself.
        /// </summary>
        public static bool ForeachDescendant(this RDOFolder folder, Func<RDOFolder, bool> function)
        {
            return folder.ForeachChild(childFolder => childFolder.ForeachDescendantAndSelf(function));
        }

        /// <summary>
        /// Depth-first pre-order: the folder is visited before its subtree. For a root with
        /// children A (holding A1) and B, the order is root, A, A1, B. A false at any folder stops
        /// the whole walk, and the false passes back up through every level.
        /// </summary>
        public static bool ForeachDescendantAndSelf(this RDOFolder folder, Func<RDOFolder, bool> function)
        {
            if (!function(folder))
            {
                return false;
            }

            return folder.ForeachDescendant(function);
        }

        #endregion

        #region items

        /// <summary>
        /// Easy to use wrapper around iteration on the folder items.
        /// </summary>
        public static void ForeachItem(this RDOFolder folder, Action<RDOMail> action)
        {
            folder.ForeachItem(action.ReturnTrue());
        }

        public static void ForeachItem(this RDOItems items, Action<RDOMail> action)
        {
            items.ForeachItem(action.ReturnTrue());
        }

        public static bool ForeachItem(this RDOItems items, Func<RDOMail, bool> function)
        {
            // The items object passed in is itself scoped by MarshalHelper.UsingComObject here,
            // not only the messages fetched from it.
            return MarshalHelper.UsingComObject(items, allitems => allitems.Foreach(function));
        }

        public static bool ForeachItem(this RDOFolder folder, Func<RDOMail, bool> function)
        {
            return MarshalHelper.UsingComObject(folder.Items, items => items.Foreach(function));
        }

        #endregion

        #region RDO session

        public static void UsingMailItem(this RDOSession rdoSession, string entryID, string storeID, Action<RDOMail> action)
        {
            rdoSession.UsingMailItem(entryID, storeID, action.ReturnTrue());
        }

        public static TResult UsingMailItem<TResult>(this RDOSession rdoSession, string entryID, string storeID, Func<RDOMail, TResult> function)
        {
            // The message is looked up by entry ID within the given store; the cast to IRDOSession
            // reaches the lookup members of the session.
            RDOMail mailItem = ((IRDOSession)rdoSession).GetMessageFromID(entryID, storeID);

            return MarshalHelper.UsingComObject(mailItem, function);
        }

        public static void UsingAppointmentItem(this RDOSession rdoSession, string entryID, string storeID, Action<RDOAppointmentItem> action)
        {
            rdoSession.UsingAppointmentItem(entryID, storeID, action.ReturnTrue());
        }

        public static TResult UsingAppointmentItem<TResult>(this RDOSession rdoSession, string entryID, string storeID, Func<RDOAppointmentItem, TResult> function)
        {
            // The `as` cast gives null for a message that is not an appointment, and that null is
            // handed to MarshalHelper.UsingComObject.
            var mailItem = ((IRDOSession)rdoSession).GetMessageFromID(entryID, storeID) as RDOAppointmentItem;

            return MarshalHelper.UsingComObject(mailItem, function);
        }

        public static void UsingFolder(this RDOSession rdoSession, string folderID, string storeID, Action<RDOFolder> action)
        {
            rdoSession.UsingFolder(folderID, storeID, action.ReturnTrue());
        }

        public static TResult UsingFolder<TResult>(this RDOSession rdoSession, string folderID, string storeID, Func<RDOFolder, TResult> function)
        {
            RDOFolder folder = ((IRDOSession)rdoSession).GetFolderFromID(folderID, storeID);

            return MarshalHelper.UsingComObject(folder, function);
        }

        public static void UsingStore(this RDOSession rdoSession, string storeID, Action<RDOStore> action)
        {
            rdoSession.UsingStore(storeID, action.ReturnTrue());
        }

        public static TResult UsingStore<TResult>(this RDOSession rdoSession, string storeID, Func<RDOStore, TResult> function)
        {
            RDOStore store = ((IRDOSession)rdoSession).GetStoreFromID(storeID);
            
            return MarshalHelper.UsingComObject(store, function);
        }

        public static void UsingDefaultFolder(this RDOStore store, rdoDefaultFolders defaultFolderKind, Action<RDOFolder> action)
        {
            store.UsingDefaultFolder(defaultFolderKind, action.ReturnTrue());
        }

        /// <summary>
        /// Only InvalidCastException and ArgumentException from GetDefaultFolder are absorbed; in
        /// those cases folder stays null and is still passed on. Any other exception propagates.
        /// </summary>
        public static TResult UsingDefaultFolder<TResult>(this RDOStore store, rdoDefaultFolders defaultFolderKind, Func<RDOFolder, TResult> function)
        {
            RDOFolder folder = null;
            
            try
            {
                folder = store.GetDefaultFolder(defaultFolderKind);
            }
            catch (InvalidCastException)
            {
                // outlook/redemption issue?
            }
            catch (ArgumentException)
            {
                // there is really no default outbox in store?
            }

            return MarshalHelper.UsingComObject(folder, function);
        }

        public static void UsingTempMessage(this RDOSession rdoSession, Action<RDOMail> action)
        {
            rdoSession.UsingTempMessage(action.ReturnTrue());
        }

        /// <summary>
        /// Neither item type nor file format is set, so both reach CreateMessageFromMsgFile as
        /// Type.Missing.
        /// </summary>
        public static TResult UsingTempMessage<TResult>(this RDOSession rdoSession, Func<RDOMail, TResult> function)
        {
            return rdoSession.UsingTempMessage(default(rdoItemType?), default(rdoMsgFileFormat?), function);
        }

        public static void UsingTempMessage(this RDOSession rdoSession, rdoItemType? messageType, rdoMsgFileFormat? fileFormat, Action<RDOMail> action)
        {
            rdoSession.UsingTempMessage(messageType, fileFormat, action.ReturnTrue());
        }

        public static TResult UsingTempMessage<TResult>(this RDOSession rdoSession, rdoItemType? messageType, rdoMsgFileFormat? fileFormat, Func<RDOMail, TResult> function)
        {
            // A null nullable becomes Type.Missing, so the COM call sees the optional argument as
            // omitted rather than as a value.
            var messageTypeValue = messageType.HasValue ? (object)messageType.GetValueOrDefault() : Type.Missing;
            var fileFormatValue = fileFormat.HasValue ? (object)fileFormat.GetValueOrDefault() : Type.Missing;

            return rdoSession.UsingTempMessage(messageTypeValue, fileFormatValue, function);
        }

        public static void UsingTempMessage(this RDOSession rdoSession, string messageClass, rdoMsgFileFormat? fileFormat, Action<RDOMail> action)
        {
            rdoSession.UsingTempMessage(messageClass, fileFormat, action.ReturnTrue());
        }

        public static TResult UsingTempMessage<TResult>(this RDOSession rdoSession, string messageClass, rdoMsgFileFormat? fileFormat, Func<RDOMail, TResult> function)
        {
            // A null message class is likewise turned into Type.Missing; a given class such as
            // "IPM.Document" is passed as a string.
            var messageTypeValue = messageClass ?? (object)Type.Missing;
            var fileFormatValue = fileFormat.HasValue ? (object)fileFormat.GetValueOrDefault() : Type.Missing;

            return rdoSession.UsingTempMessage(messageTypeValue, fileFormatValue, function);
        }

        /// <summary>
        /// Shared end point of every UsingTempMessage overload. The message is created in a
        /// temporary .msg file from PathHelper.UsingTempFile, the function's result is passed back
        /// through both helpers, and the message is deleted even when the function throws.
        /// </summary>
        private static TResult UsingTempMessage<TResult>(this RDOSession rdoSession, object messageType, object fileFormat, Func<RDOMail, TResult> function)
        {
            // Repeats the null-to-Missing step for any null that reaches this overload directly.
            object messageTypeValue = messageType ?? Type.Missing;
            object fileFormatValue = fileFormat ?? Type.Missing;

            return PathHelper.UsingTempFile(".msg", tempFilePath =>
            {
                RDOMail mailItem = ((IRDOSession)rdoSession).CreateMessageFromMsgFile(tempFilePath, messageTypeValue, fileFormatValue);

                return MarshalHelper.UsingComObject(mailItem, delegate(RDOMail mail)
                {
                    try
                    {
                        return function(mail);
                    }
                    finally
                    {
                        // Runs in finally so the temporary message is deleted before
                        // MarshalHelper.UsingComObject and the temp-file helper finish, whether
                        // the function returned or threw.
                        mail.Delete();
                    }
                });
            });
            
        }

        public static void UsingTempDocumentItem(this RDOSession rdoSession, string sourceFilePath, Action<RDODocumentItem> action)
        {
            rdoSession.UsingTempDocumentItem(sourceFilePath, action.ReturnTrue());
        }

        public static TResult UsingTempDocumentItem<TResult>(this RDOSession rdoSession, string sourceFilePath, Func<RDODocumentItem, TResult> function)
        {
            // Creates the temporary message with the "IPM.Document" class, so the cast to
            // RDODocumentItem below relies on that class.
            return rdoSession.UsingTempMessage("IPM.Document", default(rdoMsgFileFormat?), delegate(RDOMail mailItem)
            {
                var documentItem = (RDODocumentItem)mailItem;
                
                if (sourceFilePath != null)
                {
                    // A null path skips SetDocument and leaves the document item without content.
                    documentItem.SetDocument(sourceFilePath);
                }

                return function(documentItem);
            });
        }

        #endregion

        #region RDO items

        public static void FindAll(this RDOItems items, string filter, Action<RDOMail> action)
        {
            items.FindAll(filter, action.ReturnTrue());
        }

        public static bool FindAll(this RDOItems items, string filter, Func<RDOMail, bool> function)
        {
            // Starts from the first match of Find and moves on with FindNext; the next-step
            // delegate ignores the current item, since FindNext keeps its own position within
            // items.
            return MarshalHelper.IterateComObjects(items.Find(filter), mailItem => items.FindNext(), function, true);
        }

        #endregion

        #region RDO user properties

        public static void UsingProperty(this RDOUserProperties userProperties, string propertyName, Action<RDOUserProperty> action)
        {
            userProperties.UsingProperty(propertyName, action.ReturnTrue());
        }

        public static TResult UsingProperty<TResult>(this RDOUserProperties userProperties, string propertyName, Func<RDOUserProperty, TResult> function)
        {
            // Finds the user property by name; whatever Find returns, a missing property included,
            // is passed to the function through MarshalHelper.UsingComObject.
            RDOUserProperty property = ((IRDOUserProperties)userProperties).Find(propertyName);

            return MarshalHelper.UsingComObject(property, function);
        }

        public static void UpdateCalendarUID(this RDOAppointmentItem appItem)
        {
            // An appointment that already has a global ID is left unchanged and not saved.
            if (string.IsNullOrEmpty(appItem.GlobalAppointmentID))
            {
                string globalAppointmentId = Guid.NewGuid().ToString();                
                // A fresh GUID in its default 36-character form, four hyphens included, becomes 32
                // hex characters once the hyphens are removed.
                globalAppointmentId = globalAppointmentId.Length > 74 ? globalAppointmentId.Substring(0, 74).Replace("-", string.Empty) : globalAppointmentId.Replace("-", string.Empty);

                appItem.GlobalAppointmentID = globalAppointmentId;
                // Save persists the new ID; without it the assignment would only live on this
                // in-memory item.
                appItem.Save();
            }
        }

        /// <summary>
        /// Checks if the folder is a subfolder of the parentfolder
        /// </summary>
        /// <param name="folder">The folder to be verified if it is a child</param>
        /// <param name="parentFolderEntryId">The folder to be verified if it is a parent</param>
        /// <param name="rootFolders">Entry IDs of root folders at which the search stops</param>
        /// <returns></returns>
        public static bool IsSubFolderOf(this RDOFolder folder, string parentFolderEntryId, ICollection<string> rootFolders)
        {
            // Walks up the parent chain from the folder's parent and returns true only if a folder
            // with parentFolderEntryId is reached before the walk stops. A null or empty parent ID
            // returns false without walking.
            bool isSubFolder = false;

            if (string.IsNullOrEmpty(parentFolderEntryId))
            {
                return false;
            }

            var entryId = string.Empty;

            MarshalHelper.UsingComObject(folder.Parent, delegate(RDOFolder parentFolder)
            {
                // Ends at a null parent, a parent with no entry ID, a parent whose entry ID equals
                // the one seen on the step before (so the walk cannot loop on itself), or a folder
                // listed in rootFolders.
                while (parentFolder != null && (isSubFolder == false))
                {
                    if (parentFolder.EntryID == null || entryId == parentFolder.EntryID)
                    {
                        break;
                    }

                    // The root check comes before the match check, so a parent ID that is itself
                    // in rootFolders is never matched and the result is false. rootFolders must
                    // not be null once a parent with an entry ID is reached.
                    if (rootFolders.Contains(parentFolder.EntryID) == true)
                    {
                        break;
                    }

                    // For a folder C under B under A, asking for A checks B, then A, and returns
                    // true on the second step.
                    if (parentFolder.EntryID == parentFolderEntryId)
                    {
                        isSubFolder = true;
                        break;
                    }

                    // Keeps this entry ID so the next step can spot a parent that reports the same
                    // folder again.
                    entryId = parentFolder.EntryID;
                    parentFolder = parentFolder.Parent;
                }
            });

            return isSubFolder;
        } 

        #endregion
    }
}
