/*
 * Tests update discovery by answering requests to the manifest's host from a temporary folder. A
 * WebRequest prefix handler maps each request to a file named after the last segment of its URL.
 * The manifest is written three times, and after each check the test looks at which version
 * CheckForUpdateAsync reports and which bytes sit at the installation file path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Mellera.OnlineBackup.Common.Helpers;
using Mellera.OnlineBackup.UI.Managers;
using Mellera.OnlineBackup.UI.Managers.Impl;
using Xunit;

namespace MelleraOnlineBackup.Tests.MainApp
{
    /// <summary>
    /// A5: the start-up check of App (its UpdateManager and the branding's UpdateManifestUrl),
    /// with the update server's files in a folder on this machine.
    /// </summary>
    public class UpdateManagerTests
    {
        [Fact]
        public async Task ANewerVersionIsFoundAndItsInstallerDownloadedAndTheCurrentOneIsNot()
        {
            var server = Directory.CreateTempSubdirectory("mellera-update").FullName;
            var configurationHelper = new ConfigurationHelper(null);
            var manifestUrl = new Uri(configurationHelper.UpdateManifestUrl);
            // The handler is registered for the manifest's scheme and host, so the manifest and
            // the installer downloads under that host are read from the folder.
            WebRequest.RegisterPrefix(manifestUrl.GetLeftPart(UriPartial.Authority), new FolderRequests(server));
            var current = ApplicationHelper.GetCurrentVersion();
            // The version is one minor step above the current one, so 3.4.2 would give 3.5.0.
            var newer = new Version(current.Major, current.Minor + 1, 0);
            File.WriteAllBytes(Path.Combine(server, "Setup.exe"), new byte[] { 1, 2, 3 });
            // The old installer is deleted first, so a file found later must have been downloaded
            // by this check.
            File.Delete(UpdateManager.GetInstallationFileFullName());
            IUpdateManager updateManager = new UpdateManager(null, null, null, configurationHelper);

            // The manifest lists only the current version. Nothing is newer, so the check returns
            // null and downloads nothing.
            WriteManifest(server, manifestUrl, $@"<Version version=""{current}"" from=""0.0"" to=""{current}"" downloaduri=""https://{manifestUrl.Host}/""><Setup name=""Setup.exe"" /></Version>");

            Assert.Null(await updateManager.CheckForUpdateAsync());
            Assert.False(File.Exists(UpdateManager.GetInstallationFileFullName()));

            // each version downloads its own installer
            WriteManifest(server, manifestUrl, $@"<Version version=""{current}"" from=""0.0"" to=""{current}"" downloaduri=""https://{manifestUrl.Host}/""><Setup name=""Old.exe"" /></Version><Version version=""{newer}"" from=""0.0"" to=""{current}"" downloaduri=""https://{manifestUrl.Host}"" mandatory=""1""><Setup name=""Setup.exe"" /></Version>");

            // The newer, mandatory version wins. Its own Setup.exe is downloaded, not the Old.exe
            // of the current version.
            var found = await updateManager.CheckForUpdateAsync();

            Assert.Equal((newer, true), (found.Version, found.IsMandatory));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(UpdateManager.GetInstallationFileFullName()));

            // a version without a Setup of its own downloads the manifest's Setup
            File.Delete(UpdateManager.GetInstallationFileFullName());
            // Here the Setup element sits beside the Version element instead of inside it.
            WriteManifest(server, manifestUrl, $@"<Version version=""{newer}"" from=""0.0"" to=""{current}"" downloaduri=""https://{manifestUrl.Host}/"" /><Setup name=""Setup.exe"" />");

            Assert.Equal(newer, (await updateManager.CheckForUpdateAsync()).Version);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(UpdateManager.GetInstallationFileFullName()));
            Directory.Delete(server, true);
        }

        private static void WriteManifest(string server, Uri manifestUrl, string version)
        {
            // The manifest is named after the URL's last segment, which is the name FolderRequests
            // looks up.
            File.WriteAllText(Path.Combine(server, manifestUrl.Segments.Last()), $"<Update>{version}</Update>");
        }

        /// <summary>
        /// Answers the update server's addresses from the folder, by file name.
        /// </summary>
        private class FolderRequests : IWebRequestCreate
        {
            private readonly string m_Folder;

            public FolderRequests(string folder)
            {
                m_Folder = folder;
            }

            public WebRequest Create(Uri uri)
            {
                // Only the last segment is kept, so every path on the host maps to a file directly
                // in the folder. The absolute path becomes a file URI.
                return WebRequest.Create(new Uri(Path.Combine(m_Folder, uri.Segments.Last())));
            }
        }
    }
}
