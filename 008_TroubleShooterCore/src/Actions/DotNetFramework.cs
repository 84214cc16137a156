/*
 * Lists the .NET Framework versions marked as installed in the registry, then copies a few runtime
 * files from each matching framework folder into the report folder. InstalledDotNetVersions walks
 * the NDP registry subkeys and passes each to GetDotNetVersion. That builds the version list
 * written to the output file and, as a side effect, fills onDiskVersions with candidate install
 * folders. Execute must therefore call it before the copy loop, which reads onDiskVersions. Copy
 * failures are absorbed per folder, while errors while reading the registry fail the whole action.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using TroubleShooter.Core;
    using TroubleShooter.Core.Constants;
    using TroubleShooter.Core.Properties;

    // http://msdn.microsoft.com/en-us/library/kfsatb94.aspx
    internal class DotNetFramework : IAction
    {
        // List of all .NetFramework versions on disk
        private List<string> onDiskVersions;

        // list of locations where .NetFramework is installed
        private List<string> dotnetInstallPaths;

        private string productPath = string.Empty;

        private string filePath = string.Empty;

        public DotNetFramework()
        {
        }

        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("DotNetFramework Action starting <<<");
            string windowsPath = "Microsoft.NET\\Framework";
            string windowsPath64 = "Microsoft.NET\\Framework64";
            // Entries may include a subfolder, but only the file name is kept at the destination,
            // so config\machine.config lands as machine.config.
            string[] fileNames = { @"config\machine.config", "SOS.dll", "mscordacwks.dll" };
            // Both lists are rebuilt on every Execute, so nothing from an earlier run on the same
            // instance carries over. The two roots are the Framework and Framework64 folders under
            // the Windows directory.
            dotnetInstallPaths = new List<string>();
            dotnetInstallPaths.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), windowsPath));
            dotnetInstallPaths.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), windowsPath64));
            onDiskVersions = new List<string>();
            StreamWriter outFile = null;

            try
            {
                ct.ThrowIfCancellationRequested();
                outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File));
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine(Resources.Title_DotNet);
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();
                // This call also fills onDiskVersions, which the copy loop below depends on.
                foreach (var version in InstalledDotNetVersions())
                {
                    outFile.WriteLine(StringExt.InfoLine("Installed Framework version", version.ToString()));
                }

                outFile.Flush();
                string sourcePath, destFolder, destFilePath;                
                DirectoryInfo destDirectory;

                foreach (var path in onDiskVersions)
                {
                    // The try wraps all files of one folder, so the first failing copy skips that
                    // folder's remaining files but not the other folders.
                    try
                    {
                        foreach (var file in fileNames)
                        {
                            sourcePath = Path.Combine(path, file);
                            if (File.Exists(sourcePath))
                            {
                                // Example: path C:\Windows\Microsoft.NET\Framework64\v4.0 with
                                // Folder "DotNet" gives "DotNet Framework64 v4.0", so copies from
                                // Framework and Framework64 of the same version land in separate
                                // folders.
                                destFolder = $"{action.Folder} {new DirectoryInfo(path).Parent.Name} {new DirectoryInfo(path).Name}";
                                // Taking the Name of destFolder keeps only its last path segment,
                                // so a Folder value containing separators does not create nested
                                // folders.
                                destDirectory = new DirectoryInfo(Path.Combine(model.TargetFolder, new DirectoryInfo(destFolder).Name));
                                // Create does nothing if the folder already exists, which happens
                                // when a second file comes from the same source folder.
                                destDirectory.Create();
                                destFilePath = Path.Combine(destDirectory.ToString(), Path.GetFileName(file));
                                // File.Copy without overwrite throws if the target file exists,
                                // for example when TargetFolder already holds copies from an
                                // earlier run.
                                File.Copy(sourcePath, destFilePath);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //continue if one fails
                    }
                }

                Log.Info("DotNetFramework Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception x)
            {
                action.Message = string.Format(Resources.Msg_DotNet, Resources.Name_DotNet);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: DotNetFramework Action failed with error: {0}", x));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Every registry subkey name is tried against both install roots. For each pair, the
        /// version key, its Client subkey and its Full subkey are checked, so one version can be
        /// seen up to six times. Duplicates are dropped in GetDotNetVersion.
        /// </summary>
        private Collection<Version> InstalledDotNetVersions()
        {
            Collection<Version> versions = new Collection<Version>();
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
            {
                if (ndpKey != null)
                {
                    string[] versionNames = ndpKey.GetSubKeyNames();
                    foreach (var versionName in versionNames)
                    {
                        foreach (var dotnetInstallPath in dotnetInstallPaths)
                        {
                            // 1. Are We in the V1, V1.1 or V2.0 case?
                            GetDotNetVersion(ndpKey.OpenSubKey(versionName), versionName, versions, dotnetInstallPath);

                            // 2. Are we in the case where there is a Client Folder
                            GetDotNetVersion(ndpKey.OpenSubKey(versionName).OpenSubKey("Client"), versionName, versions, dotnetInstallPath);

                            // 3. Are we in the case where there is a Full Folder (as of v4.0)
                            GetDotNetVersion(ndpKey.OpenSubKey(versionName).OpenSubKey("Full"), versionName, versions, dotnetInstallPath);
                        }
                    }
                }
            }

            return versions;
        }

        /// <summary>
        /// Does two independent things: records a candidate folder in onDiskVersions, and adds a
        /// Version to versions when the key has Install equal to 1. parentKey is null when Client
        /// or Full does not exist, and the folder check still runs in that case.
        /// </summary>
        private void GetDotNetVersion(RegistryKey parentKey, string subVersionName, Collection<Version> versions, string dotnetInstallPath)
        {
            // For a version to be installed it should have a "Install" key with a DWORD value equal to 1.
            // http://msdn.microsoft.com/en-us/library/hh925568.aspx
            string installPath = Path.Combine(dotnetInstallPath, subVersionName);
            // The folder named after the registry subkey under the given root is preferred, and
            // the key's InstallPath value is used only when that folder is missing. Both are
            // deduplicated by exact string match, so paths that differ only in case or in a
            // trailing separator are kept twice.
            if (Directory.Exists(installPath))
            {
                if (!onDiskVersions.Contains(installPath))
                {
                    onDiskVersions.Add(installPath);
                }
            }
            else if (parentKey != null && parentKey.GetValue("InstallPath") != null)
            {
                installPath = Convert.ToString(parentKey.GetValue("InstallPath"));
                if (!onDiskVersions.Contains(installPath))
                {
                    onDiskVersions.Add(installPath);
                }
            }

            if (parentKey != null)
            {
                string installKeyValue = Convert.ToString(parentKey.GetValue("Install"));
                // Install is compared as text, so a DWORD 1 and a string "1" both pass.
                if (installKeyValue == "1")
                {
                    string version = Convert.ToString(parentKey.GetValue("Version"));
                    // With no Version value, the key name is used with a leading v removed: key
                    // v3.5 gives 3.5.
                    if (string.IsNullOrEmpty(version))
                    {
                        if (subVersionName.StartsWith("v"))
                        {
                            version = subVersionName.Substring(1);
                        }
                        else
                        {
                            version = subVersionName;
                        }
                    }

                    // new Version throws on text that is not a dotted number. No catch sits
                    // between here and Execute, so that fails the whole action.
                    var ver = new Version(version);
                    // Version compares by value, so the same number found through several keys or
                    // roots is listed once.
                    if (!versions.Contains(ver))
                    {
                        versions.Add(ver);
                    }
                }
            }
        }
    }
}
