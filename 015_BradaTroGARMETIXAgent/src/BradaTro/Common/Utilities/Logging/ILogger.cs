namespace BradaTro.Common.Utilities.Logging
{
    /// <summary>
    /// Interface for log writers.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes an informational message.
        /// </summary>
        /// <param name="message">The message format.</param>
        /// <param name="paramStrings">The parameters.</param>
        void Info(string message, params object[] paramStrings);

        /// <summary>
        /// Writes a warning message.
        /// </summary>
        /// <param name="message">The message format.</param>
        /// <param name="paramStrings">The parameters.</param>
        void Warning(string message, params object[] paramStrings);

        /// <summary>
        /// Writes an error message.
        /// </summary>
        /// <param name="message">The message format.</param>
        /// <param name="paramStrings">The parameters.</param>
        void Error(string message, params object[] paramStrings);

        /// <summary>
        /// Writes a debug message.
        /// </summary>
        /// <param name="message">The message format.</param>
        /// <param name="paramStrings">The parameters.</param>
        void Debug(string message, params object[] paramStrings);
    }
}
