/*
 * Watches the backup set's included paths on disk and queues created, renamed or changed files and
 * folders for upload. StartAsync builds one recursive FileSystemWatcher per top-level included
 * directory and one non-recursive watcher per folder that holds an included file. The watcher
 * callbacks run on system threads and only log and publish a message to a channel. The channel
 * hands each message to a pool fiber that was subscribed in the constructor. The fiber's handler
 * drops directory change events and calls AddToUploadQueue, which checks items against the backup
 * set and policy, saves those not yet queued and announces the change on the message bus.
 */
using log4net;
using Retlang.Channels;
using Retlang.Fibers;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Dao;
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.Common.Extensions;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Logging;
using Mellera.OnlineBackup.Common.Messaging;
using Mellera.OnlineBackup.Common.Messaging.Messages;
using Mellera.OnlineBackup.Common.Settings;
using Mellera.OnlineBackup.Core.Entities;
using Mellera.OnlineBackup.Core.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using TransactionOptions = System.Transactions.TransactionOptions;

namespace Mellera.OnlineBackup.Core.Watchers.Impl
{
    public class RealTimeBackupWatcher : IRealTimeBackupWatcher, IDisposable
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection when the class is
        /// first initialized.
        /// </summary>
        private static readonly log4net.ILog logger = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly IMessageBus m_MessageBus;
        private readonly IUploadQueueDao m_UploadQueueDao;
        private readonly IApplicationHelper m_ApplicationHelper;
        private readonly IBackupClientsService m_BackupClientsService;
        /// <summary>
        /// Created and started in the constructor and disposed only in Cleanup, so it outlives Stop
        /// and is reused if StartAsync runs again.
        /// </summary>
        private IFiber m_Fiber;
        /// <summary>
        /// Filled by StartAsync and emptied by Stop; the branch for included files also searches it
        /// so that two files in one folder share a watcher.
        /// </summary>
        private List<FileSystemWatcher> m_FileSystemWatchers;
        /// <summary>
        /// Set before the first await in StartAsync, so a second StartAsync made while the first is
        /// still reading the backup set returns at once.
        /// </summary>
        private bool m_IsStarted;

        /// <summary>
        /// Moves work from watcher threads to the fiber: Publish returns immediately, and
        /// OnFileSystemEvent runs later on m_Fiber.
        /// </summary>
        private IChannel<FileSystemEventMessage> FileSystemEventChannel { get; set; }

        public RealTimeBackupWatcher(IApplicationHelper applicationHelper, IUploadQueueDao uploadQueueDao, IBackupClientsService backupClientsService, IMessageBus messageBus)
        {
            // Every dependency is required; a null one fails construction before any fiber is
            // created.
            if (applicationHelper == null)
                throw new ArgumentNullException("applicationHelper");
            if (uploadQueueDao == null)
                throw new ArgumentNullException("uploadQueueDao");
            if (backupClientsService == null)
                throw new ArgumentNullException("backupClientsService");
            if (messageBus == null)
                throw new ArgumentNullException("messageBus");
            m_ApplicationHelper = applicationHelper;
            m_UploadQueueDao = uploadQueueDao;
            m_BackupClientsService = backupClientsService;
            m_MessageBus = messageBus;
            m_FileSystemWatchers = new List<FileSystemWatcher>();

            // The fiber is started and subscribed here rather than in StartAsync, so every message
            // published after a start already has a handler.
            m_Fiber = new PoolFiber();
            m_Fiber.Start();
            FileSystemEventChannel = new Channel<FileSystemEventMessage>();
            FileSystemEventChannel.Subscribe(m_Fiber, OnFileSystemEvent);
        }

        /// <summary>
        /// The full path the watcher reported and which kind of event produced it.
        /// </summary>
        private class FileSystemEventMessage
        {
            public string FilePath { get; private set; }
            public EventType Type { get; private set; }
            public FileSystemEventMessage(string filePath, EventType type)
            {
                FilePath = filePath;
                Type = type;
            }

            public override string ToString()
            {
                return FilePath;
            }


			/// <summary>
			/// There is no deletion value, and no Deleted handler is attached, so removed files
			/// never reach the queue.
			/// </summary>
			public enum EventType
			{ 
				Create,
				Rename,
                Change
			}

        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (m_IsStarted)
                    return;
                m_IsStarted = true;

                // The backup set is read once per start; includes added later are not watched
                // until Stop and StartAsync run again.
                var backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);

