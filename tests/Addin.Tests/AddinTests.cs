using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using AddinExpress.MSO;
using BradaTro.Outlook.Addon;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Web.Services.Base;
using Microsoft.Office.Interop.Outlook;
using ManualArchiving.Tests;
using Tests.Shared;
using Xunit;

namespace Addin.Tests
{
    /// <summary>
    /// The add-in loaded as the stand-in host loads it, once for these tests (it keeps its archive assistant and
    /// housekeeping as process-wide singletons): the stand-in archive server on a free loopback port, a mailbox with
    /// a mail and a contact in its Inbox, the add-in's server settings pointing at the server (Windows authentication
    /// as this user), the module connected.
    /// </summary>
    public sealed class HostedAddin : IDisposable
    {
        /// <summary>
        /// A new GUID per fixture keeps runs apart; the server data and the mailbox both live under
        /// it, so Dispose removes everything with one recursive delete.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "AddinTests-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceHost server;
        /// <summary>
        /// Lets Stop be called by a test and again by Dispose while Module.Disconnect runs only
        /// once.
        /// </summary>
        private bool stopped;

        public HostedAddin()
        {
            var data = Path.Combine(root, "server");
            Directory.CreateDirectory(data);
            // The account name is this process's user, which lets the server, started with
            // "--windows", match Windows authentication as this user.
            File.WriteAllText(Path.Combine(data, "mailboxes.txt"), "mbx-1\t" + Environment.UserName + "\tsecret\tAlice\talice@example.test\n");
            // With this window (30 days back to 1 day ahead), the one-day-old mail falls inside
            // it, and EmailsOnly is the mode the first test relies on to see the mail archived and
            // the contact left out.
            using (var stream = File.Create(Path.Combine(data, "assistant.xml")))
                new DataContractSerializer(typeof(ArchiveAssistant_ImportSettings)).WriteObject(stream, new ArchiveAssistant_ImportSettings
                {
                    Name = "ongoing",
                    ArchivalType = ArchiveAssistant_ArchivalType.OnGoing,
                    ArchivingMode = ArchiveAssistant_ArchivingMode.EmailsOnly,
                    DeletePolicy = new ArchiveAssistant_DeletionPolicy(),
                    DeletePolicyForCalendarItems = new ArchiveAssistant_DeletionPolicy(),
                    EmailSettings = new ArchiveAssistant_EmailImportSettings { MinEmailDate = DateTime.Now.AddDays(-30), MaxEmailDate = DateTime.Now.AddDays(1), MaxEmailSize = 10, SizeType = ArchiveAssistant_SizeType.MBytes },
                    Schedule = new ArchiveAssistant_ScheduleSettings { Interval = 60, IntervalType = ArchiveAssistant_IntervalType.Minutes }
                });
            // The server must run before the settings are pointed at it; its messages.txt is the
            // log the tests poll.
            server = ArchiveServerRig.Start(data, true, "--windows");
            LogPath = Path.Combine(data, "messages.txt");

            // The items must be on disk before Connect, because the assistant starts its first
            // pass as soon as the module connects.
            Write("mail", "IPM.Note");
            Write("contact", "IPM.Contact");
            var settings = ArchiveSettings.Load();
            settings.PointAt(server);
            settings.Save();

            // The assistant starts at once (Mono's settings provider reads the test host's configuration, not this one).
            var coreSettings = (System.Configuration.ApplicationSettingsBase)typeof(ArchiveSettings).Assembly.GetType("BradaTro.Outlook.Addon.Core.Properties.Settings").GetProperty("Default").GetValue(null);
            // Set through Settings.Default's indexer, reached by reflection, and before
            // Module.Connect so the assistant reads the zero delay when it starts.
            coreSettings["ArchiveAssistantDelayStart"] = TimeSpan.Zero;
            Application = new Application(Path.Combine(root, "mailbox"));
            Module = new AddinModule();
            Module.Connect(Application);
        }

        public Application Application { get; }
        public AddinModule Module { get; }
        public string LogPath { get; }

