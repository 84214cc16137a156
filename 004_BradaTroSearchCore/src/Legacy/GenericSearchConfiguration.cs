/*
 * Provides an XML-serializable model of a searchcore settings document. Its attachments element
 * carries an indexing flag and two item lists, and each item maps an extension to an input type
 * number. Load and Save round-trip the whole tree with XmlSerializer. Each list also has a lazily
 * built dictionary keyed by extension for lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace BradaTro.Search.Core.Legacy
{
//    <searchcore>
//   <indexing_options>
//      <attachments indexing="false">
//         <whitelist></whitelist>
//         <compressed></compressed>
//      </attachments>
//   </indexing_options>
//</searchcore>

    [Serializable]
    [XmlRootAttribute( "searchcore" )]
    public class GenericSearchConfiguration
    {
        [Serializable]
        public class IndexingOptions
        {
            [Serializable]
            public class AttachmentsIndexing
            {
                /// <summary>
                /// Represents one item element with ext and inputtype attributes. A missing
                /// inputtype attribute leaves InputType at 0.
                /// </summary>
                [Serializable]
                public class AttachmentType
                {
                    string extention;
                    [XmlAttribute( "ext" )]
                    public string Extention
                    {
                        get { return extention; }
                        set { extention = value; }
                    }

                    int inputType;
                    [XmlAttribute( "inputtype" )]
                    public int InputType
                    {
                        get { return inputType; }
                        set { inputType = value; }
                    }
                }

                bool index;
                /// <summary>
                /// Holds the indexing attribute, which XmlSerializer reads as an xs:boolean value
                /// such as "true" or "false".
                /// </summary>
                [XmlAttribute( "indexing" )]
                public bool Index
                {
                    get { return index; }
                    set { index = value; }
                }

                /// <summary>
                /// This list is get-only: XmlSerializer fills it by adding items to this existing
                /// instance, so it must be created here.
                /// </summary>
                List<AttachmentType> whitelist = new List<AttachmentType>();
                [XmlArray( "whitelist" )]
                [XmlArrayItem( "item" )]
                public List<AttachmentType> Whitelist
                {
                    get { return whitelist; }
                }

                List<AttachmentType> compressed = new List<AttachmentType>();
                [XmlArray( "compressed" )]
                [XmlArrayItem( "item" )]
                public List<AttachmentType> Compressed
                {
                    get { return compressed; }
                }

                /// <summary>
                /// Built on first access from Whitelist and then cached, so items added to
                /// Whitelist afterwards are not seen. Lookups are case-sensitive under the default
                /// comparer. Two items with the same ext make Dictionary.Add throw an
                /// ArgumentException, and an item without ext does too, through a null key.
                /// </summary>
                Dictionary<string, AttachmentType> wlDict = null;
                [XmlIgnore]
                public Dictionary<string, AttachmentType> WhitelistDictionary
                {
                    get 
                    {
                        if ( wlDict == null )
                        {
                            wlDict = new Dictionary<string, AttachmentType>( Whitelist.Count );
                            foreach ( AttachmentType at in Whitelist )
                            {
                                wlDict.Add( at.Extention, at );
                            }
                        }

                        return wlDict;
                    }
                }

                /// <summary>
                /// Follows the same caching, case and duplicate rules as WhitelistDictionary,
                /// applied to Compressed.
                /// </summary>
                Dictionary<string, AttachmentType> cmDict = null;
                [XmlIgnore]
                public Dictionary<string, AttachmentType> CompressedDictionary
                {
                    get 
                    {
                        if ( cmDict == null )
                        {
                            cmDict = new Dictionary<string, AttachmentType>( Compressed.Count );
                            foreach ( AttachmentType at in Compressed )
                            {
                                cmDict.Add( at.Extention, at );
                            }
                        }

                        return cmDict;
                    }
                }
            }

            /// <summary>
            /// Created up front so that a document without an attachments element still yields an
            /// empty object rather than null.
            /// </summary>
            AttachmentsIndexing aindexing = new AttachmentsIndexing();
            [XmlElement( "attachments" )]
            public AttachmentsIndexing Attachments
            {
                get { return aindexing; }
                set { aindexing = value; }
            }
        }

        /// <summary>
        /// Created up front for the same reason, so a document without indexing_options
        /// deserializes to defaults.
        /// </summary>
        IndexingOptions ioptions = new IndexingOptions();
        [XmlElement( "indexing_options" )]
        public IndexingOptions IndexOptions
        {
            get { return ioptions; }
            set { ioptions = value; }
        }

        /// <summary>
        /// Reads the whole file at path. A malformed document makes Deserialize throw
        /// InvalidOperationException, which is not caught here.
        /// </summary>
        internal static GenericSearchConfiguration Load( string path )
        {
            XmlSerializer serializer = new XmlSerializer( typeof( GenericSearchConfiguration ) );
            using ( StreamReader sr = new StreamReader( path ) )
            {
                return (GenericSearchConfiguration)serializer.Deserialize( sr );
            }
        }

        /// <summary>
        /// Overwrites the file at path with the serialized cs, creating it if needed; StreamWriter
        /// writes it as UTF-8.
        /// </summary>
        internal static void Save( string path, GenericSearchConfiguration cs )
        {
            XmlSerializer serializer = new XmlSerializer( typeof( GenericSearchConfiguration ) );
            using ( StreamWriter sw = new StreamWriter( path ) )
            {
                serializer.Serialize( sw, cs );
            }
        }
    }
}
