/*
 * Builds a mailbox on disk for tests: a temp root holding one store folder, whose subfolders hold
 * .eml files written with a fixed sender, the given date in UTC and a message-class header.
 * OpenSession opens a session over that root through an Application built on it. Folder finds a
 * top folder of the first store by name, Files lists a folder's messages, and Dispose deletes the
 * root.
 */
using System;
using System.IO;
using BradaTro.Outlook.Addon.Core;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace AddinCore.Tests
{
    /// <summary>
    /// A small mailbox written by a test: one store with folders of .eml files, in a temp folder
    /// that is removed afterwards.
    /// </summary>
    public sealed class TestMailbox : IDisposable
    {
        public const string StoreName = "Mailbox - Test User";

        public TestMailbox()
        {
            // A new GUID per instance keeps mailboxes from sharing a folder with each other or
            // with leftovers of earlier runs.
            Root = Path.Combine(Path.GetTempPath(), "addincore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, StoreName));
        }

        public string Root { get; private set; }

        public string Write(string folder, string fileName, string subject, DateTime date,
            string messageClass = "IPM.Note", string to = "bob@example.org", string extraHeaders = "")
        {
            var folderPath = Path.Combine(Root, StoreName, folder);
            Directory.CreateDirectory(folderPath);
            var path = Path.Combine(folderPath, fileName + ".eml");
            // extraHeaders goes straight before Content-Type, so a non-empty value must end with
            // CRLF; the blank line after Content-Type ends the headers.
            File.WriteAllText(path,
                "From: Alice <alice@example.org>\r\n" +
                "To: " + to + "\r\n" +
                "Subject: " + subject + "\r\n" +
                "Date: " + date.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss +0000", System.Globalization.CultureInfo.InvariantCulture) + "\r\n" +
                "X-Mapi-MessageClass: " + messageClass + "\r\n" + extraHeaders +
                "Content-Type: text/plain; charset=utf-8\r\n\r\n" +
                "Body of " + subject + "\r\n");
            return path;
        }

        public RDOSession OpenSession()
        {
            return new Application(Root).CreateRdoSession();
        }

        public RDOFolder Folder(RDOSession session, string name)
        {
            // Redemption collections are indexed from 1, hence Stores[1] and the loop from 1 to
            // Count.
            var folders = session.Stores[1].IPMRootFolder.Folders;
            for (int i = 1; i <= folders.Count; i++)
                if (folders[i].Name == name)
                    return folders[i];
            throw new ArgumentException("No folder " + name);
        }

        public string[] Files(string folder)
        {
            var folderPath = Path.Combine(Root, StoreName, folder);
            // A folder that was never written gives an empty array instead of an exception, and
            // ordinal sorting gives the same order whatever the culture.
            var names = Directory.Exists(folderPath) ? Array.ConvertAll(Directory.GetFiles(folderPath, "*.eml"), Path.GetFileNameWithoutExtension) : new string[0];
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }

        public void Dispose()
        {
            // An IOException while deleting is swallowed, so cleanup cannot fail a test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
