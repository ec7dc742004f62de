/*
 * Gives named, read-only access to several hundred text phrases, each fetched by a fixed string
 * key through the GetPhrase lookup that this class inherits. Every property is a static getter
 * with no backing field. It hands GetPhrase a literal equal to its own name and returns the result
 * unchanged. The properties share no state and none calls another, so they can be read in any
 * order without setup in this class; whatever the lookup itself needs beforehand belongs to
 * ResourceHelper. Name prefixes such as MainWindow_, UC_, ErrorMsg_ or BlackListReason_ group
 * related keys, but the declaration order does not group them, so members of one family turn up
 * far apart.
 */
namespace Mellera.OnlineBackup.BaseResources
{
    /// <summary>
    /// The getters call GetPhrase unqualified and without an instance, so GetPhrase must be a
    /// static member reachable through ResourceHelper; turning it into an instance member would
    /// stop every getter here from compiling. All members are static, so callers write
    /// PhraseHelper.SomeKey and never create an instance, although the class itself is not marked
    /// static.
    /// </summary>
    public class PhraseHelper : ResourceHelper
	{
		/// <summary>
		/// This is the first of the UC_Account_ keys. The rest of that family (CapacityLabel,
		/// CapacityUnlimitedLabel, LicenseLabel, UsernameLabel and others) sits much further down,
		/// so search by prefix rather than by position when adding a related phrase.
		/// </summary>
		public static string UC_Account_CapacityValue
		{
			get
			{
				// The key is a string literal, not nameof, so renaming the property leaves the key
				// as it was, and editing only the literal changes which entry is requested while
				// the property name stays the same. The getter stores nothing, so each read asks
				// GetPhrase again and returns whatever it yields at that moment.
				return GetPhrase("UC_Account_CapacityValue");
			}
		}
		/// <summary>
		/// The message and header of this dialog are separate keys, fetched by separate properties.
		/// Code that shows both has to read both, and changing one entry leaves the other
		/// untouched.
		/// </summary>
		public static string Dialog_DeleteWizardFinished_Message
		{
			get
			{
				return GetPhrase("Dialog_DeleteWizardFinished_Message");
			}
		}
		public static string Dialog_DeleteWizardFinished_Header
		{
			get
			{
				return GetPhrase("Dialog_DeleteWizardFinished_Header");
			}
		}
		/// <summary>
		/// The UC_DeleteWizardStepSummary_ keys (DeleteProgressLabel, Desc, DataGridHeader_Path)
		/// are spread among the SelectFiles keys. Only the literal string decides which entry is
		/// fetched, so interleaving them has no effect on lookup.
		/// </summary>
		public static string UC_DeleteWizardStepSummary_DeleteProgressLabel
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSummary_DeleteProgressLabel");
			}
		}
		public static string UC_DeleteWizardStepSelectFiles_LoadingDataLabel
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_LoadingDataLabel");
			}
		}
		public static string DeleteWizard_Title
		{
			get
			{
				return GetPhrase("DeleteWizard_Title");
			}
		}
		public static string UC_DeleteWizardStepSummary_Desc
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSummary_Desc");
			}
		}
		public static string UC_DeleteWizardStepSummary_DataGridHeader_Path
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSummary_DataGridHeader_Path");
			}
		}
		/// <summary>
		/// These three column-header keys (FormerLocation, Name, Delete) belong to one grid in the
		/// select-files step. Each column has its own key, so adding a column means adding a
		/// property with its own literal here.
		/// </summary>
		public static string UC_DeleteWizardStepSelectFiles_DataGridHeader_FormerLocation
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_DataGridHeader_FormerLocation");
			}
		}
		public static string UC_DeleteWizardStepSelectFiles_DataGridHeader_Name
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_DataGridHeader_Name");
			}
		}
		public static string UC_DeleteWizardStepSelectFiles_DataGridHeader_Delete
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_DataGridHeader_Delete");
			}
		}
		public static string UC_DeleteWizardStepSelectFiles_Desc
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_Desc");
			}
		}
		/// <summary>
		/// SelectAllHyperLink and DeselectAllHyperLink form a pair for the delete wizard. The
		/// restore wizard has its own pair further down with UnselectAll instead of Deselect, and
		/// the two pairs never share an entry because their keys differ.
		/// </summary>
		public static string UC_DeleteWizardStepSelectFiles_SelectAllHyperLink
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_SelectAllHyperLink");
			}
		}
		public static string UC_DeleteWizardStepSelectFiles_DeselectAllHyperLink
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepSelectFiles_DeselectAllHyperLink");
			}
		}
		/// <summary>
		/// The four keys from here on use the prefix UC_DeleteWizardSummary_, without Step, while
		/// the summary keys above use UC_DeleteWizardStepSummary_. The two prefixes are distinct
		/// strings, so a lookup built from one will never reach an entry stored under the other.
		/// </summary>
		public static string UC_DeleteWizardSummary_General_Calculating
		{
			get
			{
				return GetPhrase("UC_DeleteWizardSummary_General_Calculating");
			}
		}
		/// <summary>
		/// TotalSizeLabel, TotalFilesLabel and TotalFoldersLabel have matching counterparts under
		/// UC_BackupSetSummary_ further down. They are independent keys, so text changed for one
		/// summary does not carry over to the other.
		/// </summary>
		public static string UC_DeleteWizardSummary_TotalSizeLabel
		{
			get
			{
				return GetPhrase("UC_DeleteWizardSummary_TotalSizeLabel");
			}
		}
		public static string UC_DeleteWizardSummary_TotalFilesLabel
		{
			get
			{
				return GetPhrase("UC_DeleteWizardSummary_TotalFilesLabel");
			}
		}
		public static string UC_DeleteWizardSummary_TotalFoldersLabel
		{
			get
			{
				return GetPhrase("UC_DeleteWizardSummary_TotalFoldersLabel");
			}
		}
		/// <summary>
		/// This is the only key for the start step of the delete wizard. The other step keys use
		/// SelectFiles or Summary after the UC_DeleteWizardStep prefix.
		/// </summary>
		public static string UC_DeleteWizardStepStart_InfoLabel
		{
			get
			{
				return GetPhrase("UC_DeleteWizardStepStart_InfoLabel");
			}
		}
		/// <summary>
		/// This opens the BlackListReasonDescription_ family. The 15 suffixes used here (None,
		/// Unknown, FileSize, PathTooLong, BlackListedDirectoryName, BlackListedPath,
		/// BlacklistedParent, UnauthorizedAccess, Hidden, System, DriveType, BlackListedFileName,
		/// PathNotUnique, InvalidFileTime, InvalidCharInFileName) also appear, one for one, in the
		/// BlackListReason_ family below. Adding a reason to one family without the other leaves
		/// the two unmatched.
		/// </summary>
		public static string BlackListReasonDescription_None
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_None");
			}
		}
		/// <summary>
		/// The delete wizard has its own Cancel, Back, Next and Finish button keys. SetupWizard_
		/// and RestoreSetupWizard_ each declare the same four buttons under their own prefix, so
		/// the three wizards can carry different wording, and editing one set has no effect on the
		/// others.
		/// </summary>
		public static string DeleteWizard_CancelButton
		{
			get
			{
				return GetPhrase("DeleteWizard_CancelButton");
			}
		}
		public static string DeleteWizard_BackButton
		{
			get
			{
				return GetPhrase("DeleteWizard_BackButton");
			}
		}
		public static string DeleteWizard_NextButton
		{
			get
			{
				return GetPhrase("DeleteWizard_NextButton");
			}
		}
		public static string DeleteWizard_FinishButton
		{
			get
			{
				return GetPhrase("DeleteWizard_FinishButton");
			}
		}
		/// <summary>
		/// The clean-backup button and its info tooltip use separate keys. The tooltip follows the
		/// Header and Desc pattern used by the other InfoTooltip keys in this class.
		/// </summary>
		public static string UC_Account_CleanBackupButton
		{
			get
			{
				return GetPhrase("UC_Account_CleanBackupButton");
			}
		}
		public static string UC_Account_CleanBackupInfoTooltip_Header
		{
			get
			{
				return GetPhrase("UC_Account_CleanBackupInfoTooltip_Header");
			}
		}
		public static string UC_Account_CleanBackupInfoTooltip_Desc
		{
			get
			{
				return GetPhrase("UC_Account_CleanBackupInfoTooltip_Desc");
			}
		}
		/// <summary>
		/// This is the only UC_DesertedFiles_ key near the top. The Name, Directory and Desc keys
		/// of the same grid are declared much further down, so keep that in mind when searching for
		/// the family.
		/// </summary>
		public static string UC_DesertedFiles_DataGridHeader_PurgeDate
		{
			get
			{
				return GetPhrase("UC_DesertedFiles_DataGridHeader_PurgeDate");
			}
		}
		/// <summary>
		/// The ErrorMsg_General_ keys end in _Message. They share the single title key
		/// ErrorMsg_Title declared further down instead of having one title each.
		/// </summary>
		public static string ErrorMsg_General_AccountHasExpired_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_AccountHasExpired_Message");
			}
		}
		public static string ErrorMsg_General_InternalServerError_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_InternalServerError_Message");
			}
		}
		public static string ErrorMsg_General_LicenseNotFound_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_LicenseNotFound_Message");
			}
		}
		/// <summary>
		/// The empty-queues button and its tooltip are declared apart; the tooltip Desc comes
		/// before its Header here, but order does not matter because each getter only names its own
		/// key. The InfoMsg_QueuesHasBeenEmptyed_ keys further down are a separate pair.
		/// </summary>
		public static string UC_General_EmptyQueuesButton
		{
			get
			{
				return GetPhrase("UC_General_EmptyQueuesButton");
			}
		}
		/// <summary>
		/// InsufficientStorage appears under several prefixes in this class (ErrorMsg_General_,
		/// ApplicationState_, MainWindow_ and NotificationMessageText_), each with its own key.
		/// </summary>
		public static string ErrorMsg_General_InsufficientStorage_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_InsufficientStorage_Message");
			}
		}
		public static string UC_General_EmptyQueuesInfoTooltip_Desc
		{
			get
			{
				return GetPhrase("UC_General_EmptyQueuesInfoTooltip_Desc");
			}
		}
		public static string UC_General_EmptyQueuesInfoTooltip_Header
		{
			get
			{
				return GetPhrase("UC_General_EmptyQueuesInfoTooltip_Header");
			}
		}
		/// <summary>
		/// ErrorMsg_General_AccountLocked_Message is distinct from
		/// ErrorMsg_General_BruteForceLocked_Message and
		/// ErrorMsg_General_LockedDueToPayment_Message further down. Each lock case has its own
		/// key.
		/// </summary>
		public static string ErrorMsg_General_AccountLocked_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_AccountLocked_Message");
			}
		}
		/// <summary>
		/// The update-available dialog has one header key and three message keys: cancel of a
		/// mandatory update, optional update and mandatory update. The caller picks the message
		/// property; nothing here chooses between them.
		/// </summary>
		public static string Dialog_UpdateAvailable_CancelMandatoryUpdate_Message
		{
			get
			{
				return GetPhrase("Dialog_UpdateAvailable_CancelMandatoryUpdate_Message");
			}
		}
		public static string Dialog_UpdateAvailable_OptionalUpdate_Message
		{
			get
			{
				return GetPhrase("Dialog_UpdateAvailable_OptionalUpdate_Message");
			}
		}
		public static string Dialog_UpdateAvailable_MandatoryUpdate_Message
		{
			get
			{
				return GetPhrase("Dialog_UpdateAvailable_MandatoryUpdate_Message");
			}
		}
		public static string Dialog_UpdateAvailable_Header
		{
			get
			{
				return GetPhrase("Dialog_UpdateAvailable_Header");
			}
		}
		/// <summary>
		/// This abort button key sits under RestoreMainWindow_Error_. It is separate from
		/// RestoreMainWindow_Restoring_AbortButton further down.
		/// </summary>
		public static string RestoreMainWindow_Error_AbortButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Error_AbortButton");
			}
		}
		/// <summary>
		/// The unlink-restore error uses a Header and Message pair under UC_Account_. These keys
		/// are separate from the UC_Account_UnlinkDialog_ keys that follow.
		/// </summary>
		public static string UC_Account_UnlinkRestoreError_Message
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkRestoreError_Message");
			}
		}
		public static string ErrorMsg_General_BackgroundBackupRunning_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_BackgroundBackupRunning_Message");
			}
		}
		public static string UC_Account_UnlinkRestoreError_Header
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkRestoreError_Header");
			}
		}
		/// <summary>
		/// UC_Account_UnlinkDialog_ has Message and Header here, and Title, Description and
		/// LoginButton near the end of the class. All five are separate keys under the same prefix.
		/// </summary>
		public static string UC_Account_UnlinkDialog_Message
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkDialog_Message");
			}
		}
		public static string UC_Account_UnlinkDialog_Header
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkDialog_Header");
			}
		}
		public static string BlackListReasonDescription_Unknown
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_Unknown");
			}
		}
		/// <summary>
		/// UC_General_RemoveFilesLabel and UC_General_RemoveDeletedFilesLabel are different keys
		/// with a shared stem. The related checkbox and tooltip keys for this setting appear in the
		/// UC_General_ block further down.
		/// </summary>
		public static string UC_General_RemoveFilesLabel
		{
			get
			{
				return GetPhrase("UC_General_RemoveFilesLabel");
			}
		}
		public static string BlackListReasonDescription_FileSize
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_FileSize");
			}
		}
		public static string BlackListReasonDescription_PathTooLong
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_PathTooLong");
			}
		}
		/// <summary>
		/// The path-too-long case of the restore summary step uses a Desc and Header pair.
		/// RestoreWizard_PathsTooLongFolderName and
		/// ErrorMsg_RestoreWizard_DestinationPathTooLong_Message are separate keys on the same
		/// theme.
		/// </summary>
		public static string UC_RestoreWizardStepSummary_PathTooLongErrorHasOccured_Desc
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_PathTooLongErrorHasOccured_Desc");
			}
		}
		public static string UC_RestoreWizardStepSummary_PathTooLongErrorHasOccured_Header
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_PathTooLongErrorHasOccured_Header");
			}
		}
		public static string BlackListReasonDescription_BlackListedDirectoryName
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_BlackListedDirectoryName");
			}
		}
		public static string BlackListReasonDescription_BlackListedPath
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_BlackListedPath");
			}
		}
		/// <summary>
		/// The key spells PathsTooLong, plural, unlike the singular PathTooLong used by the
		/// BlackListReason keys. The literal is what reaches GetPhrase, so match it exactly.
		/// </summary>
		public static string RestoreWizard_PathsTooLongFolderName
		{
			get
			{
				return GetPhrase("RestoreWizard_PathsTooLongFolderName");
			}
		}
		/// <summary>
		/// BlacklistedParent is written with a lower-case l, unlike the BlackListed spelling of its
		/// neighbours, and both the property and its literal keep that spelling. C# member names
		/// are case-sensitive, so code that refers to BlackListedParent will not find this
		/// property.
		/// </summary>
		public static string BlackListReasonDescription_BlacklistedParent
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_BlacklistedParent");
			}
		}
		public static string BlackListReasonDescription_UnauthorizedAccess
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_UnauthorizedAccess");
			}
		}
		public static string BlackListReasonDescription_Hidden
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_Hidden");
			}
		}
		public static string BlackListReasonDescription_System
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_System");
			}
		}
		public static string BlackListReasonDescription_DriveType
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_DriveType");
			}
		}
		public static string BlackListReasonDescription_BlackListedFileName
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_BlackListedFileName");
			}
		}
		public static string BlackListReasonDescription_PathNotUnique
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_PathNotUnique");
			}
		}
		/// <summary>
		/// InvalidFileTime and InvalidCharInFileName finish the description family. Their
		/// BlackListReason_ counterparts are declared next, ahead of the rest of that family.
		/// </summary>
		public static string BlackListReasonDescription_InvalidFileTime
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_InvalidFileTime");
			}
		}
		public static string BlackListReasonDescription_InvalidCharInFileName
		{
			get
			{
				return GetPhrase("BlackListReasonDescription_InvalidCharInFileName");
			}
		}
		/// <summary>
		/// This is where the BlackListReason_ family starts, with its last two suffixes first. The
		/// remaining thirteen begin at BlackListReason_None further down, and each one matches a
		/// BlackListReasonDescription_ key above.
		/// </summary>
		public static string BlackListReason_InvalidFileTime
		{
			get
			{
				return GetPhrase("BlackListReason_InvalidFileTime");
			}
		}
		public static string BlackListReason_InvalidCharInFileName
		{
			get
			{
				return GetPhrase("BlackListReason_InvalidCharInFileName");
			}
		}
		/// <summary>
		/// UnuploadedItemTypeDescription_ has three suffixes: BlackListed, FailedUpload and
		/// MissingBackupSetNode. UnuploadedItemType_ near the end of the class has the same three,
		/// so the two families pair up the same way the BlackListReason ones do.
		/// </summary>
		public static string UnuploadedItemTypeDescription_BlackListed
		{
			get
			{
				return GetPhrase("UnuploadedItemTypeDescription_BlackListed");
			}
		}
		public static string UnuploadedItemTypeDescription_FailedUpload
		{
			get
			{
				return GetPhrase("UnuploadedItemTypeDescription_FailedUpload");
			}
		}
		public static string UnuploadedItemTypeDescription_MissingBackupSetNode
		{
			get
			{
				return GetPhrase("UnuploadedItemTypeDescription_MissingBackupSetNode");
			}
		}
		public static string UC_General_RemoveDeletedFilesLabel
		{
			get
			{
				return GetPhrase("UC_General_RemoveDeletedFilesLabel");
			}
		}
		/// <summary>
		/// From here to PathNotUnique the BlackListReason_ suffixes follow the same order as the
		/// description family above, which makes the pairs easy to check side by side.
		/// </summary>
		public static string BlackListReason_None
		{
			get
			{
				return GetPhrase("BlackListReason_None");
			}
		}
		public static string BlackListReason_Unknown
		{
			get
			{
				return GetPhrase("BlackListReason_Unknown");
			}
		}
		public static string BlackListReason_FileSize
		{
			get
			{
				return GetPhrase("BlackListReason_FileSize");
			}
		}
		public static string BlackListReason_PathTooLong
		{
			get
			{
				return GetPhrase("BlackListReason_PathTooLong");
			}
		}
		public static string BlackListReason_BlackListedDirectoryName
		{
			get
			{
				return GetPhrase("BlackListReason_BlackListedDirectoryName");
			}
		}
		public static string BlackListReason_BlackListedPath
		{
			get
			{
				return GetPhrase("BlackListReason_BlackListedPath");
			}
		}
		/// <summary>
		/// This is the second place where the lower-case BlacklistedParent spelling appears. It
		/// matches the description key, so the pair stays consistent with each other.
		/// </summary>
		public static string BlackListReason_BlacklistedParent
		{
			get
			{
				return GetPhrase("BlackListReason_BlacklistedParent");
			}
		}
		public static string BlackListReason_UnauthorizedAccess
		{
			get
			{
				return GetPhrase("BlackListReason_UnauthorizedAccess");
			}
		}
		public static string BlackListReason_Hidden
		{
			get
			{
				return GetPhrase("BlackListReason_Hidden");
			}
		}
		public static string BlackListReason_System
		{
			get
			{
				return GetPhrase("BlackListReason_System");
			}
		}
		public static string BlackListReason_DriveType
		{
			get
			{
				return GetPhrase("BlackListReason_DriveType");
			}
		}
		public static string BlackListReason_BlackListedFileName
		{
			get
			{
				return GetPhrase("BlackListReason_BlackListedFileName");
			}
		}
		public static string BlackListReason_PathNotUnique
		{
			get
			{
				return GetPhrase("BlackListReason_PathNotUnique");
			}
		}
		/// <summary>
		/// The ApplicationState_ family has ten keys: BackingUp, Error, InsufficientStorage,
		/// Offline, Paused, Ready, IdleWithError, Scanning, Starting and TrialEnded. The last four
		/// are declared after an unrelated pair of restore-wizard keys.
		/// </summary>
		public static string ApplicationState_BackingUp
		{
			get
			{
				return GetPhrase("ApplicationState_BackingUp");
			}
		}
		public static string ApplicationState_Error
		{
			get
			{
				return GetPhrase("ApplicationState_Error");
			}
		}
		public static string ApplicationState_InsufficientStorage
		{
			get
			{
				return GetPhrase("ApplicationState_InsufficientStorage");
			}
		}
		public static string ApplicationState_Offline
		{
			get
			{
				return GetPhrase("ApplicationState_Offline");
			}
		}
		public static string ApplicationState_Paused
		{
			get
			{
				return GetPhrase("ApplicationState_Paused");
			}
		}
		/// <summary>
		/// The restore wizard uses SelectAllHyperLink and UnselectAllHyperLink. The delete wizard
		/// uses Deselect for the same idea, so both wordings exist as separate keys.
		/// </summary>
		public static string UC_RestoreWizardStepFiles_SelectAllHyperLink
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepFiles_SelectAllHyperLink");
			}
		}
		public static string UC_RestoreWizardStepFiles_UnselectAllHyperLink
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepFiles_UnselectAllHyperLink");
			}
		}
		public static string ApplicationState_Ready
		{
			get
			{
				return GetPhrase("ApplicationState_Ready");
			}
		}
		/// <summary>
		/// IdleWithError exists under ApplicationState_ but has no MainWindow_ header or
		/// description key among those declared in this class.
		/// </summary>
		public static string ApplicationState_IdleWithError
		{
			get
			{
				return GetPhrase("ApplicationState_IdleWithError");
			}
		}
		public static string ApplicationState_Scanning
		{
			get
			{
				return GetPhrase("ApplicationState_Scanning");
			}
		}
		public static string ApplicationState_Starting
		{
			get
			{
				return GetPhrase("ApplicationState_Starting");
			}
		}
		/// <summary>
		/// RestoreDestinationFolderName has no group prefix. It is looked up by this exact name
		/// like any other key.
		/// </summary>
		public static string RestoreDestinationFolderName
		{
			get
			{
				return GetPhrase("RestoreDestinationFolderName");
			}
		}
		public static string RestoreMainWindow_Restoring_CurrentFileLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_CurrentFileLabel");
			}
		}
		/// <summary>
		/// TrialEnded is keyed under ApplicationState_, MainWindow_ (HeaderLabel and
		/// DescriptionLabel) and NotificationMessageText_, with a different entry for each.
		/// </summary>
		public static string ApplicationState_TrialEnded
		{
			get
			{
				return GetPhrase("ApplicationState_TrialEnded");
			}
		}
		/// <summary>
		/// BackupInterval_ has four suffixes: Daily, EveryOtherMinut, Monthly and Weekly.
		/// BackupSchedule_ and BackupSchedule_Interval_ below repeat the same four, so one schedule
		/// choice maps to three separate keys.
		/// </summary>
		public static string BackupInterval_Daily
		{
			get
			{
				return GetPhrase("BackupInterval_Daily");
			}
		}
		/// <summary>
		/// EveryOtherMinut is spelled this way in the property and in the literal alike. The same
		/// spelling is used under every schedule prefix, so the names line up across the three
		/// families.
		/// </summary>
		public static string BackupInterval_EveryOtherMinut
		{
			get
			{
				return GetPhrase("BackupInterval_EveryOtherMinut");
			}
		}
		public static string BackupInterval_Monthly
		{
			get
			{
				return GetPhrase("BackupInterval_Monthly");
			}
		}
		public static string BackupInterval_Weekly
		{
			get
			{
				return GetPhrase("BackupInterval_Weekly");
			}
		}
		/// <summary>
		/// BackupSchedule_ and BackupSchedule_Interval_ share a stem but are different keys. For
		/// example, BackupSchedule_Daily and BackupSchedule_Interval_Daily fetch two separate
		/// entries.
		/// </summary>
		public static string BackupSchedule_Daily
		{
			get
			{
				return GetPhrase("BackupSchedule_Daily");
			}
		}
		public static string BackupSchedule_EveryOtherMinut
		{
			get
			{
				return GetPhrase("BackupSchedule_EveryOtherMinut");
			}
		}
		public static string BackupSchedule_Interval_Daily
		{
			get
			{
				return GetPhrase("BackupSchedule_Interval_Daily");
			}
		}
		public static string BackupSchedule_Interval_EveryOtherMinut
		{
			get
			{
				return GetPhrase("BackupSchedule_Interval_EveryOtherMinut");
			}
		}
		public static string BackupSchedule_Interval_Monthly
		{
			get
			{
				return GetPhrase("BackupSchedule_Interval_Monthly");
			}
		}
		public static string BackupSchedule_Interval_Weekly
		{
			get
			{
				return GetPhrase("BackupSchedule_Interval_Weekly");
			}
		}
		public static string BackupSchedule_Monthly
		{
			get
			{
				return GetPhrase("BackupSchedule_Monthly");
			}
		}
		public static string BackupSchedule_Weekly
		{
			get
			{
				return GetPhrase("BackupSchedule_Weekly");
			}
		}
		/// <summary>
		/// BackupSetItemType_ has two keys, Exclude and Include, one for each item type in a backup
		/// set.
		/// </summary>
		public static string BackupSetItemType_Exclude
		{
			get
			{
				return GetPhrase("BackupSetItemType_Exclude");
			}
		}
		public static string BackupSetItemType_Include
		{
			get
			{
				return GetPhrase("BackupSetItemType_Include");
			}
		}
		/// <summary>
		/// The edit-backup-set keys (Cancel and Ok buttons, Desc, Title) form one group.
		/// UC_BackupSet_EditBackupSetButton further down is a separate key under another prefix.
		/// </summary>
		public static string EditBackupSet_CancelButton
		{
			get
			{
				return GetPhrase("EditBackupSet_CancelButton");
			}
		}
		public static string EditBackupSet_Desc
		{
			get
			{
				return GetPhrase("EditBackupSet_Desc");
			}
		}
		public static string EditBackupSet_OkButton
		{
			get
			{
				return GetPhrase("EditBackupSet_OkButton");
			}
		}
		public static string EditBackupSet_Title
		{
			get
			{
				return GetPhrase("EditBackupSet_Title");
			}
		}
		/// <summary>
		/// ErrorMsg_General_BruteForceLocked_Message is one of several lock-related error keys.
		/// Each is fetched on its own, and the caller decides which one applies.
		/// </summary>
		public static string ErrorMsg_General_BruteForceLocked_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_BruteForceLocked_Message");
			}
		}
		public static string ErrorMsg_General_ConnectionError_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_ConnectionError_Message");
			}
		}
		public static string ErrorMsg_General_DuplicateClientName_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_DuplicateClientName_Message");
			}
		}
		public static string ErrorMsg_General_GeneralError_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_GeneralError_Message");
			}
		}
		/// <summary>
		/// This key is under ErrorMsg_RestoreWizard_, not ErrorMsg_General_. It is the only
		/// restore-wizard error key in the class.
		/// </summary>
		public static string ErrorMsg_RestoreWizard_DestinationPathTooLong_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_RestoreWizard_DestinationPathTooLong_Message");
			}
		}
		/// <summary>
		/// The restore window has two exit dialogs, abort-and-exit and plain exit, each with a
		/// Message and a Header. MainWindow_ExitDialog_ further down is a third, independent pair.
		/// </summary>
		public static string RestoreMainWindow_AbortAndExitDialog_Message
		{
			get
			{
				return GetPhrase("RestoreMainWindow_AbortAndExitDialog_Message");
			}
		}
		public static string RestoreMainWindow_ExitDialog_Message
		{
			get
			{
				return GetPhrase("RestoreMainWindow_ExitDialog_Message");
			}
		}
		public static string RestoreMainWindow_ExitDialog_Header
		{
			get
			{
				return GetPhrase("RestoreMainWindow_ExitDialog_Header");
			}
		}
		public static string RestoreMainWindow_AbortAndExitDialog_Header
		{
			get
			{
				return GetPhrase("RestoreMainWindow_AbortAndExitDialog_Header");
			}
		}
		/// <summary>
		/// These license and policy error keys (LockedDueToPayment, OutOfBackupLicense, NoPolicy,
		/// OutOfLicense, MissingProduct) each map to their own entry.
		/// </summary>
		public static string ErrorMsg_General_LockedDueToPayment_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_LockedDueToPayment_Message");
			}
		}
		public static string ErrorMsg_General_OutOfBackupLicense_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_OutOfBackupLicense_Message");
			}
		}
		public static string ErrorMsg_General_NoPolicy_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_NoPolicy_Message");
			}
		}
		public static string ErrorMsg_General_OutOfLicense_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_OutOfLicense_Message");
			}
		}
		public static string ErrorMsg_General_MissingProduct_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_MissingProduct_Message");
			}
		}
		public static string ErrorMsg_General_ProxyAuthenticationRequired_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_ProxyAuthenticationRequired_Message");
			}
		}
		/// <summary>
		/// ErrorMsg_General_Unauthorized_Message is separate from
		/// ErrorMsg_General_ProxyAuthenticationRequired_Message, so a proxy failure and an account
		/// failure can show different text.
		/// </summary>
		public static string ErrorMsg_General_Unauthorized_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_Unauthorized_Message");
			}
		}
		/// <summary>
		/// This key ends in LoggedInToOtherAccountMessage, with no underscore before Message, and
		/// sits under the GeneralError stem. The literal must be copied exactly.
		/// </summary>
		public static string ErrorMsg_General_GeneralError_LoggedInToOtherAccountMessage
		{
			get
			{
				return GetPhrase("ErrorMsg_General_GeneralError_LoggedInToOtherAccountMessage");
			}
		}
		/// <summary>
		/// ErrorMsg_Title is the one title key in the ErrorMsg_ group. None of the _Message keys
		/// has a title of its own.
		/// </summary>
		public static string ErrorMsg_Title
		{
			get
			{
				return GetPhrase("ErrorMsg_Title");
			}
		}
		public static string ErrorMsg_General_QuickBackupRunning_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_QuickBackupRunning_Message");
			}
		}
		/// <summary>
		/// EventWindow_ holds the window title, a tab close button, and four tab headers:
		/// DesertedFiles, Unuploaded, UploadHistory and UploadQueue. Each tab's content keys live
		/// under its own UC_ prefix.
		/// </summary>
		public static string EventWindow_TabHeader_CloseButton
		{
			get
			{
				return GetPhrase("EventWindow_TabHeader_CloseButton");
			}
		}
		public static string EventWindow_TabHeader_DesertedFiles
		{
			get
			{
				return GetPhrase("EventWindow_TabHeader_DesertedFiles");
			}
		}
		public static string EventWindow_TabHeader_Unuploaded
		{
			get
			{
				return GetPhrase("EventWindow_TabHeader_Unuploaded");
			}
		}
		public static string EventWindow_TabHeader_UploadHistory
		{
			get
			{
				return GetPhrase("EventWindow_TabHeader_UploadHistory");
			}
		}
		public static string EventWindow_TabHeader_UploadQueue
		{
			get
			{
				return GetPhrase("EventWindow_TabHeader_UploadQueue");
			}
		}
		public static string EventWindow_Title
		{
			get
			{
				return GetPhrase("EventWindow_Title");
			}
		}
		/// <summary>
		/// GeneralDataStringWithUnit is returned as is; this getter does not format or combine it
		/// with the GeneralDataUnit_ keys.
		/// </summary>
		public static string GeneralDataStringWithUnit
		{
			get
			{
				return GetPhrase("GeneralDataStringWithUnit");
			}
		}
		/// <summary>
		/// InfoMsg_ keys come in Title and Message pairs, for emptied queues, a created log file
		/// and the remove-deleted-files warning. The members of a pair are not always declared next
		/// to each other.
		/// </summary>
		public static string InfoMsg_QueuesHasBeenEmptyed_Title
		{
			get
			{
				return GetPhrase("InfoMsg_QueuesHasBeenEmptyed_Title");
			}
		}
		public static string InfoMsg_QueuesHasBeenEmptyed_Message
		{
			get
			{
				return GetPhrase("InfoMsg_QueuesHasBeenEmptyed_Message");
			}
		}
		public static string InfoMsg_LogFileCreated_Message
		{
			get
			{
				return GetPhrase("InfoMsg_LogFileCreated_Message");
			}
		}
		public static string InfoMsg_RemoveDeletedFilesActivatedWarning_Message
		{
			get
			{
				return GetPhrase("InfoMsg_RemoveDeletedFilesActivatedWarning_Message");
			}
		}
		public static string InfoMsg_RemoveDeletedFilesActivatedWarning_Title
		{
			get
			{
				return GetPhrase("InfoMsg_RemoveDeletedFilesActivatedWarning_Title");
			}
		}
		public static string InfoMsg_LogFileCreated_Title
		{
			get
			{
				return GetPhrase("InfoMsg_LogFileCreated_Title");
			}
		}
		/// <summary>
		/// The Login_ keys are split: LoginButton, PasswordLabel, RememberMeCheckbox and Title are
		/// here, while Header, Desc, CancelButton and ContinueButton are near the end of the class.
		/// </summary>
		public static string Login_LoginButton
		{
			get
			{
				return GetPhrase("Login_LoginButton");
			}
		}
		public static string Login_PasswordLabel
		{
			get
			{
				return GetPhrase("Login_PasswordLabel");
			}
		}
		public static string Login_RememberMeCheckbox
		{
			get
			{
				return GetPhrase("Login_RememberMeCheckbox");
			}
		}
		public static string Login_Title
		{
			get
			{
				return GetPhrase("Login_Title");
			}
		}
		/// <summary>
		/// The backing-up state of the main window has six keys: current file, header, items in
		/// queue, pause button, current file size and queue size. Each value label is its own
		/// entry.
		/// </summary>
		public static string MainWindow_BackingUp_CurrentFileLabel
		{
			get
			{
				return GetPhrase("MainWindow_BackingUp_CurrentFileLabel");
			}
		}
		public static string MainWindow_BackingUp_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_BackingUp_HeaderLabel");
			}
		}
		public static string MainWindow_BackingUp_ItemsInQueueLabel
		{
			get
			{
				return GetPhrase("MainWindow_BackingUp_ItemsInQueueLabel");
			}
		}
		public static string MainWindow_BackingUp_PauseButton
		{
			get
			{
				return GetPhrase("MainWindow_BackingUp_PauseButton");
			}
		}
		public static string MainWindow_BackingUp_CurrentFileSizeLabel
		{
			get
			{
				return GetPhrase("MainWindow_BackingUp_CurrentFileSizeLabel");
			}
		}
		public static string MainWindow_BackingUp_QueueSizeLabel
		{
			get
			{
				return GetPhrase("MainWindow_BackingUp_QueueSizeLabel");
			}
		}
		/// <summary>
		/// MainWindow_Error_, MainWindow_InsufficientStorage_ and MainWindow_Paused_ each have
		/// DescriptionLabel, HeaderLabel and ResumeButton keys. MainWindow_Offline_ has only the
		/// first two.
		/// </summary>
		public static string MainWindow_Error_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_Error_DescriptionLabel");
			}
		}
		public static string MainWindow_Error_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_Error_HeaderLabel");
			}
		}
		public static string MainWindow_Error_ResumeButton
		{
			get
			{
				return GetPhrase("MainWindow_Error_ResumeButton");
			}
		}
		public static string MainWindow_EventListsButton
		{
			get
			{
				return GetPhrase("MainWindow_EventListsButton");
			}
		}
		/// <summary>
		/// The main window exit dialog uses its own Header and Message keys, separate from the two
		/// RestoreMainWindow exit dialogs.
		/// </summary>
		public static string MainWindow_ExitDialog_Header
		{
			get
			{
				return GetPhrase("MainWindow_ExitDialog_Header");
			}
		}
		public static string MainWindow_ExitDialog_Message
		{
			get
			{
				return GetPhrase("MainWindow_ExitDialog_Message");
			}
		}
		public static string MainWindow_InsufficientStorage_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_InsufficientStorage_DescriptionLabel");
			}
		}
		public static string MainWindow_InsufficientStorage_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_InsufficientStorage_HeaderLabel");
			}
		}
		public static string MainWindow_InsufficientStorage_ResumeButton
		{
			get
			{
				return GetPhrase("MainWindow_InsufficientStorage_ResumeButton");
			}
		}
		public static string MainWindow_Offline_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_Offline_DescriptionLabel");
			}
		}
		public static string MainWindow_Offline_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_Offline_HeaderLabel");
			}
		}
		public static string MainWindow_Paused_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_Paused_DescriptionLabel");
			}
		}
		public static string MainWindow_Paused_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_Paused_HeaderLabel");
			}
		}
		public static string MainWindow_Paused_ResumeButton
		{
			get
			{
				return GetPhrase("MainWindow_Paused_ResumeButton");
			}
		}
		/// <summary>
		/// MainWindow_Ready_ has no DescriptionLabel. Instead it uses HasMissingBackupSetNodes,
		/// HeaderLabel, NextBackupLabel, the two NumberOfUnuploadableItems parts, RetryButton and
		/// ScanNow.
		/// </summary>
		public static string MainWindow_Ready_HasMissingBackupSetNodes
		{
			get
			{
				return GetPhrase("MainWindow_Ready_HasMissingBackupSetNodes");
			}
		}
		public static string MainWindow_Ready_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_Ready_HeaderLabel");
			}
		}
		public static string MainWindow_Ready_NextBackupLabel
		{
			get
			{
				return GetPhrase("MainWindow_Ready_NextBackupLabel");
			}
		}
		/// <summary>
		/// The unuploadable-items sentence is stored as Part1 and Part2 under two keys. Each getter
		/// returns only its own part, so placing a count between them is left to the caller.
		/// </summary>
		public static string MainWindow_Ready_NumberOfUnuploadableItems_Part1
		{
			get
			{
				return GetPhrase("MainWindow_Ready_NumberOfUnuploadableItems_Part1");
			}
		}
		public static string MainWindow_Ready_NumberOfUnuploadableItems_Part2
		{
			get
			{
				return GetPhrase("MainWindow_Ready_NumberOfUnuploadableItems_Part2");
			}
		}
		public static string MainWindow_Ready_RetryButton
		{
			get
			{
				return GetPhrase("MainWindow_Ready_RetryButton");
			}
		}
		public static string MainWindow_Ready_ScanNow
		{
			get
			{
				return GetPhrase("MainWindow_Ready_ScanNow");
			}
		}
		public static string MainWindow_RestoreButton
		{
			get
			{
				return GetPhrase("MainWindow_RestoreButton");
			}
		}
		public static string MainWindow_Scanning_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_Scanning_DescriptionLabel");
			}
		}
		public static string MainWindow_Scanning_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_Scanning_HeaderLabel");
			}
		}
		public static string MainWindow_Scanning_PauseButton
		{
			get
			{
				return GetPhrase("MainWindow_Scanning_PauseButton");
			}
		}
		public static string MainWindow_SettingsButton
		{
			get
			{
				return GetPhrase("MainWindow_SettingsButton");
			}
		}
		public static string MainWindow_Starting_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_Starting_DescriptionLabel");
			}
		}
		public static string MainWindow_Starting_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_Starting_HeaderLabel");
			}
		}
		/// <summary>
		/// The status bar keys cover a website link, a help link and a version label.
		/// RestoreMainWindow_StatusBar_Version further down is a separate version key.
		/// </summary>
		public static string MainWindow_StatusBar_GoToWebsiteHyperLink
		{
			get
			{
				return GetPhrase("MainWindow_StatusBar_GoToWebsiteHyperLink");
			}
		}
		public static string MainWindow_StatusBar_HelpHyperLink
		{
			get
			{
				return GetPhrase("MainWindow_StatusBar_HelpHyperLink");
			}
		}
		public static string MainWindow_StatusBar_Version
		{
			get
			{
				return GetPhrase("MainWindow_StatusBar_Version");
			}
		}
		/// <summary>
		/// The taskbar menu has eight keys: AvailableSpace, Exit, LoginToWeb, ManageAccount, Open,
		/// Pause, Resume and UsedSpace. Pause and Resume are separate entries, not one toggled
		/// phrase.
		/// </summary>
		public static string MainWindow_TaskbarIcon_Menu_AvailableSpace
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_AvailableSpace");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_Exit
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_Exit");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_LoginToWeb
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_LoginToWeb");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_ManageAccount
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_ManageAccount");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_Open
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_Open");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_Pause
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_Pause");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_Resume
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_Resume");
			}
		}
		public static string MainWindow_TaskbarIcon_Menu_UsedSpace
		{
			get
			{
				return GetPhrase("MainWindow_TaskbarIcon_Menu_UsedSpace");
			}
		}
		/// <summary>
		/// This key writes TaskBar with a capital B, while the menu keys above write Taskbar.
		/// Property names are case-sensitive in C#, so the two spellings are different members.
		/// </summary>
		public static string MainWindow_TaskBarIcon_ToolTip
		{
			get
			{
				return GetPhrase("MainWindow_TaskBarIcon_ToolTip");
			}
		}
		public static string MainWindow_Title
		{
			get
			{
				return GetPhrase("MainWindow_Title");
			}
		}
		public static string MainWindow_TrialEnded_DescriptionLabel
		{
			get
			{
				return GetPhrase("MainWindow_TrialEnded_DescriptionLabel");
			}
		}
		public static string MainWindow_TrialEnded_HeaderLabel
		{
			get
			{
				return GetPhrase("MainWindow_TrialEnded_HeaderLabel");
			}
		}
		/// <summary>
		/// NoFreeLicenses_ groups a description, a done button, a header, two launch buttons and a
		/// title into one set of six keys.
		/// </summary>
		public static string NoFreeLicenses_Desc
		{
			get
			{
				return GetPhrase("NoFreeLicenses_Desc");
			}
		}
		public static string NoFreeLicenses_DoneButton
		{
			get
			{
				return GetPhrase("NoFreeLicenses_DoneButton");
			}
		}
		public static string NoFreeLicenses_Header
		{
			get
			{
				return GetPhrase("NoFreeLicenses_Header");
			}
		}
		public static string NoFreeLicenses_LaunchLicenseUrlButton
		{
			get
			{
				return GetPhrase("NoFreeLicenses_LaunchLicenseUrlButton");
			}
		}
		public static string NoFreeLicenses_LaunchManageBackupUrlButton
		{
			get
			{
				return GetPhrase("NoFreeLicenses_LaunchManageBackupUrlButton");
			}
		}
		public static string NoFreeLicenses_Title
		{
			get
			{
				return GetPhrase("NoFreeLicenses_Title");
			}
		}
		/// <summary>
		/// NotificationMessageGeneralTitle is the one title key for notifications. The
		/// NotificationMessageText_ keys that follow are the bodies.
		/// </summary>
		public static string NotificationMessageGeneralTitle
		{
			get
			{
				return GetPhrase("NotificationMessageGeneralTitle");
			}
		}
		public static string NotificationMessageText_ApplicationPaused
		{
			get
			{
				return GetPhrase("NotificationMessageText_ApplicationPaused");
			}
		}
		public static string NotificationMessageText_ApplicationStarted
		{
			get
			{
				return GetPhrase("NotificationMessageText_ApplicationStarted");
			}
		}
		public static string NotificationMessageText_InsufficientStorage
		{
			get
			{
				return GetPhrase("NotificationMessageText_InsufficientStorage");
			}
		}
		public static string NotificationMessageText_TrialEnded
		{
			get
			{
				return GetPhrase("NotificationMessageText_TrialEnded");
			}
		}
		public static string NotificationMessageText_TrialInfo
		{
			get
			{
				return GetPhrase("NotificationMessageText_TrialInfo");
			}
		}
		/// <summary>
		/// UploadFinishedSuccessfuly and UploadFinishedWithErrors are separate notification keys.
		/// The Successfuly spelling is shared by the property and its literal.
		/// </summary>
		public static string NotificationMessageText_UploadFinishedSuccessfuly
		{
			get
			{
				return GetPhrase("NotificationMessageText_UploadFinishedSuccessfuly");
			}
		}
		public static string NotificationMessageText_UploadFinishedWithErrors
		{
			get
			{
				return GetPhrase("NotificationMessageText_UploadFinishedWithErrors");
			}
		}
		/// <summary>
		/// RecreateLicense_ has six keys: a backup name label, description, header, recreate
		/// button, title and unlink button.
		/// </summary>
		public static string RecreateLicense_BackupNameLabel
		{
			get
			{
				return GetPhrase("RecreateLicense_BackupNameLabel");
			}
		}
		public static string RecreateLicense_Desc
		{
			get
			{
				return GetPhrase("RecreateLicense_Desc");
			}
		}
		public static string RecreateLicense_Header
		{
			get
			{
				return GetPhrase("RecreateLicense_Header");
			}
		}
		public static string RecreateLicense_RecreateLicenseButton
		{
			get
			{
				return GetPhrase("RecreateLicense_RecreateLicenseButton");
			}
		}
		public static string RecreateLicense_Title
		{
			get
			{
				return GetPhrase("RecreateLicense_Title");
			}
		}
		public static string RecreateLicense_UnlinkButton
		{
			get
			{
				return GetPhrase("RecreateLicense_UnlinkButton");
			}
		}
		/// <summary>
		/// Settings_OkButton has no TabHeader segment, while the cancel key below sits under
		/// Settings_TabHeader_, so the two buttons of one window use different key shapes.
		/// </summary>
		public static string Settings_OkButton
		{
			get
			{
				return GetPhrase("Settings_OkButton");
			}
		}
		public static string Settings_TabHeader_Account
		{
			get
			{
				return GetPhrase("Settings_TabHeader_Account");
			}
		}
		public static string Settings_TabHeader_BackupSet
		{
			get
			{
				return GetPhrase("Settings_TabHeader_BackupSet");
			}
		}
		public static string Settings_TabHeader_CancelButton
		{
			get
			{
				return GetPhrase("Settings_TabHeader_CancelButton");
			}
		}
		/// <summary>
		/// The settings tab headers are General, Proxy, Schedule, Account and BackupSet. Each tab's
		/// contents are keyed under the matching UC_ prefix.
		/// </summary>
		public static string Settings_TabHeader_General
		{
			get
			{
				return GetPhrase("Settings_TabHeader_General");
			}
		}
		public static string Settings_TabHeader_Proxy
		{
			get
			{
				return GetPhrase("Settings_TabHeader_Proxy");
			}
		}
		public static string Settings_TabHeader_Schedule
		{
			get
			{
				return GetPhrase("Settings_TabHeader_Schedule");
			}
		}
		public static string Settings_Title
		{
			get
			{
				return GetPhrase("Settings_Title");
			}
		}
		/// <summary>
		/// SetupWizard_ has its own Back, Cancel, Finish and Next keys plus a title. It shares no
		/// entry with the other wizards.
		/// </summary>
		public static string SetupWizard_BackButton
		{
			get
			{
				return GetPhrase("SetupWizard_BackButton");
			}
		}
		public static string SetupWizard_CancelButton
		{
			get
			{
				return GetPhrase("SetupWizard_CancelButton");
			}
		}
		public static string SetupWizard_FinishButton
		{
			get
			{
				return GetPhrase("SetupWizard_FinishButton");
			}
		}
		public static string SetupWizard_NextButton
		{
			get
			{
				return GetPhrase("SetupWizard_NextButton");
			}
		}
		public static string SetupWizard_Title
		{
			get
			{
				return GetPhrase("SetupWizard_Title");
			}
		}
		/// <summary>
		/// TransferHistoryItemType_ has three keys: Delete, Download and Upload.
		/// </summary>
		public static string TransferHistoryItemType_Delete
		{
			get
			{
				return GetPhrase("TransferHistoryItemType_Delete");
			}
		}
		public static string TransferHistoryItemType_Download
		{
			get
			{
				return GetPhrase("TransferHistoryItemType_Download");
			}
		}
		public static string TransferHistoryItemType_Upload
		{
			get
			{
				return GetPhrase("TransferHistoryItemType_Upload");
			}
		}
		/// <summary>
		/// The UC_Account_ capacity value, label and unlimited-label are three separate keys. The
		/// caller picks the unlimited one; nothing here decides it.
		/// </summary>
		public static string UC_Account_CapacityLabel
		{
			get
			{
				return GetPhrase("UC_Account_CapacityLabel");
			}
		}
		public static string UC_Account_CapacityUnlimitedLabel
		{
			get
			{
				return GetPhrase("UC_Account_CapacityUnlimitedLabel");
			}
		}
		public static string UC_Account_LicenseLabel
		{
			get
			{
				return GetPhrase("UC_Account_LicenseLabel");
			}
		}
		/// <summary>
		/// Only the Desc key exists for the QuickLogin tooltip. Unlike most InfoTooltip pairs, it
		/// has no _Header counterpart in this class.
		/// </summary>
		public static string UC_Account_QuickLoginInfoTooltip_Desc
		{
			get
			{
				return GetPhrase("UC_Account_QuickLoginInfoTooltip_Desc");
			}
		}
		public static string UC_Account_TrialExpiresLabel
		{
			get
			{
				return GetPhrase("UC_Account_TrialExpiresLabel");
			}
		}
		public static string UC_Account_UnlinkButton
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkButton");
			}
		}
		public static string UC_Account_UnlinkInfoTooltip_Desc
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkInfoTooltip_Desc");
			}
		}
		public static string UC_Account_UnlinkInfoTooltip_Header
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkInfoTooltip_Header");
			}
		}
		public static string UC_Account_UpgradeAccountButton
		{
			get
			{
				return GetPhrase("UC_Account_UpgradeAccountButton");
			}
		}
		public static string UC_Account_UsernameLabel
		{
			get
			{
				return GetPhrase("UC_Account_UsernameLabel");
			}
		}
		/// <summary>
		/// UC_BackupSet_ holds three grid headers (Name, Path, Status), a delete dialog pair, a
		/// description, an edit button and a missing-node warning pair.
		/// </summary>
		public static string UC_BackupSet_DataGridHeader_Name
		{
			get
			{
				return GetPhrase("UC_BackupSet_DataGridHeader_Name");
			}
		}
		public static string UC_BackupSet_DataGridHeader_Path
		{
			get
			{
				return GetPhrase("UC_BackupSet_DataGridHeader_Path");
			}
		}
		public static string UC_BackupSet_DataGridHeader_Status
		{
			get
			{
				return GetPhrase("UC_BackupSet_DataGridHeader_Status");
			}
		}
		public static string UC_BackupSet_DeleteBackupSetNodeDialog_Header
		{
			get
			{
				return GetPhrase("UC_BackupSet_DeleteBackupSetNodeDialog_Header");
			}
		}
		public static string UC_BackupSet_DeleteBackupSetNodeDialog_Message
		{
			get
			{
				return GetPhrase("UC_BackupSet_DeleteBackupSetNodeDialog_Message");
			}
		}
		public static string UC_BackupSet_Desc
		{
			get
			{
				return GetPhrase("UC_BackupSet_Desc");
			}
		}
		public static string UC_BackupSet_EditBackupSetButton
		{
			get
			{
				return GetPhrase("UC_BackupSet_EditBackupSetButton");
			}
		}
		public static string UC_BackupSet_MissingBackupSetNodeWarning_Desc
		{
			get
			{
				return GetPhrase("UC_BackupSet_MissingBackupSetNodeWarning_Desc");
			}
		}
		public static string UC_BackupSet_MissingBackupSetNodeWarning_Header
		{
			get
			{
				return GetPhrase("UC_BackupSet_MissingBackupSetNodeWarning_Header");
			}
		}
		/// <summary>
		/// The backup-set summary keys mirror the four UC_DeleteWizardSummary_ keys: Calculating
		/// and the three totals, under their own prefix.
		/// </summary>
		public static string UC_BackupSetSummary_General_Calculating
		{
			get
			{
				return GetPhrase("UC_BackupSetSummary_General_Calculating");
			}
		}
		public static string UC_BackupSetSummary_TotalFilesLabel
		{
			get
			{
				return GetPhrase("UC_BackupSetSummary_TotalFilesLabel");
			}
		}
		public static string UC_BackupSetSummary_TotalFoldersLabel
		{
			get
			{
				return GetPhrase("UC_BackupSetSummary_TotalFoldersLabel");
			}
		}
		public static string UC_BackupSetSummary_TotalSizeLabel
		{
			get
			{
				return GetPhrase("UC_BackupSetSummary_TotalSizeLabel");
			}
		}
		/// <summary>
		/// The deserted-files grid has Name and Directory headers and a Desc here. Its PurgeDate
		/// header is the one declared near the top of the class.
		/// </summary>
		public static string UC_DesertedFiles_DataGridHeader_Name
		{
			get
			{
				return GetPhrase("UC_DesertedFiles_DataGridHeader_Name");
			}
		}
		public static string UC_DesertedFiles_DataGridHeader_Directory
		{
			get
			{
				return GetPhrase("UC_DesertedFiles_DataGridHeader_Directory");
			}
		}
		public static string UC_DesertedFiles_Desc
		{
			get
			{
				return GetPhrase("UC_DesertedFiles_Desc");
			}
		}
		/// <summary>
		/// UC_General_ covers checkboxes (auto-start, debug mode, remove deleted files, show
		/// notifications), the log file button and label, upload speed and the remove-files tooltip
		/// pair.
		/// </summary>
		public static string UC_General_AutoStartCheckbox
		{
			get
			{
				return GetPhrase("UC_General_AutoStartCheckbox");
			}
		}
		public static string UC_General_CreateLogfileButton
		{
			get
			{
				return GetPhrase("UC_General_CreateLogfileButton");
			}
		}
		public static string UC_General_CreateLogfileLabel
		{
			get
			{
				return GetPhrase("UC_General_CreateLogfileLabel");
			}
		}
		public static string UC_General_DebugModeCheckbox
		{
			get
			{
				return GetPhrase("UC_General_DebugModeCheckbox");
			}
		}
		/// <summary>
		/// The max upload speed label and its unit are two keys, so the number shown between or
		/// beside them comes from the caller.
		/// </summary>
		public static string UC_General_MaxUploadSpeedLabel
		{
			get
			{
				return GetPhrase("UC_General_MaxUploadSpeedLabel");
			}
		}
		public static string UC_General_MaxUploadSpeedLabel_Unit
		{
			get
			{
				return GetPhrase("UC_General_MaxUploadSpeedLabel_Unit");
			}
		}
		public static string UC_General_RemoveDeletedFilesCheckbox
		{
			get
			{
				return GetPhrase("UC_General_RemoveDeletedFilesCheckbox");
			}
		}
		public static string UC_General_RemoveFilesInfoTooltip_Desc
		{
			get
			{
				return GetPhrase("UC_General_RemoveFilesInfoTooltip_Desc");
			}
		}
		public static string UC_General_RemoveFilesInfoTooltip_Header
		{
			get
			{
				return GetPhrase("UC_General_RemoveFilesInfoTooltip_Header");
			}
		}
		public static string UC_General_ShowNotificationsCheckbox
		{
			get
			{
				return GetPhrase("UC_General_ShowNotificationsCheckbox");
			}
		}
		/// <summary>
		/// UC_Proxy_ holds a description, labels for server, username and password, a
		/// password-required checkbox, and a settings label with three radio button keys.
		/// </summary>
		public static string UC_Proxy_Desc
		{
			get
			{
				return GetPhrase("UC_Proxy_Desc");
			}
		}
		public static string UC_Proxy_PasswordLabel
		{
			get
			{
				return GetPhrase("UC_Proxy_PasswordLabel");
			}
		}
		public static string UC_Proxy_PasswordRequiredCheckbox
		{
			get
			{
				return GetPhrase("UC_Proxy_PasswordRequiredCheckbox");
			}
		}
		public static string UC_Proxy_ProxyServerLabel
		{
			get
			{
				return GetPhrase("UC_Proxy_ProxyServerLabel");
			}
		}
		public static string UC_Proxy_ProxySettings_RadioButton_AutoDetect
		{
			get
			{
				return GetPhrase("UC_Proxy_ProxySettings_RadioButton_AutoDetect");
			}
		}
		/// <summary>
		/// Manuel is spelled this way in both the property and the literal. The key must be
		/// requested with that exact spelling.
		/// </summary>
		public static string UC_Proxy_ProxySettings_RadioButton_Manuel
		{
			get
			{
				return GetPhrase("UC_Proxy_ProxySettings_RadioButton_Manuel");
			}
		}
		public static string UC_Proxy_ProxySettings_RadioButton_NoProxy
		{
			get
			{
				return GetPhrase("UC_Proxy_ProxySettings_RadioButton_NoProxy");
			}
		}
		public static string UC_Proxy_ProxySettingsLabel
		{
			get
			{
				return GetPhrase("UC_Proxy_ProxySettingsLabel");
			}
		}
		public static string UC_Proxy_UsernameLabel
		{
			get
			{
				return GetPhrase("UC_Proxy_UsernameLabel");
			}
		}
		/// <summary>
		/// UC_Schedule_ has a description, a how-often label, a real-time checkbox with its tooltip
		/// pair, and one label each for month day, time and week day.
		/// </summary>
		public static string UC_Schedule_Desc
		{
			get
			{
				return GetPhrase("UC_Schedule_Desc");
			}
		}
		public static string UC_Schedule_HowOftenLabel
		{
			get
			{
				return GetPhrase("UC_Schedule_HowOftenLabel");
			}
		}
		public static string UC_Schedule_UseRealTimeBackupCheckbox
		{
			get
			{
				return GetPhrase("UC_Schedule_UseRealTimeBackupCheckbox");
			}
		}
		public static string UC_Schedule_UseRealTimeBackupInfoTooltip_Desc
		{
			get
			{
				return GetPhrase("UC_Schedule_UseRealTimeBackupInfoTooltip_Desc");
			}
		}
		public static string UC_Schedule_UseRealTimeBackupInfoTooltip_Header
		{
			get
			{
				return GetPhrase("UC_Schedule_UseRealTimeBackupInfoTooltip_Header");
			}
		}
		public static string UC_Schedule_WhatMonthDayLabel
		{
			get
			{
				return GetPhrase("UC_Schedule_WhatMonthDayLabel");
			}
		}
		public static string UC_Schedule_WhatTimeLabel
		{
			get
			{
				return GetPhrase("UC_Schedule_WhatTimeLabel");
			}
		}
		public static string UC_Schedule_WhatWeekDayLabel
		{
			get
			{
				return GetPhrase("UC_Schedule_WhatWeekDayLabel");
			}
		}
		/// <summary>
		/// The unuploaded grid has Name, Directory and Reason headers, a description and a
		/// ShowNonCrucial checkbox. The reason text itself comes from the BlackListReason and
		/// UnuploadedItemType keys.
		/// </summary>
		public static string UC_Unuploaded_DataGridHeader_Name
		{
			get
			{
				return GetPhrase("UC_Unuploaded_DataGridHeader_Name");
			}
		}
		public static string UC_Unuploaded_DataGridHeader_Directory
		{
			get
			{
				return GetPhrase("UC_Unuploaded_DataGridHeader_Directory");
			}
		}
		public static string UC_Unuploaded_DataGridHeader_Reason
		{
			get
			{
				return GetPhrase("UC_Unuploaded_DataGridHeader_Reason");
			}
		}
		public static string UC_Unuploaded_Desc
		{
			get
			{
				return GetPhrase("UC_Unuploaded_Desc");
			}
		}
		public static string UC_Unuploaded_ShowNonCrucialCheckBox
		{
			get
			{
				return GetPhrase("UC_Unuploaded_ShowNonCrucialCheckBox");
			}
		}
		/// <summary>
		/// The upload history grid has four headers (Name, Directory, Status, Time) and a
		/// description, each under UC_UploadHistory_.
		/// </summary>
		public static string UC_UploadHistory_DataGridHeader_Name
		{
			get
			{
				return GetPhrase("UC_UploadHistory_DataGridHeader_Name");
			}
		}
		public static string UC_UploadHistory_DataGridHeader_Directory
		{
			get
			{
				return GetPhrase("UC_UploadHistory_DataGridHeader_Directory");
			}
		}
		public static string UC_UploadHistory_DataGridHeader_Status
		{
			get
			{
				return GetPhrase("UC_UploadHistory_DataGridHeader_Status");
			}
		}
		public static string UC_UploadHistory_DataGridHeader_Time
		{
			get
			{
				return GetPhrase("UC_UploadHistory_DataGridHeader_Time");
			}
		}
		public static string UC_UploadHistory_Desc
		{
			get
			{
				return GetPhrase("UC_UploadHistory_Desc");
			}
		}
		/// <summary>
		/// The upload queue grid has FileSize, LastModified, Name and Directory headers plus a
		/// description.
		/// </summary>
		public static string UC_UploadQueue_DataGridHeader_FileSize
		{
			get
			{
				return GetPhrase("UC_UploadQueue_DataGridHeader_FileSize");
			}
		}
		public static string UC_UploadQueue_DataGridHeader_LastModified
		{
			get
			{
				return GetPhrase("UC_UploadQueue_DataGridHeader_LastModified");
			}
		}
		public static string UC_UploadQueue_DataGridHeader_Name
		{
			get
			{
				return GetPhrase("UC_UploadQueue_DataGridHeader_Name");
			}
		}
		public static string UC_UploadQueue_DataGridHeader_Directory
		{
			get
			{
				return GetPhrase("UC_UploadQueue_DataGridHeader_Directory");
			}
		}
		public static string UC_UploadQueue_Desc
		{
			get
			{
				return GetPhrase("UC_UploadQueue_Desc");
			}
		}
		/// <summary>
		/// UC_WizardStep keys, with no Delete or Restore segment, serve the setup wizard steps
		/// BackupSet, License, RestoreBackup and Summary.
		/// </summary>
		public static string UC_WizardStepBackupSet_Desc
		{
			get
			{
				return GetPhrase("UC_WizardStepBackupSet_Desc");
			}
		}
		public static string UC_WizardStepLicense_Desc
		{
			get
			{
				return GetPhrase("UC_WizardStepLicense_Desc");
			}
		}
		public static string UC_WizardStepLicense_LicenseNameLabel
		{
			get
			{
				return GetPhrase("UC_WizardStepLicense_LicenseNameLabel");
			}
		}
		public static string UC_WizardStepRestoreBackup_Desc
		{
			get
			{
				return GetPhrase("UC_WizardStepRestoreBackup_Desc");
			}
		}
		/// <summary>
		/// DoRestoreRadioButton and SkipRestoreRadioButton are two keys, one per choice in the
		/// restore-backup step.
		/// </summary>
		public static string UC_WizardStepRestoreBackup_DoRestoreRadioButton
		{
			get
			{
				return GetPhrase("UC_WizardStepRestoreBackup_DoRestoreRadioButton");
			}
		}
		public static string UC_WizardStepRestoreBackup_SkipRestoreRadioButton
		{
			get
			{
				return GetPhrase("UC_WizardStepRestoreBackup_SkipRestoreRadioButton");
			}
		}
		public static string UC_WizardStepSummary_BackupNameLabel
		{
			get
			{
				return GetPhrase("UC_WizardStepSummary_BackupNameLabel");
			}
		}
		public static string UC_WizardStepSummary_BackupScheduleLabel
		{
			get
			{
				return GetPhrase("UC_WizardStepSummary_BackupScheduleLabel");
			}
		}
		public static string UC_WizardStepSummary_Desc
		{
			get
			{
				return GetPhrase("UC_WizardStepSummary_Desc");
			}
		}
		public static string UC_WizardStepSummary_UsernameLabel
		{
			get
			{
				return GetPhrase("UC_WizardStepSummary_UsernameLabel");
			}
		}
		/// <summary>
		/// UnuploadedItemType_ repeats the three suffixes of UnuploadedItemTypeDescription_,
		/// completing the pair of families declared near the top.
		/// </summary>
		public static string UnuploadedItemType_BlackListed
		{
			get
			{
				return GetPhrase("UnuploadedItemType_BlackListed");
			}
		}
		public static string UnuploadedItemType_FailedUpload
		{
			get
			{
				return GetPhrase("UnuploadedItemType_FailedUpload");
			}
		}
		public static string UnuploadedItemType_MissingBackupSetNode
		{
			get
			{
				return GetPhrase("UnuploadedItemType_MissingBackupSetNode");
			}
		}
		/// <summary>
		/// RestoreSetupWizard_ declares Next, Back, Cancel and Finish in a different order from the
		/// other wizards. Order has no effect, since each getter stands alone.
		/// </summary>
		public static string RestoreSetupWizard_NextButton
		{
			get
			{
				return GetPhrase("RestoreSetupWizard_NextButton");
			}
		}
		public static string RestoreSetupWizard_BackButton
		{
			get
			{
				return GetPhrase("RestoreSetupWizard_BackButton");
			}
		}
		public static string RestoreSetupWizard_CancelButton
		{
			get
			{
				return GetPhrase("RestoreSetupWizard_CancelButton");
			}
		}
		public static string RestoreSetupWizard_FinishButton
		{
			get
			{
				return GetPhrase("RestoreSetupWizard_FinishButton");
			}
		}
		/// <summary>
		/// RestoreMainWindow_ state keys cover Starting, Complete, Paused, Restoring, Offline and
		/// Error. Restoring has only a HeaderLabel here; its other labels come further down.
		/// </summary>
		public static string RestoreMainWindow_Starting_HeaderLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Starting_HeaderLabel");
			}
		}
		public static string RestoreMainWindow_Starting_DescriptionLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Starting_DescriptionLabel");
			}
		}
		public static string RestoreMainWindow_Complete_DescriptionLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Complete_DescriptionLabel");
			}
		}
		public static string RestoreMainWindow_Complete_HeaderLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Complete_HeaderLabel");
			}
		}
		public static string RestoreMainWindow_Paused_DescriptionLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Paused_DescriptionLabel");
			}
		}
		public static string RestoreMainWindow_Paused_HeaderLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Paused_HeaderLabel");
			}
		}
		public static string RestoreMainWindow_Restoring_HeaderLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_HeaderLabel");
			}
		}
		public static string RestoreMainWindow_Offline_HeaderLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Offline_HeaderLabel");
			}
		}
		public static string RestoreMainWindow_Offline_DescriptionLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Offline_DescriptionLabel");
			}
		}
		public static string RestoreMainWindow_Error_DescriptionLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Error_DescriptionLabel");
			}
		}
		public static string RestoreMainWindow_Error_HeaderLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Error_HeaderLabel");
			}
		}
		public static string RestoreMainWindow_Restoring_PauseButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_PauseButton");
			}
		}
		public static string RestoreMainWindow_Complete_ExitButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Complete_ExitButton");
			}
		}
		/// <summary>
		/// Error, Paused and Offline each have their own resume button key in the restore window,
		/// and Complete has an exit button instead.
		/// </summary>
		public static string RestoreMainWindow_Error_ResumeButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Error_ResumeButton");
			}
		}
		public static string RestoreMainWindow_Paused_ResumeButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Paused_ResumeButton");
			}
		}
		public static string RestoreMainWindow_Offline_ResumeButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Offline_ResumeButton");
			}
		}
		/// <summary>
		/// RestoreMainWindow_StatusBar_Version and RestoreMainWindow_Title are separate from their
		/// MainWindow_ counterparts.
		/// </summary>
		public static string RestoreMainWindow_StatusBar_Version
		{
			get
			{
				return GetPhrase("RestoreMainWindow_StatusBar_Version");
			}
		}
		public static string RestoreMainWindow_Title
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Title");
			}
		}
		/// <summary>
		/// The usage text is stored as UsageText1 and UsageText2. Each getter returns its own part
		/// only, and MainWindow_UpgradeHyperLink is another separate key.
		/// </summary>
		public static string MainWindow_UsageText1
		{
			get
			{
				return GetPhrase("MainWindow_UsageText1");
			}
		}
		public static string MainWindow_UsageText2
		{
			get
			{
				return GetPhrase("MainWindow_UsageText2");
			}
		}
		public static string MainWindow_UpgradeHyperLink
		{
			get
			{
				return GetPhrase("MainWindow_UpgradeHyperLink");
			}
		}
		/// <summary>
		/// UC_RestoreWizardStep keys are split by step: BackupSet, Destination (description,
		/// button, selected path label), Files and Summary.
		/// </summary>
		public static string UC_RestoreWizardStepBackupSet_Desc
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepBackupSet_Desc");
			}
		}
		public static string UC_RestoreWizardStepDestination_Desc
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepDestination_Desc");
			}
		}
		public static string UC_RestoreWizardStepDestination_DestinationButton
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepDestination_DestinationButton");
			}
		}
		public static string UC_RestoreWizardStepDestination_SelectedPathLabel
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepDestination_SelectedPathLabel");
			}
		}
		public static string UC_RestoreWizardStepFiles_Desc
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepFiles_Desc");
			}
		}
		public static string UC_RestoreWizardStepSummary_Desc
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_Desc");
			}
		}
		/// <summary>
		/// The restore summary step has four value labels: backup name, destination path, number of
		/// items and total data, each its own key.
		/// </summary>
		public static string UC_RestoreWizardStepSummary_BackupNameLabel
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_BackupNameLabel");
			}
		}
		public static string UC_RestoreWizardStepSummary_DestinationPathLabel
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_DestinationPathLabel");
			}
		}
		public static string UC_RestoreWizardStepSummary_NumberOfItemsLabel
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_NumberOfItemsLabel");
			}
		}
		public static string UC_RestoreWizardStepSummary_TotalDataLabel
		{
			get
			{
				return GetPhrase("UC_RestoreWizardStepSummary_TotalDataLabel");
			}
		}
		/// <summary>
		/// These Restoring_ keys (abort button, current file size, items in queue, data in queue)
		/// complete the restoring state that began with its header and current-file label above.
		/// </summary>
		public static string RestoreMainWindow_Restoring_AbortButton
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_AbortButton");
			}
		}
		public static string RestoreMainWindow_Restoring_CurrentFileSizeLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_CurrentFileSizeLabel");
			}
		}
		public static string RestoreMainWindow_Restoring_NumberOfItemsInQueueLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_NumberOfItemsInQueueLabel");
			}
		}
		public static string RestoreMainWindow_Restoring_DataInQueueLabel
		{
			get
			{
				return GetPhrase("RestoreMainWindow_Restoring_DataInQueueLabel");
			}
		}
		public static string RestoreWizard_Title
		{
			get
			{
				return GetPhrase("RestoreWizard_Title");
			}
		}
		/// <summary>
		/// These three UC_Account_UnlinkDialog_ keys (Title, Description, LoginButton) join the
		/// Message and Header declared near the top under the same prefix.
		/// </summary>
		public static string UC_Account_UnlinkDialog_Title
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkDialog_Title");
			}
		}
		public static string UC_Account_UnlinkDialog_Description
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkDialog_Description");
			}
		}
		public static string UC_Account_UnlinkDialog_LoginButton
		{
			get
			{
				return GetPhrase("UC_Account_UnlinkDialog_LoginButton");
			}
		}
		/// <summary>
		/// The LoginToWebDialog and ManageAccount groups each have a title, a description and a
		/// login button. The ManageAccount login button is declared after GeneralDeleteDate_Never.
		/// </summary>
		public static string MainWindow_LoginToWebDialog_Title
		{
			get
			{
				return GetPhrase("MainWindow_LoginToWebDialog_Title");
			}
		}
		public static string MainWindow_LoginToWebDialog_Description
		{
			get
			{
				return GetPhrase("MainWindow_LoginToWebDialog_Description");
			}
		}
		public static string MainWindow_LoginToWebDialog_LoginButton
		{
			get
			{
				return GetPhrase("MainWindow_LoginToWebDialog_LoginButton");
			}
		}
		public static string MainWindow_ManageAccount_Title
		{
			get
			{
				return GetPhrase("MainWindow_ManageAccount_Title");
			}
		}
		public static string MainWindow_ManageAccount_Description
		{
			get
			{
				return GetPhrase("MainWindow_ManageAccount_Description");
			}
		}
		/// <summary>
		/// GeneralDeleteDate_Never has a prefix of its own, shared with no other key in this class.
		/// </summary>
		public static string GeneralDeleteDate_Never
		{
			get
			{
				return GetPhrase("GeneralDeleteDate_Never");
			}
		}
		public static string MainWindow_ManageAccount_LoginButton
		{
			get
			{
				return GetPhrase("MainWindow_ManageAccount_LoginButton");
			}
		}
		/// <summary>
		/// ErrorMsg_General_FatalError_Message is declared apart from the other ErrorMsg_General_
		/// keys but follows the same _Message form.
		/// </summary>
		public static string ErrorMsg_General_FatalError_Message
		{
			get
			{
				return GetPhrase("ErrorMsg_General_FatalError_Message");
			}
		}
		/// <summary>
		/// Login_Header, Login_Desc, Login_CancelButton and Login_ContinueButton complete the
		/// Login_ family begun earlier in the class.
		/// </summary>
		public static string Login_Header
		{
			get
			{
				return GetPhrase("Login_Header");
			}
		}
		public static string Login_Desc
		{
			get
			{
				return GetPhrase("Login_Desc");
			}
		}
		public static string Login_CancelButton
		{
			get
			{
				return GetPhrase("Login_CancelButton");
			}
		}
		public static string Login_ContinueButton
		{
			get
			{
				return GetPhrase("Login_ContinueButton");
			}
		}
		/// <summary>
		/// GeneralDataUnit_ has seven keys in ascending size: Bytes, KB, MB, GB, TB, PB and EB.
		/// Each returns only its unit word; choosing the unit for a given size is left to the
		/// caller.
		/// </summary>
		public static string GeneralDataUnit_Bytes
		{
			get
			{
				return GetPhrase("GeneralDataUnit_Bytes");
			}
		}
		public static string GeneralDataUnit_KB
		{
			get
			{
				return GetPhrase("GeneralDataUnit_KB");
			}
		}
		public static string GeneralDataUnit_MB
		{
			get
			{
				return GetPhrase("GeneralDataUnit_MB");
			}
		}
		public static string GeneralDataUnit_GB
		{
			get
			{
				return GetPhrase("GeneralDataUnit_GB");
			}
		}
		public static string GeneralDataUnit_TB
		{
			get
			{
				return GetPhrase("GeneralDataUnit_TB");
			}
		}
		public static string GeneralDataUnit_PB
		{
			get
			{
				return GetPhrase("GeneralDataUnit_PB");
			}
		}
		/// <summary>
		/// EB is the last and largest unit key. Any larger unit would need its own property and
		/// literal here.
		/// </summary>
		public static string GeneralDataUnit_EB
		{
			get
			{
				return GetPhrase("GeneralDataUnit_EB");
			}
		}
    }
}
