using System.Diagnostics;
using System.Runtime.Serialization;

namespace BradaTro.Common.Utilities.Logging {
    /// <summary>
    /// An ILogger that writes trace output to Sys.Diagnostics.Trace.WriteLine
    /// </summary>
    [DataContract]
    public class DebugLogger : ILogger {

        /// <summary>
        /// Constructs a new instance with the indicated category
        /// </summary>
        /// <param name="category">The category for all Trace output</param>
        public DebugLogger(string category) {
            this.category = category;
        }

        #region ILogger Members

        public void Info(string message, params object[] paramStrings) {
            // Formats only when arguments are passed, so a message holding literal braces and no
            // arguments is written as is instead of making string.Format throw.
            if(paramStrings != null && paramStrings.Length > 0) {
                message = string.Format(message, paramStrings);
            }
            Trace.WriteLine(message, category);
        }

        public void Warning(string message, params object[] paramStrings) {
            // Warning and Error only prefix the text and delegate, so arguments are formatted
            // once, in Info.
            Info("warning: " + message, paramStrings);
        }

        public void Error(string message, params object[] paramStrings) {
            Info("error: " + message, paramStrings);
        }

        /// <summary>
        /// Debug output is discarded, including the Debug calls made by Handshaker.
        /// </summary>
        public void Debug(string message, params object[] paramStrings) {
            //do nothing--too much garbage
        }

        #endregion

        [DataMember]
        private string category;
    }
}
