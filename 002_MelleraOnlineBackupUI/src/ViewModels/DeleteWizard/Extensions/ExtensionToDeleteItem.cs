/*
 * Turns a flat list of stored resource items into a tree of checkable delete items, and can
 * flatten that tree again with each node before its descendants. Items are grouped by the slash
 * form of their parent path. A group whose parent path has no group of its own becomes a root, and
 * each directory item takes the group keyed by its own slash path as its children. DeleteItem
 * keeps parent and child links, so a check pushes down to the children and a summary state rolls
 * back up to the parents.
 */
using Mellera.OnlineBackup.Common.BaseClasses;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;

namespace Mellera.OnlineBackup.UI.ViewModels.DeleteWizard.Extensions
{
    static class ExtensionToDeleteItem
    {
        /// <summary>
        /// Builds the tree and returns every node, each one followed by its descendants, keeping
        /// the tree's order.
        /// </summary>
        static public IEnumerable<IDeleteItem> ConvertToFlatDeleteItemList(this IEnumerable<IResourceItem> itemList)
        {
            return GetFlatList(ConvertToDeleteItemsTree(itemList));
        }

        static private IEnumerable<IDeleteItem> GetFlatList(IEnumerable<IDeleteItem> tree)
        {
            List<IDeleteItem> list = new List<IDeleteItem>();
            foreach(var d in tree)
            {
                list.Add(d);
                if(d.Children!=null)
                {
                    list.AddRange(GetFlatList(d.Children));
                }
            }
            return list;
        }

        /// <summary>
        /// A key becomes a root when its parent key is not itself a key, so the tree starts at the
        /// highest folders present. Example: a folder C:\a and a file C:\a\b give the keys /C and
        /// /C/a. The parent of /C is /, which is not a key, so /C seeds the tree with a, and b
        /// arrives as a's child through the /C/a key. The roots are returned sorted by name.
        /// </summary>
        static public IEnumerable<IDeleteItem> ConvertToDeleteItemsTree(this IEnumerable<IResourceItem> itemList)
        {
            var tree = new List<IDeleteItem>();

            var dic = GetResourceItemDictionary(itemList);

            //Find all roots.
            foreach(string path in dic.Keys)
            {
                // Keys always begin with a slash, so LastIndexOf finds one. A one-level key such
                // as /C yields an empty string here, which the next step turns into /.
                string parentKey = path.Substring(0, path.LastIndexOf('/'));
                if(parentKey=="" && path !="/")
                {
                    parentKey = "/";
                }
                // The key / keeps an empty parent, so it is always a root.
                if(string.IsNullOrEmpty(parentKey) || dic.Keys.Any(k=> parentKey == k) == false )
                {
                    tree.AddRange(GetDeleteItemsFromPath(path, dic));
                }
            }

            return tree.OrderBy(d=>d.Name);
        }

        /// <summary>
        /// Creates a DeleteItem for each resource grouped under parentPath and recurses into
        /// directories, so the whole subtree is built at once. A path with no group returns an
        /// empty list, which is what an empty folder gets as its Children.
        /// </summary>
        static private IEnumerable<IDeleteItem> GetDeleteItemsFromPath(string parentPath, IDictionary<string, List<IResourceItem>> dic, IDeleteItem parent = null)
        {
            List<IDeleteItem> list = new List<IDeleteItem>();

            if (dic.ContainsKey(parentPath))
            {
                foreach (var i in dic[parentPath])
                {
                    DeleteItem d = new DeleteItem();
                    d.Name = i.Name;
                    d.IsDirectory = i.Attributes.HasFlag(System.IO.FileAttributes.Directory);
                    d.Parent = parent;
                    d.RemoteId = i.RemoteId;
                    d.Size = i.Size;
                    d.Children = d.IsDirectory ? GetDeleteItemsFromPath(ToRemotePath(i.FullPath), dic, d) : null;

                    // Location is the Windows parent folder. C:\a\b gives C:\a, while C:\a gives
                    // C:, which becomes C:\ so that Path.Combine in FullName joins correctly.
                    var path = i.FullPath.Substring(0, i.FullPath.LastIndexOf('\\'));
                    if (path.EndsWith(":")) path = path + "\\";
                    if (path == i.Name) path = string.Empty;
                    d.Location = path;
                    
                    list.Add(d);
                }
            }
            return list;
        }

        /// <summary>
        /// A checkbox node that raises change notifications. IsChecked starts false, and Children
        /// starts as an empty collection until the builder replaces it, or sets it to null for
        /// files.
        /// </summary>
        private class DeleteItem : NotificationObject, IDeleteItem
        {
            private bool? m_IsChecked = false;
            private IEnumerable<IDeleteItem> m_Children = new ObservableCollection<IDeleteItem>();

            public IEnumerable<IDeleteItem> Children
            {
                get { return m_Children; }
                set
                {
                    if(m_Children!=value)
                    {
                        RaisePropertyChanging(() => Children);
                        m_Children = value;
                        RaisePropertyChanged(() => Children);
                    }
                }
            }

            private long m_Size;

