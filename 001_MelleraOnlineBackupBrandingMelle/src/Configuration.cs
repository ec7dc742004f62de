/*
 * Supplies one fixed set of branding values through IConfiguration: product and company names,
 * identity and update endpoints, install and data folder names, installer upgrade codes, enabled
 * languages and UI colors. Every member is an expression-bodied property that returns a constant,
 * so the class keeps no state and needs no call order. The Guid and array properties build a new
 * object on each read.
 */
using System;

using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Branding.Mellera
{
    public class Configuration : IConfiguration
    {
        #region IConfiguration Members

        public string Branding => "Mellera";

        public string FullProductName => "Mellera Online Backup";

        public string ProductName => "Online Backup";

        public string CompanyName => "Mellera";

        public string CopyrightHolder => "Mellera AB";

        public string Website => "Mellera.example";

        public string Hostname => "https://ws1.mellera.example/identity/core/";

        /// <summary>
        /// The redirect_uri query value repeats ListenerUrl character for character, so a change to
        /// the port or path must be made in both properties.
        /// </summary>
        public string RedirectUri => "https://ws1.mellera.example/identity/redirect/?client=onlinebackup&redirect_uri=http://localhost:58346/mellera.ob2/";

        public string ListenerUrl => "http://localhost:58346/mellera.ob2/";

        public string UpdateManifestUrl => "https://secure1.mellera.example/Public/OnlineBackup/Mellera/Update/Version.xml";

        public Guid ClientSecret => new Guid( "00000000-0000-0000-0000-000000000000" );

        public string DataFolderCompanyName => "Mellera";

        public string DataFolderName => "OnlineBackup2";

        public string ProgramFolderCompanyName => "Mellera";

        public string ProgramFolderName => "Online Backup";

        public string ProgramMenuFolderName => "Mellera";

        public string AutostartKey => "MelleraOnlineBackup";

        /// <summary>
        /// The Guid is parsed from the literal on each read, giving an equal value every time.
        /// </summary>
        public Guid BundleUpgradeCode => new Guid( "0B4B975A-CE75-4808-A7C0-50B0349D6A8D" );

        public Guid SyncUpgradeCode => new Guid( "200D5A46-5A66-41BE-BCA3-E4545A80E73D" );

        public ShutdownPort ShutdownPort => ShutdownPort.MELLERA;

        /// <summary>
        /// A fresh array is returned per read, so a caller that edits it does not change later
        /// results; its two entries match the two InstallLan flags set to true.
        /// </summary>
        public string[] Languages => new string[] { "en", "sv" };

        public bool InstallLanEn => true;

        public bool InstallLanSv => true;

        public bool InstallLanNb => false;

        public bool InstallLanSr => false;

        public string LogoBackgroundColor => "#FFFFFF";

        public string MainAreaBackgroundColor => "#1791c9";

        public string MainAreaForegroundColor => "#FFFFFF";

        public string MainAreaButtonBackgroundColor => "#FFFFFF";

        public string MainAreaButtonForegroundColor => "#333333";

        public string ProgressBarForegroundColor => "#6FC1E7";

        public string LowerAreaBackgroundColor => "#F9F9F9";

        public string LowerAreaForegroundColor => "#4b4b4b";

        public string LowerAreaButtonBackgroundColor => "#FFFFFF";

        public string LowerAreaButtonForegroundColor => "#4b4b4b";

        public string LowerAreaButtonBorderColor => "#EEEEEE";

        /// <summary>
        /// The %programdata% and %localappdata% tokens stay unexpanded in these strings.
        /// </summary>
        public string AutostoreMigrationPath => @"%programdata%\Mellera\Autostore";

        public string OnlineBackupMigrationPath => @"%localappdata%\Mellera\OnlineBackup";

        #endregion
    }
}
