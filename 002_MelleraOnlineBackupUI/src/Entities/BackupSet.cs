/*
 * Holds a UI-side copy of an IBackupSet's fields and gives it value equality. Equals and
 * GetHashCode compare the id, license, name, status and last-scan time. They treat the included
 * and excluded path lists as unordered collections in which duplicates count. A nested private
 * item class gives each path entry field-wise equality and hashing, so lists from any
 * IBackupSetItem implementation can be compared.
 */
using Mellera.OnlineBackup.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using log4net;

namespace Mellera.OnlineBackup.UI.Entities
{
    internal class BackupSet : IBackupSet
    {
        #region Variables
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Variables


        #region Properties
        public int Id { get; set; }

        public Guid LicenseId { get; set; }

        public String Name { get; set; }

        public IEnumerable<IBackupSetItem> ExcludedPaths { get; set; }

        public IEnumerable<IBackupSetItem> IncludedPaths { get; set; }

        public LastStatus LastStatus { get; set; }

        public DateTime LastScan { get; set; }
        #endregion Properties


        #region Constructors
        /// <summary>
        /// Takes the source's path enumerables by reference rather than copying their items. A null
        /// argument throws NullReferenceException.
        /// </summary>
        internal BackupSet(IBackupSet backupSet)
        {
            Id = backupSet.Id;
            LicenseId = backupSet.LicenseId;
            Name = backupSet.Name;
            LastStatus = backupSet.LastStatus;
            ExcludedPaths = backupSet.ExcludedPaths;
            IncludedPaths = backupSet.IncludedPaths;
            LastStatus = backupSet.LastStatus;
            LastScan = backupSet.LastScan;
        }
        #endregion Constructors


        #region Overrides
        /// <summary>
        /// Accepts any IBackupSet, not only BackupSet. Any exception raised while comparing is
        /// logged and turned into false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                var backupSet = obj as IBackupSet;

                if (backupSet == null)
                    return false;

                if (Id != backupSet.Id)
                    return false;

                if (LicenseId != backupSet.LicenseId)
                    return false;

                if (Name != backupSet.Name)
                    return false;

                if (LastStatus != backupSet.LastStatus)
                    return false;

                if (LastScan != backupSet.LastScan)
                    return false;

                // Comparing the counts first means extra items in either list fail the check. The
                // loop then checks that each item appears equally often on both sides: this
                // {A,A,B} against {A,B,B} has equal counts, but A occurs twice here and once
                // there, so the result is false.
                if (IncludedPaths.Count() != backupSet.IncludedPaths.Count())
                    return false;
                foreach (IBackupSetItem e in this.IncludedPaths)
                {
                    BackupSetItem bsItem = new BackupSetItem(e);

                    // Each item must occur as often in the other list as in this one, so the
                    // comparison gives the same answer either way round.
                    if (backupSet.IncludedPaths.Count(i => bsItem.Equals(i)) != IncludedPaths.Count(i => bsItem.Equals(i)))
                        return false;
                }

                if (ExcludedPaths.Count() != backupSet.ExcludedPaths.Count())
                    return false;
                // Same multiset comparison as for the included paths. Each lookup enumerates both
                // lists again, so the cost grows with the square of the list length.
                foreach (IBackupSetItem e in this.ExcludedPaths)
                {
                    BackupSetItem bsItem = new BackupSetItem(e);

                    if (backupSet.ExcludedPaths.Count(i => bsItem.Equals(i)) != ExcludedPaths.Count(i => bsItem.Equals(i)))
                        return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the terms together, so the path items' order does not change the hash, just as it
        /// does not change Equals; each path item is hashed field-wise, as Equals compares it. Overflow wraps silently in the default unchecked context, for
        /// example 1000000007 * 3 wraps past int.MaxValue.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            hash += 1000000007 * Id.GetHashCode();
            hash += 1000000009 * LicenseId.GetHashCode();
            hash += 1000000093 * LastStatus.GetHashCode();
            hash += 1000000097 * LastScan.GetHashCode();

            // A null name or null path list adds nothing to the hash instead of throwing.
            if (Name != null)
                hash += 1000000021 * Name.GetHashCode();

            if (ExcludedPaths != null)
                ExcludedPaths.ToList().ForEach(e => hash += 1000000033 * new BackupSetItem(e).GetHashCode());

            if (IncludedPaths != null)
                IncludedPaths.ToList().ForEach(e => hash += 1000000087 * new BackupSetItem(e).GetHashCode());

            return hash;
        }

        /// <summary>
        /// Reference equality handles two nulls, or the same instance, before any null check. After
        /// that, value equality decides.
        /// </summary>
        public static bool operator ==(BackupSet lhs, BackupSet rhs)
        {
            if (Object.ReferenceEquals(lhs, rhs))
                return true;

            if (((object)lhs == null) || ((object)rhs == null))
                return false;

            return lhs.Equals(rhs);
        }

        public static bool operator !=(BackupSet lhs, BackupSet rhs)
        {
            return !(lhs == rhs);
        }
        #endregion Overrides
        #region Local Classes
        /// <summary>
        /// Wraps any IBackupSetItem so it can be compared and hashed by Path, IsDirectory and Type
        /// alone.
        /// </summary>
        private class BackupSetItem : IBackupSetItem
        {
            #region Properties
            public string Path { get; private set; }
            public bool IsDirectory { get; private set; }
            public BackupSetItemType Type { get; private set; }
            #endregion Properties


            #region Constructors
            /// <summary>
            /// Copies the three fields, so later changes to the source item do not change this
            /// wrapper.
            /// </summary>
            public BackupSetItem(IBackupSetItem bsItem)
            {
                Path = bsItem.Path;
                IsDirectory = bsItem.IsDirectory;
                Type = bsItem.Type;
            }
            #endregion Constructors


            #region Overrides
            /// <summary>
            /// Path is compared with string ==, which is ordinal and case-sensitive, so paths that
            /// differ only in letter case count as different items.
            /// </summary>
            public override bool Equals(object obj)
            {
                var bsItem = obj as IBackupSetItem;

                if (bsItem == null)
                    return false;

                if (Path != bsItem.Path)
                    return false;

                if (IsDirectory != bsItem.IsDirectory)
                    return false;

                if (Type != bsItem.Type)
                    return false;

                return true;
            }

            public override int GetHashCode()
            {
                // Sums weighted field hashes, skipping a null Path. Two items equal under Equals
                // therefore get the same hash.
                int hash = 0;

                if (Path != null)
                    hash += 1000000007 * Path.GetHashCode();

                hash += 1000000009 * IsDirectory.GetHashCode();

                hash += 1000000021 * Type.GetHashCode();

                return hash;
            }

            public static bool operator ==(BackupSet.BackupSetItem lhs, BackupSet.BackupSetItem rhs)
            {
                if (Object.ReferenceEquals(lhs, rhs))
                    return true;

                if (((object)lhs == null) || ((object)rhs == null))
                    return false;

                return lhs.Equals(rhs);
            }

            public static bool operator !=(BackupSet.BackupSetItem lhs, BackupSet.BackupSetItem rhs)
            {
                return !(lhs == rhs);
            }
            #endregion Overrides
        }
        #endregion Local Classes
    }
}
