// Stand-in for LogicNP Software's commercial shell folder tree for WPF (LogicNP.FolderViewControl,
// FolderViewWPF), which is not available here. A plain tree of this machine's drives, folders and
// files with check boxes, holding only the members the main app's BackupSetConfigurator calls.
// No licence key is checked, and a path that is not already in the tree is never opened, so the
// network address named by the licence-key placeholder is never contacted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LogicNP.FolderViewControl
{
    public enum SpecialFolders
    {
        MyComputer
    }

    /// <summary>
    /// Identifies a node of the tree (a shell item id in the real control).
    /// </summary>
    public class PIDL
    {
        internal PIDL(FOVTreeNode node)
        {
            Node = node;
        }

        internal FOVTreeNode Node { get; }
    }

    public delegate void NodeAddHandler(object sender, FolderViewEventArgs e);

    public delegate void AfterCheckHandler(object sender, FolderViewEventArgs e);

    public class FolderViewEventArgs : EventArgs
    {
        public FolderViewEventArgs(FOVTreeNode node)
        {
            Node = node;
        }

        public FOVTreeNode Node { get; }
    }

    /// <summary>
    /// One drive, folder or file of the tree. A folder reads its children the first time it is
    /// expanded or asked for them.
    /// </summary>
    public class FOVTreeNode
    {
        private readonly FolderViewWPF m_Owner;
        private readonly bool m_IsFolder;
        private readonly SpecialFolders? m_SpecialFolder;
        private readonly CheckBox m_CheckBox;
        private bool m_ChildrenLoaded;
        private bool m_Checked;

        internal FOVTreeNode(FolderViewWPF owner, FOVTreeNode parent, string path, string text, bool isFolder, SpecialFolders? specialFolder)
        {
            m_Owner = owner;
            Parent = parent;
            Path = path;
            m_IsFolder = isFolder;
            m_SpecialFolder = specialFolder;

            m_CheckBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Visibility = owner.ShowCheckBoxes ? Visibility.Visible : Visibility.Collapsed };
            // Only a click by the user raises AfterCheck; setting Checked from code does not.
            m_CheckBox.Click += (s, e) => m_Owner.OnUserCheck(this, m_CheckBox.IsChecked == true);

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(m_CheckBox);
            header.Children.Add(new TextBlock { Text = text, Margin = new Thickness(4, 0, 0, 0) });
            Item = new TreeViewItem { Header = header, Tag = this };

            if (isFolder)
            {
                // A placeholder gives the folder its expander until its children are read.
                Item.Items.Add(string.Empty);
                Item.Expanded += (s, e) =>
                {
                    if (e.OriginalSource == Item)
                        LoadChildren();
                };
            }
            else
            {
                m_ChildrenLoaded = true;
            }
        }

        internal TreeViewItem Item { get; }

        public string Path { get; }

        public FOVTreeNode Parent { get; }

        public bool Checked
        {
            get { return m_Checked; }
            set
            {
                m_Checked = value;
                m_CheckBox.IsChecked = value;
            }
        }

        public bool HasChildren
        {
            get { return !m_ChildrenLoaded || Item.Items.Count > 0; }
            set
            {
                if (!value)
                {
                    Item.Items.Clear();
                    m_ChildrenLoaded = true;
                }
            }
        }

        public bool ShowCheckBox
        {
            get { return m_CheckBox.Visibility == Visibility.Visible; }
            set { m_CheckBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void Delete()
        {
            if (Parent != null)
                Parent.Item.Items.Remove(Item);
            else
                m_Owner.RemoveRoot(this);
        }

        public bool IsSpecialFolder(SpecialFolders folder)
        {
            return m_SpecialFolder == folder;
        }

        public bool IsFolder()
        {
            return m_IsFolder;
        }

        public IEnumerable GetChildNodes()
        {
            LoadChildren();
            return LoadedChildNodes();
        }

        public void CollapseRecursive()
        {
            Item.IsExpanded = false;
            foreach (var child in LoadedChildNodes())
                child.CollapseRecursive();
        }

        public void EnsureVisible()
        {
            for (var p = Parent; p != null; p = p.Parent)
                p.Item.IsExpanded = true;
            Item.BringIntoView();
        }

        internal List<FOVTreeNode> LoadedChildNodes()
        {
            return Item.Items.OfType<TreeViewItem>().Select(i => (FOVTreeNode)i.Tag).ToList();
        }

        internal void SetCheckedRecursive(bool value)
        {
            foreach (var child in LoadedChildNodes())
            {
                child.Checked = value;
                child.SetCheckedRecursive(value);
            }
        }

        private void LoadChildren()
        {
            if (m_ChildrenLoaded)
                return;

            m_ChildrenLoaded = true;
            Item.Items.Clear();
            foreach (var child in m_Owner.ReadChildren(this))
            {
                Item.Items.Add(child.Item);
                // The handler may delete the node again.
                m_Owner.OnNodeAdd(child);
            }
        }
    }

    /// <summary>
    /// The folder tree. Its root is "My Computer", whose children are the ready drives.
    /// </summary>
    public class FolderViewWPF : UserControl, IDisposable
    {
        private const string MyComputerPath = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

        private readonly TreeView m_TreeView = new TreeView();
        private FOVTreeNode m_Root;
        private PIDL m_RootPIDL;
        private bool m_RootAdded;

        public event NodeAddHandler NodeAdd;
        public event AfterCheckHandler AfterCheck;

        public FolderViewWPF()
        {
            Content = m_TreeView;
            // Added before any caller's handler, so the root is announced before the caller's
            // Loaded handler reads the tree.
            Loaded += FolderViewWPF_Loaded;
        }

        public bool AllowDragDrop { get; set; }

        public bool ShowCheckBoxes { get; set; } = true;

        public bool ShowFiles { get; set; }

        public bool ShowSpecialFolders { get; set; }

        public bool AutoCheckChildren { get; set; }

        public PIDL RootPIDL
        {
            get { return m_RootPIDL; }
        }

        public void BeginUpdate()
        {
        }

        public void EndUpdate(bool refresh)
        {
        }

        public void SetSpecialFolderAsRoot(SpecialFolders folder)
        {
            m_TreeView.Items.Clear();
            m_Root = new FOVTreeNode(this, null, MyComputerPath, "Computer", true, folder);
            m_RootPIDL = new PIDL(m_Root);
            m_RootAdded = false;
            m_TreeView.Items.Add(m_Root.Item);
        }

        /// <summary>
        /// Finds the node of a path. With expand, folders on the way are read and the node itself
        /// is expanded; without it only nodes already in the tree are searched.
        /// </summary>
        public FOVTreeNode GetNode(string path, bool expand)
        {
            if (m_Root == null || string.IsNullOrEmpty(path))
                return null;

            var node = m_Root;
            while (!IsSamePath(node.Path, path))
            {
                var children = expand ? node.GetChildNodes().Cast<FOVTreeNode>() : node.LoadedChildNodes();
                node = children.FirstOrDefault(c => IsSamePath(c.Path, path) || IsParentPath(c.Path, path));
                if (node == null)
                    return null;
            }

            if (expand)
                node.Item.IsExpanded = true;
            return node;
        }

        public FOVTreeNode GetNode(PIDL pidl, bool expand)
        {
            var node = pidl?.Node;
            if (node != null && expand)
                node.Item.IsExpanded = true;
            return node;
        }

        public void SelectNode(string path, bool a, bool b)
        {
            var node = GetNode(path, false);
            if (node != null)
                node.Item.IsSelected = true;
        }

        public void Dispose()
        {
            m_TreeView.Items.Clear();
            m_Root = null;
            m_RootPIDL = null;
        }

        internal void RemoveRoot(FOVTreeNode node)
        {
            m_TreeView.Items.Remove(node.Item);
        }

        internal void OnNodeAdd(FOVTreeNode node)
        {
            NodeAdd?.Invoke(this, new FolderViewEventArgs(node));
        }

        internal void OnUserCheck(FOVTreeNode node, bool isChecked)
        {
            node.Checked = isChecked;
            if (AutoCheckChildren)
                node.SetCheckedRecursive(isChecked);
            AfterCheck?.Invoke(this, new FolderViewEventArgs(node));
        }

        internal IEnumerable<FOVTreeNode> ReadChildren(FOVTreeNode node)
        {
            var children = new List<FOVTreeNode>();
            if (node.IsSpecialFolder(SpecialFolders.MyComputer))
            {
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady))
                    children.Add(new FOVTreeNode(this, node, drive.Name, drive.Name, true, null));
                return children;
            }

            try
            {
                foreach (var dir in Directory.EnumerateDirectories(node.Path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                    children.Add(new FOVTreeNode(this, node, dir, Path.GetFileName(dir), true, null));

                if (ShowFiles)
                {
                    foreach (var file in Directory.EnumerateFiles(node.Path).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                        children.Add(new FOVTreeNode(this, node, file, Path.GetFileName(file), false, null));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // An unreadable folder shows what could be read.
            }
            return children;
        }

        private void FolderViewWPF_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_Root != null && !m_RootAdded)
            {
                m_RootAdded = true;
                OnNodeAdd(m_Root);
                // Expanded only now, so the drives reach the NodeAdd handler that the caller attaches
                // after SetSpecialFolderAsRoot.
                m_Root.Item.IsExpanded = true;
            }
        }

        private static bool IsSamePath(string a, string b)
        {
            return string.Equals(Trim(a), Trim(b), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsParentPath(string parent, string path)
        {
            return path.StartsWith(Trim(parent) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private static string Trim(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
