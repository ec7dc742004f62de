/*
 * Treats a resource item as blacklisted whenever its BlackListReason is anything other than None.
 */
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionToResourceItem
	{
		public static bool IsBlackListed(this IResourceItem resourceItem)
		{
			return !(resourceItem.BlackListReason == Common.Enumerators.BlackListReason.None);
		}
	}

}
