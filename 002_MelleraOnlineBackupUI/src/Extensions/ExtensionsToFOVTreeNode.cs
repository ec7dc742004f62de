using System;
using LogicNP.FolderViewControl;

namespace Mellera.OnlineBackup.UI.Extensions
{
    public static class ExtensionsToFOVTreeNode
    {
        /// <summary>
        /// True for the root folder of a drive, such as "C:\".
        /// </summary>
        public static bool IsRoot(this FOVTreeNode node)
        {
            return !string.IsNullOrEmpty(node?.Path)
                && string.Equals(System.IO.Path.GetPathRoot(node.Path), node.Path, StringComparison.OrdinalIgnoreCase);
        }
    }
}
