/*
 * Exposes branding, service endpoint, data-folder, color and migration settings through
 * IConfigurationHelper by reading the Configuration object of ConfigurationHelperBase, whose
 * constructor receives the branding string. Most properties pass values through unchanged. Colors
 * are parsed from their configured strings with the WPF ColorConverter, Languages is copied into a
 * new list, and the two migration paths have environment variables expanded. This class stores
 * nothing itself, so every getter repeats its conversion on each read and reflects whatever
 * Configuration holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

using log4net;


using Mellera.OnlineBackup.Common.Interfaces;
using System.Windows.Media;

namespace Mellera.OnlineBackup.Common.Helpers
{
	public class ConfigurationHelper : ConfigurationHelperBase, IConfigurationHelper
	{
		public ConfigurationHelper(String branding) : base(branding)
		{
		}

		#region Properties

		public string Branding
		{
			get { return Configuration.Branding; }
		}

		public string FullProductName
		{
			get { return Configuration.FullProductName; }
		}

		public string ProductName
		{
			get { return Configuration.ProductName; }
		}

		public string CompanyName
		{
			get { return Configuration.CompanyName; }
		}

		public string CopyrightHolder
		{
			get { return Configuration.CopyrightHolder; }
		}

		public string Website
		{
			get { return Configuration.Website; }
		}

		public Guid ClientSecret
		{
			get { return Configuration.ClientSecret; }
		}

		

		public string Hostname
		{
			get { return Configuration.Hostname; }
		}

		public string RedirectUri
		{
			get { return Configuration.RedirectUri; }
		}

		public string ListenerUrl
		{
			get { return Configuration.ListenerUrl; }
		}

		public string UpdateManifestUrl
		{
			get { return Configuration.UpdateManifestUrl; }
		}

		public string DataFolderCompanyName
		{
			get { return Configuration.DataFolderCompanyName; }
		}

		public string DataFolderName
		{
			get { return Configuration.DataFolderName; }
		}

		public string AutostartKey
		{
			get { return Configuration.AutostartKey; }
		}

		public string ShutdownPort
		{
			get { return Configuration.ShutdownPort.Value; }
		}

		public IList<string> Languages
		{
			// ToList creates a new list on each read, so adding or removing entries in the
			// returned list leaves the configured languages unchanged.
			get { return Configuration.Languages.ToList(); }
		}

		public Color LogoBackgroundColor
		{
			// ConvertFromString accepts named colors such as "White" and hex forms such as
			// "#FF0000" and returns an object, hence the cast. An unrecognized string throws when
			// this property is read.
			get { return (Color)ColorConverter.ConvertFromString(Configuration.LogoBackgroundColor); }
		}

		public Color MainAreaBackgroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.MainAreaBackgroundColor); }
		}

		public Color MainAreaForegroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.MainAreaForegroundColor); }
		}

		public Color MainAreaButtonBackgroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.MainAreaButtonBackgroundColor); }
		}

		public Color MainAreaButtonForegroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.MainAreaButtonForegroundColor); }
		}

		public Color ProgressBarForegroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.ProgressBarForegroundColor); }
		}

		public Color LowerAreaBackgroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.LowerAreaBackgroundColor); }
		}

		public Color LowerAreaForegroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.LowerAreaForegroundColor); }
		}

		public Color LowerAreaButtonBackgroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.LowerAreaButtonBackgroundColor); }
		}

		public Color LowerAreaButtonForegroundColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.LowerAreaButtonForegroundColor); }
		}

		public Color LowerAreaButtonBorderColor
		{
			get { return (Color)ColorConverter.ConvertFromString(Configuration.LowerAreaButtonBorderColor); }
		}

		// Migration

		public string AutostoreMigrationPath
		{
			// Expands references such as "%ProgramData%\Folder" into concrete paths for the
			// current environment.
			get { return GetAbsolutePath(Configuration.AutostoreMigrationPath); }
		}

		public string OnlineBackupMigrationPath
		{
			get { return GetAbsolutePath(Configuration.OnlineBackupMigrationPath); }
		}


		#endregion

		private string GetAbsolutePath(string path)
		{
			// Null or empty values are returned as they are, because ExpandEnvironmentVariables
			// throws on null. Only %VAR% references change, so a relative path stays relative.
			if (!string.IsNullOrEmpty(path))
				path = Environment.ExpandEnvironmentVariables(path);

			return path;
		}
	}
}
