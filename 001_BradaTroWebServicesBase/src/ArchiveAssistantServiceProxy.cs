/*
 * Shared values for the archiving service contracts: string error identifiers held as constants in
 * a struct, plus integer-backed enums for operation result codes, an include/exclude mode and a
 * choice between local time zone and UTC. None of these types hold state; they are only named
 * values.
 */
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace BradaTro.Web.Services.Base {
    public struct Error_Constants {

        public const string AgentNotFound = "AgentNotFound";

        public const string ArchiveAssistantDisabled = "ArchiveAssistantDisabled";

        public const string ArchiveAssistantSettingsIdMismatch = "ArchiveAssistantSettingsIdMismatch";

        /// <summary>
        /// The value is "EmptyCredentials", not the constant's own name, so any code that matches
        /// error strings must compare against that text.
        /// </summary>
        public const string CredentialsNull = "EmptyCredentials";

        public const string ExcludedUserAuthenticationFailure = "ExcludedUserAuthenticationFailure";

        public const string GARMETIXConfigNotSet = "GARMETIXConfigNotSet";

        public const string FaxArchiveAssistantDisabled = "FaxArchiveAssistantDisabled";

        public const string FormsAuthenticationFailure = "FormsAuthenticationFailure";

        public const string GeneralError = "GeneralError";

        public const string InvalidToken = "InvalidToken";

        public const string LicenseExpiredOrNotValid = "LicenseExpiredOrNotValid";

        public const string ManualArchivingDisabled = "ManualArchivingDisabled";

        public const string NotImplemented = "NotImplemented";

        public const string SearchModeError = "SearchModeError";

        public const string WindowsAuthenticationFailure = "WindowsAuthenticationFailure";
    }
    
    /// <summary>
    /// Codes fall into a low group (0 to 2) and a contiguous block from 6600 to 6612; 3 through
    /// 6599 have no name, so casting such an int yields an unnamed value.
    /// </summary>
    public enum ReturnCode : int {
        
        OK = 0,
        
        GeneralError = 1,

        CORE_Empty = 2,

        CORE_Uknown = 6600,

        CORE_QueueFull = 6601,

        CORE_TargetSaveFailed = 6602,

        CORE_MessageNotFound = 6603,

        CORE_CompressionFailed = 6604,

        CORE_ReadFromCSFailed = 6605,

        CORE_ChunkSequenceViolation = 6606,

        CORE_MaximumChunkSizeExceeded = 6607,

        STORE_StoreFail = 6608,

        STORE_StoreNotFound = 6609,

        QueryFailed = 6610,

        QueryTaskFailed = 6611,

        ServiceThrewException = 6612,
    }
    
    public enum ExclMode : int {
        
        Include = 0,
        
        Exclude = 1,
        
        /// <summary>
        /// None is a third state with value 2, distinct from both Include and Exclude.
        /// </summary>
        None = 2,
    }
}

namespace BradaTro.Web.Services.Base
{
    public enum HashEvalOn : int {
        
        LocalTimeZone = 0,
        
        UTC = 1,
    }
}
