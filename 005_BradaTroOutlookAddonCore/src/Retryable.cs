using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BradaTro.Outlook.Addon.Core.Properties;
using static BradaTro.Web.Services.Base.User;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents a listed method or function block that should be retried on a recoverable error.
    /// </summary>
    internal abstract class Retryable
    {
        protected const string traceCat = "Outlook.Addon.Retryable";

        #region Settings

        /// <summary>
        /// Read on every error rather than cached, so a changed user setting applies from the next
        /// failure on.
        /// </summary>
        protected bool AutoRetryOnError { get { return Settings.Default.AutoRetryArchivingOperationOnError; } }

        #endregion

        #region Properties

        /// <summary>
        /// The archiving operation associated with this retryable.
        /// </summary>
        public ArchivingOperation ArchivingOperation { get; private set; }

        /// <summary>
        /// Gets the <see cref="ArchivingOperation.ProgressDialog"/> associated with this retryable.
        /// </summary>
        public IArchiveProgressDialog ProgressDialog { get { return this.ArchivingOperation.ProgressDialog; } }

        /// <summary>
        /// The number of times the function has been retried thus far.
        /// </summary>
        /// <remarks>
        /// Note that the <see cref="ISession"/> automatically tracks and logs error counts.
        /// </remarks>
        protected int RetryCount { get; set; }

        /// <summary>
        /// Records whether the retryable has encountered any errors even if <see cref="AutoRetryOnError"/> is enabled.
        /// </summary>
        /// <remarks>
        /// This helps distinguish between scenarios when a retryable operation has reported an error and succeeded
        /// as opposed to not encountering an error at all.<para/>
        /// For example, as a side effect of automatic retries, <see cref="ArchivingOperation.ProgressDialog"/>'s
        /// perpetual wait cannot be signaled on successful completion by call to <see cref="IArchiveProgressDialog.SuppressError"/>.
        /// However, since it the wait state has already been activated by a <see cref="DialogClosedException"/>, we may
        /// take advantage of this knowledge to avoid signaling the wait when there has been no error to begin with.
        /// </remarks>
        protected bool HasError { get; set; }

        /// <summary>
        /// The exceptions raised by within the retryable's method body that are handled by the retryable.
        /// </summary>
        protected virtual ICollection<Type> RecoverableExceptions { get { return recoverableExceptions; } }

        private static readonly ICollection<Type> recoverableExceptions = new Type[]
        {
            typeof(ServiceRelatedException)
        };

        /// <summary>
        /// The exceptions raised by within the retryable's method body that are considered non-recoverable.
        /// </summary>
        protected virtual ICollection<Type> BlockingExceptions { get { return blockingExceptions; } }

        /// <summary>
        /// Consulted only for errors that already passed the recoverable check, since anything else
        /// is rethrown before ShouldBlock runs. IsInstanceOfType means derived types match too.
        /// </summary>
        private static readonly ICollection<Type> blockingExceptions = new Type[]
        {
            typeof(ServiceFaultException),
            typeof(AuthenticationModeException),
            typeof(CurrentUserNoMailboxException),
            typeof(FormsCredentialsEmptyException),
            typeof(LicenseExpiredException),
            typeof(ManualArchivingDisabledException),
            typeof(ServerAddressInvalidException),
            typeof(ServerCertificateValidationException),
            typeof(ServiceProtocolVersionException)
        };

        #endregion

        protected Retryable(ArchivingOperation archivingOperation)

        {
            ArchivingOperation = archivingOperation;
        }

        protected virtual void Execute(Action action)
        {
            // Adapts the action to the Func overload so both forms share one retry loop.
            Execute(action.ReturnTrue());
        }

        protected virtual TResult Execute<TResult>(Func<TResult> function)
        {
            // Loops until the function succeeds or throws a non-recoverable error. A blocking
            // report does not leave the loop: it resets the count and the next attempt starts
            // without a delay.
            while (true)
                try
                {
                    var result = function();

                    // Runs only after a successful call, so the dialog is signaled once the
                    // retried work has gone through.
                    SuppressError();

                    return result;
                }
                catch (Exception error)
                {
                    // A bare throw keeps the original stack trace for callers.
                    if (!IsRecoverable(error))
                        throw;

                    ReportError(error);
                }
        }

        protected virtual bool IsRecoverable(Exception error)
        {
            // IsInstanceOfType also matches subclasses of each listed type.
            return RecoverableExceptions.Any(recoverableException => recoverableException.IsInstanceOfType(error));
        }
        
        protected virtual void ReportError()
        {
            ReportError(null);
        }

        protected virtual void ReportError(Exception error)
        {
            Trace.WriteLine("Error: " + error ?? "<null>", traceCat);
            
            HasError = true;

            // A null dialog marks an Archive Assistant background call.
            if (ShouldBlock(error, ProgressDialog == null))
            {
                if (ProgressDialog != null)
                    ProgressDialog.ReportErrorBlocking(error);

                // ensure recoverable handle counter remains decremented for next use
                RetryCount = 0;
            }
            else
            {
                if (ProgressDialog != null)
                    ProgressDialog.ReportErrorRetrying(error);
                else
                {
                    // Archive Assistant does not reach ReportErrorRetrying; update status to reflect any errors:
                    Trace.WriteLine(String.Format("Archive Assistant retry {0}", RetryCount), traceCat);
                    StatusCoordinator.Instance.UpdateStatus(ArchiveStatus.ErrorGeneral);
                }
                // Must come before Sleep. The first retry then sleeps with RetryCount 1, giving
                // exponent 0 and exactly the initial delay.
                RetryCount++;
                Sleep(ProgressDialog == null);
            }
        }

        protected virtual bool ShouldBlock(Exception error, bool isArchiveAssistant)
        {
            if (isArchiveAssistant)
                // Archive Assistant background calls are always non-blocking since there is no visual wait state tied to them to signal
                return false;

            // don't wait on any error item if automatic retries are disabled
            if (!AutoRetryOnError)
                return true;

            var totalRetryCount = isArchiveAssistant ? Settings.Default.ArchiveAssistantRetryableAttemptsMax : Settings.Default.RetryableAttemptsMax;
            // the retry counter has reached the limit set in the configuration file
            if (RetryCount >= totalRetryCount)
                return true;

            // block on any blocking exceptions
            return BlockingExceptions.Any(blockingException => blockingException.IsInstanceOfType(error));
        }

        protected virtual void Sleep(bool isArchiveAssistant)
        {
            var delay = CalculateSleepDuration(isArchiveAssistant);
            Thread.Sleep(delay);
        }

        protected virtual TimeSpan CalculateSleepDuration(bool isArchiveAssistant)
        {
            // Delay = initial × exponentiation^(RetryCount − 1). With the defaults, the dialog
            // waits 5 s, 7.5 s, 11.3 s and so on, reaching the 10-minute cap at the 13th retry.
            // The Archive Assistant waits 1 min, 1.5 min and so on, held at 30 min from the 10th
            // retry.
            var power = RetryCount;

            var initialDelay = isArchiveAssistant ? Settings.Default.ArchiveAssistantRetryableDelayInitial : Settings.Default.RetryableDelayInitial;
            var initialSpan = initialDelay.TotalMilliseconds;
            var exponentiation = isArchiveAssistant ? Settings.Default.ArchiveAssistantRetryableDelayExponentiation : Settings.Default.RetryableDelayExponentiation;
            var factor = Math.Pow(exponentiation, power - 1);
            var product = initialSpan * factor;
            var calculatedDelay = TimeSpan.FromMilliseconds(product);

            // cap delay at the maximum in case exponentiation yields too high a value
            var maximum = isArchiveAssistant ? Settings.Default.ArchiveAssistantRetryableDelayMax : Settings.Default.RetryableDelayMax;
            // Compares TimeSpans, so a configured maximum below the initial delay also shortens
            // the first wait.
            if (calculatedDelay > maximum)
                calculatedDelay = maximum;

            return calculatedDelay;
        }

        protected virtual void SuppressError()
        {
            // Without an earlier reported error the dialog has no wait state to signal, so the
            // call is skipped.
            if (HasError)
                try
                {
                    if (ProgressDialog != null)
                        ProgressDialog.SuppressError();
                }
                // dialog has already already completed and closed because of an earlier DialogClosedException
                catch (DialogClosedException)
                { }
        }
    }
}
