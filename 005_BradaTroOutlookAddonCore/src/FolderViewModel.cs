/*
 * Models one node of a mailbox folder tree for display: the root node stands for a mailbox and
 * child nodes for its folders, each with its mailbox and folder records. PopulateDisplayInfo turns
 * a folder ID prefix into a kind and name, and AddChild keeps each Children list sorted by display
 * name and then folder ID, merging a duplicate into the existing node instead of adding it. CopyTo
 * with fullOverwrite false merges one tree into another by display name, keeping the target's
 * selection and expansion state and removing target folders the source lacks unless they were
 * created locally. The path methods walk up through Parent, so Parent must be set on every
 * non-root node and Mailbox on the root.
 */
namespace BradaTro.Outlook.Addon.Core
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Text;

	using BradaTro.Outlook.Addon.Core.Properties;
	using BradaTro.Web.Services.Base;

	public class FolderViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// The two characters that can follow "/" to form an escape sequence in a friendly path
		/// name.
		/// </summary>
		private static readonly char[] escapedChars = new char[] { '/', '\\' };

		private FolderKind folderKind;
		private string displayName;
		private string displayDetail;
		private bool isSelected;
		private bool isExpanded;

		public bool IsLocallyCreated { get; internal set; }
		public MailboxRootFolder Folder { get; internal set; }
		public Mailbox Mailbox { get; internal set; }
		public bool IsCurrentUser { get; internal set; }

		public FolderKind FolderKind
		{
			get { return this.folderKind; }
			internal set { this.ChangePropertyNotify(ref this.folderKind, value, () => this.FolderKind, this.PropertyChanged); }
		}

		public string DisplayName
		{
			get { return this.displayName; }
			internal set { this.ChangePropertyNotify(ref this.displayName, value, () => this.DisplayName, this.PropertyChanged); }
		}

		public string DisplayDetail
		{
			get { return this.displayDetail; }
			internal set { this.ChangePropertyNotify(ref this.displayDetail, value, () => this.DisplayDetail, this.PropertyChanged); }
		}

		public string MailboxGuid
		{
			get { return this.Mailbox.MailboxID; }
		}

		public bool IsRoot
		{
			get { return this.Parent == null; }
		}

		/// <summary>
		/// Only top-level nodes of mailboxes other than the current user's can be removed.
		/// </summary>
		public bool IsRemovable
		{
			get { return this.IsRoot && !this.IsCurrentUser; }
		}

		public bool IsSelected
		{
			get { return this.isSelected; }
			set { this.ChangePropertyNotify(ref this.isSelected, value, () => this.IsSelected, this.PropertyChanged); }
		}

		public bool IsExpanded
		{
			get
			{
				return this.isExpanded;
			}

			set
			{
				this.ChangePropertyNotify(ref this.isExpanded, value, () => this.IsExpanded, this.PropertyChanged);
				// Expanding a node also expands each ancestor, so a deep node becomes visible;
				// collapsing does not spread upward.
				if (this.isExpanded && this.Parent != null)
					this.Parent.IsExpanded = true;
			}
		}

		public FolderViewModel Parent { get; internal set; }
		public ObservableCollection<FolderViewModel> Children { get; internal set; }

		public FolderViewModel Clone()
		{
			var clone = new FolderViewModel();
			this.CopyTo(clone);
			return clone;
		}

		public void CopyTo(FolderViewModel target, bool fullOverwrite = true)
		{
			target.Folder = this.Folder;
			target.Mailbox = this.Mailbox;
			target.IsCurrentUser = this.IsCurrentUser;
			target.FolderKind = this.FolderKind;
			target.DisplayName = this.DisplayName;
			target.DisplayDetail = this.DisplayDetail;
			target.IsLocallyCreated = this.IsLocallyCreated;

			if (fullOverwrite)
			{
				target.IsSelected = this.IsSelected;
				target.IsExpanded = this.IsExpanded;
			}

			this.CopyChildrenTo(target, fullOverwrite);
		}

		/// <summary>
		/// With fullOverwrite, the target's children are replaced by deep clones, each re-parented
		/// to the target before it is inserted in sorted order.
		/// </summary>
		private void CopyChildrenTo(FolderViewModel target, bool fullOverwrite = true)
		{
			if (fullOverwrite)
			{
				if (this.Children != null)
				{
					target.Children = new ObservableCollection<FolderViewModel>();
					foreach (var sourceChild in this.Children)
					{
						var cloneChild = sourceChild.Clone();
						cloneChild.Parent = target;
						target.AddChild(cloneChild);
					}
				}
				else
				{
					target.Children = null;
				}
			}
			else
			{
				// Merge mode: a source child is matched to a target child by an exact DisplayName
				// match and merged recursively, or cloned in when no match exists.
				if (this.Children != null)
				{
					if (target.Children == null)
						target.Children = new ObservableCollection<FolderViewModel>();

					foreach (var sourceChild in this.Children)
					{
						var sc = target.Children;
						var targetChild = sc.FirstOrDefault(child
							=> child.DisplayName.Equals(sourceChild.DisplayName));
						if (targetChild != null)
						{
							sourceChild.CopyTo(targetChild, fullOverwrite);
						}
						else
						{
							var cloneChild = sourceChild.Clone();
							cloneChild.Parent = target;
							target.AddChild(cloneChild);
						}
					}

					// Second pass: target children with no same-named source child are collected
					// first and removed afterwards, so the collection is not changed while it is
					// being enumerated. Locally created folders are kept.
					var outlookChildren = new List<FolderViewModel>();
					foreach (var outlookChild in target.Children)
					{
						var si = this.Children;
						var webChild = si.FirstOrDefault(child
							=> child.DisplayName.Equals(outlookChild.DisplayName));
						if (webChild == null)
							outlookChildren.Add(outlookChild);
					}
					if (outlookChildren != null && outlookChildren.Count > 0)
						outlookChildren.ForEach(folder =>
							{
								if (!folder.IsLocallyCreated)
									target.Children.Remove(folder);
							});
				}
			}
		}

		/// <summary>
		/// Display names sort by current culture ignoring case; FolderIDComparer breaks ties
		/// ordinally.
		/// </summary>
		public static readonly StringComparer FolderDisplayNameComparer = StringComparer.CurrentCultureIgnoreCase;
		public static readonly StringComparer FolderIDComparer = StringComparer.Ordinal;

		/// <summary>
		/// Needs Mailbox on a root node and Folder on any other. A folder ID whose second character
		/// is "_" selects a kind by its first letter: "I_x" gives Inbox, with the localized name
		/// and the fixed detail "Inbox". "C" keeps the folder's own name, and any other ID becomes
		/// a plain Folder.
		/// </summary>
		public void PopulateDisplayInfo()
		{
			var m = this.Mailbox;
			var f = this.Folder;

			if (this.IsRoot)
			{
				this.FolderKind = FolderKind.Root;
				this.DisplayName = m.DisplayName;
				this.DisplayDetail = m.MailboxEmail;
			}
			else
			{
				if (f.FolderID != null && f.FolderID.Length >= 2 && f.FolderID[1] == '_')
				{
					switch (f.FolderID[0])
					{
						case 'I':
							this.FolderKind = FolderKind.Inbox;
							this.DisplayName = FolderResources.FolderName_Inbox;
							this.DisplayDetail = "Inbox";
							return;

						case 'S':
							this.FolderKind = FolderKind.SentItems;
							this.DisplayName = FolderResources.FolderName_SentItems;
							this.DisplayDetail = "Sent Items";
							return;

						case 'D':
							this.FolderKind = FolderKind.DeletedItems;
							this.DisplayName = FolderResources.FolderName_DeletedItems;
							this.DisplayDetail = "Deleted Items";
							return;

						case 'C':
							this.FolderKind = FolderKind.CalendarItems;
							this.DisplayName = f.FolderName;
							this.DisplayDetail = f.FolderName;
							return;
					}
				}

				this.FolderKind = FolderKind.Folder;
				this.DisplayName = f.FolderName;
				this.DisplayDetail = f.FolderName;
			}
		}

		#region Mailbox pane specific methods

		public FolderViewModel CreateChild(string folderDisplayName, bool isLocallyCreated)
		{
			// Only direct children of the root get a formal ID; deeper folders get "".
			string formalFolderPathID = "";
			if (this.IsRoot)
			{
				formalFolderPathID = GetFormalFolderPathID(folderDisplayName, this.MailboxGuid);
			}

			var result = new FolderViewModel
			{
				Folder = new MailboxRootFolder
				{
					FolderID = formalFolderPathID,
					FolderName = folderDisplayName
				},

				Mailbox = this.Mailbox,
				IsCurrentUser = this.IsCurrentUser,
				Parent = this, // CRITICAL! don't leave null
				Children = new ObservableCollection<FolderViewModel>(),
				IsLocallyCreated = isLocallyCreated
			};

			// Runs after Parent is set, since IsRoot reads Parent; a null Parent would send this
			// down the root branch.
			result.PopulateDisplayInfo();

			// May return an existing child instead of the new one when AddChild merged a
			// duplicate.
			result = this.AddChild(result);
			return result;
		}

		/// <summary>
		/// Children must not be null. It inserts before the first child that sorts after the new
		/// one: adding "Beta" to [Alpha, Gamma] gives c &gt; 0 against Alpha, then c &lt; 0 against
		/// Gamma, so it goes in at index 1. Equal names are told apart by FolderID only when both
		/// IDs are non-empty. Otherwise they count as the same folder, the new node is merged in
		/// without touching selection or expansion, and the existing node is returned.
		/// </summary>
		public FolderViewModel AddChild(FolderViewModel newChild)
		{
			var children = this.Children;
			for (int targetIndex = 0; targetIndex < children.Count; targetIndex++)
			{
				var child = children[targetIndex];
				int c = FolderViewModel.FolderDisplayNameComparer.Compare(newChild.DisplayName, child.DisplayName);
				if (c == 0 && newChild.Folder != null && child.Folder != null
						&& !string.IsNullOrEmpty(newChild.Folder.FolderID) && !string.IsNullOrEmpty(child.Folder.FolderID))
				{
					c = FolderViewModel.FolderIDComparer.Compare(newChild.Folder.FolderID, child.Folder.FolderID);
				}

				if (c < 0)
				{
					children.Insert(targetIndex, newChild);
					return newChild;
				}

				if (c == 0)
				{
					newChild.CopyTo(child, fullOverwrite: false);
					return child;
				}
			}

			this.Children.Add(newChild);
			return newChild;
		}

		/// <summary>
		/// Returns "" when the resolver knows no default-folder prefix for the name, and otherwise
		/// the prefix followed by the mailbox GUID.
		/// </summary>
		public static string GetFormalFolderPathID(string folderDisplayName, string mailboxGuid)
		{
			string prefix = FolderPathResolver.GetDefaultFolderPrefix(folderDisplayName);
			if (prefix == null)
				return "";

			return prefix + mailboxGuid;
		}

		/// <summary>
		/// Null for the root. The path of a top-level folder has no mailbox segment, and each
		/// deeper level is joined onto its parent's path by recursion.
		/// </summary>
		public string GetFormalFolderPath()
		{
			if (this.IsRoot)
				return null;

			string folderPath = FolderPathResolver.EscapeFolderPathName(this.Folder.FolderName);
			string folderPathID = this.Folder.FolderID;

			string combinedPath = FolderPathResolver.CombineFolderPath(folderPath, folderPathID);

			if (this.Parent.IsRoot)
				return combinedPath;

			var parentPath = this.Parent.GetFormalFolderPath();
			combinedPath = FolderPathResolver.ConcatFolderPaths(parentPath, combinedPath);
			return combinedPath;
		}

		/// <summary>
		/// The path starts with the escaped mailbox e-mail at the root and appends "\" plus each
		/// escaped name; a folder "x/y" under "a@b" gives "a@b\x//y".
		/// </summary>
		public string GetFriendlyFolderPath()
		{
			if (this.IsRoot)
				return EscapeFriendlyFolderPathName(this.Mailbox.MailboxEmail);

			string escapedFolderName = EscapeFriendlyFolderPathName(this.DisplayName);

			var parentPath = this.Parent.GetFriendlyFolderPath();
			var folderPath = $@"{parentPath}\{escapedFolderName}";
			return folderPath;
		}

		/// <summary>
		///		Escape the slash ("/") and backslash ("\") characters in the specified folder path name
		///		into double-slashes ("//") and slash-and-backslash ("/\") character sequences.
		///		This ensures that each folder name in the path remains recognized by the UI.
		/// </summary>
		public static string EscapeFriendlyFolderPathName(string folderPathName)
		{
			// Doubling "/" first keeps the "/" added for "\" from being doubled again: "a\b"
			// becomes "a/\b", where the reverse order would give "a//\b".
			if (folderPathName == null) throw new ArgumentNullException(nameof(folderPathName));
			// NOTE: order is important!
			string result = folderPathName
				.Replace(@"/", @"//")
				.Replace(@"\", @"/\");
			return result;
		}

		/// <summary>
		///		Unescape the double-slashes ("//") and slash-and-backslash ("/\") character sequences into
		///		single slash ("/") and backslashes ("\") characters in the specified folder path name.
		/// </summary>
		public static string UnescapeFriendlyFolderPathName(string folderPathName)
		{
			// A null argument throws NullReferenceException here. For example, "x//y/\z" becomes
			// "x/y\z", and a lone "/" or "\" is copied through unchanged.
			var sb = new StringBuilder();
			for (int i = 0; i < folderPathName.Length; i++)
			{
				// NOTE: order is important!
				if (i < (folderPathName.Length - 1) && folderPathName[i] == '/' && escapedChars.Contains(folderPathName[i + 1]))
				{
					// remove double slash/backslash escape sequence and contained folder separator
					sb.Append(folderPathName[i + 1]);
					i++; // skip next char from processing
				}
				else
				{
					sb.Append(folderPathName[i]);
				}
			}

			return sb.ToString();
		}

		public override string ToString()
		{
			// Recurses up to the root, so a node without Parent links up to a root with a Mailbox
			// cannot be printed.
			return this.GetFriendlyFolderPath();
		}

		#endregion

		#region PropertyChanged event

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
