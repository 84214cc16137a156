namespace BradaTro.Outlook.Addon.Core.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/Archiver")]
        public string ServerAddressCustom {
            get {
                return ((string)(this["ServerAddressCustom"]));
            }
            set {
                this["ServerAddressCustom"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseServerAddressGpo {
            get {
                return ((bool)(this["UseServerAddressGpo"]));
            }
            set {
                this["UseServerAddressGpo"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IgnoreSslPolicyErrors {
            get {
                return ((bool)(this["IgnoreSslPolicyErrors"]));
            }
            set {
                this["IgnoreSslPolicyErrors"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DeleteNever")]
        public global::BradaTro.Outlook.Addon.Core.DeletionPolicies LocalDeletionPolicyEmail {
            get {
                return ((global::BradaTro.Outlook.Addon.Core.DeletionPolicies)(this["LocalDeletionPolicyEmail"]));
            }
            set {
                this["LocalDeletionPolicyEmail"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int LocalDeleteAfterDaysEmail {
            get {
                return ((int)(this["LocalDeleteAfterDaysEmail"]));
            }
            set {
                this["LocalDeleteAfterDaysEmail"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LocalDeletionApplyRetroactively {
            get {
                return ((bool)(this["LocalDeletionApplyRetroactively"]));
            }
            set {
                this["LocalDeletionApplyRetroactively"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowWindowsAuthentication {
            get {
                return ((bool)(this["AllowWindowsAuthentication"]));
            }
            set {
                this["AllowWindowsAuthentication"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowFormsAuthentication {
            get {
                return ((bool)(this["AllowFormsAuthentication"]));
            }
            set {
                this["AllowFormsAuthentication"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FormsUsername {
            get {
                return ((string)(this["FormsUsername"]));
            }
            set {
                this["FormsUsername"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FormsPassword {
            get {
                return ((string)(this["FormsPassword"]));
            }
            set {
                this["FormsPassword"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("104857600")]
        public long MessageSizeLimit {
            get {
                return ((long)(this["MessageSizeLimit"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Updated")]
        public global::BradaTro.Outlook.Addon.Core.UpdateFlagsState UpdateFlagsState {
            get {
                return ((global::BradaTro.Outlook.Addon.Core.UpdateFlagsState)(this["UpdateFlagsState"]));
            }
            set {
                this["UpdateFlagsState"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MessageHashUploadCountMax {
            get {
                return ((int)(this["MessageHashUploadCountMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1024")]
        public int MessageContentUploadChunkSizeMin {
            get {
                return ((int)(this["MessageContentUploadChunkSizeMin"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("262144")]
        public int MessageContentUploadChunkSizeMax {
            get {
                return ((int)(this["MessageContentUploadChunkSizeMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25")]
        public int MessageContentUploadCountMax {
            get {
                return ((int)(this["MessageContentUploadCountMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("33554432")]
        public int AdaptiveMemoryFileStreamThreshold {
            get {
                return ((int)(this["AdaptiveMemoryFileStreamThreshold"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BradaTro.Outlook.Addon")]
        public string TempSubfolderName {
            get {
                return ((string)(this["TempSubfolderName"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.2")]
        public string AddonProtocolVersion {
            get {
                return ((string)(this["AddonProtocolVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoRetryArchivingOperationOnError {
            get {
                return ((bool)(this["AutoRetryArchivingOperationOnError"]));
            }
            set {
                this["AutoRetryArchivingOperationOnError"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoCloseProgressDialogOnCompletion {
            get {
                return ((bool)(this["AutoCloseProgressDialogOnCompletion"]));
            }
            set {
                this["AutoCloseProgressDialogOnCompletion"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DeleteMimeTempFiles {
            get {
                return ((bool)(this["DeleteMimeTempFiles"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:05")]
        public global::System.TimeSpan RetryableDelayInitial {
            get {
                return ((global::System.TimeSpan)(this["RetryableDelayInitial"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.505966")]
        public double RetryableDelayExponentiation {
            get {
                return ((double)(this["RetryableDelayExponentiation"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int RetryableAttemptsMax {
            get {
                return ((int)(this["RetryableAttemptsMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        public global::System.TimeSpan RetryableDelayMax {
            get {
                return ((global::System.TimeSpan)(this["RetryableDelayMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServerAddressInstallerStamp {
            get {
                return ((string)(this["ServerAddressInstallerStamp"]));
            }
            set {
                this["ServerAddressInstallerStamp"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UploadOutlookFoldersEntryIDs {
            get {
                return ((bool)(this["UploadOutlookFoldersEntryIDs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ResolveDefaultFolderNamesAgainstAllCultures {
            get {
                return ((bool)(this["ResolveDefaultFolderNamesAgainstAllCultures"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseBase64StreamEncodingToGenerateFileMime {
            get {
                return ((bool)(this["UseBase64StreamEncodingToGenerateFileMime"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseFilesystemLocalPaths {
            get {
                return ((bool)(this["UseFilesystemLocalPaths"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Idle")]
        public global::BradaTro.Outlook.Addon.Core.ArchiveAssistantState ArchiveAssistantState {
            get {
                return ((global::BradaTro.Outlook.Addon.Core.ArchiveAssistantState)(this["ArchiveAssistantState"]));
            }
            set {
                this["ArchiveAssistantState"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long ArchiveAssistantTotalImported {
            get {
                return ((long)(this["ArchiveAssistantTotalImported"]));
            }
            set {
                this["ArchiveAssistantTotalImported"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.DateTime ArchiveAssistantStartDate {
            get {
                return ((global::System.DateTime)(this["ArchiveAssistantStartDate"]));
            }
            set {
                this["ArchiveAssistantStartDate"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        public global::System.TimeSpan ArchiveAssistantPauseInterval {
            get {
                return ((global::System.TimeSpan)(this["ArchiveAssistantPauseInterval"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ArchiveAssistantMaxItemsPerBatch {
            get {
                return ((int)(this["ArchiveAssistantMaxItemsPerBatch"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("52428800")]
        public int ArchiveAssistantMaxSizePerBatchInBytes {
            get {
                return ((int)(this["ArchiveAssistantMaxSizePerBatchInBytes"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ArchiveAssistantStoreExclusions {
            get {
                return ((string)(this["ArchiveAssistantStoreExclusions"]));
            }
            set {
                this["ArchiveAssistantStoreExclusions"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan ArchiveAssistantRetryableDelayInitial {
            get {
                return ((global::System.TimeSpan)(this["ArchiveAssistantRetryableDelayInitial"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.505966")]
        public double ArchiveAssistantRetryableDelayExponentiation {
            get {
                return ((double)(this["ArchiveAssistantRetryableDelayExponentiation"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int ArchiveAssistantRetryableAttemptsMax {
            get {
                return ((int)(this["ArchiveAssistantRetryableAttemptsMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:30:00")]
        public global::System.TimeSpan ArchiveAssistantRetryableDelayMax {
            get {
                return ((global::System.TimeSpan)(this["ArchiveAssistantRetryableDelayMax"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan ArchiveAssistantDelayStart {
            get {
                return ((global::System.TimeSpan)(this["ArchiveAssistantDelayStart"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan ArchiveAssistantHandshakeRetiesInterval {
            get {
                return ((global::System.TimeSpan)(this["ArchiveAssistantHandshakeRetiesInterval"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ArchiveAssistantVerboseDebugging {
            get {
                return ((bool)(this["ArchiveAssistantVerboseDebugging"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int ArchiveAssistantMaxThreadsPerCore {
            get {
                return ((int)(this["ArchiveAssistantMaxThreadsPerCore"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ArchiveAssistantSkipDraftsFolder {
            get {
                return ((bool)(this["ArchiveAssistantSkipDraftsFolder"]));
            }
            set {
                this["ArchiveAssistantSkipDraftsFolder"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ArchiveAssistantAcceptedStoreUnknown {
            get {
                return ((string)(this["ArchiveAssistantAcceptedStoreUnknown"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ArchiveAssistantFailSafeFolderPath {
            get {
                return ((bool)(this["ArchiveAssistantFailSafeFolderPath"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Outbox;Sync Issues;Drafts;Postausgang;Synchronisierungsprobleme;Entwürfe")]
        public string ArchiveAssistantSkipFolders {
            get {
                return ((string)(this["ArchiveAssistantSkipFolders"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DeleteNever")]
        public global::BradaTro.Outlook.Addon.Core.DeletionPolicies LocalDeletionPolicyCalendar {
            get {
                return ((global::BradaTro.Outlook.Addon.Core.DeletionPolicies)(this["LocalDeletionPolicyCalendar"]));
            }
            set {
                this["LocalDeletionPolicyCalendar"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int LocalDeleteAfterDaysCalendar {
            get {
                return ((int)(this["LocalDeleteAfterDaysCalendar"]));
            }
            set {
                this["LocalDeleteAfterDaysCalendar"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ArchiveAssistantSkipDeletedItemFolder {
            get {
                return ((bool)(this["ArchiveAssistantSkipDeletedItemFolder"]));
            }
            set {
                this["ArchiveAssistantSkipDeletedItemFolder"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ArchiveAssistantValidateIPMTreeOnError {
            get {
                return ((bool)(this["ArchiveAssistantValidateIPMTreeOnError"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ArchiveAssistantCalendarAfterElapsedHours {
            get {
                return ((int)(this["ArchiveAssistantCalendarAfterElapsedHours"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public int ArchiveAssistantMapiMillisecondsAccess {
            get {
                return ((int)(this["ArchiveAssistantMapiMillisecondsAccess"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://manuals.example/{language}/mar15user/default.htm#cshid=1068")]
        public string OnlineManualURL {
            get {
                return ((string)(this["OnlineManualURL"]));
            }
        }
    }
}
