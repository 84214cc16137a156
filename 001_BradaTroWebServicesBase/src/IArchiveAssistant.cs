/*
 * Integer-backed enums for archive assistant settings: time units, size units, which item kinds to
 * archive, and when deletion happens.
 */
using System.ServiceModel;

namespace BradaTro.Web.Services.Base
{
    public enum ArchiveAssistant_IntervalType : int
    {
        Minutes = 0,

        Hours = 1,

        Days = 2
    }

    /// <summary>
    /// Each value doubles as a byte multiplier, so 5 × MBytes = 5242880 bytes.
    /// </summary>
    public enum ArchiveAssistant_SizeType : int
    {
        Bytes = 0,

        KBytes = 1024, 

        MBytes = 1024*1024

    }

    public enum ArchiveAssistant_ArchivingMode : int
    {
        All = 0,

        CalendarItemsOnly = 1,

        EmailsOnly = 2
    }

    public enum ArchiveAssistant_DeletionPolicyType : int
    {
        DeleteNever = 0,

        DeleteImmediately = 1,

        DeleteAfterDays = 2
    }

   

}
