using System;
using System.IO;
using Mellera.OnlineBackup.Common.Enumerators;

namespace Mellera.OnlineBackup.Common.Entities
{
    /// <summary>
    /// A local file or folder as seen by the scanner, with the server id it maps to.
    /// </summary>
    public interface IResourceItem
    {
        /// <summary>
        /// The Remote Id of the resource on the server
        /// </summary>
        Guid RemoteId { get; }

        /// <summary>
        /// This is the full local path to the resource.
        /// </summary>
        string FullPath { get; }

        /// <summary>
        /// The resource name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The creation Date of the resource
        /// </summary>
        DateTime Created { get; }

        /// <summary>
        /// The last modified date of the resource.
        /// </summary>
        DateTime Modified { get; }

        /// <summary>
        /// The last access date of the resource
        /// </summary>
        DateTime Accessed { get; }

        /// <summary>
        /// The attributes of the resource
        /// </summary>
        FileAttributes Attributes { get; }

        /// <summary>
        /// The size in bytes of the resource
        /// </summary>
        long Size { get; }

        /// <summary>
        /// The blacklisted reason
        /// </summary>
        BlackListReason BlackListReason { get; }
    }
}
