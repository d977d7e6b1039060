// Stand-in for the maker's ASTUIExtendAPI library: a window that adds its own items to its Win32 system menu.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ASTUIExtendAPI.MVVM.ViewModels;

namespace ASTUIExtendAPI.Controls
{
    /// <summary>
    /// The items are appended below a separator when the window's handle is created; their titles are read then.
    /// </summary>
    public class SystemMenuWindow : Window
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const uint MF_STRING = 0x0000;
        private const uint MF_SEPARATOR = 0x0800;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool AppendMenu(IntPtr hMenu, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);

        public List<SystemMenuItemVM> SystemMenuItems { get; } = new List<SystemMenuItemVM>();

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            IntPtr hMenu = GetSystemMenu(hwnd, false);
            AppendMenu(hMenu, MF_SEPARATOR, UIntPtr.Zero, null);
            for (int i = 0; i < SystemMenuItems.Count; i++)
            {
                AppendMenu(hMenu, MF_STRING, (UIntPtr)Menu_Id(i), SystemMenuItems[i].StringTitle);
            }
            HwndSource.FromHwnd(hwnd).AddHook(On_WndProc);
        }

        /// <summary>
        /// The system keeps the four low bits of a WM_SYSCOMMAND id for itself, so the ids step by 16.
        /// </summary>
        private static uint Menu_Id(int index)
        {
            return (uint)(index + 1) << 4;
        }

        private IntPtr On_WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                uint id = (uint)wParam.ToInt64() & 0xFFF0;
                for (int i = 0; i < SystemMenuItems.Count; i++)
                {
                    if (id == Menu_Id(i))
                    {
                        SystemMenuItems[i].Raise_Click();
                        handled = true;
                    }
                }
            }
            return IntPtr.Zero;
        }
    }
}
