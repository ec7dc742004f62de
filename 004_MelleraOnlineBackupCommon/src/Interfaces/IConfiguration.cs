/*
 * Describes branding: product and company names, web and sign-in endpoints, upgrade codes, folder
 * and autostart names, languages and colours. ShutdownPort is a small class rather than a bare
 * string. Its private constructor limits instances to the static fields declared inside it, so a
 * branding picks a port by referring to one of those fields.
 */
using System;

namespace Mellera.OnlineBackup.Common.Interfaces
{
    /// <summary>
    /// The shutdown port of a branding: Value is the digits that follow "14" in the port number.
    /// </summary>
    public sealed class ShutdownPort
    {
        /// <summary>
        /// With Value "321", the full port under the rule above is 14321. This is the only instance
        /// declared, so reference comparison and value comparison agree.
        /// </summary>
        public static readonly ShutdownPort MELLERA = new ShutdownPort("321");

        public string Value { get; }

        private ShutdownPort(string value)
        {
            Value = value;
        }
    }

    public interface IConfiguration
    {
        string Branding { get; }
        string FullProductName { get; }
        string ProductName { get; }
        string CompanyName { get; }
        string CopyrightHolder { get; }
        string Website { get; }
        string Hostname { get; }
        string RedirectUri { get; }
        string ListenerUrl { get; }
        string UpdateManifestUrl { get; }
        Guid ClientSecret { get; }
        string DataFolderCompanyName { get; }
        string DataFolderName { get; }
        string ProgramFolderCompanyName { get; }
        string ProgramFolderName { get; }
        string ProgramMenuFolderName { get; }
        string AutostartKey { get; }
        Guid BundleUpgradeCode { get; }
        Guid SyncUpgradeCode { get; }
        ShutdownPort ShutdownPort { get; }
        string[] Languages { get; }
        bool InstallLanEn { get; }
        bool InstallLanSv { get; }
        bool InstallLanNb { get; }
        bool InstallLanSr { get; }

        /// <summary>
        /// Colours are plain strings here. IConfigurationHelper exposes the same names as
        /// System.Windows.Media.Color values.
        /// </summary>
        string LogoBackgroundColor { get; }
        string MainAreaBackgroundColor { get; }
        string MainAreaForegroundColor { get; }
        string MainAreaButtonBackgroundColor { get; }
        string MainAreaButtonForegroundColor { get; }
        string ProgressBarForegroundColor { get; }
        string LowerAreaBackgroundColor { get; }
        string LowerAreaForegroundColor { get; }
        string LowerAreaButtonBackgroundColor { get; }
        string LowerAreaButtonForegroundColor { get; }
        string LowerAreaButtonBorderColor { get; }
        string AutostoreMigrationPath { get; }
        string OnlineBackupMigrationPath { get; }
    }
}
