// Stand-in for the maker's ASTUIWidget library: the search field of the main window, a plain text box.
using System.Windows.Controls;

namespace ASTUIWidget
{
    public class SearchBox : TextBox
    {
    }
}
