/*
 * Models one node of a tree with a three-state check box, a parent link, child nodes and a shell
 * icon. Setting IsChecked pushes a definite value down to all descendants. Each ancestor then
 * recomputes its own state from its children: it takes the shared value when they agree and null
 * when they differ. Setting IsExpanded raises the Expanded event before the property notification.
 * When no icon has been assigned, ImgFileIcon asks the Windows shell for the icon of FullPath. If
 * the shell gives none, it falls back to the generic folder icon or the icon for the file's
 * extension, then converts the result to a WPF ImageSource.
 */
using ASTUIExtendAPI.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace DownloadAssistant.ViewModel
{
    public class TreeViewVM : ViewModelBase
    {
        public ObservableCollection<TreeViewVM> Children { get; private set; }
        private TreeViewVM _parent;
        /// <summary>
        /// The IsExpanded setter invokes this event directly, so a handler must be attached before
        /// that setter runs.
        /// </summary>
        public event EventHandler<EventArgs> Expanded;

        private string _fullPath;
        private string _name;
        private bool _isExpanded;
        private bool _isSelected;
        /// <summary>
        /// Nodes start unchecked (false), not indeterminate (null).
        /// </summary>
        private bool? _isChecked = false;
        private ImageSource _icon;
        private int _styleHeight;
        private int _styleWidth;
        /// <summary>
        /// ImgFileIcon reads this field to choose the folder fallback, and Folder is the only value
        /// PathType defines.
        /// </summary>
        public PathType Type;
        public TreeViewVM Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // A set made from outside updates both the children and the parent chain.
                this.SetIsChecked(value, true, true);
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                OnPropertyChanged("FullPath");
            }
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                // The event fires on every set, even when the value does not change.
                Expanded(this, new EventArgs());
                OnPropertyChanged("IsExpanded");
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public ImageSource ImgFileIcon
        {
            get
            {
                // A shell icon fetched here is returned without being stored in _icon, so every
                // read queries the shell again.
                if (_icon == null)
                {
                    _isFolder = Type == PathType.Folder;
                    return GetIconToImage(this._fullPath, _isFolder);
                }
                else
                {
                    return _icon;
                }
            }
            set
            {
                _icon = value;
                OnPropertyChanged("ImgFileIcon");
            }
        }
        public int StyleHeight
        {
            get { return _styleHeight; }
            set
            {
                _styleHeight = value;
                OnPropertyChanged("StyleHeight");
            }
        }
        public int StyleWidth
        {
            get { return _styleWidth; }
            set
            {
                _styleWidth = value;
                OnPropertyChanged("StyleWidth");
            }
        }

        public TreeViewVM()
        {
            Children = new ObservableCollection<TreeViewVM>();
            // Icon width and height default to 16.
            _styleHeight = _styleWidth = 16;
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning when the value is unchanged is what ends the recursion between parents and
            // children.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // Only true or false is pushed down; a node that becomes indeterminate leaves its
            // children's values as they are.
            if (updateChildren && _isChecked.HasValue && Children.Count > 0 && Children[0] != null)
                foreach (TreeViewVM child in Children)
                    child.SetIsChecked(_isChecked, true, false);

            if (updateParent && _parent != null)
                _parent.VerifyCheckState();

            this.OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// The state is the first child's value while every child agrees, otherwise null. Example:
        /// children [true,true,false] give true, then false differs, so the result is null.
        /// All-true children give true. The result is applied without touching children and
        /// continues upward through the ancestors.
        /// </summary>
        void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Children.Count; ++i)
            {
                bool? current = Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            this.SetIsChecked(state, false, true);
        }

        public override string ToString()
        {
            return _fullPath;
        }

        #region 获取文件图标

        /// <summary>
        /// Sequential layout mirrors the native SHFILEINFO, with fixed-length strings of 256 and 80
        /// characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        static class Win32
        {
            public const uint SHGFI_ICON = 0x000000100;
            /// <summary>
            /// SHGFI_FILE_ATTRIBUTE_DIRECTORY and SHGFI_USEFILEATTRIBUTES share the value 0x10, but
            /// one is passed as dwFileAttributes and the other as uFlags.
            /// </summary>
            public const uint SHGFI_FILE_ATTRIBUTE_NORMAL = 0x00000080;
            public const uint SHGFI_FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
            public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
            public const uint SHGFI_TYPENAME = 0x000000400;
            public const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
            public const uint SHGFI_SMALLICON = 0x000000001;

            [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
            public static extern IntPtr SHGetFileInfo(string pszPath,
                                        uint dwFileAttributes,
                                        ref SHFILEINFO psfi,
                                        uint cbSizeFileInfo,
                                        uint uFlags);
            [DllImport("user32", EntryPoint = "DestroyIcon", CharSet = CharSet.Auto)]
            public static extern int DestroyIcon(IntPtr hIcon);
        }

        #endregion

        private bool _isFolder;



        /// <summary>
        /// A zero handle from the first call triggers a lookup by attributes only, which does not
        /// need the path to exist. The "DIR" name with the directory attribute gives the generic
        /// folder icon, and the file's extension with the normal attribute gives the type icon.
        /// </summary>
        private ImageSource GetIconToImage(string filePath, bool isFolder)
        {
            SHFILEINFO shfi = new SHFILEINFO();

            Win32.SHGetFileInfo(filePath, 0, ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_LARGEICON);
            if (shfi.hIcon == IntPtr.Zero)
            {
                Win32.DestroyIcon(shfi.hIcon);
                if (isFolder)
                {
                    Win32.SHGetFileInfo("DIR", Win32.SHGFI_FILE_ATTRIBUTE_DIRECTORY,
                    ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES);
                }
                else
                {
                    Win32.SHGetFileInfo(System.IO.Path.GetExtension(filePath), Win32.SHGFI_FILE_ATTRIBUTE_NORMAL,
                    ref shfi, (uint)Marshal.SizeOf(shfi), Win32.SHGFI_ICON | Win32.SHGFI_USEFILEATTRIBUTES);
                }
            }
            // The icon is cloned, converted and disposed before the shell handle is destroyed, so
            // the returned bitmap does not depend on that handle.
            Icon newIcon = (Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();

            // The empty Int32Rect makes the conversion use the whole icon.
            ImageSource imgs = Imaging.CreateBitmapSourceFromHIcon(
                    newIcon.Handle,
                    new Int32Rect(),
                    BitmapSizeOptions.FromEmptyOptions());
            newIcon.Dispose();
            Win32.DestroyIcon(shfi.hIcon);
            return imgs;
        }

    }

    /// <summary>
    /// Kind of a node of the folder tree.
    /// </summary>
    public enum PathType
    {
        Folder
    }
}
