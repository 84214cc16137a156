/*
 * Shows the progress of an archive run in a WPF dialog while a worker thread drives it through a
 * fixed series of phases. Each public update or report call goes through ExecuteUponResume, which
 * waits on a shared manual-reset event while the dialog is paused and then runs the change on the
 * UI thread. The overall bar value comes from per-phase weights: the weights of all earlier phases
 * plus the done fraction of the current phase's weight, divided by the sum of all weights. Pausing
 * comes from the pause button or a blocking error. Closing the dialog marks it concluded and
 * releases the event, so a waiting worker call ends in DialogClosedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WpfDialogs.Properties;
using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Interaction logic for ArchiveProgressDialog.xaml
    /// </summary>
    public partial class ArchiveProgressDialog : DialogWindow, IArchiveProgressDialog
    {
        #region Private fields

        /// <summary>
        /// Each text is a format string whose {0} receives the phase number text built in
        /// ConstructPhaseDescription, or an empty string for unnumbered phases.
        /// </summary>
        private static readonly IDictionary<ArchiveProgressPhase, string> PhaseDescriptions
            = new Dictionary<ArchiveProgressPhase, string>
            {
                { ArchiveProgressPhase.Initialization,          DialogResources.ArchiveProgressPhase_Initialization        },
                { ArchiveProgressPhase.TestClient,              DialogResources.ArchiveProgressPhase_TestClient            },
                { ArchiveProgressPhase.MessageEnumeration,      DialogResources.ArchiveProgressPhase_MessageEnumeration    },
                { ArchiveProgressPhase.MessageHashGeneration,   DialogResources.ArchiveProgressPhase_MessageHashGeneration },
                { ArchiveProgressPhase.MessageHashUploading,    DialogResources.ArchiveProgressPhase_MessageHashUploading  },
                { ArchiveProgressPhase.MessageContentGeneration,DialogResources.ArchiveProgressPhase_MessageContentGeneration },
                { ArchiveProgressPhase.MessageContentUploading, DialogResources.ArchiveProgressPhase_MessageContentUploading },
                { ArchiveProgressPhase.Completion,              DialogResources.ArchiveProgressPhase_Completion            },
            };

        /// <summary>
        /// Initialization and Completion map to null, so their descriptions carry no "n of m"
        /// number.
        /// </summary>
        private static readonly IDictionary<ArchiveProgressPhase, int?> PhaseNumbers
            = new Dictionary<ArchiveProgressPhase, int?>
            {
                { ArchiveProgressPhase.Initialization,          null    },
                { ArchiveProgressPhase.TestClient,              1       },
                { ArchiveProgressPhase.MessageEnumeration,      2       },
                { ArchiveProgressPhase.MessageHashGeneration,   3       },
                { ArchiveProgressPhase.MessageHashUploading,    4       },
                { ArchiveProgressPhase.MessageContentGeneration,5       },
                { ArchiveProgressPhase.MessageContentUploading, 6       },
                { ArchiveProgressPhase.Completion,              null    },
            };
        /// <summary>
        /// Nulls count as 0, so with this table the maximum, and the "of m" in every numbered
        /// phase, is 6.
        /// </summary>
        private static int PhaseNumbersMax = PhaseNumbers.Max(phaseNumber => phaseNumber.Value ?? 0);

        /// <summary>
        /// Relative share of the bar for each phase; the values sum to 65. Completion weighs 0, so
        /// reaching it adds nothing beyond the earlier phases.
        /// </summary>
        private static readonly IDictionary<ArchiveProgressPhase, double> PhaseWeightsDefault
            = new Dictionary<ArchiveProgressPhase, double>
            {
                { ArchiveProgressPhase.Initialization,           1 },
                { ArchiveProgressPhase.TestClient,               6 },
                { ArchiveProgressPhase.MessageEnumeration,      10 },
                { ArchiveProgressPhase.MessageHashGeneration,   10 },
                { ArchiveProgressPhase.MessageHashUploading,     8 },
                { ArchiveProgressPhase.MessageContentGeneration,10 },
                { ArchiveProgressPhase.MessageContentUploading, 20 },
                { ArchiveProgressPhase.Completion,               0 },
            };

        /// <summary>
        /// Captured on the first UpdateBusyState call so the original brush can be restored after
        /// the bar has been greyed out.
        /// </summary>
        private Brush progressBarForegroundDefault;
        /// <summary>
        /// Pause a worker thread takes in Retire between showing the concluded state and closing,
        /// so the finished state stays visible briefly.
        /// </summary>
        private static readonly TimeSpan RetireDelay = TimeSpan.FromMilliseconds(1000);

        #endregion

        #region Public members

        public static readonly DependencyProperty PhaseDescriptionProperty
            = DependencyProperty.Register("PhaseDescription", typeof(string),
                typeof(ArchiveProgressDialog), new UIPropertyMetadata());

        public static readonly DependencyProperty ProgressDescriptionProperty
            = DependencyProperty.Register("ProgressDescription", typeof(string),
                typeof(ArchiveProgressDialog), new UIPropertyMetadata());

        public static readonly DependencyProperty ProgressRatioProperty
            = DependencyProperty.Register("ProgressRatio", typeof(double),
                typeof(ArchiveProgressDialog), new UIPropertyMetadata());

        /// <summary>
        /// The changed callback refreshes the bar's busy look whenever the pause state flips.
        /// </summary>
        public static readonly DependencyProperty IsPausedProperty
            = DependencyProperty.Register("IsPaused", typeof(bool),
                typeof(ArchiveProgressDialog), new UIPropertyMetadata(OnIsPausedChanged));

        /// <summary>
        /// Like IsPaused, a change re-runs UpdateBusyState so a concluded run shows a grey bar.
        /// </summary>
        public static readonly DependencyProperty IsConcludedProperty
            = DependencyProperty.Register("IsConcluded", typeof(bool),
                typeof(ArchiveProgressDialog), new UIPropertyMetadata(OnIsConcludedChanged));

        /// <summary>
        /// Last applied phase and counts; UpdateProgressInner compares against them to skip
        /// repeats, and the one-argument UpdateProgress reuses Phase and PhaseProgressTotal.
        /// </summary>
        public ArchiveProgressPhase Phase { get; private set; }
        public double PhaseProgressSoFar { get; private set; }
        public double PhaseProgressTotal { get; private set; }
        private IDictionary<ArchiveProgressPhase, double> PhaseWeights { get; set; }
        /// <summary>
        /// For each phase, the sum of weights of phases with a lower enum value; filled by
        /// InitializePhaseWeights.
        /// </summary>
        private IDictionary<ArchiveProgressPhase, double> PhaseWeightsFormer { get; set; }
        private double PhaseWeightsTotal { get; set; }

        public string PhaseDescription { get { return (string) GetValue(PhaseDescriptionProperty); } set { SetValue(PhaseDescriptionProperty, value); } }
        public string ProgressDescription { get { return (string) GetValue(ProgressDescriptionProperty); } set { SetValue(ProgressDescriptionProperty, value); } }
        public double ProgressRatio { get { return (double) GetValue(ProgressRatioProperty); } set { SetValue(ProgressRatioProperty, value); } }
        public bool IsPaused { get { return (bool) GetValue(IsPausedProperty); } set { SetValue(IsPausedProperty, value); } }
        public bool IsConcluded { get { return (bool) GetValue(IsConcludedProperty); } set { SetValue(IsConcludedProperty, value); } }

        /// <summary>
        /// Chains to the public constructor with a null coordinator.
        /// </summary>
        private ArchiveProgressDialog()
            : this(null)
        {
        }

        /// <summary>
        /// Create a new instance of the ArchiveProgressDialog class.
        /// </summary>
        public ArchiveProgressDialog(ArchivingCoordinator archivingCoordinator)
            : base(archivingCoordinator)
        {
            // Must run first: UpdateBusyState and the error methods use the progressBar and
            // errorPanel elements it creates.
            InitializeComponent();

            // Weights must exist before the Loaded handler's first UpdateProgress reads them.
            InitializePhaseWeights();
        }

        #endregion

        #region Protected methods

        internal void InitializePhaseWeights()
        {
            // Copies the static defaults so the instance has its own table.
            var phaseWeights = new Dictionary<ArchiveProgressPhase, double>(PhaseWeightsDefault);
            PhaseWeights = phaseWeights;
            PhaseWeightsTotal = phaseWeights.Values.Sum();
            // Prefix sums keyed by phase, using the enum's ordering through the < comparison; with
            // the listed order, the phase after three phases weighing 1, 6 and 10 gets 17.
            PhaseWeightsFormer = phaseWeights.Keys.ToDictionary(phase => phase,
                phase => phaseWeights.Where(phaseWeight => phaseWeight.Key < phase).Sum(phaseWeight => phaseWeight.Value));
        }

        public override void Launch()
        {
            // Called from another thread, the method re-enters itself through the dispatcher and
            // returns, so the body below only runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.SafeInvoke((Action) Launch);
                return;
            }

            // Applies the grey or normal bar look for the current pause and concluded state before
            // the window is shown.
            UpdateBusyState();

            base.Launch();
        }

        /// <summary>
        /// Starts signalled so worker calls pass straight through; SetPauseState resets it to hold
        /// them while paused.
        /// </summary>
        private readonly EventWaitHandle pauseWaitHandle = new ManualResetEvent(true);

        /// <summary>
        /// Starts a phase from zero with a known total.
        /// </summary>
        public void UpdateProgress(ArchiveProgressPhase phase, double phaseProgressTotal)
        {
            UpdateProgress(phase, 0, phaseProgressTotal);
        }

        /// <summary>
        /// Advances within the current phase, keeping its phase and total.
        /// </summary>
        public void UpdateProgress(double phaseProgressSoFar)
        {
            UpdateProgress(Phase, phaseProgressSoFar, PhaseProgressTotal);
        }

        private void UpdateProgress(ArchiveProgressPhase phase, double phaseProgressSoFar, double phaseProgressTotal)
        {
            // Marshalled and gated by pause; from a worker thread this blocks while the dialog is
            // paused.
            ExecuteUponResume(() => UpdateProgressInner(phase, phaseProgressSoFar, phaseProgressTotal));
        }

        private void UpdateProgressInner(ArchiveProgressPhase phase, double phaseProgressSoFar, double phaseProgressTotal)
        {
            // Clamps so the done fraction never exceeds 1; 12 done of 10 becomes 12 of 12.
            if (phaseProgressTotal < phaseProgressSoFar)
            {
                phaseProgressTotal = phaseProgressSoFar;
            }

            // Identical repeated updates return early and touch no UI properties.
            if (Phase == phase && PhaseProgressSoFar == phaseProgressSoFar && PhaseProgressTotal == phaseProgressTotal)
            {
                return;
            }
            Phase = phase;
            PhaseProgressSoFar = phaseProgressSoFar;
            PhaseProgressTotal = phaseProgressTotal;

            PhaseDescription = ConstructPhaseDescription(phase);
            ProgressDescription = ConstructProgressDescription(phase, phaseProgressSoFar, phaseProgressTotal);

            // total progress = previous phase weights + phase weight, scaled phase progress so far, divided by sum of phase weights
            double phaseWeightsSumBeforePhase = PhaseWeightsFormer[phase];
            double phaseWeight = PhaseWeights[phase];
            double progressTotalPhaseFormer = phaseWeightsSumBeforePhase;
            // A zero total leaves the phase contributing nothing and avoids dividing by zero.
            if (phaseProgressTotal > 0)
            {
                progressTotalPhaseFormer += phaseProgressSoFar / phaseProgressTotal * phaseWeight;
            }
            // With 27 weight before the phase, a phase weight of 8 and 50 of 100 done: (27 + 4) /
            // 65 ≈ 0.48.
            double progressTotal = progressTotalPhaseFormer / PhaseWeightsTotal;
            ProgressRatio = progressTotal;

            // Fresh progress clears any error panel, such as a retry warning from
            // ReportErrorRetrying.
            SuppressErrorInner();
        }

        private string ConstructPhaseDescription(ArchiveProgressPhase phase)
        {
            string phaseDescription = PhaseDescriptions[phase];
            int? phaseNumber;
            string phaseNumberDisplay;
            // For phase 3 this adds a space and the PhaseNumber resource formatted with 3 and 6;
            // phases mapped to null or missing get nothing.
            if (PhaseNumbers.TryGetValue(phase, out phaseNumber) && phaseNumber.HasValue)
            {
                phaseNumberDisplay = " " + string.Format(DialogResources.ArchiveProgressPhase_PhaseNumber, phaseNumber, PhaseNumbersMax);
            }
            else
            {
                phaseNumberDisplay = "";
            }
            phaseDescription = string.Format(phaseDescription, phaseNumberDisplay);
            return phaseDescription;
        }

        /// <summary>
        /// Completion shows only the archived total; a zero total, as in the Loaded call, shows an
        /// empty string; otherwise "so far of total".
        /// </summary>
        private string ConstructProgressDescription(ArchiveProgressPhase phase, double phaseProgressSoFar, double phaseProgressTotal)
        {
            if (phase == ArchiveProgressPhase.Completion)
            {
                return string.Format(DialogResources.ArchiveProgressDialog_ArchivedTotal, FormatProgressValue(phaseProgressTotal));
            }
            else if (phaseProgressTotal == 0)
            {
                return "";
            }
            else
            {
                return string.Format(DialogResources.ArchiveProgressDialog_RatioComplete, FormatProgressValue(phaseProgressSoFar), FormatProgressValue(phaseProgressTotal));
            }
        }

        private string FormatProgressValue(double progress)
        {
            // The small offset stops a value such as 2.9999999 from flooring to 2 instead of 3.
            progress += 0.0001; // deal with floating point precision issues
            // Flooring means a partly finished item is not shown as done, so 9.6 displays as 9; N0
            // adds the culture's digit grouping.
            return Math.Floor(progress).ToString("N0");
        }

        public void ReportErrorRetrying(Exception error)
        {
            ExecuteUponResume(() => ReportErrorRetryingInner(error));
        }

        private void ReportErrorRetryingInner(Exception error)
        {
            string description = DialogResources.ArchiveProgressDialog_ReportErrorRetrying;
            // A retry is only a dismissable warning and does not pause the run.
            errorPanel.CanDismiss = true;
            errorPanel.ReportError(error, description, isWarning: true);
        }

        public void ReportErrorBlocking(Exception error)
        {
            // From a worker thread the first call pauses and resets the event, so the second call
            // waits until the user resumes and only then clears the error. If the dialog is closed
            // instead, the second call throws DialogClosedException.
            ExecuteUponResume(() => ReportErrorBlockingPreResume(error));
            ExecuteUponResume(() => ReportErrorBlockingPostResume());
        }

        private void ReportErrorBlockingPreResume(Exception error)
        {
            SetPauseState(true);
            // The message is formatted with the Resume and Stop labels, naming the user's two
            // choices.
            string description = string.Format(DialogResources.ArchiveProgressDialog_ReportErrorBlocking, DialogResources.AnyDialog_Resume, DialogResources.AnyDialog_Stop);
            errorPanel.CanDismiss = true;
            errorPanel.ReportError(error, description, isWarning: false);
        }

        private void ReportErrorBlockingPostResume()
        {
            SuppressErrorInner();
        }

        public void ReportErrorConclusive(Exception error)
        {
            ExecuteUponResume(() => ReportErrorConclusiveInner(error));
        }

        private void ReportErrorConclusiveInner(Exception error)
        {
            // Greys out the bar and gives a non-dismissable error with no extra description.
            IsConcluded = true;
            errorPanel.CanDismiss = false;
            errorPanel.ReportError(error, null, isWarning: false);
        }

        public void SuppressError()
        {
            ExecuteUponResume(() => SuppressErrorInner());
        }

        private void SuppressErrorInner()
        {
            errorPanel.SuppressError();
        }

        public void Retire(bool immediateClose = false)
        {
            // Marks the run concluded first so the greyed state shows during the delay.
            ExecuteUponResume(() => RetirePreDelay());
            // The delay is skipped on the UI thread, where sleeping would freeze the window, and
            // when an immediate close is requested.
            if (!Dispatcher.CheckAccess() && !immediateClose)
            {
                Thread.Sleep(RetireDelay);
            }
            ExecuteUponResume(() => RetirePostDelay(immediateClose));
        }

        private void RetirePreDelay()
        {
            IsConcluded = true;
        }

        private void RetirePostDelay(bool immediateClose)
        {
            // The dialog stays open after completion unless the user setting asks for auto-close
            // or the caller demands it.
            if (Settings.Default.AutoCloseProgressDialogOnCompletion || immediateClose)
            {
                Close();
            }
            // The pause event is released after the closing action has run on the UI thread.
            pauseWaitHandle.Dispose();
        }

        #endregion

        #region Private methods

        private void SetPauseState(bool isPaused)
        {
            // Setting IsPaused triggers UpdateBusyState through the property callback.
            IsPaused = isPaused;
            if (isPaused)
            {
                // Reset makes later ExecuteUponResume calls from worker threads wait until Set is
                // called.
                pauseWaitHandle.Reset();
            }
            else
            {
                pauseWaitHandle.Set();
            }
        }

        private void UpdateBusyState()
        {
            if (progressBarForegroundDefault == null)
            {
                progressBarForegroundDefault = progressBar.Foreground;
            }
            bool isBusy = !IsPaused && !IsConcluded;
            progressBar.Foreground = isBusy ? progressBarForegroundDefault : Brushes.LightGray;
            // The glow animation part is looked up by name in the bar's template and may be
            // absent, hence the null check.
            var glowRectElement = progressBar.Template.FindName("PART_GlowRect", progressBar) as FrameworkElement;
            if (glowRectElement != null)
            {
                glowRectElement.Visibility = isBusy ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns only after the action has run, or throws DialogClosedException when the dialog
        /// reports itself closed.
        /// </summary>
        private void ExecuteUponResume(Action action)
        {
            bool? executed;
            if (!Dispatcher.CheckAccess())
            {
                do
                {
                    // Blocks the worker thread while paused, then runs the action on the UI
                    // thread.
                    pauseWaitHandle.WaitOne();
                    executed = Dispatcher.SafeInvoke(() => ExecuteUponResumeInner(action));
                }
                while (executed == null);
            }
            else
            {
                // On the UI thread the action runs at once without the pause check; waiting here
                // would block the very thread needed to press resume.
                executed = ExecuteUponResumeInner(action, checkPaused: false);
            }
            if (executed == false)
            {
                // The worker's calls can no longer reach a UI, so the event is released and the
                // exception tells the caller to stop.
                pauseWaitHandle.Dispose();
                throw new DialogClosedException();
            }
        }

        /// <summary>
        /// Tri-state result: false when closed, null when paused, so the caller retries, and true
        /// once the action has run.
        /// </summary>
        private bool? ExecuteUponResumeInner(Action action, bool checkPaused = true)
        {
            if (IsClosed)
            {
                return false;
            }
            if (checkPaused && IsPaused)
            {
                return null;
            }
            action();
            return true;
        }

        #endregion

        #region Event handlers

        private void archiveProgressDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the Initialization phase with 0 of 0, giving a zero bar and an empty progress
            // text.
            ErrorCatcher.Execute(() => UpdateProgress(ArchiveProgressPhase.Initialization, 0, 0));
        }

        private void pauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles pause; resuming sets the event and releases any waiting worker calls.
            ErrorCatcher.Execute(() => SetPauseState(!IsPaused));
        }

        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing triggers archiveProgressDialog_Closed, which unblocks any paused worker so
            // its call can throw DialogClosedException.
            ErrorCatcher.Execute(() => Close());
        }

        private static void OnIsPausedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static property callback forwards to the instance's overridable handler.
            ErrorCatcher.Execute(() => ((ArchiveProgressDialog) d).OnIsPausedChanged(e));
        }

        protected virtual void OnIsPausedChanged(DependencyPropertyChangedEventArgs e)
        {
            ErrorCatcher.Execute(() => UpdateBusyState());
        }

        private static void OnIsConcludedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ErrorCatcher.Execute(() => ((ArchiveProgressDialog) d).OnIsConcludedChanged(e));
        }

        protected virtual void OnIsConcludedChanged(DependencyPropertyChangedEventArgs e)
        {
            ErrorCatcher.Execute(() => UpdateBusyState());
        }

        private void archiveProgressDialog_Closed(object sender, EventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                // Only an unfinished run is handled here. Setting the event wakes a worker waiting
                // in ExecuteUponResume, whose next inner call sees the closed state and makes it
                // throw.
                if (!IsConcluded)
                {
                    IsConcluded = true;
                    SetPauseState(false);
                }
            });
        }

        #endregion
    }
}
