/*
 * Tests MainForm's startup text, its static FileLog helper, the hotfix copy run by the apply
 * button, and how a failed copy is reported. Mono environment variables point the registry and the
 * event log at fresh temp folders, so the tests can create the installation key and read back log
 * entries. The hotfix test builds a source folder and an installation folder, clicks the button,
 * then checks file contents, the log file and the form's final state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace FenveZa.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// Each call returns a new, empty, uniquely named folder under the temp path; none of them
		/// is deleted afterwards.
		/// </summary>
		private static string NewTempFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "FenveZa.Tests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		[Fact]
		public void WindowOpensWithInstructionText()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				string instruction = new ComponentResourceManager(typeof(MainForm)).GetString("uxLabelPatchStatus.Text");
				Assert.False(string.IsNullOrEmpty(instruction));
				Assert.Equal(instruction, form.Controls["uxLabelPatchStatus"].Text);
				Assert.NotNull(form.Icon);
				Assert.True(form.Controls["uxApplyPatchNow"].Visible);
				Assert.Equal("Close", form.Controls["uxClose"].Text);
			}
		}

		[Fact]
		public void FileLogAppendsLinesOrWritesToEventLog()
		{
			string logFile = Path.Combine(NewTempFolder(), "test.log");
			MainForm.FileLog(logFile, "One", "first");
			MainForm.FileLog(logFile, "Two", "second");
			string[] lines = File.ReadAllLines(logFile);
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(" - [One]first", lines[0]);
			Assert.EndsWith(" - [Two]second", lines[1]);
			// The text before " - [" must parse as a date, so each line is timestamp, " - [",
			// category, "]", message.
			Assert.True(DateTime.TryParse(lines[0].Substring(0, lines[0].IndexOf(" - [")), out _));

			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewTempFolder());
			string text = Guid.NewGuid().ToString();
			// A null path sends the entry to the Application event log instead, and the GUID makes
			// the entry unique enough for Single to find it.
			MainForm.FileLog(null, "Event", text);
			EventLogEntry entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single(en => en.Message.EndsWith("[Event]" + text));
			Assert.Equal("FenveZa", entry.Source);
		}

		[Fact]
		public void ApplyHotfixCopiesPosFilesIntoInstallationFolder()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewTempFolder());
			// The private static key path is read by reflection, so InstallationPath is registered
			// exactly where MainForm looks for it.
			string key = (string)typeof(MainForm).GetField("_posRegistryPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			string install = NewTempFolder();
			Registry.LocalMachine.CreateSubKey(key).SetValue("InstallationPath", install);

			// The patch source is the POS_FILES folder beside the assembly, recreated here so no
			// files from earlier runs remain.
			string source = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "POS_FILES");
			if (Directory.Exists(source))
				Directory.Delete(source, true);
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			File.WriteAllText(Path.Combine(source, "new.txt"), "new");
			File.WriteAllText(Path.Combine(source, "older.txt"), "patched");
			File.WriteAllText(Path.Combine(source, "newer.txt"), "patched");
			File.WriteAllText(Path.Combine(source, "Jayrock.Json.dll"), "patched");
			File.WriteAllText(Path.Combine(source, "sub", "deep.txt"), "deep");
			File.WriteAllText(Path.Combine(install, "older.txt"), "installed");
			// The installed older.txt is a day behind the source, so it is expected to be
			// replaced; newer.txt is a day ahead, so it should stay.
			File.SetLastWriteTime(Path.Combine(install, "older.txt"), DateTime.Now.AddDays(-1));
			File.WriteAllText(Path.Combine(install, "newer.txt"), "installed");
			File.SetLastWriteTime(Path.Combine(install, "newer.txt"), DateTime.Now.AddDays(1));
			File.WriteAllText(Path.Combine(install, "Jayrock.Json.dll"), "installed");

			using (MainForm form = new MainForm())
			{
				form.Show();
				((Button)form.Controls["uxApplyPatchNow"]).PerformClick();

				Assert.Equal("new", File.ReadAllText(Path.Combine(install, "new.txt")));
				Assert.Equal("patched", File.ReadAllText(Path.Combine(install, "older.txt")));
				Assert.Equal("installed", File.ReadAllText(Path.Combine(install, "newer.txt")));
				Assert.Equal("installed", File.ReadAllText(Path.Combine(install, "Jayrock.Json.dll")));
				Assert.Equal("deep", File.ReadAllText(Path.Combine(install, "sub", "deep.txt")));
				// The copy log is expected inside the installation folder as FenveZa.log.
				string log = File.ReadAllText(Path.Combine(install, "FenveZa.log"));
				Assert.Contains("[CopyWithOverwriteAllFiles]File " + Path.Combine(source, "new.txt") + " copied to: " + install, log);
				Assert.Contains("newer.txt not copied to: " + install, log);
				Assert.Equal("Hotfix patching done successfully.", form.Controls["uxLabelPatchStatus"].Text);
				Assert.False(form.Controls["uxApplyPatchNow"].Visible);
			}
		}

		[Fact]
		public void FailedCopyIsReportedAndRethrown()
		{
			string source = NewTempFolder();
			File.WriteAllText(Path.Combine(source, "new.txt"), "new");
			MethodInfo copy = typeof(MainForm).GetMethod("CopyWithOverwriteAllFiles", BindingFlags.NonPublic | BindingFlags.Instance);
			using (MainForm form = new MainForm())
			using (Timer closeMessage = new Timer { Interval = 200 })
			{
				form.Show();
				int messages = 0;
				// Every 200 ms the timer closes each open form other than the main one, counting
				// them, so the error message box cannot block the test.
				closeMessage.Tick += (s, e) =>
				{
					foreach (Form message in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
					{
						messages++;
						message.Close();
					}
				};
				closeMessage.Start();
				// Copying into a missing folder must fail, and reflection wraps the rethrown
				// IOException in TargetInvocationException.
				TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => copy.Invoke(form, new object[] { source, Path.Combine(source, "missing") }));
				Assert.IsAssignableFrom<IOException>(ex.InnerException);
				// Exactly one message box was shown before the exception was rethrown.
				Assert.Equal(1, messages);
			}
		}
	}
}