            public bool? IsChecked
            {
                get { return m_IsChecked; }
                // A definite true or false is pushed to every child. Each child then matches this
                // item, so its own setter does not call back up. A null is not pushed down. If the
                // new state differs from the parent's, the parent recounts its children.
                set
                {
                    if (m_IsChecked != value)
                    {
                        RaisePropertyChanging(() => IsChecked);
                        m_IsChecked = value;
                        if (Children != null && (m_IsChecked == true || m_IsChecked == false))
                        {
                            foreach (var c in Children) c.IsChecked = value;
                        }
                        if (Parent != null && Parent.IsChecked != IsChecked)
                        {
                            //only need to do this if works if the child has a different state than the parent
                            (Parent as DeleteItem)?.UpdateCheckedState();
                        }
                        RaisePropertyChanged(() => IsChecked);
                    }
                }
            }

            private string m_Name;
            public string Name
            {
                get { return m_Name; }
                set
                {
                    if (m_Name != value)
                    {
                        RaisePropertyChanging(() => Name);
                        m_Name = value;
                        RaisePropertyChanged(() => Name);
                    }
                }
            }

            private string m_Location;
            public string Location
            {
                get { return m_Location; }
                set
                {
                    if (m_Location != value)
                    {
                        RaisePropertyChanging(() => Location);
                        m_Location = value;
                        RaisePropertyChanged(() => Location);
                    }
                }
            }

            public string FullName
            {
                get { return Path.Combine(Location, Name); }
            }

            private bool m_IsDirectory;
            public bool IsDirectory
            {
                get { return m_IsDirectory; }
                set
                {
                    if (m_IsDirectory != value)
                    {
                        RaisePropertyChanging(() => IsDirectory);
                        m_IsDirectory = value;
                        RaisePropertyChanged(() => IsDirectory);
                    }
                }
            }

            /// <summary>
            /// Joins names up the Parent chain, so the result reflects the node's position in the
            /// tree rather than its stored Location.
            /// </summary>
            public string FullTreePath
            {
                get
                {
                    return Path.Combine(Parent != null ? Parent.FullTreePath : string.Empty, Name);
                }
            }

            private IDeleteItem m_Parent;
            public IDeleteItem Parent
            {
                get { return m_Parent; }
                set
                {
                    if (m_Parent != value)
                    {
                        RaisePropertyChanging(() => Parent);
                        m_Parent = value;
                        RaisePropertyChanged(() => Parent);
                    }
                }
            }

            /// <summary>
            /// Example: children true and false give null, and children true and true give true.
            /// With no children every count is zero, so the state is left unchanged.
            /// </summary>
            public void UpdateCheckedState()
            {
                int cntNull;
                int cntChecked;
                int cntUnchecked;
                cntNull = cntChecked = cntUnchecked = 0;
                foreach (var item in Children)
                {
                    if (item.IsChecked == false) ++cntUnchecked;
                    else if (item.IsChecked == true) ++cntChecked;
                    else ++cntNull;
                }
                // Any mixed or indeterminate child makes this item indeterminate. A fully
                // unchecked set of children unchecks it.
                if (cntNull > 0) IsChecked = null;
                else if (cntChecked > 0 && cntUnchecked == 0) IsChecked = true;
                else if (cntChecked > 0) IsChecked = null;
                else if (cntUnchecked > 0)
                {
                    IsChecked = false;
                }
            }

            /// <summary>
            /// Uses the same form as ToRemotePath; for example, C:\a\b becomes /C/a/b.
            /// </summary>
            public string RemotePath 
            {
                get { return "/" + FullName.Replace("\\", "/").Replace(":","").TrimEnd(new char[] { '/' }); }
            }

            public Guid RemoteId
            {
                get;
                set;
            }
            public long Size
            {
                get
                {
                    return m_Size;
                }
                set
                {
                    if (m_Size != value)
                    {
                        RaisePropertyChanging(() => Size);
                        m_Size = value;
                        RaisePropertyChanged(() => Size);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by FullPath first so each group keeps path order. A top-level item such as C:
        /// becomes /C, and its parent is mapped to /.
        /// </summary>
        private static IDictionary<string, List<IResourceItem>> GetResourceItemDictionary(IEnumerable<IResourceItem> itemList)
        {
            Dictionary<string, List<IResourceItem>> dic = new Dictionary<string, List<IResourceItem>>();
            foreach (var i in itemList.OrderBy(i=>i.FullPath))
            {
                var path = ToRemotePath(i.FullPath);
                var parentPath = path.Substring(0, path.LastIndexOf('/'));
                if (parentPath == "") parentPath = "/";
                if (dic.ContainsKey(parentPath))
                {
                    dic[parentPath].Add(i);
                }
                else
                {
                    List<IResourceItem> l = new List<IResourceItem>();
                    l.Add(i);
                    dic.Add(parentPath, l);
                }
            }
            return dic;
        }

        /// <summary>
        /// For example, C:\Data\ becomes /C/Data and C: becomes /C.
        /// </summary>
        private static string ToRemotePath(string path)
        {
            //Remove ':', replace '\\' with '/', remove trailing '/' and prefix with '/'
            return '/' + path.Replace("\\","/").Replace(":", "").TrimEnd(new char[] { '/' });
        }
    }
}
