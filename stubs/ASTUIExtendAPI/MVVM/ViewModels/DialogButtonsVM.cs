// Stand-in for the maker's ASTUIExtendAPI library: the button row of BaseDialog.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace ASTUIExtendAPI.MVVM.ViewModels
{
    /// <summary>
    /// The buttons shown at the bottom of a BaseDialog, in the order OK, Yes, No, Cancel.
    /// </summary>
    public class DialogButtonsVM : ViewModelBase
    {
        private static readonly ButtonOptions[] _order = { ButtonOptions.OK, ButtonOptions.Yes, ButtonOptions.No, ButtonOptions.Cancel };

        private readonly Action<ButtonOptions> _onClick;
        private ButtonOptions _buttonDisableOptions = ButtonOptions.None;

        public ObservableCollection<DialogButtonVM> ButtonList { get; } = new ObservableCollection<DialogButtonVM>();

        /// <summary>
        /// onClick receives the option of the button pressed; the dialog starts with OK and Cancel.
        /// </summary>
        public DialogButtonsVM(Action<ButtonOptions> onClick)
        {
            _onClick = onClick;
            Build_Button_List(ButtonOptions.OK | ButtonOptions.Cancel);
        }

        /// <summary>
        /// The options whose buttons are greyed out.
        /// </summary>
        public ButtonOptions ButtonDisableOptions
        {
            get { return _buttonDisableOptions; }
            set
            {
                _buttonDisableOptions = value;
                foreach (DialogButtonVM button in ButtonList)
                {
                    button.IsEnabled = (value & button.Option) == 0;
                }
                OnPropertyChanged("ButtonDisableOptions");
            }
        }

        public void Build_Button_List(ButtonOptions options)
        {
            ButtonList.Clear();
            foreach (ButtonOptions option in _order)
            {
                if ((options & option) != 0)
                {
                    ButtonList.Add(new DialogButtonVM(option, _onClick)
                    {
                        IsEnabled = (_buttonDisableOptions & option) == 0
                    });
                }
            }
        }

        /// <summary>
        /// key names a string resource of the application; a key that is not found is shown as it is.
        /// </summary>
        public void Set_Button_Title(ButtonOptions option, string key)
        {
            foreach (DialogButtonVM button in ButtonList)
            {
                if (button.Option == option)
                {
                    button.Title = (Application.Current.TryFindResource(key) as string) ?? key;
                }
            }
        }
    }

    /// <summary>
    /// One button of the row.
    /// </summary>
    public class DialogButtonVM : ViewModelBase
    {
        private string _title;
        private bool _isEnabled = true;

        public DialogButtonVM(ButtonOptions option, Action<ButtonOptions> onClick)
        {
            Option = option;
            _title = option.ToString();
            Command = new CommandBase((param) => onClick(option));
        }

        public ButtonOptions Option { get; }

        public ICommand Command { get; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
