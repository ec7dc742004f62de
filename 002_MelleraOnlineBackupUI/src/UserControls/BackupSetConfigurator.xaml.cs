/*
 * Hosts a checkbox folder tree whose check marks mirror the view model's list of include and
 * exclude rules. InsertFolderView builds the tree once and starts a batch update. As each node is
 * added, folderView_NodeAdd drops invalid or blacklisted paths and sets the node's check from the
 * rules. folderView_Loaded then expands the tree to every rule path and ends the batch. Checking a
 * node adds a rule through IncludePath or ExcludePath, both of which rebuild the list in
 * CleanBackupSetList; the top-level nodes are then rechecked and the summary is refreshed with the
 * shared token.
 */
using LogicNP.FolderViewControl;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.UI.Extensions;
using Mellera.OnlineBackup.UI.ViewModels;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace Mellera.OnlineBackup.UI.UserControls
{
    public partial class BackupSetConfigurator : UserControl, IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until InsertFolderView runs; the tree handlers below use it without a null check,
        /// so they rely on the tree having been created first.
        /// </summary>
        public FolderViewWPF m_FolderView;
        /// <summary>
        /// A single token source serves the whole control: its token goes to every summary update,
        /// and Cleanup cancels and disposes it.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;

        public BackupSetConfigurator()
        {
            m_CancellationTokenSource = new CancellationTokenSource();
            InitializeComponent();
        }

        /// <summary>
        /// Only the first call creates and adds the tree; later calls do nothing. The BeginUpdate
        /// here is matched by EndUpdate in folderView_Loaded, so the tree stays in batch mode until
        /// it has finished loading.
        /// </summary>
        public void InsertFolderView()
        {
            if (m_FolderView == null)
            {
                m_FolderView = new FolderViewWPF();
                m_FolderView.InsertLicenseKey();
                m_FolderView.BeginUpdate();
                m_FolderView.SetSpecialFolderAsRoot(SpecialFolders.MyComputer);
                m_FolderView.Name = "folderView";
                m_FolderView.NodeAdd += new NodeAddHandler(folderView_NodeAdd);
                m_FolderView.AfterCheck += new AfterCheckHandler(folderView_AfterCheck);
                m_FolderView.Loaded += folderView_Loaded;
                m_FolderView.HorizontalAlignment = HorizontalAlignment.Stretch;
                m_FolderView.VerticalAlignment = VerticalAlignment.Stretch;
                m_FolderView.AllowDragDrop = false;
                m_FolderView.ShowCheckBoxes = true;
                m_FolderView.ShowFiles = true;
                m_FolderView.ShowSpecialFolders = false;
                // Children follow a parent's check in the control itself; the rule list stays
                // compact because CleanBackupSetList drops child rules that repeat their parent's
                // type.
                m_FolderView.AutoCheckChildren = true;
                this.contentGrid.Children.Add(m_FolderView);
            }
        }

        /// <summary>
        /// Casts DataContext, so it is null before binding and throws if another type is bound; the
        /// handlers use it without guarding.
        /// </summary>
        private BackupSetConfiguratorViewModel ViewModel { get { return (BackupSetConfiguratorViewModel)this.DataContext; } }

        /// <summary>
        /// Runs for each node the tree adds. A node whose path is not a plain full path, or which
        /// the policy blacklists, is deleted, except for the one special path kept below. Every
        /// other node gets its check from IsPathIncludedInBackupSet.
        /// </summary>
        private void folderView_NodeAdd(object sender, FolderViewEventArgs e)
        {
            FOVTreeNode n = null;
            try
            {
                n = e?.Node;
                if (n != null)
                {
                    bool isValidPath = IsPathValid(n.Path);

                    // Remove paths that are invalid, or valid but blacklisted.
                    if (!isValidPath || (isValidPath && ViewModel.Policy.IsPathBlacklisted(n.Path)))
                    {
                        // This one path survives the validity and blacklist checks so it stays in
                        // the tree; the IsPathValid check further down then hides its checkbox.
                        if (n.Path != "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}")
                        {
                            n.Delete();

                            return;
                        }
                    }

                    if (IsPathIncludedInBackupSet(n.Path))
                    {
                        n.Checked = true;
                    }
                    else
                    {
                        n.Checked = false;
                    }
                    // A direct child of the computer node that IsRoot does not report as the root
                    // is shown without an expander.
                    if (n.Parent != null && n.Parent.IsSpecialFolder(SpecialFolders.MyComputer) && !ExtensionsToFOVTreeNode.IsRoot(n) )
                    {   
                        n.HasChildren = false;
                    }

                    // Invalid paths other than the kept special one have already been deleted and
                    // returned above, so only that node can lose its checkbox here.
                    if(!IsPathValid(n.Path))
                    {
                        n.ShowCheckBox = false;
                    }
                }
            }
            catch (Exception ex)
            {
                var nodePath = n?.Path ?? "[node is null]";
                logger.Error($"Failed to att node {nodePath}", ex);
                n?.Delete();
            }
        }

        /// <summary>
        /// Turns a check change into a rule, then rechecks the top-level nodes from the updated
        /// rules and recomputes the summary from the rebuilt backup set. Errors are logged with the
        /// node path when it is known.
        /// </summary>
        private void folderView_AfterCheck(object sender, FolderViewEventArgs e)
        {
            string nodeBackupPath = null;
            try
            {
                var n = e?.Node;
                if (n != null)
                {
                    nodeBackupPath = n.Path;

                    bool isChecked = n.Checked;
                    // Looks the path up without expanding; if that lookup returns a node whose
                    // check differs, it is brought in line with this one.
                    var rootNode = m_FolderView.GetNode(n.Path, false);
                    if (rootNode != null && rootNode.Checked != isChecked)
                    {
                        rootNode.Checked = isChecked;
                    }

                    if (n.Checked)
                    {
                        IncludePath(n.Path, n.IsFolder());
                    }
                    else
                    {
                        ExcludePath(n.Path, n.IsFolder());
                    }

                    // Rechecking the top-level nodes from the rules keeps them in step with rules
                    // just added or removed beneath them.
                    UpdateAllSpecialRootFolders();

                    ViewModel.BackupSetSummaryViewModel.UpdateSummary(ViewModel.GetBackupSet(), m_CancellationTokenSource.Token);
                }
            }
            catch (Exception ex)
            {
                nodeBackupPath = nodeBackupPath ?? "[path is not set]";
                logger.Error($"Failed to afterCheck node {nodeBackupPath}", ex);
            }
        }

        /// <summary>
        /// Sets each direct child of the root from the rules, so a top-level node shows checked
        /// only when it or a directory above it is included.
        /// </summary>
        private void UpdateAllSpecialRootFolders()
        {
            PIDL rootPIDL = m_FolderView.RootPIDL;
            foreach (var node in m_FolderView.GetNode(rootPIDL, false).GetChildNodes().Cast<FOVTreeNode>())
            {
                node.Checked = IsPathIncludedInBackupSet(node.Path);
            }
        }

        /// <summary>
        /// A path counts as valid only if it is not a UNC path and GetFullPath returns it
        /// unchanged. For example, C:\Users passes, but C:\Users\..\Temp comes back as C:\Temp and
        /// fails. Any exception, including one from null input, yields false.
        /// </summary>
        private bool IsPathValid(string path)
        {
            try
            {
                if (path.StartsWith(@"\\"))
                {
                    //UNC path is never valid child paths
                    return false;
                }

                return System.IO.Path.GetFullPath(path) == path;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An exact include wins over an exact exclude for the same path. Otherwise the nearest
        /// directory rule above the path decides, and with no such rule the result is false.
        /// Comparisons are case-sensitive. Example: with include C:\Data and exclude C:\Data\Tmp,
        /// the path C:\Data\Tmp\a.txt matches both as parents; the longer C:\Data\Tmp is nearest,
        /// so the result is false.
        /// </summary>
        private bool IsPathIncludedInBackupSet(string path)
        {
            //Check if item path matches.
            if (ViewModel.BackupSetItemList.Any(b => b.Path.Equals(path) && b.Type.Equals(BackupSetItemType.Included)))
            {
                return true;
            }

            //Check if any item path matches.
            if (ViewModel.BackupSetItemList.Any(b => b.Path.Equals(path) && b.Type.Equals(BackupSetItemType.Excluded)))
            {
                return false;
            }

            //Check if the path of any include rule is a parent to the observed path.
            var closestParent = ViewModel.BackupSetItemList.Where(r => r.IsDirectory && path.StartsWith(r.Path + '\\'))
                           .OrderByDescending(r => r.Path.Length).FirstOrDefault();
            if (closestParent != null)
            {
                if(closestParent.Type.Equals(BackupSetItemType.Included))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Trailing backslashes are trimmed so the rule fits the prefix test in
        /// IsPathIncludedInBackupSet. For example, C:\ becomes C:, and C:\Data then matches it as
        /// C: plus a backslash.
        /// </summary>
        private void ExcludePath(string path, bool isDirectory)
        {
            lock (ViewModel.BackupSetItemList)
            {
                path = path.TrimEnd(new char[] { '\\' });

                BackupSetItem bsItem = new BackupSetItem(path, ViewModel.BackupSetId, isDirectory, BackupSetItemType.Excluded);
                // Dropping the rules that IsContainedIn places inside the new one lets this choice
                // override any finer choices made earlier beneath it.
                ViewModel.BackupSetItemList.RemoveAll(b => b.IsContainedIn(bsItem));
                ViewModel.BackupSetItemList.Add(bsItem);

                CleanBackupSetList();
            }
        }

        /// <summary>
        /// Same steps as ExcludePath, but the rule added is an include.
        /// </summary>
        private void IncludePath(string path, bool isDirectory)
        {
            lock (ViewModel.BackupSetItemList)
            {
                path = path.TrimEnd(new char[] { '\\' });

                BackupSetItem bsItem = new BackupSetItem(path, ViewModel.BackupSetId, isDirectory, BackupSetItemType.Included);
                ViewModel.BackupSetItemList.RemoveAll(b => b.IsContainedIn(bsItem));
                ViewModel.BackupSetItemList.Add(bsItem);

                CleanBackupSetList();
            }
        }

        /// <summary>
        /// Walks the rules in path order, so parents come before their children. It skips excludes
        /// that no include contains, and skips any rule with the same type as its nearest kept
        /// parent. Example: include C:\A, include C:\A\B and exclude D:\X leave only include C:\A.
        /// The view model receives a new list object.
        /// </summary>
        private void CleanBackupSetList()
        {
            var cleanBackupSet = new System.Collections.Generic.List<IBackupSetItem>();
            foreach (var item in ViewModel.BackupSetItemList.OrderBy(b => b.Path))
            {
                //Clean up an exclude that lies under no include: it changes nothing.
                if (item.Type.Equals(BackupSetItemType.Excluded))
                {
                    //No include that holds this path.
                    if (!ViewModel.BackupSetItemList.Where(b => b.Type.Equals(BackupSetItemType.Included))
                                                   .Any(include => item.IsContainedIn(include)))
                    {
                        continue;
                    }
                }

                //Add Include or Exclude to proper list.
                var closestParent = cleanBackupSet.Where(r => item.IsContainedIn(r))
                    .OrderByDescending(r => r.Path.Length).FirstOrDefault();
                // A rule with the opposite type to its nearest kept parent is kept as an override;
                // a rule with the same type adds nothing.
                if (closestParent != null)
                {
                    if (item.Type.Equals(closestParent?.Type))
                    {
                        continue;
                    }
                }

                cleanBackupSet.Add(item);
            }

            ViewModel.BackupSetItemList = cleanBackupSet;
        }

        /// <summary>
        /// Expands each top-level node and collapses it again, then expands to and reveals the node
        /// for every rule path; a path that cannot be reached is logged and skipped. Ends the batch
        /// update started in InsertFolderView.
        /// </summary>
        private void folderView_Loaded(object sender, RoutedEventArgs e)
        {
            PIDL rootPIDL = m_FolderView.RootPIDL;
            FOVTreeNode rootNode = m_FolderView.GetNode(rootPIDL, false);
            foreach (var bsRoot in rootNode.GetChildNodes().Cast<FOVTreeNode>())
            {
                m_FolderView.GetNode(bsRoot.Path, true);
                bsRoot.CollapseRecursive();
            }

            foreach (var include in ViewModel.BackupSetItemList.Select(b => b.Path))
            {
                try
                {
                    var node = m_FolderView.GetNode(include, true);
                    node?.EnsureVisible();
                }
                catch (Exception ex)
                {
                    logger.Error($"Could not expand path: {include}", ex);
                }
            }

            rootNode.EnsureVisible();
            m_FolderView.EndUpdate(true);
        }

        /// <summary>
        /// Failures are logged and swallowed so the control still opens; later updates come from
        /// folderView_AfterCheck.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Update the summary the first time to get the data.
                ViewModel.BackupSetSummaryViewModel.UpdateSummary(ViewModel.GetBackupSet(), m_CancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~BackupSetConfigurator()
        {
            Cleanup();
        }

        /// <summary>
        /// Disposes the view model and the tree, then cancels and disposes the token source. Every
        /// exception is swallowed so a call from the finalizer cannot throw.
        /// </summary>
        void Cleanup()
        {
            try
            {
                ViewModel?.Dispose();
                m_FolderView?.Dispose();
                m_CancellationTokenSource?.Cancel();
                m_CancellationTokenSource?.Dispose();
            }
            catch { }
        }

        bool m_Disposed;
        bool Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get { return m_Disposed; }
        }
        /// <summary>
        /// Synchronized locks the instance, so concurrent calls run Cleanup once; suppressing
        /// finalization afterwards stops the finalizer from repeating it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (!m_Disposed)
            {
                Cleanup();
                m_Disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The rule type built by IncludePath and ExcludePath. Id is never assigned, so it stays at
        /// zero.
        /// </summary>
        private class BackupSetItem : IBackupSetItem
        {
            public BackupSetItem(string path, int backupSetId, bool isDirectory, BackupSetItemType type)
            {
                Path = path;
                BackupSetId = backupSetId;
                IsDirectory = isDirectory;
                Type = type;
            }

            public int BackupSetId { get; private set; }
            public int Id { get; private set; }
            public bool IsDirectory { get; private set; }
            public string Path { get; private set; }
            public BackupSetItemType Type { get; private set; }

            public override string ToString()
            {
                return string.Format("{0} ({1})", Path, Type.ToString());
            }
        }
    }

    static class FolderViewExtensions
    {

        const string LogicNPTreeViewLicenseKey = "FOLDERVIEW_LICENSE_KEY_PLACEHOLDER";
        /// <summary>
        /// Hands the license key to the control by asking it to select a UNC-style path that ends
        /// with the key constant; the result of that call is not used.
        /// </summary>
        internal static void InsertLicenseKey(this FolderViewWPF folderview)
        {
            string path = "\\\\192.168.1.1\\IntraNet\\" + LogicNPTreeViewLicenseKey;
            folderview.SelectNode(path, false, false);
        }
    }
}
