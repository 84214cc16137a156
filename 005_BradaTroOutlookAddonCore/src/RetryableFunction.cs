using System;
using BradaTro.Outlook.Addon.Core.Properties;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents a function that should be retried on a recoverable error.
    /// </summary>
    /// <remarks>
    /// Currently, the only recoverable exception type is <see cref="ServiceRelatedException"/>.
    /// </remarks>
    internal class RetryableFunction : Retryable
    {
        protected RetryableFunction(ArchivingOperation archivingOperation)
            : base(archivingOperation)
        {
        }

        public static void ExecuteNew(ArchivingOperation archivingOperation, Action customAction)
        {
            // The wrapped action's result is discarded; only the retry behaviour matters here.
            ExecuteNew(archivingOperation, customAction.ReturnTrue());
        }

        public static TResult ExecuteNew<TResult>(ArchivingOperation archivingOperation, Func<TResult> customFunction)
        {
            // A fresh instance per call, so RetryCount and HasError start at zero and never carry
            // over between calls.
            var retryableFunction = new RetryableFunction<TResult>(archivingOperation, customFunction);

            // Calls the inherited protected overload with the function directly, so CustomFunction
            // is not read on this path.
            return retryableFunction.Execute(customFunction);
        }
    }

    /// <summary>
    /// Represents a function that should be retried on a recoverable error.
    /// </summary>
    /// <remarks>
    /// Currently, the only recoverable exception type is <see cref="ServiceRelatedException"/>.
    /// </remarks>
    internal class RetryableFunction<TResult> : RetryableFunction
    {
        protected Func<TResult> CustomFunction { get; private set; }

        public RetryableFunction(ArchivingOperation archivingOperation, Func<TResult> customFunction)
            : base(archivingOperation)
        {
            CustomFunction = customFunction;
        }

        public TResult Execute()
        {
            return Execute(CustomFunction);
        }
    }
}
