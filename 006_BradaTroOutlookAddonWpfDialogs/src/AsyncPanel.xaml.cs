/*
 * Runs work on a background task while showing an indeterminate progress bar and disabling chosen
 * elements until the work ends. ExecuteAsync counts the task in, disables the elements, runs the
 * function off the UI thread, then runs the success action back on the Dispatcher. Exceptions from
 * either step go to the embedded error panel. The counter and the enabled states change only on
 * the Dispatcher thread, so overlapping calls share them without locking.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading.Tasks;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs {
    /// <summary>
    /// Interaction logic for AsyncPanel.xaml
    /// </summary>
    public partial class AsyncPanel : UserControl {

        //
        // fields
        const string traceCat = "Outlook.Addon.Dialogs";

        /// <summary>
        /// Number of ExecuteAsync calls still running. The progress bar stays indeterminate while
        /// this is above zero.
        /// </summary>
        int asyncTaskCount = 0;


        //
        // properties
        public ErrorPanel ErrorPanel { get { return errorPanel; } }


        //
        // constructors
        public AsyncPanel() {
            InitializeComponent();
        }


        public Task<bool> ExecuteAsync(Action backgroundAction, Action uiSuccessAction = null, IEnumerable<UIElement> disableElements = null) {
            return ExecuteAsync(backgroundAction.ReturnTrue(), uiSuccessAction == null ? null : uiSuccessAction.AcceptParameter<bool>(), disableElements);
        }
        public Task<bool> ExecuteAsync<TResult>(
            Func<TResult> backgroundFunction, Action<TResult> uiSuccessAction = null, IEnumerable<UIElement> disableElements = null) {
            // Call this on the UI thread whenever disableElements is given, because SetEnabled
            // writes IsEnabled directly on the caller's thread.
            IntroduceAsyncTask();
            Action isEnabledReversals = SetEnabled(disableElements, false);

            return Task<bool>.Factory.StartNew(ErrorCatcher.Wrap<bool>(() => {
                try {
                    TResult result = backgroundFunction();

                    return Dispatcher.SafeInvoke(() => {
                         // If the panel was unloaded while the work ran, the success action is
                         // skipped and the task yields false. It yields true only when both the
                         // background step and the success step succeed.
                         if (!IsLoaded) {
                            return false;
                        }
                        try {
                            if (uiSuccessAction != null) uiSuccessAction(result);
                            return true;
                        } catch (Exception ex) {
                            errorPanel.ReportError(ex);
                            return false;
                        }
                    });

                } catch (Exception ex) {
                    errorPanel.ReportError(ex);
                    return false;
                } finally {
                    // Runs whether the work failed or not, and whether the panel is still loaded or
                    // not, so disabled elements are re-enabled and the count goes down.
                    Dispatcher.SafeInvoke(() => {
                        isEnabledReversals();
                        ConcludeAsyncTask();
                    });
                }
            }, true));
        }

        /// <summary>
        /// Re-dispatches itself when called off the UI thread, so the counter and the progress bar
        /// are only touched there.
        /// </summary>
        void IntroduceAsyncTask() {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.SafeInvoke(IntroduceAsyncTask);
                return;
            }

            asyncTaskCount++;
            activityProgressBar.IsIndeterminate = true;
        }

        void ConcludeAsyncTask() {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.SafeInvoke(ConcludeAsyncTask);
                return;
            }

            asyncTaskCount--;

            // Two overlapping tasks raise the count to 2. The first to finish leaves 1, so the bar
            // keeps moving, and only the second one stops it.
            if (asyncTaskCount == 0) {
                activityProgressBar.IsIndeterminate = false;
            }
        }

        /// <summary>
        /// Returns an undo action that restores each element's prior state, so an element that was
        /// already disabled stays disabled. A null list and null elements are skipped.
        /// </summary>
        Action SetEnabled(IEnumerable<UIElement> elements, bool isEnabled) {
            ICollection<Action> isEnabledReversals = new List<Action>();
            if (elements != null) {
                foreach (UIElement element in elements) {
                    if (element != null) {
                        bool wasEnabled = element.IsEnabled;
                        // A copy made per iteration, so each reversal lambda captures its own
                        // element.
                        var elementInner = element;
                        Action isEnabledReversal = () => {
                            elementInner.IsEnabled = wasEnabled; // Restore the previous state.
                        };
                        isEnabledReversals.Add(isEnabledReversal);

                        // Update the state.
                        element.IsEnabled = isEnabled;
                    }
                }
            }
            return () => {
                foreach (var isEnabledReversal in isEnabledReversals) {
                    isEnabledReversal();
                }
            };
        }

    }

}
