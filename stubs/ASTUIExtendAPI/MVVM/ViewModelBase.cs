// Stand-in for the maker's ASTUIExtendAPI library: the base class of the program's view-models.
using System.ComponentModel;

namespace ASTUIExtendAPI.MVVM
{
    /// <summary>
    /// Raises PropertyChanged for the bindings of the views.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
