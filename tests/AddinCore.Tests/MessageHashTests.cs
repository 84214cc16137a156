/*
 * Checks that a message's hash stays the same for unchanged content and changes when the subject
 * is edited in the file behind the message; each hash call opens a new session, so the edit is
 * read.
 */
using System;
using System.IO;
using Xunit;

namespace AddinCore.Tests
{
    public class MessageHashTests
    {
        [Fact]
        public void SameMessageGivesSameHashAndChangedSubjectGivesNewHash()
        {
            using (var mailbox = new TestMailbox())
            {
                var path = mailbox.Write("Inbox", "report", "Quarterly report", new DateTime(2020, 6, 1, 10, 0, 0, DateTimeKind.Utc));
                var coordinator = new TestServer().CreateCoordinator(mailbox);
                Func<string> hash = () => coordinator.MessageHashGenerator.Compute(mailbox.Folder(mailbox.OpenSession(), "Inbox").Items[1], null);

                var first = hash();
                Assert.Equal(first, hash());

                // Write returned the file that holds the message, so editing its Subject header
                // changes the stored item.
                File.WriteAllText(path, File.ReadAllText(path).Replace("Subject: Quarterly report", "Subject: Quarterly report (draft)"));
                Assert.NotEqual(first, hash());
            }
        }
    }
}
