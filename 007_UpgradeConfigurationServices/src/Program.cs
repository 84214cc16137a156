/*
 * Command-line tool that edits an app.config in a given folder. It makes sure the trace listeners
 * list ends with an add element for a directory-based text listener. When a second argument is
 * given, it also writes that address into the ServerAddressCustom user setting and sets
 * UseServerAddressGpo to False. Main cleans up the arguments, then runs HandleTextListener and
 * HandleServerAddress on one loaded XmlDocument. Each returns whether it changed the document, and
 * Main saves the file once, only if either did.
 */
using System;
using System.IO;
using System.Xml;

namespace UpgradeConfigurationServices
{
    class Program
    {
        /// <summary>
        /// When true, WriteToConsole prints nothing; in this code it stays false, so every message
        /// prints.
        /// </summary>
        private static bool Silent = false;

        /// <summary>
        /// Expects the folder that holds app.config as the first argument and an optional server
        /// address as the second; with no arguments it prints a message and returns without
        /// touching any file.
        /// </summary>
        static void Main(string[] args)
        {
            string pathToAppSettings = string.Empty;
			
			string arg2 = string.Empty;

            if (args == null || args.Length == 0)
            {
                WriteToConsole("Arguments cannot be left empty");
                return;
            }

            pathToAppSettings = args[0];

            // Quotes are removed and surrounding whitespace trimmed, so an argument such as
            // "C:\App" with its quotes and a trailing space becomes C:\App.
            pathToAppSettings = pathToAppSettings.Replace("\"", "").Trim();


            if (args.Length >= 2)
            {
                WriteToConsole("MA URL: " + args[1]);

                // The second argument is the add-in's server address, which HandleServerAddress
                // writes into the configuration below.
                arg2 = args[1];

                // An argument made only of quotes or spaces ends up empty here, which makes Main
                // skip the address step below.
                arg2 = arg2.Replace("\"", "").Trim();
			}

			WriteToConsole("pathToAppSettings" + pathToAppSettings + "app.config");

            // The file name is joined by plain concatenation, so a backslash is added first:
            // C:\App becomes C:\App\ and the file read is C:\App\app.config.
            if (!pathToAppSettings.EndsWith("\\"))
                pathToAppSettings = pathToAppSettings + "\\";

			WriteToConsole("pathToAppSettings" + pathToAppSettings + "app.config");
            if (File.Exists(pathToAppSettings + "app.config"))
            {
                XmlDocument xmlBradatroSettings = new XmlDocument();
                // Load sits outside any try block, so malformed XML ends the program with an
                // unhandled exception before anything is changed.
                xmlBradatroSettings.Load(pathToAppSettings + "app.config");

                // The file is saved only when a listener was added or the server address was set,
                // so a run that finds nothing to change leaves the file untouched.
                bool update = HandleTextListener(xmlBradatroSettings, pathToAppSettings);
                // The listener step always runs first; the address step runs only when an address
                // was given, and its result can turn update on but never off.
                if (arg2 != string.Empty && HandleServerAddress(xmlBradatroSettings, arg2))
                    update = true;


                if (update)
                {
                    WriteToConsole("Saving updated config!");
                    xmlBradatroSettings.Save(pathToAppSettings + "app.config");
                }
                else
                {
                    WriteToConsole("Nothing to update!");
                }
            }
            else
            {
                WriteToConsole("File Not found!");
            }
        }

        private static void WriteToConsole(string text)
        {
            if (!Silent)
                Console.WriteLine(text);
        }

        /// <summary>
        /// Shortcut for an element with text and no attributes; it calls the full overload with
        /// null attribute arrays.
        /// </summary>
        static XmlNode CreateNode(XmlDocument xmlBradatroSettings, string name, string value)
        {
            return CreateNode(xmlBradatroSettings, name, null, null, value);
        }

        /// <summary>
        /// Creates an element with no namespace and pairs attrNames[i] with attrValues[i] by index,
        /// so attrValues must be at least as long as attrNames. An empty or whitespace-only value
        /// leaves the element with no text, so the empty string passed by HandleTextListener gives
        /// an element with no content.
        /// </summary>
        static XmlNode CreateNode(XmlDocument xmlBradatroSettings, string name, string[] attrNames = null, string[] attrValues = null, string value = "")
        {
            XmlNode node = xmlBradatroSettings.CreateNode(XmlNodeType.Element, name, null);
            if (attrNames != null)
            {
                for (int i = 0; i < attrNames.Length; i++)
                {
                    XmlAttribute xmlAttribute = xmlBradatroSettings.CreateAttribute(attrNames[i]);
                    xmlAttribute.Value = attrValues[i];
                    node.Attributes.Append(xmlAttribute);
                }
            }

            if (!string.IsNullOrWhiteSpace(value))
                node.InnerText = value;

            return node;
        }

