using System;
using BradaTro.Outlook.Addon.Core;
using Microsoft.Office.Interop.Outlook;

namespace BradaTro.Outlook.Addon
{
    /// <summary>
    /// Static class implementing several extension methods for the Outlook application.
    /// </summary>
    public static class OutlookExtensions
    {
        /// <summary>
        /// Gets the active <see cref="Explorer"/> and executes the <paramref name="action"/> on it.
        /// </summary>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{Explorer}"/> encapsulating a method that takes the active <see cref="Explorer"/>.</param>
        public static void UsingActiveExplorer(this Application application, Action<Explorer> action)
        {
            // A null action is rejected here under its own parameter name, before ReturnTrue wraps
            // it. The generic overload only sees the wrapper, so it could not report the action
            // itself.
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(action, () => action);
            // The action is adapted to a Func returning bool so that one generic path does all the
            // work. The bool result is discarded.
            UsingActiveExplorer<bool>(application, action.ReturnTrue());
        }

        /// <summary>
        /// Gets the active <see cref="Explorer"/>, executes the <paramref name="function"/> on it and
        /// then returns the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{Explorer, TResult}"/> encapsulating a method that takes
        /// the active <see cref="Explorer"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingActiveExplorer<TResult>(this Application application, Func<Explorer, TResult> function)
        {
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(function, () => function);

            // ActiveExplorer returns null when no explorer window is open, for example when the
            // application was started only to show an inspector. The null is passed to
            // UsingComObject as it is, so the caller must allow for that case.
            Explorer activeExplorer = application.ActiveExplorer();
            // The explorer is held in a local only so that UsingComObject can release it once the
            // function returns; the function must not keep the explorer past that point.
            return activeExplorer.UsingComObject<Explorer, TResult>(function);
        }

        /// <summary>
        /// Gets the active <see cref="Inspector"/> and executes the <paramref name="action"/> on it.
        /// </summary>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{Inspector}"/> encapsulating a method that takes the active <see cref="Inspector"/>.</param>
        public static void UsingActiveInspector(this Application application, Action<Inspector> action)
        {
            // The action is validated here, before ReturnTrue wraps it, so a null action is
            // reported under its own name.
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingActiveInspector<bool>(application, action.ReturnTrue());
        }

        /// <summary>
        /// Gets the active <see cref="Inspector"/>, executes the <paramref name="function"/> on it and
        /// then returns the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{Inspector, TResult}"/> encapsulating a method that takes
        /// the active <see cref="Inspector"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingActiveInspector<TResult>(this Application application, Func<Inspector, TResult> function)
        {
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(function, () => function);

            // ActiveInspector returns null when no item is open in its own window. That null is
            // handed to UsingComObject unchanged.
            Inspector activeInspector = application.ActiveInspector();
            // The inspector is released once the function returns, so the function must not keep a
            // reference to it.
            return activeInspector.UsingComObject<Inspector, TResult>(function);
        }

        /// <summary>
        /// Gets the <see cref="Selection"/> of the specified <see cref="Explorer"/> and
        /// executes the <paramref name="action"/> on it.
        /// </summary>
        /// <param name="explorer">The <see cref="Explorer"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{Selection}"/> encapsulating a method that takes the <see cref="Selection"/>.</param>
        public static void UsingSelection(this Explorer explorer, Action<Selection> action)
        {
            // A null action is checked before it is wrapped, as in the other void overloads.
            ArgumentValidator.CheckNotNull(explorer, () => explorer);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingSelection<bool>(explorer, action.ReturnTrue());
        }

        /// <summary>
        /// Gets the <see cref="Selection"/> of the specified <see cref="Explorer"/>, executes the specified <paramref name="function"/>
        /// on it and then returns the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="explorer">The <see cref="Explorer"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{Selection, TResult}"/> encapsulating a method that takes
        /// the <see cref="Selection"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingSelection<TResult>(this Explorer explorer, Func<Selection, TResult> function)
        {
            ArgumentValidator.CheckNotNull(explorer, () => explorer);
            ArgumentValidator.CheckNotNull(function, () => function);
            // The Selection is read straight from the property and never stored, so only
            // UsingComObject holds it and releases it. The explorer itself is not released here;
            // that stays with whoever supplied it.
            return explorer.Selection.UsingComObject<Selection, TResult>(function);
        }

