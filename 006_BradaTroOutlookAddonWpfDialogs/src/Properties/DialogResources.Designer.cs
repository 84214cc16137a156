namespace BradaTro.Outlook.Addon.WpfDialogs.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class DialogResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal DialogResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("BradaTro.Outlook.Addon.WpfDialogs.Properties.DialogResources", typeof(DialogResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AnyDialog_Resume {
            get {
                return ResourceManager.GetString("AnyDialog_Resume", resourceCulture);
            }
        }

        public static string AnyDialog_Stop {
            get {
                return ResourceManager.GetString("AnyDialog_Stop", resourceCulture);
            }
        }

        public static string ArchiveProgressDialog_ArchivedTotal {
            get {
                return ResourceManager.GetString("ArchiveProgressDialog_ArchivedTotal", resourceCulture);
            }
        }

        public static string ArchiveProgressDialog_RatioComplete {
            get {
                return ResourceManager.GetString("ArchiveProgressDialog_RatioComplete", resourceCulture);
            }
        }

        public static string ArchiveProgressDialog_ReportErrorBlocking {
            get {
                return ResourceManager.GetString("ArchiveProgressDialog_ReportErrorBlocking", resourceCulture);
            }
        }

        public static string ArchiveProgressDialog_ReportErrorRetrying {
            get {
                return ResourceManager.GetString("ArchiveProgressDialog_ReportErrorRetrying", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_Completion {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_Completion", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_Initialization {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_Initialization", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_MessageContentGeneration {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_MessageContentGeneration", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_MessageContentUploading {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_MessageContentUploading", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_MessageEnumeration {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_MessageEnumeration", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_MessageHashGeneration {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_MessageHashGeneration", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_MessageHashUploading {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_MessageHashUploading", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_PhaseNumber {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_PhaseNumber", resourceCulture);
            }
        }

        public static string ArchiveProgressPhase_TestClient {
            get {
                return ResourceManager.GetString("ArchiveProgressPhase_TestClient", resourceCulture);
            }
        }

        public static string ArchiveToDialog_Title_Files {
            get {
                return ResourceManager.GetString("ArchiveToDialog_Title_Files", resourceCulture);
            }
        }

        public static string ArchiveToDialog_Title_Folder {
            get {
                return ResourceManager.GetString("ArchiveToDialog_Title_Folder", resourceCulture);
            }
        }

        public static string ArchiveToDialog_Title_Items {
            get {
                return ResourceManager.GetString("ArchiveToDialog_Title_Items", resourceCulture);
            }
        }

        public static string ErrorPanel_GenericErrorMessage {
            get {
                return ResourceManager.GetString("ErrorPanel_GenericErrorMessage", resourceCulture);
            }
        }
    }
}
