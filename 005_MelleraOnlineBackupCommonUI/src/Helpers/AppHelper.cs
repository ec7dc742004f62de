/*
 * Startup helpers for a desktop app. They read switches from the command-line array, allow one
 * running instance per process name, product and user through a named system mutex, bring an
 * existing window forward, and set up log4net. IsProcessRunning stores the mutex in a static field
 * and ReleaseMutex disposes it, so ReleaseMutex must only be called after IsProcessRunning has
 * assigned it. ConfigureLogging first prunes old log files, then attaches a rolling file appender
 * and a debug appender to the root logger. It ends by setting the root level through
 * UpdateLoggerRootLevel, which can be called again later to change verbosity.
 */
using Mellera.OnlineBackup.CommonUI.Utils;
using Mellera.OnlineBackup.Common.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.Linq;

namespace Mellera.OnlineBackup.CommonUI.Helpers
{
    public class AppHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Keeps the named mutex open for the life of the process; it is assigned even when another
        /// instance already owns the name.
        /// </summary>
        private static Mutex InstanceMutex;

        #region pinvoke
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        public static string GetLanguage(string[] args)
        {
            // Matches the first argument containing "/l=" anywhere in it; the value is the text
            // between the first and second '=', so "/l=de" gives "de", and no matching argument
            // gives null.
            var langParam = Array.Find(args, s => s.Contains("/l="));
            if (langParam != null)
            {
                langParam = langParam.Split('=')[1];
            }

            return langParam;
        }

        public static string GetBranding(string[] args)
        {
            // Same rule as GetLanguage: "/b=acme" yields "acme", and no match yields null.
            var brandingParam = Array.Find(args, s => s.Contains("/b="));
            if (brandingParam != null)
            {
                brandingParam = brandingParam.Split('=')[1];
            }
            return brandingParam;
        }

        public static bool GetIsDeveloperMode(string[] args)
        {
            // This is a substring test, so any argument containing "/d" turns developer mode on,
            // "/dev" included.
            var developerMode = Array.Find(args, s => s.Contains("/d"));
            if (developerMode != null)
            {
                return true;
            }
            return false;
        }

        public static bool GetIsAutostart(string[] args)
        {
            var isAutostart = Array.Find(args, s => s.Contains("/autostart"));
            if (isAutostart != null)
            {
                return true;
            }
            return false;
        }

        public static bool GetIsBackgroundBackup(string[] args)
        {
            var backgroundBackup = Array.Find(args, s => s.Contains("/backgroundbackup"));
            if (backgroundBackup != null)
            {
                return true;
            }
            return false;
        }

        public static bool IsProcessRunning(Process thisProc, IConfigurationHelper configurationHelper)
        {
            try
            {
                // Example: process "Backup", product "My Backup" and user "ann" give
                // "Global\Backup/MyBackup/ann" once spaces are stripped. The Global prefix makes
                // the name visible across sessions, and the user name makes the check per user.
                var MutexName = string.Format("Global\\{0}/{1}/{2}", thisProc.ProcessName, configurationHelper.FullProductName, Environment.UserName).Replace(" ", string.Empty);
                logger.Info("Mutex name: " + MutexName);
                bool bCreatedMutex;
                // Requests initial ownership; createdNew comes back false when a mutex with this
                // name already exists, which is read as another instance running.
                InstanceMutex = new Mutex(true, MutexName, out bCreatedMutex);
                if (!bCreatedMutex)
                {
                    return true;
                }

                GC.KeepAlive(InstanceMutex);

                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // An existing mutex that this user is not allowed to open also counts as another
                // running instance.
                return true;
            }
        }

        public static void ReleaseMutex()
        {
            // Throws if InstanceMutex was never assigned, as happens after the access-denied path.
            InstanceMutex.Dispose();
        }

