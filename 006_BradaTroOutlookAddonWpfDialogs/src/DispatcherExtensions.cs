/*
 * Runs delegates synchronously on a WPF Dispatcher and hands back their typed result. The
 * SafeInvoke overloads first wrap the delegate with ErrorCatcher under the dialogs trace category,
 * and the Action overload is turned into a Func<bool> through ReturnTrue so both overloads share
 * one path.
 */
using System;
using System.Windows.Threading;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Extensions for Dispatcher
    /// </summary>
    public static class DispatcherExtensions
    {
        const string traceCat = Constants.DefaultTraceCategory + ".Dialogs";

        public static TResult Invoke<TResult>(this Dispatcher dispatcher, Func<TResult> function)
        {
            // Dispatcher.Invoke with an argument array returns object, so the result is cast back
            // to TResult.
            return (TResult)dispatcher.Invoke(function, new object[0]);
        }

        public static bool SafeInvoke(this Dispatcher dispatcher, Action action)
        {
            return SafeInvoke(dispatcher, action.ReturnTrue());
        }

        public static TResult SafeInvoke<TResult>(this Dispatcher dispatcher, Func<TResult> function)
        {
            return Invoke(dispatcher, ErrorCatcher.Wrap(function, true, traceCat));
        }
    }
}
