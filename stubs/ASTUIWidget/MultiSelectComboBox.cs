// Stand-in for the maker's ASTUIWidget library: a combo box whose list holds a check box per entry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ASTUIWidget
{
    /// <summary>
    /// ItemsSource and SelectedItems map a shown name to its value. The box shows the checked names.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        private Dictionary<string, object> _itemsSource = new Dictionary<string, object>();
        private Dictionary<string, object> _selectedItems = new Dictionary<string, object>();

        /// <summary>
        /// Raised each time an entry is checked or unchecked, by the user or through SelectedItems.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        public MultiSelectComboBox()
        {
            IsEditable = true;
            IsReadOnly = true;
            IsTextSearchEnabled = false;
        }

        public new Dictionary<string, object> ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                Items.Clear();
                foreach (KeyValuePair<string, object> item in value)
                {
                    CheckBox box = new CheckBox
                    {
                        Content = item.Key,
                        Tag = item.Value,
                        IsChecked = _selectedItems.ContainsKey(item.Key)
                    };
                    box.Checked += On_CheckBox_Changed;
                    box.Unchecked += On_CheckBox_Changed;
                    Items.Add(box);
                }
                Update_Text();
            }
        }

        public Dictionary<string, object> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                foreach (CheckBox box in Items)
                {
                    box.IsChecked = _selectedItems.ContainsKey((string)box.Content);
                }
                Update_Text();
            }
        }

        private void On_CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            if (box.IsChecked == true)
            {
                _selectedItems[(string)box.Content] = box.Tag;
            }
            else
            {
                _selectedItems.Remove((string)box.Content);
            }
            Update_Text();
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Update_Text()
        {
            Text = string.Join(", ", _selectedItems.Keys.Where(key => _itemsSource.ContainsKey(key)));
        }
    }
}
