/*
 * Exposes the list of update entries that a manifest holds.
 */
using System.Collections.Generic;

namespace Mellera.OnlineBackup.UI.Entities
{
    public interface IUpdateManifest
    {
		IList<IUpdateVersion> UpdateVersions { get; }
	}
}
