/*
 * Treats a storage subscription as unlimited exactly when its Available value equals
 * long.MaxValue.
 */
using Mellera.Api4.Wrapper.Entities;


namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionsToUserStorage
	{
		public static bool IsUnlimited(this UserStorage subscription)
		{
			if (subscription.Available == long.MaxValue)
				return true;

			return false;
		}

	}
}
