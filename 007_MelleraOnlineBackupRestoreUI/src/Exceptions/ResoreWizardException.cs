using System;

namespace Mellera.OnlineBackup.RestoreUI.Exceptions
{
	/// <summary>
	/// A restore wizard step refused to go on; the message is shown to the user.
	/// </summary>
	public class ResoreWizardException : Exception
	{
		public ResoreWizardExceptionStatusCode StatusCode { get; private set; }

		public ResoreWizardException(ResoreWizardExceptionStatusCode statusCode, string message)
			: base(message)
		{
			StatusCode = statusCode;
		}
	}
}
