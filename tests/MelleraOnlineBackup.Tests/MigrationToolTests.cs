/*
 * Runs the migration tool as a separate dotnet process against a private temporary folder tree and
 * checks what it moves. Each test builds an old and a new configuration folder under _root, points
 * the tool at them through the programdata and temp environment variables, and inspects the
 * folders after it exits. xUnit creates a new instance for each test, so every test gets its own
 * _root, which Dispose deletes with everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace MelleraOnlineBackup.Tests
{
	/// <summary>D1: the migration tool, started as a process the way an installer starts it.</summary>
	public class MigrationToolTests : IDisposable
	{
		private readonly string _root = Directory.CreateTempSubdirectory("mellera-migration").FullName;

		public void Dispose() => Directory.Delete(_root, true);

		private int RunTool(string programData, string temp)
		{
			var tool = Path.Combine(AppContext.BaseDirectory, "Mellera.OnlineBackup.RalriTec.dll");
			// UseShellExecute must be false for the Environment entries below to reach the child
			// process.
			var info = new ProcessStartInfo("dotnet", "\"" + tool + "\"") { UseShellExecute = false };
			info.Environment["programdata"] = programData;
			info.Environment["temp"] = temp;
			using var process = Process.Start(info);
			// Fails the test if the tool is still running after 60 seconds, instead of waiting
			// forever.
			Assert.True(process.WaitForExit(60000));
			return process.ExitCode;
		}

		[Fact]
		public void MovesTheOldConfigurationIntoTheMelleraFolder()
		{
			var programData = Path.Combine(_root, "programdata");
			var temp = Path.Combine(_root, "temp");
			Directory.CreateDirectory(temp);
			// the tool forms these names with backslashes, which on Linux are parts of a folder name
			var visma = programData + @"\Visma\Autostore";
			var mellera = programData + @"\Mellera\Autostore";
			Directory.CreateDirectory(Path.Combine(visma, "Scripts"));
			File.WriteAllText(Path.Combine(visma, "Config.xml"), "<config/>");
			File.WriteAllText(Path.Combine(visma, "design.txt"), "design");
			File.WriteAllText(Path.Combine(visma, "Scripts", "run.js"), "script");
			Directory.CreateDirectory(mellera);
			File.WriteAllText(Path.Combine(mellera, "own.txt"), "mellera");

			Assert.Equal(0, RunTool(programData, temp));

			Assert.Equal("<config/>", File.ReadAllText(Path.Combine(mellera, "Config.xml")));
			Assert.Equal("design", File.ReadAllText(Path.Combine(mellera, "design.txt")));
			Assert.Equal("script", File.ReadAllText(Path.Combine(mellera, "Scripts", "run.js")));
			// The new folder's earlier content is moved aside into exactly one folder whose name
			// starts with this prefix.
			var old = Assert.Single(Directory.GetDirectories(mellera, "Old_AutostoreConfig*"));
			Assert.Equal("mellera", File.ReadAllText(Path.Combine(old, "own.txt")));
			Assert.False(File.Exists(Path.Combine(mellera, "own.txt")));
			Assert.False(Directory.Exists(visma));
			// The log name is also formed with a backslash, so on Linux it is a file directly in
			// _root whose name begins with the temp folder's name.
			Assert.Single(Directory.GetFiles(_root, "temp\\VismaOnlineBackupMigration_*.log"));
		}

		[Fact]
		public void WithoutOldConfigurationNothingMoves()
		{
			var programData = Path.Combine(_root, "programdata");
			var temp = Path.Combine(_root, "temp");
			var visma = programData + @"\Visma\Autostore";
			var mellera = programData + @"\Mellera\Autostore";
			// The old folder has no Config.xml here and temp is never created, yet the tool must
			// still exit with 0 and leave both folders as they were.
			Directory.CreateDirectory(visma);
			File.WriteAllText(Path.Combine(visma, "design.txt"), "design");
			Directory.CreateDirectory(mellera);
			File.WriteAllText(Path.Combine(mellera, "own.txt"), "mellera");

			Assert.Equal(0, RunTool(programData, temp));

			Assert.True(File.Exists(Path.Combine(visma, "design.txt")));
			Assert.Equal(new[] { "own.txt" }, Directory.GetFileSystemEntries(mellera).Select(Path.GetFileName));
		}
	}
}
