/*
 * Holds one schema entry that DataContractSerializer reads from the config. SchemaConfig sorts
 * upgrade entries by Version, matches other entries by Reference, and loads Filename from the
 * config's folder.
 */
using System.Runtime.Serialization;

namespace BradaTro.Common.Utilities.Database {

    /// <summary>
    /// Models a schema file
    /// </summary>
    [DataContract]
    public class SchemaFile {

        [DataMember]
        public int Version {
            get { return version; }

            set { version = value; }
        }

        [DataMember]
        public string Filename {
            get { return filename; }

            set { filename = value; }
        }

        [DataMember]
        public string Reference {
            get { return reference; }

            set { reference = value; }
        }

        public override string ToString() {
            // Leaves out Version 0 and a null or empty Reference, so "a.sql" with version 3 and no
            // reference gives "a.sql for V3".
            return string.Format("{0}{1}{2}", filename, 
                version == 0 ? string.Empty : " for V" + version, 
                string.IsNullOrEmpty(reference) ? string.Empty : " as " + reference);                    
        }

        private int version;
        private string filename;
        private string reference;
    }
}
