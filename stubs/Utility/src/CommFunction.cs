// Stand-in for the maker's common API library (namespace ASTComAPI), kept in the Utility stand-in:
// window helpers.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ASTComAPI
{
    public static class CommFunction
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// The window class name of hWnd; empty when it cannot be read.
        /// </summary>
        public static string Get_Window_ClassName(IntPtr hWnd)
        {
            StringBuilder className = new StringBuilder(256);
            GetClassName(hWnd, className, className.Capacity);
            return className.ToString();
        }
    }
}
