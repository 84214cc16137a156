/*
 * Runs the housekeeping deletion job and the delete-date re-stamp against mail items the shared
 * rig writes as files. It then checks which files remain or moved, and the delete-on user property
 * they carry. Each test sets its own policy, starts the job through the rig's coordinator and
 * reads the results back from disk.
 */
using System;
using System.Globalization;
using System.IO;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core.Properties;
using Tests.Shared;
using Xunit;

namespace ArchiveAssistant.Tests
{
    /// <summary>
    /// Housekeeping (ProcessDeletion) and the delete-date update after a policy change (UpdateFlags) on the add-in's
    /// coordinator over the stand-in mailbox. LocalDeleteMode is 1 here (app.config): deleted items go to Deleted Items.
    /// </summary>
    [Collection("Addin")]
    public class HousekeepingTests
    {
        private readonly AddinRig rig;

        public HousekeepingTests(AddinRig rig)
        {
            this.rig = rig;
            // xUnit makes a new instance per test while the collection shares one rig, so emptying
            // the mailbox here keeps one test's files out of the next.
            rig.ClearMailbox();
        }

        private static DateTime? DeleteOn(string messagePath)
        {
            var value = AddinRig.UserProperty(messagePath, "LANDETRO Delete On");
            // An absent property gives null; otherwise the round-trip text is parsed keeping its
            // kind and made local, so it compares directly with DateTime.Now.
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
        }

        [Fact]
        public void HousekeepingDeletesArchivedItemsOlderThanThePolicyToDeletedItems()
        {
            var now = DateTime.Now;
            // Under the 30-day policy set below, the items archived 40 and 35 days ago fell due 10
            // and 5 days ago, so both go.
            var oldInbox = rig.WriteMessage("Inbox", "hk archived 40 days ago", now.AddDays(-41), archivedOn: now.AddDays(-40));
            var oldProject = rig.WriteMessage("Projects", "hk project archived 35 days ago", now.AddDays(-36), archivedOn: now.AddDays(-35));
            var recent = rig.WriteMessage("Inbox", "hk archived 5 days ago", now.AddDays(-6), archivedOn: now.AddDays(-5));
            var notArchived = rig.WriteMessage("Inbox", "hk never archived", now.AddDays(-100));
            var otherStore = rig.WriteUnknownStoreMessage("hk other store archived 40 days ago", now.AddDays(-41), now.AddDays(-40));
            var deletedItems = Path.Combine(rig.MailboxRoot, AddinRig.StoreName, "Deleted Items");
            rig.Coordinator.ArchiveSettings.LocalDeletionPolicyEmails = new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteAfterDays, DeleteAfter = 30 };
            Settings.Default.UpdateFlagsState = UpdateFlagsState.Updated;

            var housekeeping = ProcessDeletion.CreateInstance();
            housekeeping.Start(rig.Coordinator);

            // The job runs in the background after Start, so the test polls until both due files
            // are gone before asking Finish for its result.
            Assert.True(LocalSettings.WaitFor(() => !File.Exists(oldInbox) && !File.Exists(oldProject), 30));
            Assert.True(housekeeping.Finish());
            Assert.True(File.Exists(Path.Combine(deletedItems, Path.GetFileName(oldInbox))));
            Assert.True(File.Exists(Path.Combine(deletedItems, Path.GetFileName(oldProject))));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(notArchived));
            Assert.True(File.Exists(otherStore));
            // The kept item is stamped 30 days after its archive date: 5 days ago + 30 = now + 25.
            Assert.Equal(now.AddDays(25), DeleteOn(recent).Value, TimeSpan.FromSeconds(2));
        }

        [Fact]
        public void PolicyChangeRestampsTheDeleteDatesOfArchivedItems()
        {
            var now = DateTime.Now;
            var mail = rig.WriteMessage("Inbox", "uf mail", now.AddDays(-11), archivedOn: now.AddDays(-10), deleteOn: now.AddDays(20));
            var sent = rig.WriteMessage("Sent Items", "uf sent", now.AddDays(-3), archivedOn: now.AddDays(-2));
            var appointment = rig.WriteMessage("Calendar", "uf appointment", now.AddDays(-8), "IPM.Appointment", archivedOn: now.AddDays(-7), deleteOn: now.AddDays(23));
            var notArchived = rig.WriteMessage("Inbox", "uf not archived", now.AddDays(-4));

            // Emails go to 60 days and calendar items to never. The mail archived 10 days ago gets
            // now + 50 in place of + 20, the sent item archived 2 days ago gets + 58, and the
            // appointment loses its date. The checks follow Start with no wait.
            UpdateFlags.CreateInstance(new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteAfterDays, DeleteAfter = 60 },
                new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteNever }).Start(rig.Coordinator);

            Assert.Equal(now.AddDays(50), DeleteOn(mail).Value, TimeSpan.FromSeconds(2));
            Assert.Equal(now.AddDays(58), DeleteOn(sent).Value, TimeSpan.FromSeconds(2));
            Assert.Null(DeleteOn(appointment));
            Assert.Null(DeleteOn(notArchived));
            Assert.Equal(UpdateFlagsState.Updated, Settings.Default.UpdateFlagsState);
        }
    }
}
