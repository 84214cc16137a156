namespace BradaTro.Outlook.Addon.WcfClient.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ManualArchive.svc")]
        public string ServiceAddress_AnonymousHttp {
            get {
                return ((string)(this["ServiceAddress_AnonymousHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ManualArchive.svc/Windows")]
        public string ServiceAddress_WindowsHttp {
            get {
                return ((string)(this["ServiceAddress_WindowsHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ManualArchiveHttps.svc")]
        public string ServiceAddress_AnonymousHttps {
            get {
                return ((string)(this["ServiceAddress_AnonymousHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ManualArchiveHttps.svc/Windows")]
        public string ServiceAddress_WindowsHttps {
            get {
                return ((string)(this["ServiceAddress_WindowsHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_Services")]
        public string ServiceAddress_VirtualDirectory_NameBaseSuffix {
            get {
                return ((string)(this["ServiceAddress_VirtualDirectory_NameBaseSuffix"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Archiver")]
        public string ServiceAddress_VirtualDirectory_NameBaseDefault {
            get {
                return ((string)(this["ServiceAddress_VirtualDirectory_NameBaseDefault"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ArchiveAssistant.svc")]
        public string ServiceAddress_AnonymousArchiveAssistantHttp {
            get {
                return ((string)(this["ServiceAddress_AnonymousArchiveAssistantHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ArchiveAssistantHttps.svc")]
        public string ServiceAddress_AnonymousArchiveAssistantHttps {
            get {
                return ((string)(this["ServiceAddress_AnonymousArchiveAssistantHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ArchiveAssistant.svc/Windows")]
        public string ServiceAddress_WindowsArchiveAssistantHttp {
            get {
                return ((string)(this["ServiceAddress_WindowsArchiveAssistantHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ArchiveAssistantHttps.svc/Windows")]
        public string ServiceAddress_WindowsArchiveAssistantHttps {
            get {
                return ((string)(this["ServiceAddress_WindowsArchiveAssistantHttps"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersion.svc")]
        public string ServiceAddress_AnonymousCheckVersionHttp {
            get {
                return ((string)(this["ServiceAddress_AnonymousCheckVersionHttp"]));
            }
            set {
                this["ServiceAddress_AnonymousCheckVersionHttp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersionHttps.svc")]
        public string ServiceAddress_AnonymousCheckVersionHttps {
            get {
                return ((string)(this["ServiceAddress_AnonymousCheckVersionHttps"]));
            }
            set {
                this["ServiceAddress_AnonymousCheckVersionHttps"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersion.svc/Windows")]
        public string ServiceAddress_WindowsCheckVersionHttp {
            get {
                return ((string)(this["ServiceAddress_WindowsCheckVersionHttp"]));
            }
            set {
                this["ServiceAddress_WindowsCheckVersionHttp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersionHttps.svc/Windows")]
        public string ServiceAddress_WindowsCheckVersionHttps {
            get {
                return ((string)(this["ServiceAddress_WindowsCheckVersionHttps"]));
            }
            set {
                this["ServiceAddress_WindowsCheckVersionHttps"] = value;
            }
        }
    }
}
