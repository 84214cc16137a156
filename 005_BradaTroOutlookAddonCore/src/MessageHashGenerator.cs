/*
 * Computes hash strings with MAHash for three sources: a Redemption mail item, a MIME message
 * string, or a file. Each overload first calls Initialize on the coordinator's current client
 * proxy to get HashEvaluationOnAttributes for a new MAHash. Mail items and files both go through
 * ComputeSISHashS with a subject or name, recipients, attachment size and count, a date and a
 * body. MIME text goes through ComputeSISHashCalendarS.
 */
using System;
using BradaTro.Hash;
using BradaTro.Outlook.Addon.Core.Utility;
using BradaTro.Web.Services.Base;
using Redemption;
using logic = BradaTro.Web.Services.Base;


namespace BradaTro.Outlook.Addon.Core
{
    public class MessageHashGenerator
    {
        private const string traceCat = "Outlook.Addon";

        #region Constructors

        internal MessageHashGenerator(ArchivingCoordinator archivingCoordinator)
        {
            ArchivingCoordinator = archivingCoordinator;
        }

        #endregion Constructors

        public string Compute(RDOMail rdoMail, IOwnerDialog ownerDialog)
        {
            MAHash messageHasher = this.InitializeMAHash(ownerDialog);
            var subject = rdoMail.Subject;
            // An unsent item has no send time, so the current time is used instead, which means
            // its date input differs between calls.
            var date = rdoMail.Sent
                ? rdoMail.SentOn
                : DateTime.Now;
            var body = rdoMail.GetBodyInFormat();

            // A null subject or body becomes an empty string before hashing.
            if (subject == null)
                subject = "";
            if (body == null)
                body = "";

            int attachmentsCount, attachmentsSize;
            ProcessAttachments(rdoMail, out attachmentsCount, out attachmentsSize);

            var recipients = GetMessageRecipients(rdoMail);

            string hash = messageHasher.ComputeSISHashS(subject, recipients, attachmentsSize, attachmentsCount, date, body);
            return hash;
        }

        public string Compute(string mimeMessage, IOwnerDialog ownerDialog)
        {
            MAHash messageHasher = InitializeMAHash(ownerDialog);
            var hash = messageHasher.ComputeSISHashCalendarS(mimeMessage);
            return hash;
        }
        
        /// <summary>
        /// Hashes a file the same way as a message. The file name stands as the subject, the user
        /// appears twice as recipients, the size is the attachment size with a count of 1, the last
        /// write time is the date, and the body is empty.
        /// </summary>
        public string Compute(string filename, string currentUser, DateTime lastWriteTime, long fileSize, IOwnerDialog ownerDialog)
        {
            MAHash messageHasher = InitializeMAHash(ownerDialog);
            var body = "";
            var recipients = GetFileRecipients(currentUser);

            string hash = messageHasher.ComputeSISHashS(filename, recipients, (int)fileSize, 1, lastWriteTime, body);
            return hash;
        }

        /// <summary>
        /// Uses the coordinator's ClientProxy, so the hash rules follow the initialization data of
        /// the active mode. ClientProxy must therefore be set before any Compute call.
        /// </summary>
        private MAHash InitializeMAHash(IOwnerDialog ownerDialog)
        {
            logic.InitialisationData id = this.ArchivingCoordinator.ClientProxy.Initialize(ownerDialog);
            MAHash mah = new MAHash(id.HashEvaluationOnAttributes);
            return mah;
        }
        
        /// <summary>
        /// Collects recipients and sender but not the sent-on-behalf-of address. When exactly one
        /// address is found and the message class counts as a document, that address is doubled.
        /// This gives the same two-address shape that GetFileRecipients builds.
        /// </summary>
        private static string[] GetMessageRecipients(RDOMail rdoMail)
        {
            var recipients = rdoMail.GetEmailAddresses(includeRecipients: true, includeSender: true, includeSentOnBehalfOf: false);

            if (recipients.Length == 1 && MessageClassHelper.IsDocument(rdoMail.MessageClass, true))
            {
                var recepient = recipients[0];
                recipients = new[] {recepient, recepient};
            }

            return recipients;
        }
        
        private static string[] GetFileRecipients(string currentUser)
        {
            var recipients = new[] { currentUser, currentUser };
            return recipients;
        }

        /// <summary>
        /// Results are copied out of the callback because out parameters cannot be captured in a
        /// lambda. Total size is queried only when the count is above zero and stays 0 otherwise.
        /// </summary>
        private static void ProcessAttachments(RDOMail rdoMail, out int attachmentsCount, out int attachmentsSize)
        {
            var attachmentsCountInner = 0;
            var attachmentsSizeInner = 0;

            rdoMail.UsingAttachments(attachments =>
            {
                attachmentsCountInner = attachments.Count;
                if (attachmentsCountInner > 0)
                    attachmentsSizeInner = attachments.GetTotalFileSize();
            });

            attachmentsCount = attachmentsCountInner;
            attachmentsSize = attachmentsSizeInner;
        }
       
        public ArchivingCoordinator ArchivingCoordinator { get; private set; }
    }
}
