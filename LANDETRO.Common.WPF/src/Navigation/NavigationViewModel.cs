using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LANDETRO.Common.WPF.MVVM;

namespace LANDETRO.Common.WPF.Navigation
{
    /// <summary>
    /// Steps a region through the pages queued with AddNextEntry; CurrentElement is the page shown.
    /// </summary>
    public class NavigationViewModel : SimpleViewModelBase
    {
        private readonly Queue<INavigateable> nextEntries = new Queue<INavigateable>();
        private INavigateable current;
        private bool disableNavigator;

        public FrameworkElement CurrentElement
        {
            get { return current == null ? null : current.GetUIElement(); }
        }

        /// <summary>
        /// When true the user's Next command does nothing; Next called from code still moves on.
        /// </summary>
        public bool DisableNavigator
        {
            get { return disableNavigator; }
            set
            {
                disableNavigator = value;
                OnPropertyChanged("DisableNavigator");
            }
        }

        public ICommand NextCommand
        {
            get { return new DelegateCommand<object>(o => { if (!DisableNavigator) Next(); }); }
        }

        public void AddNextEntry(INavigateable entry)
        {
            nextEntries.Enqueue(entry);
        }

        /// <summary>
        /// Shows the next queued page when the current one allows it.
        /// </summary>
        public void Next()
        {
            if (nextEntries.Count == 0 || (current != null && !current.CanNavigate(this)))
            {
                return;
            }

            current = nextEntries.Dequeue();
            OnPropertyChanged("CurrentElement");
            current.Navigated(this);
        }
    }
}
