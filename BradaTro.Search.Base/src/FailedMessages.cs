/*
 * Keeps, per index folder, an XML file of the message ids that failed to index. Each add or remove
 * loads the whole file, changes the list and rewrites it, all under one static lock that every
 * folder shares, so callers in this process never interleave a read with a write. An id appears at
 * most once in a file, and a missing file reads as an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BradaTro.Search.Base
{
    public class FailedMessage
    {
        public int MessageId { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild the entries from the file.
        /// </summary>
        public FailedMessage()
        {
        }

        public FailedMessage(int messageId)
        {
            MessageId = messageId;
        }
    }

    /// <summary>
    /// The messages that failed to index, kept in FailedMessages.xml in an index's root folder.
    /// </summary>
    public class FailedMessages
    {
        private const string FileName = "FailedMessages.xml";
        private static readonly object sync = new object();
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(FailedMessages));

        public List<FailedMessage> Messages { get; set; } = new List<FailedMessage>();

        public static FailedMessages LoadData(string folder)
        {
            string path = Path.Combine(folder, FileName);
            lock (sync)
            {
                if (!File.Exists(path))
                {
                    // A missing file is not an error: callers get an empty list, and nothing is
                    // written until something is added.
                    return new FailedMessages();
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    return (FailedMessages)serializer.Deserialize(stream);
                }
            }
        }

        public static void AddFailedMessage(string folder, FailedMessage message)
        {
            lock (sync)
            {
                // LoadData takes the same lock again, and Monitor locks are reentrant, so the
                // nested lock on this thread does not block.
                FailedMessages data = LoadData(folder);
                if (!data.Messages.Exists(m => m.MessageId == message.MessageId))
                {
                    data.Messages.Add(message);
                    data.Save(folder);
                }
            }
        }

        public static void RemoveFailedMessage(string folder, FailedMessage message)
        {
            lock (sync)
            {
                FailedMessages data = LoadData(folder);
                // The file is rewritten only when at least one entry matched, so removing an
                // unknown id leaves the file untouched.
                if (data.Messages.RemoveAll(m => m.MessageId == message.MessageId) > 0)
                {
                    data.Save(folder);
                }
            }
        }

        private void Save(string folder)
        {
            using (FileStream stream = File.Create(Path.Combine(folder, FileName)))
            {
                serializer.Serialize(stream, this);
            }
        }
    }
}
