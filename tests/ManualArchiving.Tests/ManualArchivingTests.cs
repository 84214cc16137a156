/*
 * Runs the add-in's manual archiving jobs through ArchivingCoordinator against a Fixture that
 * writes messages as files, scripts the user's dialog answers, and reads back what the server
 * stored. Most tests follow the same order. They write messages or files, then set dialog answers
 * or archive settings, then call one coordinator method. They then call Wait and check the
 * finished progress, the stored entries and whether each source message was stamped. Stored
 * entries are compared as "folder / subject" strings, with '|' between nested folder names. The
 * failure tests look at progress.Errors, the per-entry errors or the dialog errors instead.
 */
using System;
using System.IO;
using System.Linq;
using BradaTro.Outlook.Addon.Core;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace ManualArchiving.Tests
{
    /// <summary>
    /// The add-in's manual archiving jobs, each driven through ArchivingCoordinator as the add-in's buttons reach it,
    /// with the entries, folders and files a user picks in the stand-in Outlook, uploaded to the stand-in server.
    /// </summary>
    public class ManualArchivingTests
    {
        /// <summary>
        /// Two Inbox messages are chosen by their positions 1 and 2 and archived in one operation;
        /// the upload order is not fixed, so Archived() is sorted before it is compared.
        /// </summary>
        [Fact]
        public void ArchivingTheSelectionUploadsEachItemToItsFolderAndStampsIt()
        {
            using (var f = new Fixture())
            {
                var first = f.WriteMessage("Inbox", "Quarterly report");
                var second = f.WriteMessage("Inbox", "Travel plans");

                f.Coordinator.ArchiveSelection(f.Select("Inbox", 1, 2));
                // Wait returns the progress of the finished operation, so every assertion below
                // sees its final Completed flag and error list.
                var progress = f.Wait();

                // The errors are joined into the assertion message, so a run that did not complete
                // shows why.
                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Inbox / Quarterly report", "Inbox / Travel plans" }, f.Archived().OrderBy(a => a));
                Assert.True(Fixture.IsStamped(first));
                Assert.True(Fixture.IsStamped(second));
                // No forms credentials were saved: the user was asked once, and the upload carries the add-in's headers.
                Assert.Equal(new[] { "FormsCredentials" }, f.Dialogs.Launched);
                // Stored returns the text kept for one upload, so header checks are plain
                // substring searches.
                Assert.Contains("X-LANDETRO-Owner: alice@example.org", f.Stored("mbx-alice", 1));
            }
        }

        [Fact]
        public void UnderTheDeleteImmediatelyPolicyAnArchivedMessageLeavesItsFolder()
        {
            using (var f = new Fixture())
            {
                var message = f.WriteMessage("Inbox", "Quarterly report");
                // The policy is set on the coordinator's settings before the call, so this
                // operation uses it.
                f.Coordinator.ArchiveSettings.LocalDeletionPolicyEmails = new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteImmediately };

                f.Coordinator.ArchiveSelection(f.Select("Inbox", 1));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Inbox / Quarterly report" }, f.Archived());
                // Messages are files here, so a missing file is how the test sees that the item
                // left its folder.
                Assert.False(File.Exists(message));
            }
        }

        [Fact]
        public void ArchivingTheOpenItemUploadsItAndStampsIt()
        {
            using (var f = new Fixture())
            {
                var other = f.WriteMessage("Projects", "Unrelated");
                var open = f.WriteMessage("Inbox", "Quarterly report");
                // Outlook collections start at 1, so Items[1] is the only Inbox message; Display
                // opens it so that ActiveInspector().CurrentItem returns it below.
                var item = (MailItem)f.Folder("Inbox").Items[1];
                item.Display();

                f.Coordinator.ArchiveItem(FactoryOutlookArchivingEntry.CreateFrom(f.Outlook.ActiveInspector().CurrentItem, "0"));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Inbox / Quarterly report" }, f.Archived());
                Assert.True(Fixture.IsStamped(open));
                // The Projects message was never opened, so an unstamped file there shows that
                // only the open item was taken.
                Assert.False(Fixture.IsStamped(other));
            }
        }

        /// <summary>
        /// The answer sets the scope. No archives only the folder's own message, Yes adds the
        /// subfolder's message, and Cancel archives nothing.
        /// </summary>
        [Theory]
        [InlineData(IncludeSubfoldersResult.No, new[] { "Projects / Plan" })]
        [InlineData(IncludeSubfoldersResult.Yes, new[] { "Projects / Plan", "Projects|2026 / Budget" })]
        [InlineData(IncludeSubfoldersResult.Cancel, new string[0])]
        public void ArchivingAFolderAsksWhetherToIncludeItsSubfolders(IncludeSubfoldersResult answer, string[] archived)
        {
            using (var f = new Fixture())
            {
                var plan = f.WriteMessage("Projects", "Plan");
                var budget = f.WriteMessage("Projects/2026", "Budget");
                f.Dialogs.IncludeSubfolders = answer;

                f.Coordinator.ArchiveFolder(ArchivingFolder.CreateFrom(f.Folder("Projects")));
                var progress = f.Wait();

                // After Cancel the operation is not Completed, yet Errors stays empty, so
                // cancelling is not reported as a failure.
                Assert.Equal(answer != IncludeSubfoldersResult.Cancel, progress.Completed);
                Assert.Empty(progress.Errors);
                // Contains, not Equal, because Launched may also hold other dialogs, such as the
                // credentials prompt seen in the first test.
                Assert.Contains("IncludeSubfolders", f.Dialogs.Launched);
                Assert.Equal(archived, f.Archived().OrderBy(a => a));
                Assert.Equal(answer != IncludeSubfoldersResult.Cancel, Fixture.IsStamped(plan));
                Assert.Equal(answer == IncludeSubfoldersResult.Yes, Fixture.IsStamped(budget));
            }
        }

        [Fact]
        public void ArchivingAStoreArchivesTheFoldersBelowItsRoot()
        {
            using (var f = new Fixture())
            {
                var report = f.WriteMessage("Inbox", "Quarterly report");
                var budget = f.WriteMessage("Projects/2026", "Budget");

                // The store's root folder is looked up by name in Session.Folders; the expected
                // paths show the root itself does not appear in the stored folder path.
                f.Coordinator.ArchiveFolder(ArchivingFolder.CreateFrom(f.Outlook.Session.Folders[Fixture.StoreName]));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Inbox / Quarterly report", "Projects|2026 / Budget" }, f.Archived().OrderBy(a => a));
                Assert.True(Fixture.IsStamped(report) && Fixture.IsStamped(budget));
            }
        }

        [Fact]
        public void ArchivingAFolderToAnotherMailboxKeepsItsSubfoldersBelowTheChosenFolder()
        {
            using (var f = new Fixture())
            {
                var plan = f.WriteMessage("Projects", "Plan");
                var budget = f.WriteMessage("Projects/2026", "Budget");
                // The target is given as mailbox and folder separated by a backslash, as typed in
                // the ArchiveTo dialog.
                f.Dialogs.FriendlyTargetPath = @"bob@example.org\Shared";

                f.Coordinator.ArchiveFolderTo(ArchivingFolder.CreateFrom(f.Folder("Projects")));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                // The folder tree below Projects is rebuilt below the chosen folder: Projects
                // becomes Shared and its subfolder keeps its own name below it.
                Assert.Equal(new[] { "Shared / Plan", "Shared|2026 / Budget" }, f.Archived("mbx-bob").OrderBy(a => a));
                // Archived() with no mailbox reads the source user's mailbox, which must stay
                // empty when the target is another mailbox.
                Assert.Empty(f.Archived());
                Assert.True(Fixture.IsStamped(plan) && Fixture.IsStamped(budget));
            }
        }

        [Fact]
        public void ArchivingTheSelectionToANewFolderOfAMailboxWithAccessUploadsItThere()
        {
            using (var f = new Fixture("SearchMode=list"))
            {
                var message = f.WriteMessage("Inbox", "Quarterly report");
                f.Dialogs.FriendlyTargetPath = @"bob@example.org\Inbox";
                // The upload goes into a new subfolder, named by NewFolderName, of an existing
                // folder of the other mailbox.
                f.Dialogs.NewFolderName = "From Alice";

                f.Coordinator.ArchiveSelectionTo(f.Select("Inbox", 1));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Inbox|From Alice / Quarterly report" }, f.Archived("mbx-bob"));
                // The owner header names the target mailbox's user, not the user the message came
                // from.
                Assert.Contains("X-LANDETRO-Owner: bob@example.org", f.Stored("mbx-bob", 1));
                Assert.True(Fixture.IsStamped(message));
            }
        }

        [Fact]
        public void ArchivingFilesFromDiskUploadsEachAsAFileMessage()
        {
            using (var f = new Fixture())
            {
                var file = Path.Combine(f.Root, "notes.txt");
                File.WriteAllText(file, "meeting notes");
                // ArchiveFilesTo takes no argument: the files come from the SelectFiles dialog and
                // the target from the ArchiveTo dialog.
                f.Dialogs.SourceFilePaths = new[] { file };
                f.Dialogs.FriendlyTargetPath = @"alice@example.org\Documents";

                f.Coordinator.ArchiveFilesTo();
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                // The credentials prompt is removed with Except because this test checks only the
                // file dialogs and their order.
                Assert.Equal(new[] { "SelectFiles", "ArchiveTo Files" }, f.Dialogs.Launched.Except(new[] { "FormsCredentials" }));
                Assert.Equal(new[] { "Documents / notes.txt" }, f.Archived());
                var stored = f.Stored("mbx-alice", 1);
                Assert.Contains("X-LANDETRO-FileArchiving: True", stored);
                // The file body is carried Base64-encoded, so the encoded form of its ASCII bytes
                // must appear in the stored text.
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("meeting notes")), stored);
            }
        }

        [Fact]
        public void ArchivingAPastAppointmentFromTheCalendarUploadsItAsACalendarItem()
        {
            using (var f = new Fixture())
            {
                // The message class header marks the item as an appointment, and its text/calendar
                // body holds one event with a start time in the past.
                var appointment = f.WriteMessage("Calendar", "Review meeting", content: "X-Mapi-MessageClass: IPM.Appointment\r\n" +
                    "Content-Type: text/calendar; charset=utf-8\r\n\r\nBEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:review-1\r\n" +
                    "DTSTART:20200601T090000Z\r\nSUMMARY:Review meeting\r\nEND:VEVENT\r\nEND:VCALENDAR");

                f.Coordinator.ArchiveSelection(f.Select("Calendar", 1));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Calendar / Review meeting" }, f.Archived());
                // The CalendarArchiving header value is what sets this upload apart from a mail
                // upload.
                Assert.Contains("X-LANDETRO-CalendarArchiving: CalendarItem", f.Stored("mbx-alice", 1));
                Assert.True(Fixture.IsStamped(appointment));
            }
        }

        [Fact]
        public void AMessageLargerThanTheServersChunkSizeIsUploadedInParts()
        {
            // The 6000 appended characters exceed the 2048-byte threshold, so the message is sent
            // in at least three parts, since 6000 / 2048 rounds up to 3.
            using (var f = new Fixture("BytesThresholdForChunking=2048"))
            {
                var message = f.WriteMessage("Inbox", "Scanned contract");
                File.AppendAllText(message, new string('x', 6000) + "\r\n");

                f.Coordinator.ArchiveSelection(f.Select("Inbox", 1));
                var progress = f.Wait();

                Assert.True(progress.Completed, string.Join("\n", progress.Errors));
                Assert.Equal(new[] { "Inbox / Scanned contract" }, f.Archived());
                // The whole run of 6000 'x' characters must appear unbroken, which shows the parts
                // were joined back in order.
                Assert.Contains(new string('x', 6000), f.Stored("mbx-alice", 1));
                Assert.True(Fixture.IsStamped(message));
            }
        }

        /// <summary>The entry errors of an operation that ended with some entries not archived.</summary>
        private static Exception[] EntryErrors(TestProgressDialog progress)
        {
            // Assert.Single requires exactly one error, and it must be the aggregate. Its entries
            // each carry their own ProcessingError, returned in the aggregate's order.
            var aggregate = Assert.IsType<AggregateProcessingException>(Assert.Single(progress.Errors));
            return aggregate.ArchivingEntries.Select(entry => entry.ProcessingError).ToArray();
        }

        [Fact]
        public void AMessageAboveTheServersSizeLimitIsNeitherUploadedNorStamped()
        {
            using (var f = new Fixture("MessageSizeLimit=100"))
            {
                var message = f.WriteMessage("Inbox", "Quarterly report");

                f.Coordinator.ArchiveSelection(f.Select("Inbox", 1));
                var progress = f.Wait();

                // Only this entry fails. The error reports the configured limit as SizeLimit, and
                // the message is neither stored nor stamped.
                var tooLarge = Assert.IsType<MessageTooLargeException>(Assert.Single(EntryErrors(progress)));
                Assert.Equal(100, tooLarge.SizeLimit);
                Assert.Empty(f.Archived());
                Assert.False(Fixture.IsStamped(message));
            }
        }

        [Fact]
        public void WhenManualArchivingToTheOwnMailboxIsDisabledNothingIsUploaded()
        {
            using (var f = new Fixture("ManuallyArchiveEmailsToOwnMailbox=false"))
            {
                var message = f.WriteMessage("Inbox", "Quarterly report");

                f.Coordinator.ArchiveSelection(f.Select("Inbox", 1));
                var progress = f.Wait();

                // Shown to the user as an error to stop on (the test's user stops), then as the operation's outcome.
                Assert.IsType<ManualArchivingDisabledException>(progress.Errors.First());
                Assert.IsType<AggregateProcessingException>(progress.Errors.Last());
                Assert.Empty(f.Archived());
                Assert.False(Fixture.IsStamped(message));
            }
        }

        [Fact]
        public void AServerFaultStopsTheOperationAfterTheUserWasAskedForCredentials()
        {
            using (var f = new Fixture())
            {
                var message = f.WriteMessage("Inbox", "Quarterly report");
                // A wrong password in the credentials dialog makes the server answer with a fault.
                f.Dialogs.FormsPassword = "wrong";

                f.Coordinator.ArchiveSelection(f.Select("Inbox", 1));
                var progress = f.Wait();

                // Unlike entry errors, the fault stands alone and is not wrapped in
                // AggregateProcessingException, and the operation ends without completing.
                var fault = Assert.IsType<ServiceFaultException>(Assert.Single(progress.Errors));
                Assert.Equal("FormsAuthenticationFailure", fault.FaultCode);
                Assert.False(progress.Completed);
                Assert.Empty(f.Archived());
                Assert.False(Fixture.IsStamped(message));
            }
        }

        /// <summary>
        /// The first two targets are malformed, one with extra leading backslashes and one with a
        /// doubled separator; the third names a mailbox that cannot be resolved.
        /// </summary>
        [Theory]
        [InlineData(@"\\\alice@example.org\Inbox", typeof(TargetFolderFormatException))]
        [InlineData(@"alice@example.org\\Inbox", typeof(TargetFolderFormatException))]
        [InlineData(@"nobody@example.org\Inbox", typeof(TargetMailboxNotResolvedException))]
        public void ATargetThatCannotBeResolvedStartsNoArchiving(string friendlyTargetPath, Type error)
        {
            using (var f = new Fixture())
            {
                var message = f.WriteMessage("Inbox", "Quarterly report");
                f.Dialogs.FriendlyTargetPath = friendlyTargetPath;

                f.Coordinator.ArchiveSelectionTo(f.Select("Inbox", 1));

                // The error surfaces in the dialog errors and Progress stays null. No progress
                // dialog was started, so there is nothing to Wait for.
                Assert.IsType(error, Assert.Single(f.Dialogs.DialogErrors));
                Assert.Null(f.Dialogs.Progress);
                Assert.Empty(f.Archived());
                Assert.False(Fixture.IsStamped(message));
            }
        }
    }
}
