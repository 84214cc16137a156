namespace BradaTro.GARMETIX.Agent.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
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
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersion.svc")]
        public string ServiceAddress_ICheckVersionAnonymousHttp {
            get {
                return ((string)(this["ServiceAddress_ICheckVersionAnonymousHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersionHttps.svc")]
        public string ServiceAddress_ICheckVersionAnonymousHttps {
            get {
                return ((string)(this["ServiceAddress_ICheckVersionAnonymousHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersion.svc/Windows")]
        public string ServiceAddress_ICheckVersionWindowsHttp {
            get {
                return ((string)(this["ServiceAddress_ICheckVersionWindowsHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CheckVersionHttps.svc/Windows")]
        public string ServiceAddress_ICheckVersionWindowsHttps {
            get {
                return ((string)(this["ServiceAddress_ICheckVersionWindowsHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileArchiveAssistant.svc")]
        public string ServiceAddress_IFileArchiveAssistantAnonymousHttp {
            get {
                return ((string)(this["ServiceAddress_IFileArchiveAssistantAnonymousHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileArchiveAssistant.svc/Windows")]
        public string ServiceAddress_IFileArchiveAssistantWindowsHttp {
            get {
                return ((string)(this["ServiceAddress_IFileArchiveAssistantWindowsHttp"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileArchiveAssistantHttps.svc")]
        public string ServiceAddress_IFileArchiveAssistantAnonymousHttps {
            get {
                return ((string)(this["ServiceAddress_IFileArchiveAssistantAnonymousHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FileArchiveAssistantHttps.svc/Windows")]
        public string ServiceAddress_IFileArchiveAssistantWindowsHttps {
            get {
                return ((string)(this["ServiceAddress_IFileArchiveAssistantWindowsHttps"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3.2")]
        public string ProtocolVersion {
            get {
                return ((string)(this["ProtocolVersion"]));
            }
        }
    }
}
