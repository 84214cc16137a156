// Stand-in for the archive server's storage (part of stubs/ArchiveServer, see Program.cs). The data folder holds:
//   mailboxes.txt   one mailbox a line, tab separated: MailboxID, UserName, Password, DisplayName, MailboxEmail and
//                   optionally the MailboxIDs (comma separated) of other mailboxes that user may archive to
//   server.txt      Name=Value lines setting the InitialisationData members of the handshake (HashEvaluationOnAttributes,
//                   63 unless set, BytesThresholdForChunking, MessageSizeLimit, SearchMode, ...) and ManualArchivingEnabled=false
//   assistant.xml   ArchiveAssistant_ImportSettings (DataContract XML) of every user, <MailboxID>/assistant.xml of one user
//   files.xml       FileArchiveAssistant_Settings (DataContract XML) for the file-sync agent
// and what the server writes itself:
//   database.txt    the Guid of the one archive database
//   messages.txt    the archive's log, one event a line, its line number being its timestamp:
//                   N|D, MailboxID, MsgId, Hash, FolderPath, FileName (the Subject), archive date (UTC)
//   <MailboxID>/messages/<MsgId>.eml   the messages held; <MailboxID>/folders.txt its folder paths ('|' separated);
//   <MailboxID>/status.xml the user's status (SaveUserStatus); <MailboxID>/synccount.txt; chunks/<sequence>/<part>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using BradaTro.Web.Services.Base;
using MimeKit;

namespace ArchiveServer
{
    public class ArchivedMessage
    {
        public long TimeStamp;
        public long DeletedTimeStamp;
        public string MailboxID;
        public int MsgId;
        public string Hash;
        public string Folder;
        public string FileName;
        public DateTime ArchiveDate;
    }

    public class MailboxAccount
    {
        public Mailbox Mailbox;
        public string Password;
        public string[] OtherMailboxes;
    }

    public class ArchiveData
    {
        private readonly string folder;
        private readonly List<ArchivedMessage> messages = new List<ArchivedMessage>();
        public Guid DatabaseId { get; private set; }

        public ArchiveData(string folder)
        {
            this.folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(this.folder);
            var databaseFile = Combine("database.txt");
            if (!File.Exists(databaseFile))
                File.WriteAllText(databaseFile, Guid.NewGuid().ToString());
            DatabaseId = new Guid(File.ReadAllText(databaseFile).Trim());
            var log = Combine("messages.txt");
            if (File.Exists(log))
                foreach (var line in File.ReadAllLines(log))
                    Apply(line.Split('\t'), LastTimeStamp + 1);
        }

        public string Combine(params string[] parts)
        {
            return Path.Combine(new[] { folder }.Concat(parts).ToArray());
        }

        public IEnumerable<ArchivedMessage> Messages { get { return messages; } }

        public long LastTimeStamp { get; private set; }

        public List<MailboxAccount> ReadMailboxes()
        {
            var file = Combine("mailboxes.txt");
            if (!File.Exists(file))
                return new List<MailboxAccount>();
            return File.ReadAllLines(file).Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split('\t'))
                .Select(f => new MailboxAccount
                {
                    Mailbox = new Mailbox
                    {
                        MailboxID = f[0], UserName = f[1], DisplayName = f[3], MailboxEmail = f[4],
                        UserHash = BitConverter.ToInt64(Sha1(Encoding.UTF8.GetBytes(f[0])), 0) & long.MaxValue
                    },
                    Password = f[2],
                    OtherMailboxes = f.Length > 5 ? f[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0]
                }).ToList();
        }

        public Dictionary<string, string> ReadServerSettings()
        {
            var file = Combine("server.txt");
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "HashEvaluationOnAttributes", "63" } };
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file).Where(l => l.Contains("=")))
                    settings[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            return settings;
        }

        public T ReadXml<T>(params string[] path) where T : class
        {
            var file = Combine(path);
            if (!File.Exists(file))
                return null;
            using (var stream = File.OpenRead(file))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }

        public void WriteXml<T>(T value, params string[] path)
        {
            var file = Combine(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
                new DataContractSerializer(typeof(T)).WriteObject(stream, value);
        }

        public List<string> ReadFolders(string mailboxId)
        {
            var file = Combine(mailboxId, "folders.txt");
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        public void WriteFolders(string mailboxId, IEnumerable<string> folders)
        {
            Directory.CreateDirectory(Combine(mailboxId));
            File.WriteAllLines(Combine(mailboxId, "folders.txt"), folders);
        }

        /// <summary>
        /// Whether the mailbox's folder holds the message (a file in another folder is another item).
        /// </summary>
        public bool Holds(string mailboxId, string folderPath, string hash)
        {
            return messages.Any(m => m.DeletedTimeStamp == 0 && m.MailboxID == mailboxId && m.Folder == folderPath && m.Hash == hash);
        }

        /// <summary>
        /// Keeps the message under a new MsgId in the mailbox's folder, logs it and adds its folder to the mailbox.
        /// </summary>
        public void Store(string mailboxId, string hash, string folderPath, byte[] data)
        {
            var message = new ArchivedMessage
            {
                MailboxID = mailboxId, MsgId = messages.Count + 1, Hash = hash, Folder = folderPath,
                FileName = Read(data).Subject ?? string.Empty, ArchiveDate = DateTime.UtcNow
            };
            Directory.CreateDirectory(Combine(mailboxId, "messages"));
            File.WriteAllBytes(Combine(mailboxId, "messages", message.MsgId + ".eml"), data);
            AppendLog("N", message);
            var folders = ReadFolders(mailboxId);
            if (message.Folder.Length > 0 && !folders.Contains(message.Folder))
                WriteFolders(mailboxId, folders.Concat(new[] { message.Folder }));
        }

        public void Delete(ArchivedMessage message)
        {
            File.Delete(Combine(message.MailboxID, "messages", message.MsgId + ".eml"));
            AppendLog("D", message);
        }

        private void AppendLog(string kind, ArchivedMessage m)
        {
            var fields = new[] { kind, m.MailboxID, m.MsgId.ToString(), m.Hash, m.Folder, m.FileName,
                m.ArchiveDate.ToString("o", CultureInfo.InvariantCulture) };
            File.AppendAllText(Combine("messages.txt"), string.Join("\t", fields) + Environment.NewLine);
            Apply(fields, LastTimeStamp + 1);
        }

        private void Apply(string[] f, long timeStamp)
        {
            LastTimeStamp = timeStamp;
            if (f[0] == "D")
            {
                messages[int.Parse(f[2]) - 1].DeletedTimeStamp = timeStamp;
                return;
            }
            messages.Add(new ArchivedMessage
            {
                TimeStamp = timeStamp, MailboxID = f[1], MsgId = int.Parse(f[2]), Hash = f[3], Folder = f[4], FileName = f[5],
                ArchiveDate = DateTime.Parse(f[6], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            });
        }

        public static byte[] Sha1(byte[] data)
        {
            using (var sha1 = SHA1.Create())
                return sha1.ComputeHash(data);
        }

        public static MimeMessage Read(byte[] data)
        {
            using (var stream = new MemoryStream(data))
                return MimeMessage.Load(stream);
        }
    }
}
