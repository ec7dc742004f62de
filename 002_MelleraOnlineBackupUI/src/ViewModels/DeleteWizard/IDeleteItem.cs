/*
 * Describes a node in a tree of files and folders offered for deletion. Each node links to its
 * parent and children and carries a nullable check state, a size and a remote identifier.
 */
using System;
using System.ComponentModel;

namespace Mellera.OnlineBackup.UI.ViewModels.DeleteWizard
{
    public interface IDeleteItem : INotifyPropertyChanged
    {
        System.Collections.Generic.IEnumerable<IDeleteItem> Children { get; set; }
        string FullName { get; }
        string FullTreePath { get; }
        bool? IsChecked { get; set; }
        bool IsDirectory { get; set; }
        string Location { get; set; }
        string Name { get; set; }
        IDeleteItem Parent { get; set; }
        Guid RemoteId { get; set; }
        string RemotePath { get; }
        long Size { get; set; }
    }
}
