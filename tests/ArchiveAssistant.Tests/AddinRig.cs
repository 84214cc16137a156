using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WcfClient;
using BradaTro.Web.Services.Base;
using Microsoft.Office.Interop.Outlook;
using Tests.Shared;

namespace ArchiveAssistant.Tests
{
    /// <summary>
    /// What the background jobs run on, once per test process (the add-in keeps its archive assistant manager, status
    /// coordinator and housekeeping as process-wide singletons): the stand-in archive server on a free port of
    /// 127.0.0.1 with its data folder, a stand-in mailbox of one store, and the archive assistant's coordinator built
    /// as the add-in builds it, with the 017 client factories, pointed at the server by its settings.
    /// </summary>
    public sealed class AddinRig : IDisposable
    {
        public const string StoreName = "Mailbox - Alice";
        public const string MailboxId = "mbx-1";
        private readonly string root = Path.Combine(Path.GetTempPath(), "ArchiveAssistantTests-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceHost server;

        public AddinRig()
        {
            // No delayed start, short pause and retry intervals (application settings, which Mono reads from the host
            // program's configuration rather than the test's).
            BradaTro.Outlook.Addon.Core.Properties.Settings.Default["ArchiveAssistantDelayStart"] = TimeSpan.Zero;
            BradaTro.Outlook.Addon.Core.Properties.Settings.Default["ArchiveAssistantPauseInterval"] = TimeSpan.FromSeconds(2);
            BradaTro.Outlook.Addon.Core.Properties.Settings.Default["ArchiveAssistantRetryableDelayInitial"] = TimeSpan.FromSeconds(1);
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, "mailboxes.txt"), MailboxId + "\talice\tsecret\tAlice\talice@example.test\n");
            WriteServerSettings(104857600);
            WriteAssistantSettings(new ArchiveAssistant_ImportSettings { Name = "none" });
            server = ArchiveServerRig.Start(DataFolder, true);
            Service = (ArchiveServer.ArchiveService)server.SingletonInstance;
            var formsPassword = new SecureString();
            formsPassword.SetString("secret");
            Coordinator = new ArchivingCoordinator(new Application(MailboxRoot), AssemblyMetadata.Load(Assembly.GetExecutingAssembly()),
                null, new WcfClientFactoryArchiveAssistant(), new WcfClientFactoryCheckVersion(), true, false);
            Coordinator.ArchiveSettings.PointAt(server);
            Coordinator.ArchiveSettings.FormsUsername = "alice";
            Coordinator.ArchiveSettings.FormsPassword = formsPassword;
            Manager = ArchiveAssistantManager.CreateInstance(Coordinator);
            Coordinator.ClientProxyArchiveAssistant.Initialize(null);
        }

        public string DataFolder => Path.Combine(root, "server");
        public string MailboxRoot => Path.Combine(root, "mailbox");
        public ArchiveServer.ArchiveService Service { get; }
        public ArchivingCoordinator Coordinator { get; }
        public ArchiveAssistantManager Manager { get; }

        public void WriteServerSettings(long messageSizeLimit)
        {
            File.WriteAllText(Path.Combine(DataFolder, "server.txt"),
                "HashEvaluationOnAttributes=63\nBytesThresholdForChunking=1048576\nMessageSizeLimit=" + messageSizeLimit + "\n");
        }

        public void WriteAssistantSettings(ArchiveAssistant_ImportSettings settings)
        {
            if (File.Exists(Path.Combine(DataFolder, MailboxId, "assistant.xml")))
                File.Delete(Path.Combine(DataFolder, MailboxId, "assistant.xml"));
            using (var stream = File.Create(Path.Combine(DataFolder, "assistant.xml")))
                new DataContractSerializer(typeof(ArchiveAssistant_ImportSettings)).WriteObject(stream, settings);
        }

        /// <summary>
        /// The assistant settings the server holds for the user now.
        /// </summary>
        public ArchiveAssistant_ImportSettings ServerSettings()
        {
            var own = Path.Combine(DataFolder, MailboxId, "assistant.xml");
            using (var stream = File.OpenRead(File.Exists(own) ? own : Path.Combine(DataFolder, "assistant.xml")))
                return (ArchiveAssistant_ImportSettings)new DataContractSerializer(typeof(ArchiveAssistant_ImportSettings)).ReadObject(stream);
        }

        /// <summary>
        /// The server's new settings, and the add-in's next handshake, which sees them and restarts the assistant.
        /// </summary>
        public void Apply(ArchiveAssistant_ImportSettings settings)
        {
            WriteAssistantSettings(settings);
            Coordinator.ClientProxyArchiveAssistant.Initialize(true, null);
        }

