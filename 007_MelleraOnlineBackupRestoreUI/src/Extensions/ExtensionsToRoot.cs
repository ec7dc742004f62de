using System.Collections.Generic;
using System.Threading;
using System.Xml;

using Mellera.Api4.Wrapper.Entities;
using Mellera.OnlineBackup.RestoreUI.Assemblers;
using Mellera.OnlineBackup.RestoreUI.Entities;

namespace Mellera.OnlineBackup.RestoreUI.Extensions
{
	public static class ExtensionsToRoot
	{
		/// <summary>
		/// Turns the listing into the remote-item tree by writing it in the listing document form
		/// (Root/Dirs/D, Root/Files/F) that RemoteItemAssembler reads. The listed folder itself
		/// (the dir with an empty ParentId) is left out; its children are returned.
		/// </summary>
		public static IEnumerable<IRemoteItem> ToRemoteItem(this Root root, CancellationToken cancellationToken)
		{
			var xml = new XmlDocument();
			var rootNode = xml.AppendChild(xml.CreateElement("Root"));
			var dirsNode = rootNode.AppendChild(xml.CreateElement("Dirs"));
			var filesNode = rootNode.AppendChild(xml.CreateElement("Files"));

			foreach (ResourceDir dir in root.Dirs)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var dirNode = (XmlElement)dirsNode.AppendChild(xml.CreateElement("D"));
				dirNode.SetAttribute("I", dir.Id.ToString());
				dirNode.SetAttribute("N", dir.Name);
				dirNode.SetAttribute("M", XmlConvert.ToString(dir.Modified, XmlDateTimeSerializationMode.RoundtripKind));
				dirNode.SetAttribute("P", dir.ParentId.ToString());
			}

			foreach (ResourceFile file in root.Files)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var fileNode = (XmlElement)filesNode.AppendChild(xml.CreateElement("F"));
				fileNode.SetAttribute("I", file.Id.ToString());
				fileNode.SetAttribute("N", file.Name);
				fileNode.SetAttribute("S", file.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
				fileNode.SetAttribute("M", XmlConvert.ToString(file.Modified, XmlDateTimeSerializationMode.RoundtripKind));
				fileNode.SetAttribute("D", file.DirectoryId.ToString());
			}

			return RemoteItemAssembler.Convert(xml);
		}
	}
}
