namespace BradaTro.GARMETIX.Agent.Properties {
    using System;

    /// <summary>
    /// The agent application's texts and icon (Resources.resx), looked up in the current UI culture. The activity
    /// texts (ActivityCode_ followed by the code) are read by name through ActivityInformationDataItem.ResourceManager.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BradaTro.GARMETIX.Agent.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Icon MainIcon {
            get { return ((System.Drawing.Icon)(ResourceManager.GetObject("MainIcon", resourceCulture))); }
        }

        internal static string AddSyncFolderWizard_InfoEdit {
            get { return ResourceManager.GetString("AddSyncFolderWizard_InfoEdit", resourceCulture); }
        }

        internal static string AddSyncFolderWizard_InvalidLocalFolder {
            get { return ResourceManager.GetString("AddSyncFolderWizard_InvalidLocalFolder", resourceCulture); }
        }

        internal static string AddSyncFolderWizard_InvalidSystemFolder {
            get { return ResourceManager.GetString("AddSyncFolderWizard_InvalidSystemFolder", resourceCulture); }
        }

        internal static string AddSyncFolderWizard_NoDestinationFolder {
            get { return ResourceManager.GetString("AddSyncFolderWizard_NoDestinationFolder", resourceCulture); }
        }

        internal static string AddSyncFolderWizard_NoLocalFolder {
            get { return ResourceManager.GetString("AddSyncFolderWizard_NoLocalFolder", resourceCulture); }
        }

        internal static string AgentSettings_Advanced_ResyncFiles {
            get { return ResourceManager.GetString("AgentSettings_Advanced_ResyncFiles", resourceCulture); }
        }

        internal static string AgentSettings_Advanced_ResyncWarning {
            get { return ResourceManager.GetString("AgentSettings_Advanced_ResyncWarning", resourceCulture); }
        }

        internal static string AgentSettings_ProblemSave {
            get { return ResourceManager.GetString("AgentSettings_ProblemSave", resourceCulture); }
        }

        internal static string AgentSettings_Sync_EditSyncFolder {
            get { return ResourceManager.GetString("AgentSettings_Sync_EditSyncFolder", resourceCulture); }
        }

        internal static string AgentSettings_Sync_InvalidSyncFolders {
            get { return ResourceManager.GetString("AgentSettings_Sync_InvalidSyncFolders", resourceCulture); }
        }

        internal static string AgentSettings_Sync_ModifyDefaultSyncFolder {
            get { return ResourceManager.GetString("AgentSettings_Sync_ModifyDefaultSyncFolder", resourceCulture); }
        }

        internal static string AgentSettings_Sync_NoSyncFolderSelected {
            get { return ResourceManager.GetString("AgentSettings_Sync_NoSyncFolderSelected", resourceCulture); }
        }

        internal static string AgentSettings_Sync_RemoveSyncFolder {
            get { return ResourceManager.GetString("AgentSettings_Sync_RemoveSyncFolder", resourceCulture); }
        }

        internal static string AgentSettings_Sync_SettingsNotSaved {
            get { return ResourceManager.GetString("AgentSettings_Sync_SettingsNotSaved", resourceCulture); }
        }

        internal static string AgentSettings_Sync_ToggleSyncFolder {
            get { return ResourceManager.GetString("AgentSettings_Sync_ToggleSyncFolder", resourceCulture); }
        }

        internal static string AgentSettings_Title {
            get { return ResourceManager.GetString("AgentSettings_Title", resourceCulture); }
        }

        internal static string AgentSettings_UsernameChanged {
            get { return ResourceManager.GetString("AgentSettings_UsernameChanged", resourceCulture); }
        }

        internal static string Common_AlreadyRunning {
            get { return ResourceManager.GetString("Common_AlreadyRunning", resourceCulture); }
        }

        internal static string Common_FileDeleted {
            get { return ResourceManager.GetString("Common_FileDeleted", resourceCulture); }
        }

        internal static string Common_FilesCouldNotBeUploaded {
            get { return ResourceManager.GetString("Common_FilesCouldNotBeUploaded", resourceCulture); }
        }

        internal static string Common_Finish {
            get { return ResourceManager.GetString("Common_Finish", resourceCulture); }
        }

        internal static string Common_NA {
            get { return ResourceManager.GetString("Common_NA", resourceCulture); }
        }

        internal static string Common_Next {
            get { return ResourceManager.GetString("Common_Next", resourceCulture); }
        }

        internal static string Common_NoUpdates {
            get { return ResourceManager.GetString("Common_NoUpdates", resourceCulture); }
        }

        internal static string Common_OnlineHelpURL {
            get { return ResourceManager.GetString("Common_OnlineHelpURL", resourceCulture); }
        }

        internal static string Common_Started {
            get { return ResourceManager.GetString("Common_Started", resourceCulture); }
        }

        internal static string MailboxSelection_AlreadyInUse {
            get { return ResourceManager.GetString("MailboxSelection_AlreadyInUse", resourceCulture); }
        }

        internal static string MailboxSelection_CouldNotAddMailbox {
            get { return ResourceManager.GetString("MailboxSelection_CouldNotAddMailbox", resourceCulture); }
        }

        internal static string MailboxSelection_CouldNotLoadMailboxes {
            get { return ResourceManager.GetString("MailboxSelection_CouldNotLoadMailboxes", resourceCulture); }
        }

        internal static string MailboxSelection_CouldNotRemoveMailbox {
            get { return ResourceManager.GetString("MailboxSelection_CouldNotRemoveMailbox", resourceCulture); }
        }

        internal static string MailboxSelection_SameFolder {
            get { return ResourceManager.GetString("MailboxSelection_SameFolder", resourceCulture); }
        }

        internal static string MainAgent_About {
            get { return ResourceManager.GetString("MainAgent_About", resourceCulture); }
        }

        internal static string MainAgent_Exit {
            get { return ResourceManager.GetString("MainAgent_Exit", resourceCulture); }
        }

        internal static string MainAgent_ExitCaption {
            get { return ResourceManager.GetString("MainAgent_ExitCaption", resourceCulture); }
        }

        internal static string MainAgent_ExitMessage {
            get { return ResourceManager.GetString("MainAgent_ExitMessage", resourceCulture); }
        }

        internal static string MainAgent_Help {
            get { return ResourceManager.GetString("MainAgent_Help", resourceCulture); }
        }

        internal static string MainAgent_OpenMainWindow {
            get { return ResourceManager.GetString("MainAgent_OpenMainWindow", resourceCulture); }
        }

        internal static string MainAgent_OpenWebPage {
            get { return ResourceManager.GetString("MainAgent_OpenWebPage", resourceCulture); }
        }

        internal static string MainAgent_Settings {
            get { return ResourceManager.GetString("MainAgent_Settings", resourceCulture); }
        }

        internal static string MainAgent_Summary_NoConflicts {
            get { return ResourceManager.GetString("MainAgent_Summary_NoConflicts", resourceCulture); }
        }

        internal static string MainAgent_Summary_ResolveConflicts {
            get { return ResourceManager.GetString("MainAgent_Summary_ResolveConflicts", resourceCulture); }
        }

        internal static string MainAgent_Title {
            get { return ResourceManager.GetString("MainAgent_Title", resourceCulture); }
        }

        internal static string ResolveConflicts_CouldNotFindFile {
            get { return ResourceManager.GetString("ResolveConflicts_CouldNotFindFile", resourceCulture); }
        }

        internal static string ResolveConflicts_CouldNotResolve {
            get { return ResourceManager.GetString("ResolveConflicts_CouldNotResolve", resourceCulture); }
        }

        internal static string ResolveConflicts_KeepMineMessage {
            get { return ResourceManager.GetString("ResolveConflicts_KeepMineMessage", resourceCulture); }
        }

        internal static string ResolveConflicts_KeepTheirsMessage {
            get { return ResourceManager.GetString("ResolveConflicts_KeepTheirsMessage", resourceCulture); }
        }

        internal static string ResolveConflicts_Title {
            get { return ResourceManager.GetString("ResolveConflicts_Title", resourceCulture); }
        }

        internal static string UploadFile_MultipleFiles {
            get { return ResourceManager.GetString("UploadFile_MultipleFiles", resourceCulture); }
        }

        internal static string UploadFile_NotUploaded {
            get { return ResourceManager.GetString("UploadFile_NotUploaded", resourceCulture); }
        }

        internal static string UploadFile_SpecialFolder {
            get { return ResourceManager.GetString("UploadFile_SpecialFolder", resourceCulture); }
        }

        internal static string UploadFile_Upload {
            get { return ResourceManager.GetString("UploadFile_Upload", resourceCulture); }
        }

        internal static string UploadFile_Uploaded {
            get { return ResourceManager.GetString("UploadFile_Uploaded", resourceCulture); }
        }
    }
}
