/*
 * Builds an update manifest from an XML document by turning each Version element into one update
 * entry. Each entry holds its version, its from and to versions, a download address and a
 * mandatory flag. Entries keep document order and are wrapped in a private manifest class.
 */
using Mellera.OnlineBackup.UI.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Mellera.OnlineBackup.UI.Assemblers
{
	public class UpdateAssembler
	{
		public static IUpdateManifest Convert(XmlDocument xmlDocument)
		{
			List<IUpdateVersion> updateVersions = new List<IUpdateVersion>();


			// GetElementsByTagName matches Version elements at any depth, and a document with none
			// gives an empty manifest. If any Version element lacks an attribute read here, or
			// holds a version string that System.Version cannot parse, the whole call throws and
			// no partial manifest is returned.
			foreach (XmlNode versionNode in xmlDocument.GetElementsByTagName("Version"))
			{
				Version version = new Version(versionNode.Attributes["version"].Value);
				Version fromVersion = new Version(versionNode.Attributes["from"].Value);
				Version toVersion = new Version(versionNode.Attributes["to"].Value);
				// Each entry takes the first Setup element inside its own Version element, or the
				// manifest's first Setup element where its Version element holds none.
				XmlNode setupNode = versionNode.SelectNodes(".//Setup")[0] ?? versionNode.SelectNodes("//Setup")[0];
				// The setup file name is joined to the download location as a web address.
				string updateUrl = versionNode.Attributes["downloaduri"].Value.TrimEnd('/') + "/" + setupNode.Attributes["name"].Value;
				// Only the exact text 1 makes an entry mandatory, so a missing attribute, 0 or
				// true all give false.
				bool isMandatory = versionNode.Attributes["mandatory"]?.Value == "1";

				updateVersions.Add(new UpdateVersion(version, fromVersion, toVersion, updateUrl, isMandatory));
			}

			return new UpdateManifest(updateVersions);
		}

		private class UpdateManifest : IUpdateManifest
		{
			public UpdateManifest(IList<IUpdateVersion> updateVersions)
			{
				UpdateVersions = updateVersions;
			}
			public IList<IUpdateVersion> UpdateVersions { get; private set; }
		}

		private class UpdateVersion : IUpdateVersion
		{
			public UpdateVersion(Version version, Version fromVersion, Version toVersion, string updateUrl, bool isMandatory)
			{
				FromVersion = fromVersion;
				ToVersion = toVersion;
				Version = version;
				UpdateUrl = updateUrl;
				IsMandatory = isMandatory;
			}

			public Version FromVersion { get; private set; }
			public Version ToVersion { get; private set; }
			public Version Version { get; private set; }
			public string UpdateUrl { get; private set; }
			public bool IsMandatory { get; private set; }
		}
	}
}