        /// <summary>
        /// Only the last child of the listeners element is checked. If it is an add element,
        /// whatever its attributes, nothing changes and false is returned; a trailing XML comment
        /// counts as not-add, so a new element is appended after it. If the listeners path is
        /// missing, listeners is null, and the resulting exception is caught, logged and turned
        /// into false.
        /// </summary>
        private static bool HandleTextListener(XmlDocument xmlBradatroSettings, string pathToAppSettings)
        {
            try
            {
				WriteToConsole("Searching /configuration/system.diagnostics/trace/listeners List...");
                XmlNode listeners = xmlBradatroSettings.SelectSingleNode("/configuration/system.diagnostics/trace/listeners");
				
                WriteToConsole("Searching add node...");
                if (listeners.LastChild == null || listeners.LastChild.Name != "add")
                {
                    WriteToConsole("Add node not found, creating one...");

                    // The log folder comes from the cleaned-up path, so C:\App\ gives
                    // C:\App\DebugLogs\.
                    var addNode = CreateNode(xmlBradatroSettings, "add", new[] { "name", "type", "initializeData" }, new[] { "TextListener", "LANDETRO.Common.DirectoryListener, LANDETRO.Common.Tracing.ClientProfile, Version=1.0.0.1, Culture=neutral, PublicKeyToken=f28aa2eff54bac51", pathToAppSettings + "DebugLogs\\" }, "");

                    listeners.AppendChild(addNode);
                    WriteToConsole("Add node created!");

                    return true;

                }
                else
                {
                    WriteToConsole("Add node already exists: " + listeners.LastChild.OuterXml);
                }

            }
            catch (Exception er)
            {
                WriteToConsole("ERROR in HandleTextListener: " + er);
            }
            return false;
        }

        /// <summary>
        /// Finds the ServerAddressCustom setting and its value element and writes the new address,
        /// then does the same for UseServerAddressGpo, setting it to False. Each missing node logs
        /// a message and leads to false, as does any exception.
        /// </summary>
        private static bool HandleServerAddress(XmlDocument xmlBradatroSettings, string newServerAddress)
        {
            try
            {
                WriteToConsole("Searching //configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='ServerAddressCustom'] List...");
                XmlNode serverAddressSetting = xmlBradatroSettings.SelectSingleNode("//configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='ServerAddressCustom']");

                if (serverAddressSetting != null)
                {
                    WriteToConsole("SeverAddressCustomSetting found, updating it...");
                    WriteToConsole("Searching //configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='ServerAddressCustom']/value List...");
                    XmlNode serverAddressValue = xmlBradatroSettings.SelectSingleNode("//configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='ServerAddressCustom']/value");

                    if (serverAddressValue != null)
                    {
                        serverAddressValue.InnerText = newServerAddress;
                        WriteToConsole("Searching //configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='UseServerAddressGpo'] List...");
                        XmlNode useAddressFromGpoSetting = xmlBradatroSettings.SelectSingleNode("//configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='UseServerAddressGpo']");

                        if (useAddressFromGpoSetting != null)
                        {
                            WriteToConsole("UseServerAddressGpo found, updating it...");
                            WriteToConsole("Searching //configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='UseServerAddressGpo']/value List...");
                            XmlNode useAddressFromGpoValue = xmlBradatroSettings.SelectSingleNode("//configuration/userSettings/BradaTro.Outlook.Addon.Core.Properties.Settings/setting[@name='UseServerAddressGpo']/value");
                            if (useAddressFromGpoValue != null)
                            {
                                // This branch is the only path that returns true, so both value
                                // elements must exist for Main to count the address step as a
                                // change.
                                useAddressFromGpoValue.InnerText = "False";
                                return true;
                            }
                        }
                        else
                        {
                            WriteToConsole("ServerAddressGpo value not found, cannot update!");
                        }
                    }
                    else
                    {
                        WriteToConsole("ServerAddressCustom value not found, cannot update!");
                    }
                }
                else
                {
                    WriteToConsole("ServerAddressCustom not found, cannot update!");
                }
            }
            catch (Exception er)
            {
                WriteToConsole("ERROR in HandleServerAddress: " + er);
            }
            return false;
        }
    }
}
