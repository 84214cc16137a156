/*
 * Holds the settings of one file set: ID, name, path, filter text, error notification choices,
 * schedule and default options. Several options are ints rather than bools, and FileFilter and
 * ExcludeFileFilter are plain strings, unlike the SqlCeFilter objects on FilesetEntry.
 */
using System;

namespace BradaTro.GARMETIX.Agent.DataStorage {
    public class FileSettings {
        public int FileSetID { get; set; }
        public string FileSetName { get; set; }
        public string FilePath { get; set; }
        public string FileFilter { get; set; }
        public string ExcludeFileFilter { get; set; }
        public bool NotifyErrorBySystemTray { get; set; }
        public bool NotifyErrorByEmail { get; set; }
        public string ErrorEmailAddress { get; set; }
        public int NotifyStatusESO { get; set; }
        public int FileSetEnabled { get; set; }
        public int FileSetSchedule { get; set; }
        public DateTime ScheduleTime { get; set; }
        public int PermitArchiveCustom { get; set; }
        public int SendEmails { get; set; }
        public int FileAllowReplaceDefault { get; set; }
        public int FileShowCompleteDefault { get; set; }
        public int FileShowFailuresDefault { get; set; }
    }
}
