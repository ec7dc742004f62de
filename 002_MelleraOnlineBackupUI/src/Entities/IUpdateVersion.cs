/*
 * Describes one update entry: its version, from and to versions, download address and mandatory
 * flag.
 */
using System;

namespace Mellera.OnlineBackup.UI.Entities
{
    public interface IUpdateVersion
    {
        Version FromVersion { get; }
		Version ToVersion { get; }
		Version Version { get; }
		string UpdateUrl { get; }
		bool IsMandatory { get; }
	}
}
