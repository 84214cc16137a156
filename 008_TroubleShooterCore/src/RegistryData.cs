/*
 * Pairs a registry hive with a key path beneath it.
 */
using Microsoft.Win32;

namespace TroubleShooter.Core
{
    public class RegistryData
    {
        public RegistryHive Hive { get; set; }
        public string Path { get; set; }
    }
}
