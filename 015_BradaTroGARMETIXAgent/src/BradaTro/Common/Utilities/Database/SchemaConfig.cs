using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace BradaTro.Common.Utilities.Database {
    /// <summary>
    /// Models the SchemaFiles.config file
    /// </summary>
    [DataContract]
    public class SchemaConfig {

        /// <summary>
        /// The list is created on first read, so these getters never return null. The backing
        /// fields stay null until then, which is why GetNewSchema and ToString read the fields
        /// directly.
        /// </summary>
        [DataMember]
        public List<SchemaFile> NewSchemata {
            get {
                return newSchemata ?? (newSchemata = new List<SchemaFile>());
            }
        }

        [DataMember]
        public List<SchemaFile> UpgradeSchemata {
            get {
                return upgradeSchemata ?? (upgradeSchemata = new List<SchemaFile>());
            }
        }

        [DataMember]
        public List<SchemaFile> OtherSchemata {
            get {
                return otherSchemata ?? (otherSchemata = new List<SchemaFile>());
            }
        }

        /// <summary>
        /// Returns the one schema file in NewSchemata. Throws an exception
        /// if there are zero or multiple schema files in NewSchemata
        /// </summary>
        public SchemaFile GetNewSchema() {
            // Reads the field rather than NewSchemata, so a config that never populated it fails
            // here instead of reporting a count of zero.
            if (newSchemata == null) throw new InvalidDataException("New schemata: null");
            // Exactly one entry is required; zero, or two or more, both throw.
            if (newSchemata.Count != 1) throw new InvalidDataException(string.Format("New schemata: {0}", newSchemata.Count));
            return newSchemata[0];
        }

        /// <summary>
        /// Filters upgrade schemata by version, greater than the indicated version
        /// and returns in ascending order by version
        /// </summary>
        public SchemaFile[] GetUpgradeSchemata(int currentVersion) {
            // Only versions strictly above currentVersion are kept. For example, with
            // currentVersion 3 and entries at versions 2, 5 and 4, the result is 4 then 5. OrderBy
            // is stable, so equal versions keep their order from the config.
            var ordered = UpgradeSchemata
                .Where(schema => currentVersion < schema.Version)
                .OrderBy(schema => schema.Version);
            return ordered.ToArray();
        }

        /// <summary>
        /// Filters other schemata by reference and returns null if there are none
        /// or one matching the indicated reference. Throws an exception if there are
        /// multiple schemata matching the indicated reference.
        /// </summary>
        public SchemaFile GetOtherSchema(string reference) {
            // This is an ordinal string comparison; a null reference matches entries whose
            // Reference is null.
            var matching = OtherSchemata.Where(schema => schema.Reference == reference);
            var list = matching.ToList();
            if (list.Count == 0) return null;
            if (list.Count == 1) return list[0];
            throw new InvalidDataException(string.Format("Other schemata: Multiple with same reference {0}", reference));
        }

        /// <summary>
        /// Loads the contents of a schema file. The folder path points to the directory containing this config file.
        /// </summary>
        public static string LoadSchema(string folderPath, SchemaFile schemaFile) {
            return LoadSchema(folderPath, schemaFile.Filename);                
        }

        /// <summary>
        /// Loads the contents of a schema file. The folderPath points to the directory containing the filename.
        /// </summary>
        public static string LoadSchema(string folderPath, string filename) {
            // If filename is an absolute path, Path.Combine returns it unchanged and folderPath is
            // ignored.
            var filePath = Path.Combine(folderPath, filename);
            var text = File.ReadAllText(filePath);
            return text;
        }

        /// <summary>
        /// Loads the schema config from the file path indicated
        /// </summary>
        public static SchemaConfig Load(string filePath) {
            var serializer = new DataContractSerializer(typeof(SchemaConfig));
            // FileMode.Open throws if the file does not exist; FileShare.Read lets other readers
            // open it at the same time.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                var schemaConfig = (SchemaConfig) serializer.ReadObject(stream);
                return schemaConfig;
            }
        }

        public override string ToString() {
            // Uses the fields so that printing does not create empty lists as a side effect.
            return string.Format("Schema config with {0} new, {1} upgrade and {2} other", 
                newSchemata == null ? 0 : newSchemata.Count, 
                upgradeSchemata == null ? 0 : upgradeSchemata.Count,
                otherSchemata == null ? 0 : otherSchemata.Count);
        }

        private List<SchemaFile> newSchemata;
        private List<SchemaFile> upgradeSchemata;
        private List<SchemaFile> otherSchemata;       
    }
}
