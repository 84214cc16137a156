using System.Windows;

namespace LANDETRO.Common.WPF.Navigation
{
    /// <summary>
    /// A page that a NavigationViewModel can show.
    /// </summary>
    public interface INavigateable
    {
        /// <summary>
        /// Whether the navigator may move on from this page.
        /// </summary>
        bool CanNavigate(NavigationViewModel vmm);

        FrameworkElement GetUIElement();

        /// <summary>
        /// Called once the page has become the current one.
        /// </summary>
        void Navigated(NavigationViewModel vmm);
    }
}
