using System;
using System.Drawing;

namespace Mellera.OnlineBackup.BaseResources
{
    /// <summary>
    /// Provides easy access to all of our icons due to the conciseness of the naming.
    /// </summary>
    public class IconHelper : ResourceHelper
    {
    #region Icons

        /// <summary>
        /// Program icon.
        /// </summary>
        public static Icon ProgramIcon { get { return GetIcon("ProgramIcon"); } }

        /// <summary>
        /// Systray icon for when the client is backing up.
        /// </summary>
        public static Icon SystrayIcon_BackingUp { get { return GetIcon("SystrayIcon_BackingUp"); } }

        /// <summary>
        /// Systray icon for when there is an error.
        /// </summary>
        public static Icon SystrayIcon_Error { get { return GetIcon("SystrayIcon_Error"); } }

        /// <summary>
        /// Systray icon for when the client is offline.
        /// </summary>
        public static Icon SystrayIcon_Offline { get { return GetIcon("SystrayIcon_Offline"); } }

        /// <summary>
        /// Systray icon for when the client is paused.
        /// </summary>
        public static Icon SystrayIcon_Paused { get { return GetIcon("SystrayIcon_Paused"); } }

        /// <summary>
        /// Systray icon for when the client is ready.
        /// </summary>
        public static Icon SystrayIcon_Ready { get { return GetIcon("SystrayIcon_Ready"); } }

        /// <summary>
        /// Systray icon for when the client is ready but there's an error.
        /// </summary>
        public static Icon SystrayIcon_IdleWithError { get { return GetIcon("SystrayIcon_IdleWithError"); } }

    #endregion Icons

    #region Icon Uris
    
        /// <summary>
        /// Uri to program icon.
        /// </summary>
        public static Uri ProgramIconUri { get { return GetIconUri("ProgramIcon"); } }

        /// <summary>
        /// Uri to systray icon for when the client is backing up.
        /// </summary>
        public static Uri SystrayIconUri_BackingUp { get { return GetIconUri("SystrayIcon_BackingUp"); } }

        /// <summary>
        /// Uri to Systray icon for when there is an error.
        /// </summary>
        public static Uri SystrayIconUri_Error { get { return GetIconUri("SystrayIcon_Error"); } }

        /// <summary>
        /// Uri to systray icon for when the client is offline.
        /// </summary>
        public static Uri SystrayIconUri_Offline { get { return GetIconUri("SystrayIcon_Offline"); } }

        /// <summary>
        /// Uri to systray icon for when the client is paused.
        /// </summary>
        public static Uri SystrayIconUri_Paused { get { return GetIconUri("SystrayIcon_Paused"); } }

        /// <summary>
        /// Uri to systray icon for when the client is ready.
        /// </summary>
        public static Uri SystrayIconUri_Ready { get { return GetIconUri("SystrayIcon_Ready"); } }

        /// <summary>
        /// Uri to systray icon for when the client is ready but there's an error.
        /// </summary>
        public static Uri SystrayIconUri_IdleWithError { get { return GetIconUri("SystrayIcon_IdleWithError"); } }

    #endregion Icon Uris
    }
}
