// Stand-in for the maker's ASTUIWidget library: the base class of the pages that Wizard shows.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace ASTUIWidget.Wizards
{
    /// <summary>
    /// Every page created until the wizard closes gets the same WizardData, so a page may fill it and then
    /// create its NextPage, whose constructor reads it.
    /// </summary>
    public class BaseWizardPage : UserControl, INotifyPropertyChanged
    {
        private static Dictionary<string, object> _sharedData;

        private bool _canGoToNextPage;
        private BaseWizardPage _nextPage;

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseWizardPage()
        {
            if (_sharedData == null)
            {
                _sharedData = new Dictionary<string, object>();
            }
            WizardData = _sharedData;
        }

        public Dictionary<string, object> WizardData { get; }

        /// <summary>
        /// Enables Next when NextPage is set, Finish otherwise.
        /// </summary>
        public bool CanGoToNextPage
        {
            get { return _canGoToNextPage; }
            set
            {
                _canGoToNextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanGoToNextPage"));
            }
        }

        /// <summary>
        /// The page that Next shows; null makes this page the last one.
        /// </summary>
        public BaseWizardPage NextPage
        {
            get { return _nextPage; }
            set
            {
                _nextPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NextPage"));
            }
        }

        /// <summary>
        /// Called by Finish: false closes the wizard as Finished; true or null keeps this page open.
        /// </summary>
        public virtual bool? On_Finish()
        {
            return false;
        }

        /// <summary>
        /// Called when a wizard closes, so the pages of the next wizard start with empty data.
        /// </summary>
        internal static void Clear_Wizard_Data()
        {
            _sharedData = null;
        }
    }
}
