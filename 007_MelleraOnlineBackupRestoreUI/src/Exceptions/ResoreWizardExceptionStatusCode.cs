namespace Mellera.OnlineBackup.RestoreUI.Exceptions
{
	/// <summary>
	/// Reason codes for a restore wizard failure.
	/// </summary>
	public enum ResoreWizardExceptionStatusCode
	{
		Unhandled = 0,
		DestinationPathTooLong = 1
	}
}
