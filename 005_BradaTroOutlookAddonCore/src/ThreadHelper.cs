using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using BradaTro.Utilities;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Runs a delegate on a fresh thread and blocks the caller until it ends or times out. An
    /// exception from the delegate is rethrown on the caller inside an AggregateException.
    /// </summary>
    public static class ThreadHelper
    {
        public static void ExecuteOnNewThread(Action action, Action<Thread> threadInit)
        {
            // Adapted to a Func so every overload shares ExecuteInner.
            ExecuteOnNewThread(action.ReturnTrue(), threadInit);
        }

        public static TResult ExecuteOnNewThread<TResult>(Func<TResult> function, Action<Thread> threadInit)
        {
            return
                ExecuteInner(function, threadInit);
        }

        public static void ExecuteOnApartmentState(Action action, ApartmentState apartmentState)
        {
            ExecuteOnApartmentState(action.ReturnTrue(), apartmentState);
        }

        public static TResult ExecuteOnApartmentState<TResult>(Func<TResult> function, ApartmentState apartmentState)
        {
            return
                ExecuteOnNewThread(function,
                                   thread => thread.SetApartmentState(apartmentState));
        }

        /// <summary>
        /// A convenience method for <see cref="ExecuteOnApartmentState(System.Action,System.Threading.ApartmentState)"/>.
        /// </summary>
        public static void ExecuteOnSTA(Action action)
        {
            ExecuteOnSTA(action.ReturnTrue());
        }

        /// <summary>
        /// A convenience method for <see cref="ExecuteOnApartmentState{TResult}(System.Func{TResult},System.Threading.ApartmentState)"/>.
        /// </summary>
        public static TResult ExecuteOnSTA<TResult>(Func<TResult> function)
        {
            return ExecuteOnApartmentState(function, ApartmentState.STA);
        }

        public static void EnforceTimeout(TimeSpan timeout, bool abortThreadOnTimeout, bool joinThreadOnAbort,
            Action action)
        {
            EnforceTimeout(timeout, abortThreadOnTimeout, joinThreadOnAbort, action.ReturnTrue());
        }

        /// <summary>
        /// Enforces a maximum time allowance for task execution to complete,
        /// optionally aborting the task.
        /// </summary>
        /// <param name="abortThreadOnTimeout">
        /// Indicates whether the task thread should be aborted after operation timed out.
        /// </param>
        /// <param name="joinThreadOnAbort">
        /// Indicates whether, after aborting the task thread, this method should wait for it to actually exit.
        /// Necessary when cleanup handling is required after task, or to prevent task from continuing past this method.
        /// </param>
        public static TResult EnforceTimeout<TResult>(TimeSpan timeout,
            bool abortThreadOnTimeout, bool joinThreadOnAbort, Func<TResult> function)
        {
            return
                ExecuteInner(function, null, timeout, abortThreadOnTimeout, joinThreadOnAbort);
        }

        private static TResult ExecuteInner<TResult>(Func<TResult> function,
            Action<Thread> threadInit = null, TimeSpan? timeout = null, bool abortThreadOnTimeout = false, bool joinThreadOnAbort = false)
        {
            var result = default(TResult);
            Exception caughtException = null;
            // Exceptions are caught on the worker and stored. Unhandled, they would end the
            // process instead of reaching the caller.
            var threadStart = new ThreadStart(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception ex)
                {
                    caughtException = ex;
                }
                finally
                {
                    // Pairs with the barrier after the join, so result and caughtException written
                    // here are visible to the calling thread.
                    Thread.MemoryBarrier();
                }
            });
            var mainThread = Thread.CurrentThread;

            // Copies background flag, priority and cultures from the caller, so formatting and
            // resource lookup match the calling thread.
            var thread = new Thread(threadStart) { IsBackground = mainThread.IsBackground, Priority = mainThread.Priority, CurrentCulture = mainThread.CurrentCulture, CurrentUICulture = mainThread.CurrentUICulture };

            if (threadInit != null)
                threadInit(thread);

            try
            {
                thread.Start();

                //Thread.Join(int) returns false if the thread does not terminate in the given time 
                if (timeout == null)
                    thread.Join();
                else
                {
                    var joined = thread.Join(timeout.Value);

                    if (!joined)
                    {
                        // Without abort the worker keeps running after TimeoutException, and its
                        // result is discarded.
                        if (abortThreadOnTimeout)
                        {
                            thread.Abort();

                            // Waits for the abort to finish, so no worker code runs once this
                            // method has thrown.
                            if (joinThreadOnAbort)
                                thread.Join();
                        }

                        throw new TimeoutException();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // The caller itself was aborted while waiting, so the worker is aborted too.
                // ThreadAbortException is re-raised automatically at the end of this catch.
                thread.Abort();

                if (joinThreadOnAbort)
                    thread.Join();
            }
            Thread.MemoryBarrier();
            if (caughtException != null)
                throw new AggregateException(new[] { caughtException });

            return result;
        }
    }
}
