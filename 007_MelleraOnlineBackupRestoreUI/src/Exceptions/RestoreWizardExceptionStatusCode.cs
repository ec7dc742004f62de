/*
 * Codes for restore wizard errors; zero stands for an unhandled error.
 */
namespace Mellera.OnlineBackup.RestoreUI.Exceptions
{
	public enum RestoreWizardExceptionStatusCode
	{
		Unhandled = 0,
		DestinationPathTooLong = 1
	}
}
