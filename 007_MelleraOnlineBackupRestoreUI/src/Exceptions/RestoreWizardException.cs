using System;

namespace Mellera.OnlineBackup.RestoreUI.Exceptions
{
	/// <summary>
	/// A restore wizard step refused to go on; the message is shown to the user.
	/// </summary>
	public class RestoreWizardException : Exception
	{
		public RestoreWizardExceptionStatusCode StatusCode { get; private set; }

		public RestoreWizardException(RestoreWizardExceptionStatusCode statusCode, string message)
			: base(message)
		{
			StatusCode = statusCode;
		}
	}
}
