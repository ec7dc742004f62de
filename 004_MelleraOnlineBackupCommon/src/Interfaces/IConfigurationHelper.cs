/*
 * Gives typed access to branding values. It repeats most IConfiguration members, also exposes the
 * IConfiguration itself, and adds ResourceAssembly. Where IConfiguration uses strings, an array or
 * the ShutdownPort class, this interface uses Color, IList<string> and a string port suffix.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;

namespace Mellera.OnlineBackup.Common.Interfaces
{
    public interface IConfigurationHelper
    {
        string Branding { get; }
        IConfiguration Configuration { get; }

        Assembly ResourceAssembly { get; }
        string AutostartKey { get; }
        string AutostoreMigrationPath { get; }
        string CompanyName { get; }
        string CopyrightHolder { get; }
        string DataFolderCompanyName { get; }
        string DataFolderName { get; }
        string FullProductName { get; }
        string Hostname { get; }
        System.Guid ClientSecret { get; }
        string RedirectUri { get; }
        string ListenerUrl { get; }
        /// <summary>
        /// IList&lt;string&gt; here replaces the string[] of IConfiguration.Languages. An array
        /// also implements IList&lt;string&gt;, but Add and Remove on it throw
        /// NotSupportedException.
        /// </summary>
        IList<string> Languages { get; }
        /// <summary>
        /// The digits that follow "14" in the shutdown port (IConfiguration.ShutdownPort.Value).
        /// </summary>
        string ShutdownPort { get; }
        /// <summary>
        /// Color is a WPF struct, so these values are copied when read and can never be null.
        /// </summary>
        Color LogoBackgroundColor { get; }
        Color MainAreaBackgroundColor { get; }
        Color MainAreaForegroundColor { get; }
        Color MainAreaButtonBackgroundColor { get; }
        Color MainAreaButtonForegroundColor { get; }
        Color ProgressBarForegroundColor { get; }
        Color LowerAreaBackgroundColor { get; }
        Color LowerAreaForegroundColor { get; }
        Color LowerAreaButtonBackgroundColor { get; }
        Color LowerAreaButtonForegroundColor { get; }
        Color LowerAreaButtonBorderColor { get; }
        string OnlineBackupMigrationPath { get; }
        string ProductName { get; }
        string UpdateManifestUrl { get; }
        string Website { get; }
    }
}
