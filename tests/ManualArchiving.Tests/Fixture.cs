using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WcfClient;
using Microsoft.Office.Interop.Outlook;
using Tests.Shared;

namespace ManualArchiving.Tests
{
    /// <summary>
    /// One test's world: a mailbox folder the test writes (opened as the stand-in Outlook), the stand-in archive
    /// server on a free loopback port with a data folder of its own (licensed by the test's own call), and the
    /// manual coordinator as the add-in builds it (017's client factories, the test's dialogs), pointed at the
    /// server through its server address setting.
    /// </summary>
    public sealed class Fixture : IDisposable
    {
        public const string StoreName = "Mailbox - Alice";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ManualArchivingTests-" + Guid.NewGuid().ToString("N"));
        public readonly ServiceHost Host;
        public readonly Application Outlook;
        public readonly TestDialogFactory Dialogs = new TestDialogFactory { FormsUsername = "alice", FormsPassword = "secret" };
        public readonly ArchivingCoordinator Coordinator;

        /// <param name="serverSettings">Name=Value lines added to the server's handshake settings (server.txt).</param>
        public Fixture(params string[] serverSettings)
        {
            Directory.CreateDirectory(Path.Combine(Root, "mailbox", StoreName));
            Directory.CreateDirectory(Path.Combine(Root, "server"));
            File.WriteAllText(Path.Combine(Root, "server", "mailboxes.txt"),
                "mbx-alice\talice\tsecret\tAlice\talice@example.org\tmbx-bob\nmbx-bob\tbob\tbobsecret\tBob\tbob@example.org\n");
            File.WriteAllLines(Path.Combine(Root, "server", "server.txt"),
                new[] { "HashEvaluationOnAttributes=127", "BytesThresholdForChunking=1048576" }.Concat(serverSettings));
            Host = ArchiveServerRig.Start(Path.Combine(Root, "server"), true);
            Outlook = new Application(Path.Combine(Root, "mailbox"));
            Coordinator = new ArchivingCoordinator(Outlook, AssemblyMetadata.Load(Assembly.GetExecutingAssembly()),
                Dialogs, new WcfClientFactory(), new WcfClientFactoryCheckVersion());
            var settings = Coordinator.ArchiveSettings;
            settings.PointAt(Host);
            // What other tests may have saved for this user is set back as a new installation has it.
            settings.AllowFormsAuthentication = true;
            settings.FormsUsername = "";
            settings.FormsPassword = new System.Security.SecureString();
            settings.LocalDeletionPolicyEmails = new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteNever };
            settings.LocalDeletionPolicyCalendar = new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteNever };
        }

        /// <summary>Writes a message (content: its remaining headers and body) into a folder of the mailbox; returns its file.</summary>
        public string WriteMessage(string folder, string subject, string to = "alice@example.org",
            string content = null)
        {
            var folderPath = Path.Combine(new[] { Root, "mailbox", StoreName }.Concat(folder.Split('/')).ToArray());
            Directory.CreateDirectory(folderPath);
            var path = Path.Combine(folderPath, subject.Replace(' ', '_') + ".eml");
            File.WriteAllText(path, "From: carol@example.org\r\nTo: " + to + "\r\nSubject: " + subject +
                "\r\nDate: Mon, 07 Dec 2026 10:00:00 +0000\r\n" +
                (content ?? "Content-Type: text/plain; charset=utf-8\r\n\r\nBody of " + subject) + "\r\n");
            return path;
        }

        /// <summary>A folder of the stand-in Outlook by its path below the store, e.g. "Projects/2026".</summary>
        public MAPIFolder Folder(string path)
        {
            var folder = Outlook.Session.Folders[StoreName];
            foreach (var name in path.Split('/'))
                folder = folder.Folders[name];
            return folder;
        }

        /// <summary>The archiving entries of the explorer's selection after the user selected these items of a folder.</summary>
        public System.Collections.Generic.IList<ArchivingEntry> Select(string folder, params int[] items)
        {
            var explorer = Outlook.ActiveExplorer();
            explorer.CurrentFolder = Folder(folder);
            foreach (var index in items)
                explorer.AddToSelection(explorer.CurrentFolder.Items[index]);
            return FactoryOutlookArchivingEntry.CreateFrom(explorer.Selection).Cast<ArchivingEntry>().ToList();
        }

        /// <summary>Waits until the operation the coordinator started has ended; returns its progress dialog.</summary>
        public TestProgressDialog Wait()
        {
            var progress = Dialogs.Progress;
            if (progress == null)
                return null;
            if (!progress.Done.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The archiving operation did not end.");
            for (int i = 0; i < 100 && Coordinator.ArchivingOperations.Any(); i++)
                System.Threading.Thread.Sleep(100);
            return progress;
        }

        /// <summary>What the server holds for a mailbox, as "folder path / subject" (its log, messages.txt).</summary>
        public string[] Archived(string mailboxId = "mbx-alice")
        {
            var log = Path.Combine(Root, "server", "messages.txt");
            return File.Exists(log) ? File.ReadAllLines(log).Select(line => line.Split('\t'))
                .Where(f => f[0] == "N" && f[1] == mailboxId).Select(f => f[4] + " / " + f[5]).ToArray() : new string[0];
        }

        /// <summary>The message the server stored, as text.</summary>
        public string Stored(string mailboxId, int msgId)
        {
            return File.ReadAllText(Path.Combine(Root, "server", mailboxId, "messages", msgId + ".eml"));
        }

        /// <summary>Whether the add-in stamped the mailbox item as archived (its user property, kept with the .eml).</summary>
        public static bool IsStamped(string emlPath)
        {
            return File.ReadAllText(emlPath).Contains("LANDETRO Archived|True");
        }

        public void Dispose()
        {
            Coordinator.Dispose();
            try { Host.Close(); } catch (CommunicationException) { Host.Abort(); }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