        /// <summary>
        /// A run over every folder, for mail received in the last 30 days, within a schedule window open all day.
        /// </summary>
        public static ArchiveAssistant_ImportSettings OneTimeSettings(string name) => new ArchiveAssistant_ImportSettings
        {
            Name = name,
            ArchivalType = ArchiveAssistant_ArchivalType.OneTime,
            ArchivingMode = ArchiveAssistant_ArchivingMode.EmailsOnly,
            DeletePolicy = new ArchiveAssistant_DeletionPolicy { ArchiveAssistant_Policy = ArchiveAssistant_DeletionPolicyType.DeleteNever },
            DeletePolicyForCalendarItems = new ArchiveAssistant_DeletionPolicy(),
            EmailSettings = new ArchiveAssistant_EmailImportSettings
            {
                MinEmailDate = DateTime.Now.AddDays(-30), MaxEmailDate = DateTime.Now.AddDays(1),
                MaxEmailSize = 10, SizeType = ArchiveAssistant_SizeType.MBytes
            },
            Schedule = new ArchiveAssistant_ScheduleSettings
            {
                Days = (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek)), StartDate = DateTime.Today, EndDate = DateTime.Today.AddSeconds(86399),
                Interval = 1, IntervalType = ArchiveAssistant_IntervalType.Minutes
            }
        };

        /// <summary>
        /// Once what the previous test started has finished (its last status reports too), empties the mailbox.
        /// </summary>
        public void ClearMailbox()
        {
            LocalSettings.WaitFor(() => !Coordinator.BackgroundArchivingOperations.Any() && Manager.CurrentState != ProcessState.Started, 30);
            Thread.Sleep(1000);
            if (Directory.Exists(MailboxRoot))
                Directory.Delete(MailboxRoot, true);
            foreach (var folder in new[] { "Inbox", "Deleted Items", "Drafts", "Sent Items" })
                Directory.CreateDirectory(Path.Combine(MailboxRoot, StoreName, folder));
        }

        /// <summary>
        /// Writes a message (an appointment when calendarStart is given); archivedOn/deleteOn stamp it as the add-in does.
        /// </summary>
        public string WriteMessage(string folder, string subject, DateTime received, string messageClass = "IPM.Note",
            DateTime? archivedOn = null, DateTime? deleteOn = null, int bodySize = 0, DateTime? calendarStart = null, string store = StoreName)
        {
            var folderPath = Path.Combine(MailboxRoot, store, folder);
            Directory.CreateDirectory(folderPath);
            Func<DateTime, string> utc = d => d.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            var path = Path.Combine(folderPath, subject + ".eml");
            File.WriteAllText(path,
                "From: Bob <bob@example.test>\r\nTo: Alice <alice@example.test>\r\nSubject: " + subject + "\r\n" +
                "Date: " + received.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture) + "\r\n" +
                "X-Mapi-MessageClass: " + messageClass + "\r\n" +
                (archivedOn == null ? "" : "X-Mapi-UserProperty: olYesNo|LANDETRO Archived|True\r\nX-Mapi-UserProperty: olDateTime|LANDETRO Archived On|" + utc(archivedOn.Value) + "\r\n") +
                (deleteOn == null ? "" : "X-Mapi-UserProperty: olDateTime|LANDETRO Delete On|" + utc(deleteOn.Value) + "\r\n") +
                (calendarStart == null ? "Content-Type: text/plain; charset=utf-8\r\n\r\n" + subject + new string('x', bodySize) + "\r\n"
                : "Content-Type: text/calendar; charset=utf-8; method=PUBLISH\r\n\r\nBEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\n" +
                  "UID:" + subject + "\r\nDTSTART:" + calendarStart.Value.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nSUMMARY:" + subject +
                  "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n"));
            return path;
        }

        /// <summary>
        /// A second store, of a kind the add-in does not know (another provider's), with a message in its Inbox.
        /// </summary>
        public string WriteUnknownStoreMessage(string subject, DateTime received, DateTime? archivedOn = null)
        {
            var message = WriteMessage("Inbox", subject, received, archivedOn: archivedOn, store: "Personal Archive");
            File.WriteAllText(Path.Combine(MailboxRoot, "Personal Archive", "StoreKind"), "skUnknown");
            return message;
        }

        /// <summary>
        /// The value of a user property of a message in the mailbox (null when it is absent or empty).
        /// </summary>
        public static string UserProperty(string messagePath, string name)
        {
            var headers = Regex.Replace(File.ReadAllText(messagePath), @"\r?\n(?=[ \t])", "").Split('\n');
            var field = headers.FirstOrDefault(l => l.StartsWith("X-Mapi-UserProperty:") && l.Split('|')[1] == name);
            var value = field?.Split('|')[2].Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Subjects of the messages the server holds for the user, from its log.
        /// </summary>
        public string[] ServerSubjects()
        {
            var log = Path.Combine(DataFolder, "messages.txt");
            return File.Exists(log) ? File.ReadAllLines(log).Select(l => l.Split('\t')).Where(f => f[0] == "N").Select(f => f[5]).ToArray() : new string[0];
        }

        /// <summary>
        /// The status the add-in last reported to the server.
        /// </summary>
        public User.ArchiveStatus? ServerStatus()
        {
            var file = Path.Combine(DataFolder, MailboxId, "status.xml");
            if (!File.Exists(file))
                return null;
            try
            {
                using (var stream = File.OpenRead(file))
                    return ((User)new DataContractSerializer(typeof(User)).ReadObject(stream)).CurrentStatus;
            }
            catch (Exception) { return null; }
        }

        public void Dispose()
        {
            Manager.Stop(1);
            server.Close();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
