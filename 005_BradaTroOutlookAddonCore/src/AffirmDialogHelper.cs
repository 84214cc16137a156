using System;
using System.Linq.Expressions;
using System.Threading;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides helpers for operations involving affirm dialogs.
    /// </summary>
    public static class AffirmDialogHelper
    {
        /// <summary>
        /// Launches an affirm dialog as a pseudo-modal dialog on the UI thread and blocks until the dialog is closed.
        /// </summary>
        /// <param name="ownerDialog">The owner dialog.</param>
        /// <param name="affirmDialog">The affirm dialog to launch.</param>
        /// <param name="launchDialog">The delegate to be invoked to actually launch the dialog. Do not directly launch the dialog within the main body of this method, as this would cause the UI thread to block.</param>
        /// <returns><c>True</c> if the user indicated that an action should proceed, or <c>false</c> if the user requested that no action should proceed.</returns>
        /// <exception cref="InvalidOperationException"><paramref name="ownerDialog"/> is not currently on the owner dialog's thread.</exception>
        public static bool LaunchDialog(IOwnerDialog ownerDialog, IAffirmDialog affirmDialog, Action launchDialog)
        {
            // The non-generic overload wraps the single dialog in a factory and adapts the
            // parameterless launch delegate so that it ignores the dialog argument; all waiting
            // logic lives in the generic overload.
            return LaunchDialog<IAffirmDialog>(ownerDialog, () => affirmDialog, launchDialog.AcceptParameter<IAffirmDialog>());
        }

        /// <summary>
        /// Launches an affirm dialog as a pseudo-modal dialog on the UI thread and blocks until the dialog is closed.
        /// </summary>
        /// <typeparam name="TDialog">The affirm dialog type.</typeparam>
        /// <param name="ownerDialog">The owner dialog.</param>
        /// <param name="createDialog">A method that creates a dialog. This is invoked on the UI thread so that any required events may be hooked up before returning.</param>
        /// <param name="launchDialog">The delegate to be invoked to actually launch the dialog. Do not directly launch the dialog within the main body of this method, as this would cause the UI thread to block.</param>
        /// <returns>True if the user indicated that an action should proceed, or false if the user requested that no action should proceed.</returns>
        /// <exception cref="InvalidOperationException"><paramref name="ownerDialog"/> is not currently on the owner dialog's thread.</exception>
        public static bool LaunchDialog<TDialog>(IOwnerDialog ownerDialog, Func<TDialog> createDialog, Action<TDialog> launchDialog) where TDialog : IAffirmDialog
        {
            // Calling this on the UI thread would deadlock: the wait below would block the very
            // thread that must show the dialog and raise Closed.
            if (!ownerDialog.RequiresInvoke())
            {
                throw new InvalidOperationException("An affirm dialog may only be launched as a pseudo-modal dialog from a background thread, as it would otherwise freeze the application UI.");
            }

            // Written by the Affirmed handler on the UI thread and read here after the wait; it
            // stays false when the dialog closes without Affirmed being raised.
            bool isAffirmed = false;
            using (EventWaitHandle handle = new ManualResetEvent(false))
            {
                // Creation, event wiring and launch all run on the UI thread, so the handlers are
                // attached before the dialog can raise Affirmed or Closed.
                ownerDialog.Invoke(() =>
                {
                    var dialog = createDialog();
                    dialog.Affirmed += ErrorCatcher.Wrap(new EventHandler((sender, e) => isAffirmed = true), "Outlook.Addon");
                    // Closed is the only event that releases the wait, so a dialog that never
                    // raises Closed blocks this background thread forever.
                    dialog.Closed += ErrorCatcher.Wrap(new EventHandler((sender, e) => handle.Set()), "Outlook.Addon");

                    launchDialog(dialog);
                });

                // There is no timeout, and the handle is disposed only after this returns, so
                // Closed must fire before the using block ends.
                handle.WaitOne(); // Wait for dialog to be closed.
            }

            return isAffirmed;
        }
    }
}
