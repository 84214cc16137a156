/*
 * Holds the user's folder-sync configuration and persists it as XML with DataContractSerializer.
 * SynchronizationFolder pairs a destination folder with a local folder, an ID and an enabled flag.
 * UserSynchronizationFolders groups these per user, and SynchronizationFolderCollection is the
 * root that Serialize writes and DeSerialize reads, by default at Data\SyncFolders.xml next to the
 * executing assembly. The copy constructors and Clone methods copy each level member by member, so
 * a collection can be edited as a copy and written back without touching the original lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Only members marked DataMember are written, so DestinationFolderView and its cache field are
    /// not persisted.
    /// </summary>
    [DataContract]
    public class SynchronizationFolder
    {
        private System.Guid id;
        private string destinationFolder;
        [DataMember]
        public System.Guid ID
        {
            get { return this.id; }
            set { this.id = value; }
        }
        /// <summary>
        /// The remote path
        /// Format: email\Sent Items\test folder\sub
        ///         email\Sent Items\test folder\sub2
        ///         main inbox\email\Sent Items\test folder\sub2
        ///         main inbox\email
        /// </summary>
        [DataMember]
        public string DestinationFolder
        {
            get { return this.destinationFolder; }
            set { this.destinationFolder = value; }
        }

        private string destinationFolderView;
        public string DestinationFolderView
        {
            get
            {
                try
                {
                    // Keeps the text up to and including the first '\', replaces the next five
                    // characters with the FilesFolder resource and appends the rest. If
                    // destinationFolder is null or too short for that span, the exception is
                    // caught and the stored value is returned unchanged.
                    int indexOfFirstSlash = this.destinationFolder.IndexOf('\\');
                    string rootName = Core.Properties.ErrorResources.FilesFolder;
                    this.destinationFolderView = this.destinationFolder.Substring(0, indexOfFirstSlash + 1) + rootName + this.destinationFolder.Substring(indexOfFirstSlash + 6);
                    return this.destinationFolderView;
                }
                catch (System.Exception)
                {
                    return this.destinationFolder;
                }
            }
        }

        private string localFolder;
        [DataMember]
        public string LocalFolder
        {
            get { return this.localFolder; }
            set { this.localFolder = value; }
        }

        private bool enabled;
        [DataMember]
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public SynchronizationFolder() { }
        public SynchronizationFolder(System.Guid id, string dest, string local, bool enabled)
        {
            this.id = id;
            this.destinationFolder = dest;
            this.localFolder = local;
            this.enabled = enabled;
        }

        public SynchronizationFolder(SynchronizationFolder other)
        {
            this.id = other.id;
            this.destinationFolder = other.destinationFolder;
            this.localFolder = other.localFolder;
            this.enabled = other.enabled;
        }

        public SynchronizationFolder Clone()
        {
            return new SynchronizationFolder(this);
        }
    }

    [DataContract]
    public class UserSynchronizationFolders
    {
        private string userGuid;
        /// <summary>
        /// Name sets the XML element to UserID, so the property can be renamed without breaking
        /// existing files.
        /// </summary>
        [DataMember(Name = "UserID")]
        public string UserGuid
        {
            get { return this.userGuid; }
            set { this.userGuid = value; }
        }

        private System.Collections.Generic.List<SynchronizationFolder> syncFolders;
        [DataMember]
        public System.Collections.Generic.List<SynchronizationFolder> SyncFolders
        {
            get { return this.syncFolders; }
            set { this.syncFolders = value; }
        }

        public UserSynchronizationFolders() { }
        /// <summary>
        /// Stores the given list itself, not a copy, so later changes to that list show up here.
        /// </summary>
        public UserSynchronizationFolders(string guid, System.Collections.Generic.List<SynchronizationFolder> folders)
        {
            this.userGuid = guid;
            this.syncFolders = folders;
        }
        /// <summary>
        /// Deep copy: each SynchronizationFolder is cloned, and a null source list becomes an empty
        /// list rather than null.
        /// </summary>
        public UserSynchronizationFolders(UserSynchronizationFolders other)
        {
            this.userGuid = other.userGuid;
            this.syncFolders = new System.Collections.Generic.List<SynchronizationFolder>();
            if (other.SyncFolders != null)
            {
                foreach (SynchronizationFolder synFolder in other.SyncFolders)
                {
                    this.syncFolders.Add(synFolder.Clone());
                }
            }
        }
        public UserSynchronizationFolders Clone()
        {
            return new UserSynchronizationFolders(this);
        }
    }

    [DataContract]
    public class SynchronizationFolderCollection
    {
        /// <summary>
        /// Static, so subscribers hear about saves of any instance. It is raised with the saved
        /// object as sender and null args, and only after a successful write to the default file.
        /// </summary>
        public static event System.EventHandler SynchronizationFolderSettingsSaved;

        /// <summary>
        /// Resolved once from the executing assembly's location, so every file name given to
        /// GetPath lands in this one folder.
        /// </summary>
        private static string dataFolderPath = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
            "Data");
        private static string defaultFilePath = System.IO.Path.Combine(dataFolderPath, "SyncFolders.xml");

        [DataMember]
        public List<UserSynchronizationFolders> UserSynchronizationFolders { get; set; }

        /// <summary>
        /// XmlWriter.Create replaces any existing file. Any exception, including one thrown by an
        /// event handler after the file is written, is caught and reported as false.
        /// </summary>
        public static bool Serialize(SynchronizationFolderCollection obj, string fileName = null)
        {
            System.Xml.XmlWriterSettings isettings = new System.Xml.XmlWriterSettings { Indent = true, IndentChars = "\t" };

            DataContractSerializer xmlSerializer = new DataContractSerializer(typeof(SynchronizationFolderCollection));
            try
            {
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(GetPath(fileName), isettings))
                {
                    xmlSerializer.WriteObject(writer, obj);
                }
                if (fileName == null && SynchronizationFolderSettingsSaved != null)
                {
                    SynchronizationFolderSettingsSaved(obj, null);
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static SynchronizationFolderCollection DeSerialize(string fileName = null)
        {
            SynchronizationFolderCollection folders = null;
            var ser = new DataContractSerializer(typeof(SynchronizationFolderCollection));

            // A null fileName means the default file; any other name is resolved inside the same
            // Data folder.
            string filePath = GetPath(fileName);

            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    using (var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open))
                    {
                        folders = (SynchronizationFolderCollection)ser.ReadObject(fs);
                    }
                }
                catch (System.Exception)
                {
                    // Any read or parse failure becomes an InvalidConfigurationFileException
                    // carrying the path as its argument; the original exception is not attached.
                    throw new GARMETIXAgentException(GARMETIXAgentErrorCode.InvalidConfigurationFileException, filePath);
                }
            }
            else if (fileName == null)
            {
                // Only the default file is created when absent; a missing named file makes the
                // method return null.
                folders = new SynchronizationFolderCollection();
                // The return value is ignored, and because fileName is null this write also raises
                // SynchronizationFolderSettingsSaved.
                Serialize(folders, null);    // create default settings
            }
            return folders;
        }

        public SynchronizationFolderCollection()
        {
            // DataContractSerializer does not run this constructor when reading, so a file without
            // this element yields a null list, which the copy constructor tolerates.
            this.UserSynchronizationFolders = new List<UserSynchronizationFolders>();
        }
        public SynchronizationFolderCollection(SynchronizationFolderCollection other)
        {
            this.UserSynchronizationFolders = new List<UserSynchronizationFolders>();
            if (other.UserSynchronizationFolders != null)
            {
                foreach (var item in other.UserSynchronizationFolders)
                {
                    this.UserSynchronizationFolders.Add(item.Clone());
                }
            }
        }
        public SynchronizationFolderCollection Clone()
        {
            return new SynchronizationFolderCollection(this);
        }

        public static string GetPath(string filename)
        {
            if (filename == null)
                return defaultFilePath;
            else
                return System.IO.Path.Combine(dataFolderPath, filename);
        }
    }
}
