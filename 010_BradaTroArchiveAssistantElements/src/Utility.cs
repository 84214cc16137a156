/*
 * Generic helpers that read and write any XmlSerializer-compatible type as an XML file. LoadFile
 * returns the type's default when the file is absent and lets parse errors propagate to the
 * caller. SaveFile catches every error and reports it as false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BradaTro.ArchiveAssistant.Elements
{
    public class Utility
    {
        public static GenericType LoadFile<GenericType>(string path)
        {
            // Returned unchanged when the file does not exist; this is null for a reference type.
            GenericType loadedType = default(GenericType);
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GenericType));

                XmlReader reader = null;
                try
                {
                    reader = XmlReader.Create(path);
                    loadedType = (GenericType)serializer.Deserialize(reader);
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }                    
            }
            return loadedType;
        }

        public static bool SaveFile<GenericType>(string path, GenericType objectToSave)
        {
            Boolean fileLoadResult = false;
            XmlSerializer serializer = new XmlSerializer(typeof(GenericType));

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            XmlWriter writer = null;
            try
            {
                writer = XmlWriter.Create(path, settings);
                serializer.Serialize(writer, objectToSave);
                // Closing here flushes the buffered output inside the try, so a failure during the
                // final write is caught and reported as false.
                writer.Close();
                fileLoadResult = true;
            }
            catch
            {
                fileLoadResult = false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
            return fileLoadResult;
        }
    }
}