        public static void BringWindowToFront(string title)
        {
            // Looks the window up by exact title only; if no window matches, nothing happens.
            var hWnd = NativeMethods.FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
            {
                // A minimized window is restored before it is brought to the foreground.
                if (NativeMethods.IsIconic(hWnd))
                {
                    // SW_RESTORE
                    NativeMethods.ShowWindow(hWnd, 9);
                }

                NativeMethods.SetForegroundWindow(hWnd);
            }
        }

        public static void ConfigureLogging(string logFileName, IApplicationHelper applicationHelper)
        {
            // Pruning runs before the appender opens the current log, so it only sees files
            // already on disk.
            CleanUpOldLogs(applicationHelper);

            var hierarchy = (Hierarchy)LogManager.GetRepository();

            // Composite rolling rolls by month (yyyyMM) and by size at 900MB. With
            // MaxSizeRollBackups at 0, no numbered size backups are kept.
            // PreserveLogFileNameExtension keeps ".log" at the end of rolled names, so
            // CleanUpOldLogs' *.log filter still finds them.
            RollingFileAppender roller = new RollingFileAppender
            {
                Name = "SyncRollingFileAppender",
                RollingStyle = RollingFileAppender.RollingMode.Composite,
                Encoding = Encoding.UTF8,
                File = Path.Combine(applicationHelper.GetLocalAppDataDirectory(), logFileName + ".log"),
                DatePattern = "yyyyMM",
                MaxSizeRollBackups = 0,
                MaximumFileSize = "900MB",
                PreserveLogFileNameExtension = true,
            };
            roller.Layout = new PatternLayout("%date  [%thread]\t[%5level] [%type -> %method] - %message%newline");
            // ActivateOptions must come after every property, the layout included, is set, because
            // it applies them.
            roller.ActivateOptions();

            hierarchy.Root.AddAppender(roller);

            // A threshold of All means the debug output gets every event that the root level lets
            // through.
            var debug = new DebugAppender
            {
                Name = "SyncDebugAppender",
                Layout = new PatternLayout("[%thread]\t[%5level] [%type -> %method] - %message%newline"),
                Threshold = log4net.Core.Level.All,
            };
            debug.ActivateOptions();

            hierarchy.Root.AddAppender(debug);

            // Starts at Info unless the application helper reports developer mode.
            UpdateLoggerRootLevel(false, applicationHelper);
        }

        private static void CleanUpOldLogs(IApplicationHelper applicationHelper)
        {
            // Keeps a few .log files and deletes the rest. Example: with files a,b,c,d,e,f in the
            // order GetFiles returns them, a is taken off the list and kept. The remainder is
            // reversed to f,e,d,c,b, the first three (f,e,d) are kept, and c and b are deleted.
            DirectoryInfo logDir = new DirectoryInfo(applicationHelper.GetLocalAppDataDirectory());
            if (logDir.Exists)
            {
                var logFilesList = logDir.GetFiles("*.log").ToList();

                if (logFilesList.Count > 0)
                {
                    logFilesList.RemoveAt(0);
                }
                logFilesList.Reverse();

                for (var i = 0; i < 3; i++) // skip the last 3 log files (which will be the ones that are in use)
                {
                    if (logFilesList.Count > 0)
                    {
                        logFilesList.RemoveAt(0);
                    }
                }
                // A failed delete, such as on a locked file, throws out of ConfigureLogging.
                logFilesList.ForEach(f => f.Delete());
            }
        }

        public static void UpdateLoggerRootLevel(bool debugMode, IApplicationHelper applicationHelper)
        {
            // Loggers without their own level inherit Root.Level, so calling this again changes
            // their verbosity at runtime. The repository is then marked configured and listeners
            // are notified.
            var hierarchy = (Hierarchy)LogManager.GetRepository();

            // Set debug level if the /d was passed as parameter
            if (debugMode || applicationHelper.IsDeveloperMode)
            {
                hierarchy.Root.Level = log4net.Core.Level.All;
            }
            else
            {
                hierarchy.Root.Level = log4net.Core.Level.Info;
            }

            hierarchy.Configured = true;
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

    }
}
