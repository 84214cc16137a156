/*
 * Checks the Outlook filters that the archive assistants build. The tests write mails into a
 * TestMailbox and mark some of them with archive properties through UpdateFlags. They then collect
 * the subjects that the folder's Items.FindAll returns for GenerateFilter. The one-time assistant
 * is expected to keep mails inside its import date range that were not archived since the
 * assistant's start date; the re-import is expected to keep only archived mails and appointments.
 */
using System;
using System.Collections.Generic;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.Core.Properties;
using BradaTro.Web.Services.Base;
using Xunit;

namespace AddinCore.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Stamps the item at a 1-based position in the folder, opening a new session for each
        /// call.
        /// </summary>
        private static void Stamp(TestMailbox mailbox, string folder, int index, string property, DateTime value)
        {
            UpdateFlags.SetDateTimeUserProperty(property, value, mailbox.Folder(mailbox.OpenSession(), folder).Items[index]);
        }

        [Fact]
        public void ArchiveAssistantSelectsMailsInTheDateRangeNotArchivedSinceItStarted()
        {
            using (var mailbox = new TestMailbox())
            {
                var june = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);
                mailbox.Write("Inbox", "a", "in range", june);
                mailbox.Write("Inbox", "b", "too old", june.AddYears(-1));
                mailbox.Write("Inbox", "c", "appointment", june, "IPM.Appointment");
                mailbox.Write("Inbox", "d", "archived before start", june);
                mailbox.Write("Inbox", "e", "archived since start", june);
                Settings.Default.ArchiveAssistantStartDate = DateTime.Now.AddDays(-1);
                // Items 4 and 5 are d and e. Item d was archived two days ago, before the start
                // date of yesterday, and stays selectable; item e was archived now, after that
                // date, and is left out.
                Stamp(mailbox, "Inbox", 4, LANDETROPropertyNames.LANDETROArchivedOn, DateTime.Now.AddDays(-2));
                Stamp(mailbox, "Inbox", 5, LANDETROPropertyNames.LANDETROArchivedOn, DateTime.Now);

                var server = new TestServer();
                server.ImportSettings.ArchivingMode = ArchiveAssistant_ArchivingMode.EmailsOnly;
                server.ImportSettings.EmailSettings = new ArchiveAssistant_EmailImportSettings { MinEmailDate = new DateTime(2020, 1, 1), MaxEmailDate = new DateTime(2020, 12, 31) };
                var assistant = ArchiveAssistantOneTime.CreateInstance(server.CreateCoordinator(mailbox), ArchiveAssistantManager.GetInstance());

                var found = new List<string>();
                mailbox.Folder(mailbox.OpenSession(), "Inbox").Items.FindAll(assistant.GenerateFilter(), mail => found.Add(mail.Subject));
                // Item b falls outside the 2020 range, and item c is an appointment, which
                // EmailsOnly mode leaves out.
                Assert.Equal(new[] { "in range", "archived before start" }, found);
            }
        }

        [Fact]
        public void ReImportSelectsArchivedMailsAndAppointments()
        {
            using (var mailbox = new TestMailbox())
            {
                var june = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Utc);
                mailbox.Write("Inbox", "a", "archived mail", june);
                mailbox.Write("Inbox", "b", "archived appointment", june, "IPM.Appointment");
                mailbox.Write("Inbox", "c", "archived contact", june, "IPM.Contact");
                mailbox.Write("Inbox", "d", "not archived", june);
                for (int i = 1; i <= 3; i++)
                    UpdateFlags.SetArchivedUserProperty(LANDETROPropertyNames.LANDETROArchived, true, mailbox.Folder(mailbox.OpenSession(), "Inbox").Items[i]);

                var server = new TestServer();
                server.ImportSettings.EmailSettings = new ArchiveAssistant_EmailImportSettings();
                var reImport = ArchiveAssistantReImport.CreateInstance(server.CreateCoordinator(mailbox), ArchiveAssistantManager.GetInstance());

                var found = new List<string>();
                mailbox.Folder(mailbox.OpenSession(), "Inbox").Items.FindAll(reImport.GenerateFilter(), mail => found.Add(mail.Subject));
                // The contact is left out even though it is flagged as archived, and item d is
                // left out because it is not flagged.
                Assert.Equal(new[] { "archived mail", "archived appointment" }, found);
            }
        }
    }
}