        private void Write(string subject, string messageClass)
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, "mailbox", "Mailbox - Alice", "Inbox")).FullName;
            // The Date is one day ago in UTC, so it is within the import window, and
            // X-Mapi-MessageClass gives each item the class that Item looks up.
            File.WriteAllText(Path.Combine(folder, subject + ".eml"),
                "From: Bob <bob@example.test>\r\nTo: Alice <alice@example.test>\r\nSubject: " + subject + "\r\n" +
                "Date: " + DateTime.UtcNow.AddDays(-1).ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture) + "\r\n" +
                "X-Mapi-MessageClass: " + messageClass + "\r\nContent-Type: text/plain\r\n\r\n" + subject + "\r\n");
        }

        /// <summary>
        /// Reads a private instance field of AddinModule by name; a wrong name makes GetField
        /// return null and the call throw.
        /// </summary>
        public T Control<T>(string name) => (T)typeof(AddinModule).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Module);

        /// <summary>Quits the host (once).</summary>
        public void Stop()
        {
            if (!stopped)
                Module.Disconnect();
            stopped = true;
        }

        /// <summary>
        /// Disconnects the module before closing the server it talks to; an IOException while
        /// deleting the folder is ignored so cleanup never fails a run.
        /// </summary>
        public void Dispose()
        {
            Stop();
            server.Close();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }

    public class AddinTests : IClassFixture<HostedAddin>
    {
        private readonly HostedAddin addin;
        private readonly Explorer explorer;
        private readonly MAPIFolder inbox;

        public AddinTests(HostedAddin addin)
        {
            this.addin = addin;
            explorer = addin.Application.ActiveExplorer();
            // Outlook collections here are 1-based: Folders[1] is the first store, whose Inbox the
            // fixture filled.
            inbox = addin.Application.Session.Folders[1].Folders["Inbox"];
        }

        /// <summary>
        /// Returns the first Inbox item of that message class; First throws when there is none.
        /// </summary>
        private object Item(string messageClass) =>
            Enumerable.Range(1, inbox.Items.Count).Select(i => inbox.Items[i]).First(item => ((OutlookItem)item).MessageClass == messageClass);

        /// <summary>
        /// Clearing first makes the selection exactly the given classes, whatever an earlier test
        /// selected.
        /// </summary>
        private void Select(params string[] messageClasses)
        {
            explorer.ClearSelection();
            foreach (var messageClass in messageClasses)
                explorer.AddToSelection(Item(messageClass));
        }

        [Fact]
        public void StartRunsTheArchiveAssistantAndHousekeepingAndQuitStopsHousekeeping()
        {
            Assert.NotNull(addin.Module.ProcessDeletion);
            // Polls until the log exists and has a line whose sixth tab-separated field is the
            // subject "mail"; only then is the contact's absence meaningful.
            Assert.True(LocalSettings.WaitFor(() => File.Exists(addin.LogPath) && File.ReadAllLines(addin.LogPath).Any(line => line.Split('\t')[5] == "mail")));
            Assert.DoesNotContain(File.ReadAllLines(addin.LogPath), line => line.Split('\t')[5] == "contact");

            addin.Stop();

            // Quit stops a pass in progress; between passes the assistant waits on its timer.
            Assert.NotEqual(ProcessState.Started, addin.Module.ArchiveAssistantManager.CurrentState);
            // Housekeeping must reach Stopped, while the assistant may be idle between passes
            // rather than stopped, so it is only required not to be Started.
            Assert.Equal(ProcessState.Stopped, addin.Module.ProcessDeletion.CurrentState);
        }
    
        [Fact]
        public void SelectionButtonsFollowWhetherASelectedItemCanBeArchived()
        {
            var archive = addin.Control<ADXRibbonButton>("archiveExplorerRibbonButton");
            var itemMenuArchive = addin.Control<ADXRibbonButton>("archiveItemRibbonContextButton");

            Select("IPM.Note", "IPM.Contact");
            Assert.True(archive.Enabled);
            Assert.True(itemMenuArchive.Visible);
            // RaisePropertyChanging returns the value the add-in's callback would give Outlook for
            // Enabled, so the callback is checked against the property.
            Assert.Equal(true, archive.RaisePropertyChanging(ADXRibbonControlPropertyType.Enabled, explorer));

            Select("IPM.Contact");
            Assert.False(archive.Enabled);
            Assert.False(itemMenuArchive.Visible);
            Assert.Equal(false, archive.RaisePropertyChanging(ADXRibbonControlPropertyType.Enabled, explorer));

            // With nothing selected the buttons keep their state; the item context menu hides its buttons.
            Select("IPM.Note");
            explorer.ClearSelection();
            Assert.True(archive.Enabled);
            Assert.False(itemMenuArchive.Visible);
        }

        [Fact]
        public void FolderButtonsNeedAFolderAndContextMenusShowForAFolderOrStore()
        {
            var events = addin.Module.GetContainer().Components.OfType<ADXOutlookAppEvents>().Single();
            var archiveFolder = addin.Control<ADXRibbonButton>("archiveFolderExplorerRibbonButton");
            var folderMenuArchive = addin.Control<ADXRibbonButton>("archiveFolderRibbonContextButton");
            var storeMenuArchive = addin.Control<ADXRibbonButton>("archiveStoreRibbonContextButton");
            // Starting from false shows that the change of current folder is what enabled the
            // button.
            archiveFolder.Enabled = false;

            explorer.CurrentFolder = inbox;
            Assert.True(archiveFolder.Enabled);

            events.RaiseContextMenuDisplay(ADXOlContextMenu.FolderContextMenu, inbox);
            Assert.True(folderMenuArchive.Visible);
            events.RaiseContextMenuDisplay(ADXOlContextMenu.FolderContextMenu, null);
            Assert.False(folderMenuArchive.Visible);

            events.RaiseContextMenuDisplay(ADXOlContextMenu.StoreContextMenu, inbox.Store);
            Assert.True(storeMenuArchive.Visible);
            events.RaiseContextMenuDisplay(ADXOlContextMenu.StoreContextMenu, null);
            Assert.False(storeMenuArchive.Visible);
        }

        [Fact]
        public void ContextMenuButtonsResolveTheirTargetWhenClicked()
        {
            var events = addin.Module.GetContainer().Components.OfType<ADXOutlookAppEvents>().Single();
            // The test factory records the name of each launched dialog and answers No to the
            // include-subfolders question; it is set into the coordinator through reflection.
            var dialogs = new TestDialogFactory { Coordinator = addin.Module.ArchivingCoordinator, IncludeSubfolders = IncludeSubfoldersResult.No };
            typeof(ArchivingCoordinator).GetProperty("DialogFactory").SetValue(addin.Module.ArchivingCoordinator, dialogs);
            // No target is left from a menu shown before: the click resolves it from its store.
            events.RaiseContextMenuDisplay(ADXOlContextMenu.FolderContextMenu, null);

            addin.Control<ADXRibbonButton>("archiveStoreToRibbonContextButton").RaiseOnClick(inbox.Store);

            Assert.Equal(new[] { "ArchiveTo Folder" }, dialogs.Launched);
            Assert.Equal(inbox.Store.GetRootFolder().EntryID, addin.Control<ArchivingFolder>("folderContextMenuTarget").EntryID);

            // The store's Archive Folder button, and the item menu's Archive To with the explorer's selection.
            events.RaiseContextMenuDisplay(ADXOlContextMenu.FolderContextMenu, null);
            addin.Control<ADXRibbonButton>("archiveStoreRibbonContextButton").RaiseOnClick(inbox.Store);
            // Polled, because that dialog may be launched after the click has returned.
            Assert.True(LocalSettings.WaitFor(() => dialogs.Launched.Contains("IncludeSubfolders")));
            Assert.Equal(inbox.Store.GetRootFolder().EntryID, addin.Control<ArchivingFolder>("folderContextMenuTarget").EntryID);

            Select("IPM.Note");
            events.RaiseContextMenuDisplay(ADXOlContextMenu.ItemContextMenu, null);
            // The explorer's selection is passed as the click's context, as the item context menu
            // would pass it.
            addin.Control<ADXRibbonButton>("archiveToItemRibbonContextButton").RaiseOnClick(explorer.Selection);
            Assert.Equal("ArchiveTo Items", dialogs.Launched.Last());
        }
    }
}
