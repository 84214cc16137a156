using System.ComponentModel;

namespace LANDETRO.Common.WPF.MVVM
{
    /// <summary>
    /// Base of the view models: tells bound views that a property changed.
    /// </summary>
    public class SimpleViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
