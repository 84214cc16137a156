/*
 * Builds the destination tree the user picks from: one root per mailbox, named by its email,
 * holding that mailbox's "Files" folder and everything below it as read from the server.
 * FolderViewModel turns the server's structure into Folder nodes recursively and links each node
 * to its parent, so IsRoot and FullPath are worked out by walking up that chain. Folder raises
 * PropertyChanged for selection and expansion so a bound tree view follows both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// A node of the destination tree: a mailbox at the root, then its "Files" folder and the folders below it.
    /// </summary>
    public interface IFolder
    {
        string FolderID { get; set; }
        string FolderName { get; set; }
        IFolder ParentFolder { get; set; }
        List<IFolder> SubFolders { get; set; }
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        bool IsRoot { get; }
        bool CanBeSelected { get; }
        /// <summary>
        /// Mailbox email and folder names joined by '\', the form SynchronizationFolder.DestinationFolder holds.
        /// </summary>
        string FullPath { get; }
        string FullPathView { get; }
    }

    public class Folder : IFolder, INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FolderID { get; set; }
        public string FolderName { get; set; }
        public IFolder ParentFolder { get; set; }
        public List<IFolder> SubFolders { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// A node is a root exactly when it has no parent. AddMailbox leaves ParentFolder unset
        /// only on the mailbox node, so only mailboxes are roots, and CanBeSelected keeps them from
        /// being picked as a destination.
        /// </summary>
        public bool IsRoot { get { return ParentFolder == null; } }

        public bool CanBeSelected { get { return !IsRoot; } }

        /// <summary>
        /// Built recursively up the parent chain: a folder "Reports" under "Files" in mailbox "box"
        /// gives "box\Files\Reports".
        /// </summary>
        public string FullPath { get { return IsRoot ? FolderName : ParentFolder.FullPath + "\\" + FolderName; } }

        public string FullPathView { get { return IsRoot ? FolderName : new SynchronizationFolder { DestinationFolder = FullPath }.DestinationFolderView; } }

        private void OnPropertyChanged(string name)
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// The mailboxes the destination can be chosen in, starting with the current user's.
    /// </summary>
    public class FolderViewModel
    {
        private const string FilesFolderName = "Files";

        public List<IFolder> Folders { get; private set; }

        public FolderViewModel()
        {
            Folders = new List<IFolder>();
            // Added first, so the current user's mailbox is Folders[0] when the view model is
            // built.
            AddMailbox(AgentManager.FoldersManager.GetCurrentUserMailbox());
        }

        /// <summary>
        /// Adds the mailbox with its "Files" tree as read from the server; false if it is already shown.
        /// </summary>
        public bool AddMailbox(Mailbox mailbox)
        {
            // Emails are compared ignoring case, so "A@x" and "a@x" count as the same mailbox.
            if (Folders.Any(f => string.Equals(f.FolderName, mailbox.MailboxEmail, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            MailboxRootFolder structure = AgentManager.FoldersManager.GetMailboxFolders(mailbox);
            // A null structure, or one without a "Files" child (List.Find then gives null), leaves
            // files null.
            MailboxFolder files = structure == null ? null : structure.SubFolders.Find(f => string.Equals(f.FolderName, FilesFolderName, StringComparison.OrdinalIgnoreCase));
            var root = new Folder { FolderID = mailbox.MailboxID, FolderName = mailbox.MailboxEmail, SubFolders = new List<IFolder>() };
            // In that case a new "Files" node with no FolderID and no children is added instead,
            // so each root added here has exactly one child.
            root.SubFolders.Add(ToFolder(files ?? new MailboxFolder { FolderName = FilesFolderName }, root));
            Folders.Add(root);
            return true;
        }

        public bool RemoveMailbox(Folder folder)
        {
            // Non-root folders are refused before Remove runs. Remove matches by reference, since
            // Folder does not override Equals.
            return folder.IsRoot && Folders.Remove(folder);
        }

        private static Folder ToFolder(MailboxRootFolder source, IFolder parent)
        {
            var folder = new Folder { FolderID = source.FolderID, FolderName = source.FolderName, ParentFolder = parent, SubFolders = new List<IFolder>() };
            foreach (MailboxFolder sub in source.SubFolders)
            {
                folder.SubFolders.Add(ToFolder(sub, folder));
            }
            return folder;
        }
    }
}
