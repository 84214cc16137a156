using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BradaTro.Web.Services.Base;
using BradaTro.Hash;

namespace BradaTro.Outlook.Addon.Core
{
	/// <summary>
	/// A view model for an forest of folders. 
	/// </summary>
	public class FolderForestViewModel
	{
		private readonly ObservableCollection<FolderViewModel> roots = new ObservableCollection<FolderViewModel>();

		/// <summary>
		/// Gets a collection of root folders. This may be an empty collection.
		/// </summary>
		public ObservableCollection<FolderViewModel> Roots {
			get {
				return roots;
			}
		}

		/// <summary>
		/// Gets a list of mailboxes of the archived folders.
		/// </summary>
		public IList<Mailbox> Mailboxes {
			get {
				// Builds a new list on each call, so adding to it does not change Roots; order
				// follows Roots.
				return Roots.Select(rootFolder => rootFolder.Mailbox).ToList();
			}
		}

		/// <summary>
		/// Creates a deep copy of the view model
		/// </summary>
		/// <returns>A copy of the current view model</returns>
		public FolderForestViewModel Clone() {
			FolderForestViewModel clone = new FolderForestViewModel();
			// Each root supplies its own copy through Clone, so how deep the copy goes depends on
			// FolderViewModel.Clone.
			var clonedRoots = Roots.Select(root => root.Clone());
			clone.Roots.AddRange(clonedRoots);
			return clone;
		}

		/// <summary>
		/// Merges the display information of the mailbox of the <paramref name="newRoot"/> with the display information of a previously added mailbox.
		/// </summary>
		/// <param name="newRoot">A display information for a mailbox</param>
		/// <param name="refreshOnly">Indicates whether the passed <paramref name="newRoot">mailbox</paramref> is only to display updated meta data</param>
		/// <returns>The same <paramref name="newRoot">root folder</paramref> or a previously stored root folder if a mailbox was present</returns>
		/// <seealso cref="Mailbox.MailboxRestId"/>
		public FolderViewModel Merge(FolderViewModel newRoot, bool refreshOnly = false) {
			bool alreadyPresent;
			return Merge(newRoot, refreshOnly, out alreadyPresent);
		}

		/// <summary>
		/// Merges the display information of the mailbox of the <paramref name="newRoot"/> with the display information of a previously added mailbox.
		/// </summary>
		/// <param name="newRoot">A display information for a mailbox</param>
		/// <param name="refreshOnly">Indicates whether the passed <paramref name="newRoot">mailbox</paramref> is only to display updated meta data</param>
		/// <param name="alreadyPresent">Whether a mailbox for the passed <paramref name="newRoot">root folder</paramref> was already present</param>
		/// <returns>The same <paramref name="newRoot">root folder</paramref> or a previously stored root folder if the mailbox was present</returns>
		/// <seealso cref="Mailbox.MailboxRestId"/>
		public FolderViewModel Merge(FolderViewModel newRoot, bool refreshOnly, out bool alreadyPresent) {
			// Roots are matched by MailboxGuid, so at most one root per mailbox is kept as long as
			// every addition goes through Merge.
			var existingRoot = roots.FirstOrDefault(root => root.MailboxGuid == newRoot.MailboxGuid);
			if (existingRoot != null) {
				// The existing instance is updated in place and returned, so references already
				// held to it, and bindings, keep working.
				newRoot.CopyTo(existingRoot, false);
				alreadyPresent = true;
				return existingRoot;
			}
			else {
				// A refresh for a mailbox not yet present returns newRoot without adding it, so a
				// refresh never enlarges the forest.
				if (!refreshOnly) {
					Roots.Add(newRoot);
				}
				alreadyPresent = false;
				return newRoot;
			}
		}

		/// <summary>
		/// Removes a mailbox from the forest by the root folder.
		/// </summary>
		/// <param name="removeRoot">The root folder to remove take out</param>
		/// <returns><b>true</b> if a mailboxes was removed and <b>false</b> otherwise</returns>
		/// <seealso cref="Mailbox.MailboxRestId"/>
		public bool Remove(FolderViewModel removeRoot) {
			// Removal uses the collection's equality, not MailboxGuid, so the exact stored
			// instance, such as one returned by Merge, must be passed.
			return Roots.Remove(removeRoot);
		}
	}
}
