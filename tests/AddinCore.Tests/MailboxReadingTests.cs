/*
 * Checks how the add-in reads a mailbox. FactoryOutlookArchivingEntry turns selected items into
 * archiving entries, and a message's addresses are read from its recipients and its sender.
 */
using System;
using System.Linq;
using BradaTro.Outlook.Addon.Core;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Xunit;

namespace AddinCore.Tests
{
    public class MailboxReadingTests
    {
        [Fact]
        public void SelectedItemsBecomeArchivingEntriesByTheirMessageClass()
        {
            using (var mailbox = new TestMailbox())
            {
                var date = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);
                mailbox.Write("Inbox", "a", "note", date);
                mailbox.Write("Inbox", "b", "not delivered", date, "REPORT.IPM.Note.NDR");
                mailbox.Write("Inbox", "c", "contact", date, "IPM.Contact");
                // The selection goes through the Outlook object model over the same test store,
                // while the expected ids are read back through Redemption's RDO objects.
                var application = new Application(mailbox.Root);
                var inbox = application.Session.Folders[TestMailbox.StoreName].Folders["Inbox"];
                var explorer = application.ActiveExplorer();
                for (int i = 1; i <= inbox.Items.Count; i++)
                    explorer.AddToSelection(inbox.Items[i]);

                bool completed;
                var entries = FactoryOutlookArchivingEntry.CreateFrom(explorer.Selection, TimeSpan.FromMinutes(1), out completed);

                Assert.True(completed);
                var rdoInbox = mailbox.Folder(mailbox.OpenSession(), "Inbox");
                // Only the note and the non-delivery report become entries, in selection order;
                // the contact at position 3 is skipped.
                Assert.Equal(new[] { rdoInbox.Items[1].EntryID, rdoInbox.Items[2].EntryID }, entries.Select(entry => entry.EntryID));
                Assert.Equal(new[] { "IPM.Note", "REPORT.IPM.Note.NDR" }, entries.Select(entry => entry.MessageClass));
                Assert.All(entries, entry => Assert.Equal(rdoInbox.StoreID, entry.StoreID));
            }
        }

        [Fact]
        public void MessageAddressesAreReadFromRecipientsAndSender()
        {
            using (var mailbox = new TestMailbox())
            {
                mailbox.Write("Inbox", "a", "team mail", DateTime.UtcNow, to: "Bob <bob@example.org>, carol@example.org");
                var mail = mailbox.Folder(mailbox.OpenSession(), "Inbox").Items[1];

                // Recipients come first, in the order of the To header, with the display-name form
                // reduced to its address, and the sender comes last; alice appears only as sender
                // because the To list does not hold her.
                Assert.Equal(new[] { "bob@example.org", "carol@example.org", "alice@example.org" }, mail.GetEmailAddresses(true, true, false));
                Assert.Equal("alice@example.org", mail.GetSenderAddress());
            }
        }
    }
}
