using System;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;
using System.Text;
using System.Collections;
using System.Linq;

namespace Mellera.OnlineBackup.RalriTec
{
	public class Program
	{
		// return codes for process
		private const int RETURNVALUE_OK = 0;
		private const int RETURNVALUE_UNKNOWNERROR = 1;

		static readonly string GalbemexAutostoreSettingsDir;
		static readonly string MelleraAutostoreSettingsDir;

		static readonly string LogFilePath;

		static Program()
		{
			// Configuration folder for mellera and galbemex
			MelleraAutostoreSettingsDir = Environment.ExpandEnvironmentVariables(@"%programdata%\Mellera\Autostore");
			GalbemexAutostoreSettingsDir = Environment.ExpandEnvironmentVariables(@"%programdata%\Visma\Autostore");

			// The timestamp is taken once, so every message from one run goes to the same file.
			LogFilePath = Environment.ExpandEnvironmentVariables(@"%temp%\VismaOnlineBackupMigration_" + DateTime.Now.ToLocalTime().ToString("yyyyMMddHHmmss") + ".log");
		}

		/// <summary>
		/// Main entry point
		/// </summary>
		/// <param name="args">launching args</param>
		/// <returns>exit or termination value</returns>
		static int Main(string[] args)
		{
			try
			{
				// log client info
				Logger.LogInfo("[Main] - Galbemex migration starting.");
				LogClientInfo();

				// migration logic can start here

				// check if migration is needed -> Is there a Galbemex Autostore install?
				if (IsMigrationNeeded())
				{
					// kill processes that is accossiated with autostore (Autostore.exe)
					KillAutoStoreProcesses();

					// move design/settings/scripts from MelleraAutoStore to backup directory
					MoveCurrentMelleraConfiguration();

					// move design/settings/scripts between ProgramData folders
					MoveGalbemexConfiguration();
				}

				// Exit with OK exit code
				Logger.LogInfo(string.Format("[Main] - Exiting with value: {0}", RETURNVALUE_OK));
				return RETURNVALUE_OK;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.ToString());
				Logger.LogInfo(string.Format("[Main] - Exiting with value: {0}", RETURNVALUE_UNKNOWNERROR));
				// Any exception ends here with exit code 1. Moves already done are not undone.
				return RETURNVALUE_UNKNOWNERROR; // return failed exit code
			}
		}

		/// <summary>
		/// Logs needed information about the client
		/// </summary>
		private static void LogClientInfo()
		{
			var sb = new StringBuilder();

			sb.AppendLine("Enviorment variables:");
			foreach(DictionaryEntry env in System.Environment.GetEnvironmentVariables())
			{
				sb.AppendLine(env.Key + ":" + env.Value);
			}

			Logger.LogInfo("[LogClientInfo] - Logging client info:\n" + sb.ToString());
		}

		/// <summary>
		/// Checks if migration is needed
		/// </summary>
		/// <returns>true if mirgration should be done, otherwise false</returns>
		private static bool IsMigrationNeeded()
		{
			// find "Galbemex Autostore" installation
			if (File.Exists(Path.Combine(GalbemexAutostoreSettingsDir, @"Config.xml")))
			{
				Logger.LogInfo("[IsMigrationNeeded] - Found Galbemex Autostore config.");
				return true;
			}

			Logger.LogInfo("[IsMigrationNeeded] - No Galbemex Autostore config was found.");
			return false;
		}

		/// <summary>
		/// Kill all Autostore processes
		/// </summary>
		private static void KillAutoStoreProcesses()
		{
			Logger.LogInfo("[KillAutoStoreProcesses] - About to kill all processes named \"Autostore\".");

			// Running instances are killed before any move so they don't hold the configuration
			// files open.
			var processes = Process.GetProcessesByName("AutoStore").ToList();
			processes.ForEach(p => p.Kill());

			Logger.LogInfo(string.Format("[KillAutoStoreProcesses] - {0} processe(s) was killed.", processes.Count()));

			if(processes.Count() > 0)
			{
				Logger.LogInfo("[KillAutoStoreProcesses] - Waiting for 1.5 sec for resources to be released..");
				// Kill returns before the process has fully exited, so the wait happens only when
				// something was actually killed.
				Thread.Sleep(1500); // Hack to sleep a bit after kill, in order to release resources
			}
		}
			
		/// <summary>
		/// Move current Mellera configuration from "programData/Mellera/Autostore/" to a backup folder
		/// </summary>
		private static void MoveCurrentMelleraConfiguration()
		{
			var sourceDirPath = MelleraAutostoreSettingsDir;
			// The backup folder is a child of the source folder. Its seconds-resolution timestamp
			// keeps earlier backups from being reused.
			var destinationDirPath = Path.Combine(MelleraAutostoreSettingsDir, @"Old_AutostoreConfig" + DateTime.Now.ToString("yyyyMMddHHmmss"));

			// Check if there even is something to move
			if (Directory.Exists(sourceDirPath))
			{
				Logger.LogInfo("[MoveCurrentMelleraConfiguration] - About to move folder configuration folder from \"" + sourceDirPath + "\" to \"" + destinationDirPath + "\".");
				MoveDirContent(sourceDirPath, destinationDirPath);
				Logger.LogInfo("[MoveCurrentMelleraConfiguration] - Folder was successfuly moved.");
			}
		}

