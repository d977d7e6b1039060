// Stand-in for the maker's ASTUIExtendAPI library: a modal dialog with a row of OK/Yes/No/Cancel buttons below its content.
using System.Windows;
using ASTUIExtendAPI.MVVM.ViewModels;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace ASTUIExtendAPI.Controls
{
    /// <summary>
    /// Themes/Generic.xaml draws the content with the button row under it. A button closes the dialog with its
    /// result when its On_Button_xxxx_Click returns true; closing the window otherwise gives Cancel.
    /// </summary>
    public class BaseDialog : Window
    {
        private ButtonResult _result = ButtonResult.Cancel;

        static BaseDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog), new FrameworkPropertyMetadata(typeof(BaseDialog)));
        }

        public BaseDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ViewModelButtons = new DialogButtonsVM(On_Dialog_Button_Click);
        }

        public DialogButtonsVM ViewModelButtons { get; }

        public ButtonResult ShowBaseDialog()
        {
            ShowDialog();
            return _result;
        }

        #region On_Button_xxxx_Click
        public virtual bool On_Button_OK_Click()
        {
            return true;
        }

        public virtual bool On_Button_Cancel_Click()
        {
            return true;
        }

        public virtual bool On_Button_Yes_Click()
        {
            return true;
        }

        public virtual bool On_Button_No_Click()
        {
            return true;
        }
        #endregion

        private void On_Dialog_Button_Click(ButtonOptions option)
        {
            bool bClose = false;
            ButtonResult result = ButtonResult.None;
            switch (option)
            {
                case ButtonOptions.OK:
                    bClose = On_Button_OK_Click();
                    result = ButtonResult.OK;
                    break;
                case ButtonOptions.Cancel:
                    bClose = On_Button_Cancel_Click();
                    result = ButtonResult.Cancel;
                    break;
                case ButtonOptions.Yes:
                    bClose = On_Button_Yes_Click();
                    result = ButtonResult.Yes;
                    break;
                case ButtonOptions.No:
                    bClose = On_Button_No_Click();
                    result = ButtonResult.No;
                    break;
            }

            if (bClose)
            {
                _result = result;
                Close();
            }
        }
    }
}
