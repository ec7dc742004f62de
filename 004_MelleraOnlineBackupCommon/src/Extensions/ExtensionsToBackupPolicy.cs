/*
 * Exposes PolicyAssembler.Convert as a ToPolicy extension on the API's BackupPolicy, which
 * GetPolicy uses to convert fetched policies.
 */
using Mellera.OnlineBackup.Common.Assemblers;
using Mellera.OnlineBackup.Common.Entities;

using Mellera.Api4.Wrapper.Entities;

using System;

using log4net;

namespace Mellera.OnlineBackup.Common.Extensions
{
	public static class ExtensionsToBackupPolicy
	{
		public static IPolicy ToPolicy(this BackupPolicy backupPolicy)
		{
			return PolicyAssembler.Convert(backupPolicy);
		}
	}

}
