/*
 * Decides whether a resource item may be uploaded. It checks, in order, that the path is in the
 * backup set, that it exists on disk as a file or a directory, and that the policy does not
 * blacklist it. The first check that fails logs its reason at debug level and returns false. The
 * backup set and the policy are given at construction and used on every call.
 */
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using log4net;
using System.IO;
using System.Reflection;

namespace Mellera.OnlineBackup.Core.Helpers
{
    internal class CoreHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IBackupSet m_BackupSet;
        private IPolicy m_Policy;

        public CoreHelper(IBackupSet backupSet, IPolicy policy)
        {
            m_BackupSet = backupSet;
            m_Policy = policy;
        }

        internal bool IsFileValidForUpload(IResourceItem resourceItem)
        {
            // check backup
            string fullPath = resourceItem.FullPath;
            if (!m_BackupSet.IsPathIncludedInBackupset(fullPath))
            {
                logger.DebugFormat("File or directory is not contained in backup set. Not valid. - {0}", resourceItem.FullPath);
                return false;
            }

            // Both tests are needed because the item may be a file or a directory, and it is
            // rejected only when neither exists.
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
            {
                logger.DebugFormat("File or directory does not excist. Not valid. - {0}", resourceItem.FullPath);
                return false;
            }

            if(m_Policy.IsPathBlacklisted(fullPath))
            {
                logger.DebugFormat("File or directory is blacklisted. Not valid. - {0}", resourceItem.FullPath);
                return false;
            }

            return true;
        }
    }
}