        /// <summary>
        ///  Gets the current <see cref="MAPIFolder"/> of the specified <see cref="Explorer"/> and
        /// executes the <paramref name="action"/> on it.
        /// </summary>
        /// <param name="explorer">The <see cref="Explorer"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{MAPIFolder}"/> encapsulating a method that takes the current <see cref="MAPIFolder"/>.</param>
        public static void UsingCurrentFolder(this Explorer explorer, Action<MAPIFolder> action)
        {
            // A null action is checked before it is wrapped, as in the other void overloads.
            ArgumentValidator.CheckNotNull(explorer, () => explorer);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingCurrentFolder<bool>(explorer, action.ReturnTrue());
        }

        /// <summary>
        ///  Gets the current <see cref="MAPIFolder"/> of the specified <see cref="Explorer"/>, executes the specified <paramref name="function"/> 
        /// on it and then returns the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="explorer">The <see cref="Explorer"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{MAPIFolder, TResult}"/> encapsulating a method that takes
        /// the current <see cref="MAPIFolder"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingCurrentFolder<TResult>(this Explorer explorer, Func<MAPIFolder, TResult> function)
        {
            ArgumentValidator.CheckNotNull(explorer, () => explorer);
            ArgumentValidator.CheckNotNull(function, () => function);
            // CurrentFolder is wrapped in the same way as Selection. The folder is released after
            // the function returns, but the explorer is left to its owner.
            return explorer.CurrentFolder.UsingComObject<MAPIFolder, TResult>(function);
        }

        ///<summary>
        ///Gets the <see cref="Selection"/> of the active <see cref="Explorer"/> and executes the <paramref name="action"/> on it.
        ///</summary>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{Selection}"/> encapsulating a method that takes the active <see cref="Explorer"/> <see cref="Selection"/>.</param>
        public static void UsingActiveExplorerSelection(this Application application, Action<Selection> action)
        {
            // A null action is checked before it is wrapped, as in the other void overloads.
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingActiveExplorerSelection<bool>(application, action.ReturnTrue());
        }

        ///<summary>
        ///Gets the <see cref="Selection"/> of the active <see cref="Explorer"/>, executes the <paramref name="function"/> on it and then returns the result.
        ///</summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{Selection, TResult}"/> encapsulating a method that takes
        /// the active <see cref="Explorer"/>'s <see cref="Selection"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingActiveExplorerSelection<TResult>(this Application application, Func<Selection, TResult> function)
        {
            // The application is checked here even though UsingActiveExplorer checks it again, so
            // that a null is reported from the method the caller actually used.
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(function, () => function);
            // The calls are nested so that the selection is released first, inside the explorer's
            // scope, and the active explorer is released after it. Each object is released by the
            // scope that obtained it, with nothing left over. The inner call's result passes out
            // unchanged through both scopes.
            return application.UsingActiveExplorer<TResult>(explorer => explorer.UsingSelection<TResult>(function));
        }

        /// <summary>
        /// Gets the current <see cref="MAPIFolder"/> of the active <see cref="Explorer"/> and
        /// executes the <paramref name="action"/> on it.
        /// </summary>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{MAPIFolder}"/> encapsulating a method that takes the current <see cref="MAPIFolder"/>.</param>
        public static void UsingActiveExplorerCurrentFolder(this Application application, Action<MAPIFolder> action)
        {
            // A null action is checked before it is wrapped, as in the other void overloads.
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingActiveExplorerCurrentFolder<bool>(application, action.ReturnTrue());
        }

