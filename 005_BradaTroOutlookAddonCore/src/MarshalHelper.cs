using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Hands COM objects (Outlook, Redemption) to a callback and releases them right after, so
    /// that no MAPI object stays open until the garbage collector runs. Objects that are not COM
    /// objects are left alone. A thread inside a FastMapiAccess scope skips the single releases.
    /// </summary>
    public static class MarshalHelper
    {
        private const string traceCat = "Outlook.Addon";
        private static readonly ConcurrentDictionary<int, string> fastAccessThreads = new ConcurrentDictionary<int, string>();

        public static void UsingComObject<T>(this T comObject, Action<T> action)
            => comObject.UsingComObject(action.ReturnTrue());

        public static TResult UsingComObject<T, TResult>(this T comObject, Func<T, TResult> function)
        {
            try
            {
                return function(comObject);
            }
            finally
            {
                ReleaseComObject(comObject);
            }
        }

        public static void UsingComObject<T>(this T comObject, Action action)
            => comObject.UsingComObject(obj => action());

        public static TResult UsingComObject<T, TResult>(this T comObject, Func<TResult> function)
            => comObject.UsingComObject(obj => function());

        /// <summary>
        /// Calls function on first, then on next(current), until next gives null or function
        /// gives false; each object is released once its successor is fetched. The first object is
        /// released only when releaseFirst is set (it may belong to the caller).
        /// Returns false when function stopped the walk.
        /// </summary>
        public static bool IterateComObjects<T>(T first, Func<T, T> next, Func<T, bool> function, bool releaseFirst) where T : class
        {
            var current = first;
            while (current != null)
            {
                T following;
                try
                {
                    if (!function(current))
                        return false;
                    following = next(current);
                }
                finally
                {
                    if (releaseFirst || !ReferenceEquals(current, first))
                        ReleaseComObject(current);
                }
                current = following;
            }
            return true;
        }

        public static void ReleaseComObject(this object comObject)
        {
            if (comObject == null || !Marshal.IsComObject(comObject) || fastAccessThreads.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                return;
            Marshal.ReleaseComObject(comObject);
        }

        public static void RegisterFastAccess(int threadId, string action)
        {
            fastAccessThreads[threadId] = action;
            Trace.WriteLine(string.Format("Fast MAPI access on thread {0} for {1}.", threadId, action), traceCat);
        }

        /// <summary>
        /// The objects the scope left open are collected now, while the thread still knows them.
        /// </summary>
        public static void UnregisterFastAccess(int threadId)
        {
            string action;
            if (fastAccessThreads.TryRemove(threadId, out action))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
