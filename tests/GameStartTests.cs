/*
 * Starts the game two ways: as a separate process, whose error output is expected to show the
 * assembly check refusing it, and in-process through Game.Run with a temporary working folder and
 * write file system. RunGame saves the current folder and the engine's file system, runs the game
 * until it throws, then disposes the file system left by the run and restores both. Temporary
 * folders are recorded as they are made and deleted after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using PunchNCrunch;
using Purple;
using Purple.Graphics;
using Purple.IO;
using Xunit;

namespace Tests
{
	/// <summary>The game's start: refused by the signing check; behind it Game.Run up to the loading
	/// screen; the settings file in the write file system.</summary>
	[Collection("Graphics")]
	public class GameStartTests : IDisposable
	{
		static readonly string output = AppDomain.CurrentDomain.BaseDirectory;
		readonly System.Collections.Generic.List<string> folders = new System.Collections.Generic.List<string>();

		public void Dispose()
		{
			foreach (string folder in folders)
				Directory.Delete(folder, true);
		}

		string TempFolder()
		{
			// The GUID in "N" form gives each folder a unique name without dashes.
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GameStartTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			folders.Add(folder);
			return folder;
		}

		/// <summary>Settings are written to a temp folder instead of the user's home.</summary>
		RefFileSystem UseTempWriteFileSystem()
		{
			RefFileSystem home = new RefFileSystem(TempFolder());
			// Replaces GameData's private static writeFileSystem with a Folder at
			// /foolscap/PunchNCrunch/ in the temp folder, which is why the settings file is later
			// found under that path.
			typeof(GameData).GetField("writeFileSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Folder(home, "/foolscap/PunchNCrunch/"));
			return home;
		}

		/// <summary>Runs the game from a working folder (where it looks for data*.dat archives); returns what stopped it.</summary>
		Exception RunGame(string workingFolder)
		{
			string oldFolder = Environment.CurrentDirectory;
			IFileSystem oldFileSystem = Engine.Instance.FileSystem;
			UseTempWriteFileSystem();
			Environment.CurrentDirectory = workingFolder;
			try
			{
				// Record.Exception hands back what Run threw, or null, instead of failing the
				// test.
				using (Game game = new Game())
					return Record.Exception(() => game.Run());
			}
			finally
			{
				// The file system in place after the run is disposed before the saved one is put
				// back.
				Engine.Instance.FileSystem.Dispose();
				Engine.Instance.FileSystem = oldFileSystem;
				Environment.CurrentDirectory = oldFolder;
			}
		}

		static void Zip(string archive, string name, string text)
		{
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(archive)))
			{
				zip.PutNextEntry(new ZipEntry(name));
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				zip.Write(bytes, 0, bytes.Length);
			}
		}

		[Fact]
		public void StartRefusesTheUnsignedAssembly()
		{
			ProcessStartInfo info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "PunchNCrunch.exe");
			info.WorkingDirectory = output;
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				// Standard error is read to its end before waiting, so a full pipe cannot stall
				// the child; the wait is capped at 30 seconds.
				string log = process.StandardError.ReadToEnd();
				Assert.True(process.WaitForExit(30000));
				Assert.Contains("Punch'n'Crunch assembly error!", log);
			}
		}

		[Fact]
		public void BehindTheCheckTheGameInitsAndStopsOnTheEncryptedLoadingScreen()
		{
			Exception stop = RunGame(TempFolder());
			// The empty working folder holds no data*.dat archives, so the run is expected to stop
			// where it first needs the encrypted loading screen.
			Assert.Equal("data/gfxLoadingScreen.pr.enc", Assert.IsType<FileNotFoundException>(stop).FileName);
			Assert.Equal("Nobody", Purple.Tools.Texts.Instance["Dummy"]);
			Assert.Equal(8, GameData.Locked.Length);
			Assert.Equal("DirectX9", Device.Instance.PlugIn.GetType().Assembly.GetName().Name);
			Assert.Equal(Format.D24X8Shadow, GameData.Settings.DepthFormat);
			Assert.Equal(1024, Device.Instance.PlugIn.Resolution.Width);
		}

		[Fact]
		public void ArchivesComeBeforeTheDiskAndHigherNamesFirst()
		{
			string folder = TempFolder();
			string settings = File.ReadAllText(System.IO.Path.Combine(output, "data/GameData.dat"));
			Zip(System.IO.Path.Combine(folder, "data1.dat"), "data/GameData.dat", settings.Replace(">Medium<", ">Profi<"));
			Zip(System.IO.Path.Combine(folder, "data2.dat"), "data/GameData.dat", settings.Replace(">Medium<", ">Rookie<"));
			// Both archives hold the settings file with a different skill; Rookie from data2.dat
			// is expected to win over Profi from data1.dat.
			Assert.IsType<FileNotFoundException>(RunGame(folder));
			Assert.Equal(SkillMode.Rookie, GameData.SkillMode);
		}

		[Fact]
		public void SaveKeepsThePreviousFileAsBakAndLoadFallsBackToItThenToTheShippedDefault()
		{
			RefFileSystem home = UseTempWriteFileSystem();
			string file = home.GetFullPath("foolscap/PunchNCrunch/data/GameData.dat");
			GameData.Load();
			GameData.SkillMode = SkillMode.Profi;
			GameData.Save();
			GameData.SkillMode = SkillMode.Rookie;
			GameData.Locked[3] = false;
			GameData.Save();
			GameData.SkillMode = SkillMode.Medium;
			GameData.Locked[3] = true;
			GameData.Load();
			Assert.Equal(SkillMode.Rookie, GameData.SkillMode);
			Assert.False(GameData.Locked[3]);
			// After the two saves the file holds Rookie and its .bak holds Profi; with the file
			// broken, Load is expected to fall back to the .bak and write it back as the file.
			File.WriteAllText(file, "broken");
			GameData.Load();
			Assert.Equal(SkillMode.Profi, GameData.SkillMode);
			Assert.Contains(">Profi<", File.ReadAllText(file));
			// With the file deleted, the .bak still supplies Profi.
			File.Delete(file);
			GameData.SkillMode = SkillMode.Rookie;
			GameData.Load();
			Assert.Equal(SkillMode.Profi, GameData.SkillMode);
			// With both files gone, Load reaches the shipped default, Medium.
			File.Delete(file + ".bak");
			GameData.Load();
			Assert.Equal(SkillMode.Medium, GameData.SkillMode);
		}
	}
}