        /// <summary>
        /// Gets the current <see cref="MAPIFolder"/> of the active <see cref="Explorer"/> and
        /// executes the <paramref name="function"/> passing it the current <see cref="MAPIFolder"/> then returns the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{MAPIFolder, TResult}"/> encapsulating a method that takes the current <see cref="MAPIFolder"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingActiveExplorerCurrentFolder<TResult>(this Application application, Func<MAPIFolder, TResult> function)
        {
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(function, () => function);
            // The same nesting as the selection variant applies: the folder is released before the
            // active explorer, and the function's result is returned through both scopes.
            return application.UsingActiveExplorer<TResult>(explorer => explorer.UsingCurrentFolder<TResult>(function));
        }

        /// <summary>
        /// Gets the current item of the specified <see cref="Inspector"/> and
        /// executes the <paramref name="action"/> on it.
        /// </summary>
        /// <param name="inspector">The <see cref="Inspector"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{Object}"/> encapsulating a method that takes the current item obtained from <see cref="Inspector.CurrentItem"/>.</param>
        public static void UsingCurrentItem(this Inspector inspector, Action<Object> action)
        {
            // A null action is checked before it is wrapped, as in the other void overloads.
            ArgumentValidator.CheckNotNull(inspector, () => inspector);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingCurrentItem<bool>(inspector, action.ReturnTrue());
        }
        
        /// <summary>
        /// Gets the current item of the specified <see cref="Inspector"/>, executes the specifed <paramref name="function"/> on it and then returns the result.
        /// </summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="inspector">The <see cref="Inspector"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{Object, TResult}"/> encapsulating a method that takes
        /// the current item obtained from <see cref="Inspector.CurrentItem"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingCurrentItem<TResult>(this Inspector inspector, Func<Object, TResult> function)
        {
            ArgumentValidator.CheckNotNull(inspector, () => inspector);
            ArgumentValidator.CheckNotNull(function, () => function);
            // CurrentItem is typed as Object because an inspector can show mail, appointment,
            // contact and other item types. The function has to test or cast the item itself. The
            // item is released after the function returns.
            return inspector.CurrentItem.UsingComObject<Object, TResult>(function);
        }

        ///<summary>
        ///Gets the current item of the active <see cref="Inspector"/> and executes the <paramref name="action"/> on it.
        ///</summary>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="action">An <see cref="Action{Object}"/> encapsulating a method that takes the current item obtained from the active <see cref="Inspector"/>'s <see cref="Inspector.CurrentItem"/>.</param>
        public static void UsingActiveInspectorCurrentItem(this Application application, Action<Object> action)
        {
            // A null action is checked before it is wrapped, as in the other void overloads.
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(action, () => action);
            UsingActiveInspectorCurrentItem<bool>(application, action.ReturnTrue());
        }

        ///<summary>
        ///Gets the current item of the active <see cref="Inspector"/>, executes the <paramref name="function"/> on it and then returns the result.
        ///</summary>
        /// <typeparam name="TResult">The type of the result returned by the <paramref name="function"/>.</typeparam>
        /// <param name="application">The <see cref="Application"/> instance to extend.</param>
        /// <param name="function">A <see cref="Func{Object, TResult}"/> encapsulating a method that takes
        /// the current item obtained from the active <see cref="Inspector"/>'s <see cref="Inspector.CurrentItem"/> and returns a <typeparamref name="TResult"/>.</param>
        /// <returns>The result of the <paramref name="function"/> as a <typeparamref name="TResult"/>.</returns>
        public static TResult UsingActiveInspectorCurrentItem<TResult>(this Application application, Func<Object, TResult> function)
        {
            ArgumentValidator.CheckNotNull(application, () => application);
            ArgumentValidator.CheckNotNull(function, () => function);
            // The current item is released inside the inspector's scope, before the active
            // inspector itself is released.
            return application.UsingActiveInspector<TResult>(inspector => inspector.UsingCurrentItem<TResult>(function));
        }
    }
}
