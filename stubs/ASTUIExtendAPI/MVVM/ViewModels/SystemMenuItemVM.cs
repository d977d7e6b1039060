// Stand-in for the maker's ASTUIExtendAPI library: one item that SystemMenuWindow adds to the window's system menu.
using System;

namespace ASTUIExtendAPI.MVVM.ViewModels
{
    /// <summary>
    /// StringTitle is read when the window's handle is created, so it must be set before the window is shown.
    /// </summary>
    public class SystemMenuItemVM
    {
        public class ClickEventArgs : EventArgs
        {
        }

        public string StringTitle { get; set; }

        public event EventHandler<ClickEventArgs> Event_MenuItem_Click;

        internal void Raise_Click()
        {
            Event_MenuItem_Click?.Invoke(this, new ClickEventArgs());
        }
    }
}