		/// <summary>
		/// Moves content from Galbemex configuration dir to Mellera configuration dir
		/// </summary>
		private static void MoveGalbemexConfiguration()
		{
			Logger.LogInfo("[MoveGalbemexConfiguration] - About to move folder configuration folder from \"" + GalbemexAutostoreSettingsDir + "\" to \"" + MelleraAutostoreSettingsDir + "\".");
			// This must run after MoveCurrentMelleraConfiguration. That step leaves the Mellera
			// folder holding only its backup folder, so the moved items don't meet existing names.
			MoveDirContent(GalbemexAutostoreSettingsDir, MelleraAutostoreSettingsDir);
			// The non-recursive Delete only succeeds because every top-level entry was just moved
			// out. It throws if anything is left.
			Directory.Delete(GalbemexAutostoreSettingsDir);
			Logger.LogInfo("[MoveGalbemexConfiguration] - Folder was successfuly moved.");
		}

		/// <summary>
		/// Moves content and all subfolders from given sourcepath to given destinationpath
		/// </summary>
		/// <param name="sourcePath">Path to existing content to move</param>
		/// <param name="destinationPath">Path where the content should be moved to</param>
		private static void MoveDirContent(string sourcePath, string destinationPath)
		{
			// if needed, create new folder
			if (!Directory.Exists(destinationPath))
			{
				// Created before the source is listed. In the backup case the destination sits
				// inside the source, so it shows up in that listing and the filter below keeps it
				// from being moved into itself.
				DirectoryInfo di = Directory.CreateDirectory(destinationPath);
				try
				{
					// Grants the Users group full control on the new folder. A failure here is
					// only logged, and the move still goes ahead.
					DirectorySecurity ds = di.GetAccessControl();
					FileSystemAccessRule fsa = new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow);
					ds.AddAccessRule(fsa);
					di.SetAccessControl(ds);
				}
				catch (Exception ex)
				{
					Logger.LogError("[MoveDirContent] - Could not set permissions on folder '" + destinationPath + "'. Continuing anyway.\n" + ex.ToString());
				}
				Logger.LogInfo("[MoveDirContent] - Directory was created: " + destinationPath);
			}

			// Get folder structure we want to move
			// Move top level
			foreach (var folder in Directory.GetDirectories(sourcePath, "*", SearchOption.TopDirectoryOnly).Where(s => s != destinationPath))
			{
				Logger.LogInfo("[MoveDirContent] - Moving directory: " + folder);
				// The target name swaps the source prefix for the destination. For example,
				// Autostore\Scripts becomes Autostore\Old_AutostoreConfig<timestamp>\Scripts.
				// Directory.Move throws if the target already exists.
				Directory.Move(folder, folder.Replace(sourcePath, destinationPath));
			}

			// Move files directly located in root
			foreach (string file in Directory.GetFiles(sourcePath, "*.*", SearchOption.TopDirectoryOnly))
			{
				Logger.LogInfo("[MoveDirContent] - Moving file: " + file);
				// File.Move throws if the target file already exists, which aborts the run with
				// the remaining items unmoved.
				File.Move(file, file.Replace(sourcePath, destinationPath));
			}
		}

		/// <summary>
		/// Helper class for logging to a file
		/// </summary>
		private static class Logger
		{
			/// <summary>
			/// Log level
			/// </summary>
			public enum Level
			{ 
				Info,
				Error
			}

			/// <summary>
			/// Appends text with prefix and newline to file
			/// </summary>
			/// <param name="text">Text to log</param>
			public static void LogInfo(string text)
			{
				Log(text, Level.Info);
			}

			/// <summary>
			/// Appends error text with prefix and newline to file
			/// </summary>
			/// <param name="text">Text to log</param>
			public static void LogError(string text)
			{
				Log(text, Level.Error);
			}

			/// <summary>
			/// Appends text with prefix and newline to file
			/// </summary>
			/// <param name="text">Text to log</param>
			/// <param name="level">Log level</param>
			private static void Log(string text, Level level)
			{
				var time = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
				var levelAsStr = level.ToString().ToUpper();

				// The file is opened and closed for each message, so entries already written
				// survive an exception or exit.
				using (var sw = new StreamWriter(LogFilePath, true))
				{
					sw.WriteLine("["+ time +"]\t[" + levelAsStr + "]\t" + text);
				}
			}
		}
	}
}