                // Sorting puts each parent before its children, but the skip test below compares
                // against all includes, so the order only decides the order in which watchers are
                // made.
                foreach (IBackupSetItem include in backupSet.IncludedPaths.OrderBy(i => i.Path))
                {
                    // The separator keeps a sibling such as "C:\Data2" from counting as under
                    // "C:\Data", so that include gets a watcher of its own.
                    if (backupSet.IncludedPaths.Any(i => i.Path != include.Path && include.Path.StartsWith(i.Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)))
                        //This include is already handled by including a parent directory, so we can leave it out.
                        continue;

                    // One recursive watcher covers everything below a directory include.
                    if (Directory.Exists(include.Path))
                    {

                        try
                        {
                            // A FileNotFoundException costs only this include its watcher; the
                            // loop goes on with the remaining includes.
                            FileSystemWatcher filesystemwatcher = CreateFileSystemWatcher(include.Path, true);
                            m_FileSystemWatchers.Add(filesystemwatcher);
                        }
                        catch (FileNotFoundException ex)
                        {
                            logger.Error("Could not create filesystemwatcher, continuing anyway..", ex);
                        }
                    }
                    else if (File.Exists(include.Path))
                    {
                        // A file is covered by watching its folder without subdirectories, so
                        // events for its sibling files arrive too and go through AddToUploadQueue
                        // like any other path.
                        string parent = Path.GetDirectoryName(include.Path);

                        if (Directory.Exists(parent))
                        {
                            // Matching is an exact string comparison against the paths of watchers
                            // already made.
                            if (!m_FileSystemWatchers.Any(f => f.Path == parent))
                            {
                                try
                                {
                                    FileSystemWatcher filesystemwatcher = CreateFileSystemWatcher(parent, false);
                                    m_FileSystemWatchers.Add(filesystemwatcher);
                                }
                                catch (FileNotFoundException ex)
                                {
                                    logger.Error("Could not create filesystemwatcher, continuing anyway..", ex);
                                }
                            }
                        }
                        else
                            logger.Info("Parent of backupSet node was not found. " + include.Path);
                    }
                    else
                        logger.Info("BackupSet node was not found. " + include.Path);
                }
            }
            catch (Exception)
            {
                // Any failure while starting, including a cancelled backup-set read, disposes the
                // watchers made so far and clears m_IsStarted before rethrowing, so StartAsync can
                // be tried again.
                Stop();
                throw;
            }

        }
        /// <summary>
        /// Stop leaves the fiber and channel running, so messages that were already published can
        /// still be handled after it returns.
        /// </summary>
        public void Stop()
        {
            if (!m_IsStarted)
                return;

            foreach (FileSystemWatcher filesystemwatcher in m_FileSystemWatchers)
            {
                filesystemwatcher.EnableRaisingEvents = false;
                filesystemwatcher.Changed -= Filesystemwatcher_Changed;
                filesystemwatcher.Created -= Filesystemwatcher_Created;
                filesystemwatcher.Renamed -= Filesystemwatcher_Renamed;
                filesystemwatcher.Error -= Filesystemwatcher_Error;
                filesystemwatcher.Dispose();
            }
            m_FileSystemWatchers.Clear();
            m_IsStarted = false;
        }

        /// <summary>
        /// Handlers are attached before EnableRaisingEvents is set, so none are missing when events
        /// start arriving.
        /// </summary>
        private FileSystemWatcher CreateFileSystemWatcher(string path, bool includeSubdirectories)
        {
            FileSystemWatcher filesystemwatcher = new FileSystemWatcher(path);
            filesystemwatcher.Changed += Filesystemwatcher_Changed;
            filesystemwatcher.Created += Filesystemwatcher_Created;
            filesystemwatcher.Renamed += Filesystemwatcher_Renamed;
            filesystemwatcher.Error += Filesystemwatcher_Error;

            filesystemwatcher.IncludeSubdirectories = includeSubdirectories;
            filesystemwatcher.EnableRaisingEvents = true;

            return filesystemwatcher;
        }

        /// <summary>
        /// Example: when a folder D holding a file f is created and the event for D is handled
        /// first, D and f are both queued, and the later event for f finds f already queued,
        /// inserts nothing and publishes nothing.
        /// </summary>
        private async Task AddToUploadQueue(string path, CancellationToken cancellationToken)
        {

            // check that path are valid for upload
            IResourceItem resItem = GetResourceItem(path);

            // A path that no longer exists by the time the fiber reaches it, such as a temporary
            // file already deleted, gives null and nothing is queued.
            if (resItem != null)
            {
                bool insertHasBeenDone = false;
                List<IResourceItem> itemsToPutInQueue = new List<IResourceItem>();

                // The backup set and policy are fetched again for every event, so changes to
                // either take effect without restarting the watcher.
                IBackupSet backupSet = await m_ApplicationHelper.GetBackupSetAsync(cancellationToken);
                IPolicy policy = (await m_BackupClientsService.GetPolicyAsync(default(CancellationToken))).ToPolicy();
                CoreHelper helper = new CoreHelper(backupSet, policy);



                // If the reported item is rejected, its children are not examined either.
                if (!helper.IsFileValidForUpload(resItem))
                {
                    logger.Debug("Abort adding file to upload queue. Path's not valid. Path: " + resItem.FullPath);
                    return;
                }
                else
                    itemsToPutInQueue.Add(resItem);

                // Folder contents are collected into the list before any database call is made.
                if (resItem.Attributes.HasFlag(System.IO.FileAttributes.Directory))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    itemsToPutInQueue.AddRange(GetChildItems(dirInfo, helper));
                }

                // The exists check and insert for every item share one transaction, so the batch
                // is saved together or not at all.
                using (TransactionScope tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // The scope was created with async flow enabled, so the ambient transaction
                    // stays attached across these awaits even if they resume on another thread.
                    foreach (IResourceItem item in itemsToPutInQueue)
                    {
                        if (!await m_UploadQueueDao.ExistsAsync(item.FullPath, cancellationToken))
                        {
                            await m_UploadQueueDao.SaveAsync(item, cancellationToken);
                            insertHasBeenDone = true;
                        }
                    }
                    tx.Complete();
                }

                // The bus is notified only when at least one row was inserted, yet the log line
                // lists the whole batch, including paths that were already queued.
                if (insertHasBeenDone)
                {
                    logger.Info("Files added to upload queue:\n" + string.Join("\n", itemsToPutInQueue.Select(i => i.FullPath)));
                    if (m_MessageBus != null)
                        m_MessageBus.OnUploadQueueChanged.Publish(new EmptyMessage());
                }
            }
        }
        /// <summary>
        /// A file is looked for first and then a folder; when neither exists the result is null.
        /// </summary>
        private IResourceItem GetResourceItem(string fullPath)
        {
            IResourceItem item = null;

            FileInfo fileInfo = new FileInfo(fullPath);
            if (fileInfo.Exists)
                item = new ResourceItem(fileInfo);
            else
            {
                DirectoryInfo dirInfo = new DirectoryInfo(fullPath);
                if (dirInfo.Exists)
                    item = new ResourceItem(dirInfo);
            }

            return item;
        }

        /// <summary>
        /// Walks depth first, keeping files and subfolders that pass IsFileValidForUpload; a
        /// rejected subfolder is not entered, so nothing beneath it is collected, and a folder that
        /// no longer exists gives an empty list.
        /// </summary>
        private IEnumerable<IResourceItem> GetChildItems(DirectoryInfo dirInfo, CoreHelper coreHelper)
        {

            List<IResourceItem> items = new List<IResourceItem>();


            if (dirInfo.Exists)
            {
                foreach (FileInfo fInfo in dirInfo.GetFiles())
                {
                    ResourceItem item = new ResourceItem(fInfo);
                    if (coreHelper.IsFileValidForUpload(item))
                        items.Add(item);
                }
                foreach (DirectoryInfo dInfo in dirInfo.GetDirectories())
                {
                    ResourceItem item = new ResourceItem(dInfo);
                    if (coreHelper.IsFileValidForUpload(item))
                    {
                        items.Add(item);
                        items.AddRange(GetChildItems(dInfo, coreHelper));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Only the new path is queued; the old path appears in the log and nowhere else.
        /// </summary>
        private void Filesystemwatcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                logger.Debug("Old path: " + e.OldFullPath + " \nNew path: " + e.FullPath);
                FileSystemEventChannel.Publish(new FileSystemEventMessage(e.FullPath, FileSystemEventMessage.EventType.Rename));

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Like the other callbacks, this runs on a watcher thread and only logs and publishes, so
        /// the file and database work happens later on the fiber; any exception is logged rather
        /// than let out.
        /// </summary>
        private void Filesystemwatcher_Created(object sender, FileSystemEventArgs e)
        {

            try
            {
                logger.Debug("File created: " + e.FullPath);
                FileSystemEventChannel.Publish(new FileSystemEventMessage(e.FullPath, FileSystemEventMessage.EventType.Create));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        private void Filesystemwatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                logger.Debug("File changed: " + e.FullPath);
                FileSystemEventChannel.Publish(new FileSystemEventMessage(e.FullPath, FileSystemEventMessage.EventType.Change));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        /// <summary>
        /// Buffer overflows and other watcher failures are only logged; the watcher keeps running
        /// and events it missed are not recovered.
        /// </summary>
        private void Filesystemwatcher_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                logger.Error(e.GetException());
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Runs each event to its end on the fiber, so events are handled one at a time. Every
        /// exception is caught and logged here.
        /// </summary>
        private void OnFileSystemEvent(FileSystemEventMessage message)
        {
            try
            {
                //No need to do anything if a directory's size has changed, because adding and removing files will generate events having the same directory path.
                if (message.Type.Equals(FileSystemEventMessage.EventType.Change) && Directory.Exists(message.FilePath))
                    return;
                // A created or renamed folder is queued with all its contents, however long that
                // takes.
                AddToUploadQueue(message.FilePath, CancellationToken.None).GetAwaiter().GetResult();

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The Synchronized attribute locks on the instance, so two concurrent Dispose calls cannot
        /// both run Cleanup; m_Disposed makes later calls do nothing.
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
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~RealTimeBackupWatcher()
        {
            Cleanup();
        }

        /// <summary>
        /// Stop runs before the fiber is disposed, and an exception from either is swallowed, so
        /// disposal and finalization never throw from here.
        /// </summary>
        private void Cleanup()
        {
            try
            {
				this.Stop();
                m_Fiber.Dispose();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Set only by Dispose; the finalizer path leaves it false.
        /// </summary>
        private bool m_Disposed = false;
        private bool Disposed
        {
            // Read under the same instance lock that Dispose takes.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get { return m_Disposed; }
        }
    }
}
