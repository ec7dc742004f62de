using System.Drawing;

namespace Mellera.OnlineBackup.BaseResources
{
    /// <summary>
    /// Provides easy access to all of our images due to the conciseness of the naming.
    /// </summary>
    public class ImageHelper : ResourceHelper
    {
    #region Images

        /// <summary>
        /// Main logo image.
        /// </summary>
        public static Image MainLogo { get { return GetBrandingImage("MainLogo"); } }

        /// <summary>
        /// Backup set warning image.
        /// </summary>
        public static Image BackupSetWarning { get { return GetApplicationImage("BackupSetWarning"); } }

        /// <summary>
        /// Remove backup set node image.
        /// </summary>
        public static Image RemoveBackupSetNode { get { return GetApplicationImage("RemoveBackupSetNode"); } }

        /// <summary>
        /// Info tooltip image (24x24 px).
        /// </summary>
        public static Image InfoTooltipImage24 { get { return GetApplicationImage("InfoTooltipImage24"); } }
        
        /// <summary>
        /// Info tooltip image (16x16 px).
        /// </summary>
        public static Image InfoTooltipImage16 { get { return GetApplicationImage("InfoTooltipImage16"); } }

        /// <summary>
        /// Remote items tree node image.
        /// </summary>
        public static Image RemoteItemsFolder { get { return GetApplicationImage("RemoteItemsFolder"); } }

        /// <summary>
        /// Remote items list view image.
        /// </summary>
        public static Image RemoteItemsFile { get { return GetApplicationImage("RemoteItemsFile"); } }

        /// <summary>
        /// State image for BackingUp mode.
        /// </summary>
        public static Image StateImage_BackingUp { get { return GetBrandingImage("StateImage_BackingUp"); } }

        /// <summary>
        /// State image for error mode.
        /// </summary>
        public static Image StateImage_Error { get { return GetBrandingImage("StateImage_Error"); } }

        /// <summary>
        /// State image for insufficient storage error mode.
        /// </summary>
        public static Image StateImage_InsufficientStorage { get { return GetBrandingImage("StateImage_InsufficientStorage"); } }

        /// <summary>
        /// State image for offline mode.
        /// </summary>
        public static Image StateImage_Offline { get { return GetBrandingImage("StateImage_Offline"); } }

        /// <summary>
        /// State image for paused mode.
        /// </summary>
        public static Image StateImage_Paused { get { return GetBrandingImage("StateImage_Paused"); } }

        /// <summary>
        /// State image for ready mode.
        /// </summary>
        public static Image StateImage_Ready { get { return GetBrandingImage("StateImage_Ready"); } }

        /// <summary>
        /// State image for scanning mode.
        /// </summary>
        public static Image StateImage_Scanning { get { return GetBrandingImage("StateImage_Scanning"); } }

        /// <summary>
        /// State image for starting mode.
        /// </summary>
        public static Image StateImage_Starting { get { return GetBrandingImage("StateImage_Starting"); } }

        /// <summary>
        /// State image for restoring mode.
        /// </summary>
        public static Image StateImage_Restoring { get { return GetBrandingImage("StateImage_Restoring"); } }

        /// <summary>
        /// State image for complete mode.
        /// </summary>
        public static Image StateImage_Complete { get { return GetBrandingImage("StateImage_Complete"); } }

        /// <summary>
        /// Main panel button settings icon.
        /// </summary>
        public static Image LowerAreaButtonIcon_Settings { get { return GetBrandingImage("LowerAreaButtonIcon_Settings"); } }

        /// <summary>
        /// Main panel button restore icon.
        /// </summary>
        public static Image LowerAreaButtonIcon_Restore { get { return GetBrandingImage("LowerAreaButtonIcon_Restore"); } }

        /// <summary>
        /// Main panel button event lists icon.
        /// </summary>
        public static Image LowerAreaButtonIcon_EventLists { get { return GetBrandingImage("LowerAreaButtonIcon_EventLists"); } }

    #endregion Images
    }
}
