using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace TroubleShooter.Core
{
    /// <summary>
    /// Utilities class for the toolkit.
    /// </summary>
    public class Utilities
    {
        #region Attributes

        private TASK_STATUS compressionStatus;

        internal Thread compressionWorker;

        #endregion

        #region Methods

        /// <summary>
        /// Load the toolkit's settings.
        /// </summary>
        /// <returns>Returns and deserializes the XML configuration.</returns>
        internal ProductModel LoadModel()
        {
            try
            {
                // Get the current path of executing assembly.
                string configPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                // Add the XML file to the path.
                configPath = Path.Combine(configPath, "tsConfig.xml");

                // Initialize the product model object.
                ProductModel model = null;

                // Initialize the serializer object.
                XmlSerializer serializer = new XmlSerializer(typeof(ProductModel));
                // Start reading the XML file specified.
                using (FileStream file = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A missing or invalid file, or a null list in the file, throws; the catch
                    // logs the error and the caller receives null.
                    model = (ProductModel)serializer.Deserialize(file);
                }

                // Remove the non-enabled actions and event logs.
                for (int i = model.Actions.Count - 1; i >= 0; i--)
                {
                    if (!model.Actions[i].IsEnabled)
                    {
                        model.Actions.RemoveAt(i);
                    }
                    else
                    {
                        // Only enabled tasks remain after loading, so later counts of enabled
                        // tasks equal the list sizes.
                        model.Actions[i].Status = TASK_STATUS.Idle;
                    }
                }
                for (int i = model.EventLogs.Count - 1; i >= 0; i--)
                {
                    if (!model.EventLogs[i].IsEnabled)
                    {
                        model.EventLogs.RemoveAt(i);
                    }
                    else
                    {
                        model.EventLogs[i].Status = TASK_STATUS.Idle;
                    }
                }
                for (int i = model.ExternalProcesses.Count - 1; i >= 0; i--)
                {
                    if (!model.ExternalProcesses[i].IsEnabled)
                    {
                        model.ExternalProcesses.RemoveAt(i);
                    }
                    else
                    {
                        model.ExternalProcesses[i].Status = TASK_STATUS.Idle;
                    }
                }
                for (int i = model.FileCopyProcesses.Count - 1; i >= 0; i--)
                {
                    if (!model.FileCopyProcesses[i].IsEnabled)
                    {
                        model.FileCopyProcesses.RemoveAt(i);
                    }
                    else
                    {
                        model.FileCopyProcesses[i].Status = TASK_STATUS.Idle;
                    }
                }

                return model;
            }
            catch (Exception e)
            {
                // Callers must handle a null model.
                Log.Error(string.Format("Utilities Load failed with error: {0}", e.ToString()));
                return null;
            }
        }

        /// <summary>
        /// Save the toolkit's settings.
        /// </summary>
        /// <param name="obj">The XML wrapper to serialize.</param>
        /// <returns>Returns true if the serialization worked properly.</returns>
        internal bool SaveModel(object obj)
        {
            try
            {
                // Get the current path of executing assembly.
                string configPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                // Add the XML file to the path.
                configPath = Path.Combine(configPath, "tsConfig.xml");

                // Initialize the filestream as nullified.
                StreamWriter file = null;
                // Initialize the XML serializer and set the type to our product model.
                XmlSerializer serializer = new XmlSerializer(typeof(ProductModel));
                // Let the writer know where to write.
                using (file = new StreamWriter(configPath))
                {
                    // Write to the XML file.
                    serializer.Serialize(file, obj);
                }

                // Return true because writing was successful.
                return true;

            }
            catch (Exception e)
            {
                Log.Error(string.Format("Error: Utilities Save Config failed with error: {0}", e.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Load the file.
        /// </summary>
        /// <param name="type">Xml wrapper type.</param>
        /// <param name="targetPath">Path to load from.</param>
        /// <param name="useReflectionLocation">Add the .exe location? If false, use targetPath exactly as provided.</param>
        /// <returns></returns>
        public static object Load(Type type, string targetPath, bool useReflectionLocation)
        {
            try
            {
                // Get the current path of executing assembly.
                string FinalPath = targetPath;
                // When false, a relative targetPath resolves against the process working directory
                // rather than the executable folder.
                if (useReflectionLocation)
                {
                    string configPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    FinalPath = Path.Combine(configPath, targetPath);
                }

                // Initialize the product model object.
                object obj = null;

                // Initialize the serializer object.
                XmlSerializer serializer = new XmlSerializer(type);
                // Start reading the XML file specified.
                using (FileStream file = new FileStream(FinalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    obj = serializer.Deserialize(file);
                }
                return obj;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Generic Load failed with error: {0}", e.ToString()));
                return null;
            }
        }

        /// <summary>
        ///  Save the file.
        /// </summary>
        /// <param name="obj">Serialization object.</param>
        /// <param name="type">Xml wrapper type.</param>
        /// <param name="targetPath">Path to load from.</param>
        /// <param name="useReflectionLocation">Add the .exe location? If false, use targetPath exactly as provided.</param>
        /// <returns></returns>
        public static bool Save(object obj, Type type, string targetPath, bool useReflectionLocation)
        {
            try
            {
                string FinalPath = targetPath;
                if (useReflectionLocation)
                {
                    string configPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    FinalPath = Path.Combine(configPath, targetPath);
                }

                // Initialize the filestream as nullified.
                StreamWriter file = null;
                // Initialize the XML serializer and set the type to our product model.

                XmlSerializer serializer = new XmlSerializer(type);
                // Let the writer know where to write.
                using (file = new StreamWriter(FinalPath))
                {

                    // Write to the XML file.
                    serializer.Serialize(file, obj);
                }

                // Return true because writing was successful.
                return true;

            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Save failed with error: {0}", e.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Obtain the registry path.
        /// </summary>
        /// <param name="path">RegistryInstallLanguage path to determine the hive.</param>
        /// <returns></returns>
        public static RegistryData GetRegistryData(string path)
        {
            // Paths without a bracketed prefix, and unknown prefixes such as
            // "[HKEY_LOCAL_MACHINE]", stay on LocalMachine.
            RegistryData data = new RegistryData() { Hive = RegistryHive.LocalMachine, Path = path };
            if (path.StartsWith("["))
            {
                // A bracketed prefix such as "[HKEY_CURRENT_USER]\Software\X" gives the hive
                // "[HKEY_CURRENT_USER]" and the path "Software\X". The +2 skips the closing
                // bracket and the separator after it, so the prefix must be followed by exactly
                // one character.
                var hive = path.Substring(0, path.IndexOf(']') + 1);
                data.Path = path.Substring((path.IndexOf(']') + 2));

                switch (hive)
                {
                    case "[HKEY_CLASSES_ROOT]":
                        {
                            data.Hive = RegistryHive.ClassesRoot;
                            break;
                        }
                    case "[HKEY_CURRENT_USER]":
                        {
                            data.Hive = RegistryHive.CurrentUser;
                            break;
                        }
                    case "[HKEY_USERS]":
                        {
                            data.Hive = RegistryHive.Users;
                            break;
                        }
                    case "[HKEY_CURRENT_CONFIG]":
                        {
                            data.Hive = RegistryHive.CurrentConfig;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return data;
        }

        /// <summary>
        /// Save the toolkit result info.
        /// </summary>
        /// <param name="obj">The XML wrapper to serialize.</param>
        /// <param name="type">The type of the XML wrapper.</param>
        /// <param name="targetPath">The path in which to save the results file in.</param>
        /// <returns>Returns true if the serialization worked properly.</returns>
        internal bool SaveInfoXml(object obj, Type type, string targetPath)
        {
            try
            {
                string xml = string.Empty;
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the xmlns:xsi and
                // xmlns:xsd attributes out of the root element.
                namespaces.Add(string.Empty, string.Empty);
                using (StringWriter stringWriter = new StringWriter())
                {
                    var serializer = new XmlSerializer(type);
                    serializer.Serialize(stringWriter, obj, namespaces);
                    xml = stringWriter.ToString();
                    // The XML declaration is stripped so the file holds only the element content;
                    // StringWriter produces the utf-16 form, and both forms are removed.
                    xml = xml.Replace("<?xml version=\"1.0\"?>", string.Empty);
                    xml = xml.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
                }

                // WriteAllText writes the text as UTF-8, which is why the utf-16 declaration must
                // not remain.
                File.WriteAllText(Path.Combine(targetPath), xml);
                // Return true because writing was successful.
                return true;

            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Save Info Xml failed with error: {0}", e.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Get the product's install location.
        /// </summary>
        /// <param name="registryInstallPath">Registry Install Path from the XML model.</param>
        /// <param name="registryInstallPathKey">Registry Install Path Key from the XML model.</param>
        /// <returns></returns>
        internal string GetInstallPath(string registryInstallPath, string registryInstallPathKey)
        {
            RegistryKey regKey = null;
            try
            {
                var data = Utilities.GetRegistryData(registryInstallPath);
                // The 32-bit registry view is tried first and the 64-bit view only when the key is
                // missing there, so a key present in both views is read from the 32-bit one.
                regKey = RegistryKey.OpenBaseKey(data.Hive, RegistryView.Registry32)
                                    .OpenSubKey(data.Path);
                if (regKey == null)
                {
                    regKey = RegistryKey.OpenBaseKey(data.Hive, RegistryView.Registry64)
                                        .OpenSubKey(data.Path);
                }

                if (regKey == null)
                {
                    return string.Empty;
                }

                // A missing value makes GetValue return null, and the resulting exception is
                // caught so the caller gets an empty string.
                return regKey.GetValue(registryInstallPathKey).ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the product's language by checking the relevant registry key.
        /// </summary>
        /// <returns>Returns a string that contains the language.</returns>
        public static string GetLanguage()
        {
            RegistryKey regKey = null;
            try
            {
                // Get the current path of executing assembly.
                string configPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                // Add the XML file to the path.
                configPath = Path.Combine(configPath, "tsConfig.xml");

                // Initialize the product model object.
                ProductModel model = null;

                // Initialize the serializer object.
                XmlSerializer serializer = new XmlSerializer(typeof(ProductModel));
                // Start reading the XML file specified.
                using (FileStream file = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    model = (ProductModel)serializer.Deserialize(file);
                }

                var data = Utilities.GetRegistryData(model.RegistryInstallLanguage);
                regKey = RegistryKey.OpenBaseKey(data.Hive, RegistryView.Registry32)
                                    .OpenSubKey(data.Path);
                if (regKey == null)
                {
                    regKey = RegistryKey.OpenBaseKey(data.Hive, RegistryView.Registry64)
                                        .OpenSubKey(data.Path);
                }

                var language = "en";
                var result = "EN";
                if (regKey != null)
                {
                    // A missing value throws here and the catch returns English. A missing key
                    // keeps "en" and also resolves to English.
                    language = regKey.GetValue(model.RegistryInstallLanguageKey).ToString();
                }
                // The registry value may be a full name, an LCID or a short code. Matching is
                // case-sensitive, so "English" falls to the default.
                switch (language)
                {
                    case "english":
                    case "1033":
                    case "en":
                        result = English.SHORT_CAPS;
                        break;
                    case "spanish":
                    case "1034":
                    case "es":
                        result = Spanish.SHORT_CAPS;
                        break;
                    case "german":
                    case "1031":
                    case "de":
                        result = German.SHORT_CAPS;
                        break;
                    case "italian":
                    case "1040":
                    case "it":
                        result = Italian.SHORT_CAPS;
                        break;
                    case "polish":
                    case "1045":
                    case "pl":
                        result = Polish.SHORT_CAPS;
                        break;
                    case "russian":
                    case "1049":
                    case "ru":
                        result = Russian.SHORT_CAPS;
                        break;
                    default:
                        result = English.SHORT_CAPS;
                        break;
                }
                return result;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Get Language failed. Returning default [en-US]. Error encountered: {0}", e.ToString()));
                return English.SHORT_CAPS;
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Return the location to which we can write into.
        /// </summary>
        /// <returns></returns>
        internal string GetSupportLocation()
        {
            try
            {
                var freeSpace = 0.0;
                var tempFolder = Path.Combine(Path.GetTempPath(), @"LANDETRO Software\Support");

                // 1) Check the default installation first.
                freeSpace = GetDriveFreeSpace(Path.GetPathRoot(tempFolder));
                // The threshold is in gigabytes with one decimal: 1.95 GB rounds to 2.0 and
                // passes, 1.94 GB rounds to 1.9 and triggers the search of other drives.
                if (freeSpace < 2
                    || !ConfirmWritePermissions(tempFolder))
                {
                    // 2) If our minimum is not met within the system drive, search all fixed drives for a valid support folder location.

                    // New temporary list of drives in which we can write to.
                    List<DriveInfo> validDrives = new List<DriveInfo>();
                    validDrives.AddRange(DriveInfo.GetDrives());
                    validDrives.RemoveAll(x => x.DriveType != DriveType.Fixed);

                    // Confirm that we have write access on each of the remaining drives. 
                    // Read more here: http://stackoverflow.com/questions/9401823/checking-write-access-on-a-folder-in-c-sharp
                    for (int i = validDrives.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            // Reading AvailableFreeSpace throws on a drive that is not ready, so
                            // such drives are dropped here and the sort below can read the value
                            // without failing.
                            var free = validDrives[i].AvailableFreeSpace;
                        }
                        catch
                        {
                            validDrives.RemoveAt(i);
                        }

                    }
                    // 3) Remaining drives have been validated by the above method.  Sort the remaining drives.
                    validDrives.Sort((x, y) => y.AvailableFreeSpace.CompareTo(x.AvailableFreeSpace));

                    // 4) Finalize support folder location.
                    foreach (var drive in validDrives)
                    {
                        var testLocation = Path.Combine(drive.RootDirectory.Name, @"LANDETRO Software\Support");
                        if (ConfirmWritePermissions(testLocation))
                        {
                            tempFolder = testLocation;
                            break;
                        }
                    }
                }


                // If no fixed drive accepts a write, the temp folder is returned even though it
                // failed the checks above.
                return tempFolder;
            }
            catch (Exception)
            {
                // Any unexpected error falls back to the default temp support folder without
                // checking space or write access.
                return Path.Combine(Path.GetTempPath(), @"LANDETRO Software\Support");
            }
        }

        private double GetDriveFreeSpace(string drive)
        {
            double size = 0;
            DriveInfo info = new DriveInfo(drive);

            // B > KB > MB > GB
            size = info.TotalFreeSpace / 1024d / 1024d / 1024d;

            return Math.Round(size, 1);
        }
        
        private bool ConfirmWritePermissions(string path)
        {
            try
            {
                string fileContent = "I am a test file.";
                string testFile = Path.Combine(path, "testfile.txt");

                try
                {
                    // The existing support folder and everything in it is deleted first, so each
                    // check starts from an empty folder; a failed delete is ignored and the create
                    // and write steps below decide the result.
                    Directory.Delete(path, true);
                }
                catch (Exception)
                { 
                    // Do nothing.
                }

                // Creating the directory also creates any missing parent folders.
                Directory.CreateDirectory(path);
                File.WriteAllText(testFile, fileContent);
                // The probe file is removed so only the empty support folder remains.
                File.Delete(testFile);

                // If all operations succeeded, write permissions allowed.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compress the TS folder.
        /// </summary>
        /// <param name="zipArchivePath"></param>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        internal TASK_STATUS Compress(string zipArchivePath, string sourcePath, CancellationToken ct)
        {
            try
            {
                // An earlier archive is removed so the new zip is not mixed with old content.
                if (File.Exists(zipArchivePath))
                {
                    File.Delete(zipArchivePath);
                }
                ct.ThrowIfCancellationRequested();
                // The archive is built on its own thread so CompressCancel can abort it. Compress
                // blocks on Join, so the token is only checked before the worker starts and right
                // after it starts, never while it runs.
                compressionWorker = new Thread(() => CompressTask(zipArchivePath, sourcePath));
                compressionWorker.Start();
                ct.ThrowIfCancellationRequested();
                compressionWorker.Join();
                // This holds whatever CompressTask or CompressCancel last wrote to the shared
                // field.
                return this.compressionStatus;
            }
            catch (OperationCanceledException)
            {
                return TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Compress failed with error: {0}", e.ToString()));
                return TASK_STATUS.Failed;
            }
        }

        private void CompressTask(string zipArchivePath, string sourcePath)
        {
            try
            {
                FastZip compress = new FastZip();
                // The archive is built from sourcePath and all its subfolders; the empty filter
                // strings select every file and directory.
                compress.CreateZip(zipArchivePath, sourcePath, true, string.Empty, string.Empty);
                compressionStatus = TASK_STATUS.Done;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Utilities Compress failed with error: {0}", e.ToString()));
                // A cancelled run keeps its Cancelled status; any other exception is recorded as
                // Failed.
                if (compressionStatus != TASK_STATUS.Cancelled)
                {
                    compressionStatus = TASK_STATUS.Failed;
                }
            }
        }

        internal void CompressCancel()
        {
            if (compressionWorker != null && compressionWorker.IsAlive)
            {
                // The status is set before Abort so that the catch in CompressTask, which runs as
                // the abort unwinds the worker, sees Cancelled and leaves it in place instead of
                // writing Failed.
                compressionStatus = TASK_STATUS.Cancelled;
                compressionWorker.Abort();
            }
        }

        /// <summary>
        /// Task Manager progress is 100%. Calculate how much each task will contribute to the progress bar.
        /// </summary>
        /// <param name="model"></param>
        /// <returns>Returns the amount of proress (0 - 100) a single call to IAction.Execute() will provide.</returns>
        internal int GetProgressIncrement(ProductModel model)
        {
            try
            {
                int count = 0;
                if (model.Actions != null)
                {
                    // Null lists are skipped, so a model with no lists reaches the division with a
                    // count of zero.
                    count = model.Actions.Count(x => x.IsEnabled);
                }
                if (model.EventLogs != null)
                {
                    count = count + model.EventLogs.Count(x => x.IsEnabled);
                }
                if (model.ExternalProcesses != null)
                {
                    count = count + model.ExternalProcesses.Count(x => x.IsEnabled);
                }
                if (model.FileCopyProcesses != null)
                {
                    count = count + model.FileCopyProcesses.Count(x => x.IsEnabled);
                }

                // Integer division truncates: 3 enabled tasks give 33, so three calls reach 99
                // rather than 100. With no enabled tasks the division throws and the catch returns
                // 10.
                var increment = 100 / count;

                return increment;
            }
            catch (Exception)
            {
                return 10;
            }
        }

        internal void DeleteDirectory(string path)
        {
            try
            {
                // Read-only attributes are cleared before each delete, because File.Delete refuses
                // read-only files.
                string[] files = Directory.GetFiles(path);
                string[] dirs = Directory.GetDirectories(path);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                // Subfolders are emptied first so this non-recursive delete finds an empty folder.
                // Any failure stops the walk silently and may leave part of the tree in place.
                Directory.Delete(path, false);
            }
            catch
            {
                // do nothing
            }
        }
        #endregion
    }
}
