using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Runs add-in code so that no exception leaves it: every error is traced under the caller's
    /// category; unless traceOnly is set, the user is told in a message box as well. Background
    /// work (tasks, timers) passes traceOnly, so its errors only go to the trace.
    /// </summary>
    public static class ErrorCatcher
    {
        private const string traceCatDefault = "Outlook.Addon";

        public static void Execute(Action action, string traceCategory = traceCatDefault, bool traceOnly = false)
        {
            Execute(action.ReturnTrue(), traceCategory, traceOnly);
        }

        /// <summary>
        /// Returns the function's result, or the default of TResult when it threw.
        /// </summary>
        public static TResult Execute<TResult>(Func<TResult> function, string traceCategory = traceCatDefault, bool traceOnly = false)
        {
            try
            {
                return function();
            }
            catch (Exception exception)
            {
                Report(exception, traceCategory, traceOnly);
                return default(TResult);
            }
        }

        public static Action Wrap(Action action, bool traceOnly = false, string traceCategory = traceCatDefault)
            => () => Execute(action, traceCategory, traceOnly);

        public static Func<TResult> Wrap<TResult>(Func<TResult> function, bool traceOnly = false, string traceCategory = traceCatDefault)
            => () => Execute(function, traceCategory, traceOnly);

        public static EventHandler Wrap(EventHandler handler, string traceCategory = traceCatDefault)
            => (sender, e) => Execute(() => handler(sender, e), traceCategory);

        /// <summary>
        /// For the archive assistant's passes: a failure is traced and reported to the server as
        /// the user's error status.
        /// </summary>
        public static Action WrapAndUpdateStatus(Action action, string traceCategory)
            => () =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Report(exception, traceCategory, true);
                    Execute(() => StatusCoordinator.Instance.UpdateStatus(BradaTro.Web.Services.Base.User.ArchiveStatus.ErrorGeneral), traceCategory, true);
                }
            };

        private static void Report(Exception exception, string traceCategory, bool traceOnly)
        {
            Trace.WriteLine("Error caught." + Environment.NewLine + exception, traceCategory);
            if (traceOnly)
                return;
            // Shown from a thread of its own, so the host's thread goes on while the message is up.
            var localizable = exception as ILocalizableException;
            var message = localizable != null ? localizable.LocalizedMessage : exception.Message;
            var messageThread = new Thread(() =>
            {
                try
                {
                    MessageBox.Show(message, "Archive", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception messageException)
                {
                    Trace.WriteLine("Error message could not be shown." + Environment.NewLine + messageException, traceCategory);
                }
            }) { IsBackground = true };
            messageThread.SetApartmentState(ApartmentState.STA);
            messageThread.Start();
        }
    }
}
