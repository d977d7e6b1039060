/*
 * Lets the user pick a remote folder from a tree filled lazily through CgiCtrl.GetTreeList. Root
 * nodes load with the dialog, and each folder node gets a null placeholder child so it can be
 * expanded. Expanding a node swaps the placeholder for its sorted subfolders. Creating a folder
 * calls CgiCtrl.CreateFolder under the selected node, then collapses and re-expands that node to
 * reload it. On OK, the selected node's FullPath is exposed through ResultSelFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using ASTUIExtendAPI.Controls;
using ASTUIExtendAPI.MVVM.ViewModels;
using DownloadAssistant.Kernel;
using DownloadAssistant.ViewModel;
using ASTUIWidget.Dialogs;
using Utility;

namespace DownloadAssistant.UI.Dialog
{
    /// <summary>
    /// Dlg_Select_Folder.xaml 的互動邏輯
    /// </summary>
    public partial class Dlg_Select_Folder : BaseDialog
    {
        CgiCtrl _cgi = null;
        /// <summary>
        /// Stays null when OK is pressed with no node selected, so callers get null in that case.
        /// </summary>
        string _retSelFolder = null;

        public string ResultSelFolder
        {
            get { return _retSelFolder; }
            set { _retSelFolder = value; }
        }
        
        public Dlg_Select_Folder(CgiCtrl cgi) : base()
        {
            InitializeComponent();

            ViewModelButtons.Set_Button_Title(ButtonOptions.OK, "str_ok");
            ViewModelButtons.Set_Button_Title(ButtonOptions.Cancel, "str_cancel");

            _cgi = cgi;
        }

        public override bool On_Button_OK_Click()
        {
            if (TV_Tree.SelectedItem != null)
            {
                TreeViewVM selVM = TV_Tree.SelectedItem as TreeViewVM;
                ResultSelFolder = selVM.FullPath;
            }

            return base.On_Button_OK_Click();
        }


        private void On_Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            InitRootTree();
        }

        void On_TreeViewItem_Expanded(object sender, EventArgs e)
        {
            // The same handler runs on collapse; there it only selects the node and returns before
            // touching the children.
            TreeViewVM item = (TreeViewVM)sender;
            item.IsSelected = true;

            if (item.IsExpanded == false)
                return;

            this.Cursor = Cursors.Wait;

            // Clearing removes the null placeholder from AddTreeViewItem and any children from an
            // earlier expansion, so each expansion refetches the remote listing.
            item.Children.Clear();
            try
            {
                List<string> treeList = new List<string>();

                // A nonzero return is reported, but the loop still adds whatever entries the call
                // left in treeList.
                if (_cgi.GetTreeList(item.FullPath, ref treeList) != 0)
                {
                    MessageDialog.Show(this, MessageDialogButton.OK,
                        LanguageControl.Get_String("str_error_cantconnt"));
                }

                foreach (var subitem in treeList.OrderBy<string, string>(x => x))
                {
                    AddTreeViewItem(subitem, PathType.Folder, item);
                }
            }
            catch (Exception) { }

            // Any exception is swallowed, so the cursor is restored here and the node keeps
            // whatever children were added before the failure.
            this.Cursor = Cursors.Arrow;
        }

        void On_CreateFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string subPath = "";
            
            Dlg_Create_Folder dlg = new Dlg_Create_Folder();
            dlg.Owner = this;
            ButtonResult retDlg = dlg.ShowBaseDialog();
            if (retDlg == ButtonResult.OK)
            {
                subPath = dlg.ResultFolderName;

                TreeViewVM selVM = TV_Tree.SelectedItem as TreeViewVM;
                if (selVM == null)
                    return;
                string harddisk = selVM.FullPath;

                _cgi.CreateFolder(harddisk, subPath);

                // The collapse/expand pair drives On_TreeViewItem_Expanded to refetch the
                // children, which then include the new folder; the loop selects it by matching
                // Name against the entered name.
                selVM.IsExpanded = false;
                selVM.IsExpanded = true;

                foreach (TreeViewVM item in selVM.Children)
                {
                    if (item.Name == subPath)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }


            
        }

        void InitRootTree()
        {
            List<string> treeList = new List<string>();

            // The root listing uses an empty path, and its return code is not checked. Roots are
            // added in the order returned, unsorted.
            _cgi.GetTreeList("", ref treeList);
            
            foreach (string item in treeList)
            {
                AddTreeViewItem(item, PathType.Folder, null);
            }
        }

        void AddTreeViewItem(string path, PathType type, TreeViewVM parentItem = null)
        {
            TreeViewVM objTreeView = new TreeViewVM();

            // Each entry must be exactly "name,fullPath". For example, "Docs,/data/Docs" gives
            // Name "Docs" and FullPath "/data/Docs", while an entry with no comma, or with a comma
            // inside the name, is dropped.
            string[] words = path.Split(',');
            if (words.Length != 2)
                return;

            objTreeView.Expanded += new EventHandler<EventArgs>(On_TreeViewItem_Expanded);

            switch (type)
            {
                case PathType.Folder:
                    objTreeView.Name = words.ElementAt<string>(0);
                    objTreeView.FullPath = words.ElementAt<string>(1);
                    objTreeView.Type = PathType.Folder;
                    // The null child is a placeholder that gives the node an expander before its
                    // real children are fetched.
                    objTreeView.Children.Add(null);
                    break;
                default:
                    break;
            }

            if (parentItem == null)
            {
                TV_Tree.Items.Add(objTreeView);
            }
            else
            {
                // A child of a fully checked parent starts out checked.
                if (parentItem.IsChecked == true)
                    objTreeView.IsChecked = true;

                objTreeView.Parent = parentItem;
                parentItem.Children.Add(objTreeView);
            }
        }

        /// <summary>
        /// Checked state has three values: true takes the node as a whole without its descendants,
        /// null recurses into the children, and false skips the branch. For example, a null root
        /// with one true child yields just that child.
        /// </summary>
        List<TreeViewVM> GetTreeViewCheckedItem()
        {
            List<TreeViewVM> sel = new List<TreeViewVM>();

            foreach (TreeViewVM item in TV_Tree.Items)
            {
                if (item.IsChecked == true)
                {
                    sel.Add(item);
                }

                if (item.IsChecked != null)
                    continue;

                sel.AddRange(this.GetSubCheckedItem(item));
            }

            return sel;
        }

        List<TreeViewVM> GetSubCheckedItem(TreeViewVM item)
        {
            List<TreeViewVM> sel = new List<TreeViewVM>();

            foreach (TreeViewVM subItem in item.Children)
            {
                if (subItem.IsChecked == false)
                    continue;

                if (subItem.IsChecked == true)
                {
                    sel.Add(subItem);
                    continue;
                }
                if (subItem.IsChecked == null)
                    sel.AddRange(GetSubCheckedItem(subItem));
            }

            return sel;
        }
    }
}
