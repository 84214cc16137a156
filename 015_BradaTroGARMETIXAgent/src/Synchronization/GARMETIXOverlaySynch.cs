using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace BradaTro.GARMETIX.Agent.Synchronization
{
    /// <summary>
    /// Hands the overlay state of each synchronized file to the Explorer shell extension, which
    /// reads Data\OverlayStates.xml beside the executing assembly: local folder → file name → state.
    /// </summary>
    public class GARMETIXOverlaySynch
    {
        private static readonly string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data\\OverlayStates.xml");
        private readonly Dictionary<string, Dictionary<string, ItemState>> folders = new Dictionary<string, Dictionary<string, ItemState>>();

        /// <summary>
        /// Replaces the states kept for one local folder.
        /// </summary>
        public void SetFilesState(string folder, Dictionary<string, ItemState> filesStates)
        {
            lock (folders)
            {
                folders[folder] = new Dictionary<string, ItemState>(filesStates);
                using (var stream = new FileStream(fileName, FileMode.Create))
                {
                    new DataContractSerializer(folders.GetType()).WriteObject(stream, folders);
                }
            }
        }
    }
}
