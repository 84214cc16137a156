namespace TroubleShooter.Core
{
    /// <summary>
    /// This enum contains the status options used throughout the toolkit.
    /// </summary>
    public enum STATUS
    {
        /// <summary>
        /// Idle
        /// </summary>
        NEW = 0x0,

        /// <summary>
        /// In progress
        /// </summary>
        ADD_TROUBLESHOOTING = 0x1,

        /// <summary>
        /// Compressing
        /// </summary>
        ADD_COMPRESSION = 0x2,

        /// <summary>
        /// Uploading files
        /// </summary>
        ADD_UPLOAD = 0x3,

        /// <summary>
        /// Tasks Completed
        /// </summary>
        ADD_END = 0x4,

        /// <summary>
        /// Cancelled
        /// </summary>
        CANCELLED = 0x5,

        /// <summary>
        /// Failed
        /// </summary>
        FAILED = 0x6
    }

    /// <summary>
    /// Task status
    /// </summary>
    [System.SerializableAttribute()]
    public enum TASK_STATUS
    {
        /// <summary>
        /// Idle
        /// </summary>
        Idle,

        /// <summary>
        /// In progress
        /// </summary>
        InProgress,
        
        /// <summary>
        /// Done with task
        /// </summary>
        Done,

        /// <summary>
        /// Failed
        /// </summary>
        Failed,

        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled
    }
}
