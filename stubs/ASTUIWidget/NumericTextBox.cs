// Stand-in for the maker's ASTUIWidget library: a text box that keeps only the digits typed or pasted into it.
using System;
using System.Linq;
using System.Windows.Controls;

namespace ASTUIWidget
{
    public class NumericTextBox : TextBox
    {
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            string digits = new string(Text.Where(c => (c >= '0') && (c <= '9')).ToArray());
            if (digits != Text)
            {
                // Setting Text raises this handler again, with digits only.
                int caret = CaretIndex;
                Text = digits;
                CaretIndex = Math.Min(caret, digits.Length);
                return;
            }
            base.OnTextChanged(e);
        }
    }
}
