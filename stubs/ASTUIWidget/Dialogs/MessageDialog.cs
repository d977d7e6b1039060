// Stand-in for the maker's ASTUIWidget library: the program's message box, over the WPF one.
using System.Windows;

namespace ASTUIWidget.Dialogs
{
    public enum MessageDialogButton
    {
        OK,
        YESNO
    }

    public enum MessageDialogResult
    {
        None,
        OK,
        Yes,
        No
    }

    public static class MessageDialog
    {
        /// <summary>
        /// A null title shows the owner's title.
        /// </summary>
        public static MessageDialogResult Show(Window owner, MessageDialogButton buttons, string message, string title = null)
        {
            MessageBoxResult result = MessageBox.Show(owner, message, title ?? owner.Title,
                buttons == MessageDialogButton.YESNO ? MessageBoxButton.YesNo : MessageBoxButton.OK);
            switch (result)
            {
                case MessageBoxResult.OK:
                    return MessageDialogResult.OK;
                case MessageBoxResult.Yes:
                    return MessageDialogResult.Yes;
                case MessageBoxResult.No:
                    return MessageDialogResult.No;
                default:
                    return MessageDialogResult.None;
            }
        }

        /// <summary>
        /// Asks a Yes/No question.
        /// </summary>
        public static MessageDialogResult Show(Window owner, string message, string title = null)
        {
            return Show(owner, MessageDialogButton.YESNO, message, title);
        }
    }
}
