/*
 * Turns an XmlDocument into an indented string with two-space indentation and CRLF line breaks;
 * line breaks inside text content are rewritten to CRLF as well.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace Mellera.OnlineBackup.Common.Extensions
{
    public static class ExtensionToXmlDocument
    {
        public static string GetFormattedXml(this XmlDocument doc)
        {
            StringBuilder sb = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };

            // Disposing the writer flushes it, so the builder holds the complete text only after
            // this block ends.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                doc.Save(writer);
            }

            return sb.ToString();
        }
    }
}
