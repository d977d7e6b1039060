// Stand-in for the maker's ASTUIExtendAPI library: the buttons of BaseDialog and the result of ShowBaseDialog.
using System;

namespace ASTUIExtendAPI.MVVM.ViewModels
{
    [Flags]
    public enum ButtonOptions
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 4,
        No = 8
    }

    public enum ButtonResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }
}
