/*
 * Runs the archive assistant end to end through the shared rig. Each test writes messages into the
 * mailbox, sets the saved local state, and then writes settings to the server and forces the
 * add-in's handshake. It then polls the local state, the server's stored status, its message log
 * and the messages' user properties. Negative waits must time out to show that nothing happened.
 * The rig is shared by every test in the collection, so settings a test changes are restored in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core.Properties;
using BradaTro.Web.Services.Base;
using Tests.Shared;
using Xunit;

namespace ArchiveAssistant.Tests
{
    /// <summary>
    /// The archive assistant's runs through its manager and the coordinator the add-in builds, against the stand-in
    /// server; each run starts as the add-in's next handshake sees new settings on the server.
    /// </summary>
    [Collection("Addin")]
    public class ArchiveAssistantTests
    {
        private readonly AddinRig rig;

        public ArchiveAssistantTests(AddinRig rig)
        {
            this.rig = rig;
            // xUnit builds a new instance for each test, so the mailbox is emptied before each
            // one, once the previous test's background work has ended.
            rig.ClearMailbox();
        }

        private static void SetLocalState(ArchiveAssistantState state)
        {
            // Saving makes the state persist as the stored setting, so each run starts from the
            // state the test chose.
            Settings.Default.ArchiveAssistantState = state;
            Settings.Default.Save();
        }

        [Fact]
        public void OneTimeRunArchivesTheSelectedMessagesOnceAndReportsItsStatus()
        {
            var now = DateTime.Now;
            // Four messages are expected on the server: two from Inbox, one from Sent Items, and a
            // meeting that has already started, all within the 30-day range.
            var selected = new[]
            {
                rig.WriteMessage("Inbox", "one-time recent", now.AddDays(-2)),
                rig.WriteMessage("Inbox", "one-time last week", now.AddDays(-7)),
                rig.WriteMessage("Sent Items", "one-time sent", now.AddDays(-3)),
                rig.WriteMessage("Calendar", "one-time past meeting", now.AddDays(-4), "IPM.Appointment", calendarStart: now.AddDays(-4))
            };
            // Expected to stay unarchived: mail older than 30 days, a meeting that is still to
            // come, a sticky note, and a draft.
            var left = new[]
            {
                rig.WriteMessage("Inbox", "one-time too old", now.AddDays(-90)),
                rig.WriteMessage("Calendar", "one-time future meeting", now.AddDays(-1), "IPM.Appointment", calendarStart: now.AddDays(3)),
                rig.WriteMessage("Notes", "one-time note", now.AddDays(-2), "IPM.StickyNote"),
                rig.WriteMessage("Drafts", "one-time draft", now.AddDays(-1))
            };
            SetLocalState(ArchiveAssistantState.Idle);
            var settings = AddinRig.OneTimeSettings("one-time");
            // All instead of the default EmailsOnly brings appointments in, so the past meeting is
            // archived.
            settings.ArchivingMode = ArchiveAssistant_ArchivingMode.All;

            rig.Apply(settings);

            // The server status has its own 10-second wait, since it is checked only after the
            // local state has completed.
            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime));
            Assert.True(LocalSettings.WaitFor(() => rig.ServerStatus() == User.ArchiveStatus.CompletedOneTime, 10));
            // Only subjects with this test's prefix are compared, because the server log keeps
            // earlier tests' messages; sorting makes the check independent of upload order.
            Assert.Equal(new[] { "one-time last week", "one-time past meeting", "one-time recent", "one-time sent" },
                rig.ServerSubjects().Where(s => s.StartsWith("one-time")).OrderBy(s => s));
            Assert.All(selected, m => Assert.Equal("True", AddinRig.UserProperty(m, "LANDETRO Archived")));
            Assert.All(left, m => Assert.Null(AddinRig.UserProperty(m, "LANDETRO Archived")));

            // A new one-time run finds the same messages held by the server and uploads nothing.
            var logLength = File.ReadAllLines(Path.Combine(rig.DataFolder, "messages.txt")).Length;
            SetLocalState(ArchiveAssistantState.Idle);
            settings.Name = "one-time again";
            rig.Apply(settings);

            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime));
            // Each upload adds a line to the log, so an unchanged line count shows the second run
            // uploaded nothing.
            Assert.Equal(logLength, File.ReadAllLines(Path.Combine(rig.DataFolder, "messages.txt")).Length);
        }

        [Fact]
        public void OnGoingRunArchivesOnItsTimerUntilStoppedAsOnQuit()
        {
            rig.WriteMessage("Inbox", "ongoing first", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);
            var settings = AddinRig.OneTimeSettings("ongoing");
            // OnGoing keeps the assistant running between passes: the server is told
            // CompletedOnGoing for a pass while the local state stays RunningOnGoing.
            settings.ArchivalType = ArchiveAssistant_ArchivalType.OnGoing;

            rig.Apply(settings);

            Assert.True(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("ongoing first") && rig.ServerStatus() == User.ArchiveStatus.CompletedOnGoing));
            Assert.Equal(ArchiveAssistantState.RunningOnGoing, Settings.Default.ArchiveAssistantState);
            var second = rig.WriteMessage("Sent Items", "ongoing second", DateTime.Now);
            // The next pass comes with the timer, one interval (a minute) after the first.
            Assert.True(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("ongoing second"), 90));
            Assert.Equal("True", AddinRig.UserProperty(second, "LANDETRO Archived"));

            // Stopped as on quit; the third message must stay off the server for 75 seconds,
            // longer than the one-minute interval at which the timer would run again.
            rig.Manager.Stop(3);
            var third = rig.WriteMessage("Inbox", "ongoing third", DateTime.Now);

            Assert.Equal(ProcessState.Stopped, rig.Manager.CurrentState);
            Assert.False(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("ongoing third"), 75));
            Assert.Null(AddinRig.UserProperty(third, "LANDETRO Archived"));
        }

        [Fact]
        public void OnGoingRunOnAMonthlyIntervalArchivesAtOnce()
        {
            rig.WriteMessage("Inbox", "monthly first", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);
            var settings = AddinRig.OneTimeSettings("monthly");
            settings.ArchivalType = ArchiveAssistant_ArchivalType.OnGoing;
            // A 30-day interval puts the next pass far off, yet the first pass must still run as
            // soon as the settings arrive.
            settings.Schedule.Interval = 30;
            settings.Schedule.IntervalType = ArchiveAssistant_IntervalType.Days;

            rig.Apply(settings);

            Assert.True(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("monthly first") && rig.ServerStatus() == User.ArchiveStatus.CompletedOnGoing));
            // Stopped so the ongoing run does not carry into the next test.
            rig.Manager.Stop(3);
        }

        [Fact]
        public void ReImportResendsWhatWasArchivedAndResetsTheServersReImportState()
        {
            // Both messages already carry an Archived On stamp from two days ago; one sits in
            // Projects, a folder outside the four the rig creates.
            var stampedBefore = DateTime.Now.AddDays(-2);
            var messages = new[]
            {
                rig.WriteMessage("Inbox", "reimport inbox", DateTime.Now.AddDays(-3), archivedOn: stampedBefore),
                rig.WriteMessage("Projects", "reimport project", DateTime.Now.AddDays(-4), archivedOn: stampedBefore)
            };
            var start = DateTime.Now;
            // Starts from CompletedOneTime, as after an earlier run, and the reimport must still
            // run.
            SetLocalState(ArchiveAssistantState.CompletedOneTime);
            var settings = AddinRig.OneTimeSettings("reimport");
            settings.ReImportEnabled = true;

            rig.Apply(settings);

            Assert.True(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("reimport inbox") && rig.ServerSubjects().Contains("reimport project")));
            // The server's settings for the user must read back with reimport switched off once
            // the run has sent the messages again.
            Assert.False(rig.ServerSettings().ReImportEnabled);
            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime, 20));
            // Each Archived On stamp must be at or after the test's start, which shows the message
            // was processed anew and not left with its older stamp.
            Assert.All(messages, m => Assert.True(DateTime.Parse(AddinRig.UserProperty(m, "LANDETRO Archived On")) >= start));
        }

        [Fact]
        public void OneTimeRunWaitsForItsScheduleWindow()
        {
            rig.WriteMessage("Inbox", "window mail", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);
            var settings = AddinRig.OneTimeSettings("window");
            // The window opens 8 seconds from now. For the first 4 seconds nothing is uploaded
            // while the state already reads RunningOneTime, and the run completes after the window
            // opens.
            settings.Schedule.StartDate = DateTime.Now.AddSeconds(8);

            rig.Apply(settings);

            Assert.False(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("window mail"), 4));
            Assert.Equal(ArchiveAssistantState.RunningOneTime, Settings.Default.ArchiveAssistantState);
            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime));
            Assert.Contains("window mail", rig.ServerSubjects());
        }

        [Fact]
        public void PausedByTheServerArchivesNothingUntilTheServerLiftsThePause()
        {
            rig.WriteMessage("Inbox", "pause mail", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);
            var settings = AddinRig.OneTimeSettings("pause");
            settings.PauseEnabled = true;

            rig.Apply(settings);

            Assert.True(LocalSettings.WaitFor(() => rig.ServerStatus() == User.ArchiveStatus.Paused, 20));
            Assert.Equal(ArchiveAssistantState.Paused, Settings.Default.ArchiveAssistantState);
            Assert.False(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("pause mail"), 5));

            settings.PauseEnabled = false;
            // Only the server file changes and no handshake is forced, so the pause is lifted by
            // the assistant's own periodic check, every 2 seconds under the rig's settings.
            rig.WriteAssistantSettings(settings);

            Assert.True(LocalSettings.WaitFor(() => rig.ServerSubjects().Contains("pause mail")));
            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime, 20));
        }

        [Fact]
        public void PausedAssistantRefusedByTheServerLeavesTheAddinRunning()
        {
            var mail = rig.WriteMessage("Inbox", "paused refused mail", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);
            var settings = AddinRig.OneTimeSettings("paused refused");
            settings.PauseEnabled = true;
            rig.Apply(settings);
            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.Paused, 20));

            // The test host outlives an exception that leaves a timer (its legacy policy), Outlook would not: the
            // refusal must be caught, and traced, as it is on start.
            // The timers write through the synchronized writer, which locks itself; the read takes the same lock.
            var trace = new StringWriter();
            var synchronizedTrace = TextWriter.Synchronized(trace);
            var listener = new TextWriterTraceListener(synchronizedTrace);
            Trace.Listeners.Add(listener);
            rig.Service.Licensed = false;
            try
            {
                // The pause timer's next handshake (every 2 s here) is refused.
                var refusal = "Outlook.Addon.ArchiveAssistant.Manager: Error caught." + Environment.NewLine + typeof(LicenseExpiredException).FullName;
                // The expected text is the manager's trace line, followed on the next line by the
                // exception's full type name.
                Assert.True(LocalSettings.WaitFor(() => { lock (synchronizedTrace) return trace.ToString().Contains(refusal); }, 10));
                // A direct handshake still throws, while the assistant stays Paused and the
                // message stays unarchived.
                Assert.Throws<LicenseExpiredException>(() => rig.Coordinator.ClientProxyArchiveAssistant.Initialize(true, null));
                Assert.Equal(ArchiveAssistantState.Paused, Settings.Default.ArchiveAssistantState);
                Assert.Null(AddinRig.UserProperty(mail, "LANDETRO Archived"));
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the shared server
                // unlicensed or the listener attached for later tests.
                rig.Service.Licensed = true;
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void ServerWithAnExpiredLicenceGetsNothingArchived()
        {
            var mail = rig.WriteMessage("Inbox", "refused mail", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);
            rig.Service.Licensed = false;
            try
            {
                rig.WriteAssistantSettings(AddinRig.OneTimeSettings("refused"));
                // The forced handshake throws, and Init is then called anyway; the state must stay
                // Idle for 8 seconds and the message must stay off the server.
                Assert.Throws<LicenseExpiredException>(() => rig.Coordinator.ClientProxyArchiveAssistant.Initialize(true, null));
                rig.Manager.Init();

                Assert.False(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState != ArchiveAssistantState.Idle, 8));
                Assert.DoesNotContain("refused mail", rig.ServerSubjects());
                Assert.Null(AddinRig.UserProperty(mail, "LANDETRO Archived"));
            }
            finally
            {
                rig.Service.Licensed = true;
            }
        }

        [Fact]
        public void MessageLargerThanTheServersLimitIsLeftOut()
        {
            var small = rig.WriteMessage("Inbox", "size small", DateTime.Now.AddDays(-1));
            // A 20000-character body puts this message over the 8192-byte limit set below, while
            // the small one stays under it.
            var big = rig.WriteMessage("Inbox", "size big", DateTime.Now.AddDays(-1), bodySize: 20000);
            SetLocalState(ArchiveAssistantState.Idle);
            rig.WriteServerSettings(8192);
            try
            {
                rig.Apply(AddinRig.OneTimeSettings("size"));

                Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime));
                Assert.Contains("size small", rig.ServerSubjects());
                Assert.DoesNotContain("size big", rig.ServerSubjects());
                Assert.Equal("True", AddinRig.UserProperty(small, "LANDETRO Archived"));
                Assert.Null(AddinRig.UserProperty(big, "LANDETRO Archived"));
            }
            finally
            {
                // Restores the limit the rig starts with: 104857600 = 100 × 1024 × 1024 bytes.
                rig.WriteServerSettings(104857600);
            }
        }

        [Fact]
        public void StoreOfUnknownKindIsLeftOutUnlessItIsAccepted()
        {
            var known = rig.WriteMessage("Inbox", "store known", DateTime.Now.AddDays(-1));
            // Its store folder is marked with an unknown kind, so the first run must leave it out.
            var unknown = rig.WriteUnknownStoreMessage("store unknown", DateTime.Now.AddDays(-1));
            SetLocalState(ArchiveAssistantState.Idle);

            rig.Apply(AddinRig.OneTimeSettings("unknown store"));

            Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime));
            Assert.Contains("store known", rig.ServerSubjects());
            Assert.DoesNotContain("store unknown", rig.ServerSubjects());
            Assert.Null(AddinRig.UserProperty(unknown, "LANDETRO Archived"));

            // Naming the store in this setting lets the next run include it; the setting is
            // process-wide, so it is cleared in finally.
            Settings.Default["ArchiveAssistantAcceptedStoreUnknown"] = "Personal Archive";
            try
            {
                SetLocalState(ArchiveAssistantState.Idle);
                rig.Apply(AddinRig.OneTimeSettings("unknown store accepted"));

                Assert.True(LocalSettings.WaitFor(() => Settings.Default.ArchiveAssistantState == ArchiveAssistantState.CompletedOneTime));
                Assert.Contains("store unknown", rig.ServerSubjects());
                Assert.Equal("True", AddinRig.UserProperty(unknown, "LANDETRO Archived"));
            }
            finally
            {
                Settings.Default["ArchiveAssistantAcceptedStoreUnknown"] = "";
            }
        }
    }

    /// <summary>
    /// Binds the collection name used on the test class to AddinRig, so xUnit creates one rig for
    /// all the collection's tests and disposes it after the last one.
    /// </summary>
    [CollectionDefinition("Addin")]
    public class AddinCollection : ICollectionFixture<AddinRig> { }
}
