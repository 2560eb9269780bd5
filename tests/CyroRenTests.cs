using System;
using System.IO;
using System.Windows.Forms;
using CyroRen.Utilities;
using CyroRen.WELRINORResponse;
using Xunit;

namespace Tests
{
	/// <summary>
	/// CyroRen.dll: the INI file and the message dialog.
	/// </summary>
	public class CyroRenTests : IDisposable
	{
		private string mFolder;

		public CyroRenTests()
		{
			mFolder = Path.Combine(Path.GetTempPath(), "CyroRenTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(mFolder);
		}

		public void Dispose()
		{
			Directory.Delete(mFolder, true);
		}

		[Fact]
		public void Ini_WrittenSavedAndReadBack()
		{
			string filename = Path.Combine(mFolder, "settings.ini");
			Ini ini = new Ini(filename);
			ini.PutString("PRC", "CheckForUpdates", "False");
			ini.PutString("Watch", "Path", "/tmp/a=b");
			ini.PutSectionString("Libraries", "First");
			ini.Save();

			Ini read = new Ini(filename);
			Assert.Equal("False", read.GetString("PRC", "CheckForUpdates"));
			Assert.Equal("/tmp/a=b", read.GetString("Watch", "Path"));
			Assert.Equal(1, read.CountKeys("Libraries"));
			Assert.Equal("First", read.GetKeyNameByIndex("Libraries", 0));
		}

		[Fact]
		public void Ini_SectionAndKeyLookupsIgnoreCase()
		{
			string filename = Path.Combine(mFolder, "case.ini");
			File.WriteAllText(filename, "[DownloadInfo]\nVersion=1.2\n");

			Ini ini = new Ini(filename);
			Assert.True(ini.SectionExist("downloadinfo"));
			Assert.True(ini.KeyExist("DOWNLOADINFO", "version"));
			Assert.Equal("1.2", ini.GetString("downloadInfo", "VERSION", "none"));
		}

		[Fact]
		public void Ini_MissingFileOrKeyGivesTheDefault()
		{
			Ini missingFile = new Ini(Path.Combine(mFolder, "missing.ini"));
			Assert.False(missingFile.SectionExist("PRC"));
			Assert.Equal(0, missingFile.CountKeys("PRC"));
			Assert.Equal("", missingFile.GetString("PRC", "CheckForUpdates"));

			missingFile.PutString("PRC", "Other", "1");
			Assert.False(missingFile.KeyExist("PRC", "CheckForUpdates"));
			Assert.Equal("True", missingFile.GetString("PRC", "CheckForUpdates", "True"));
		}

		[Fact]
		public void AskYesNo_GivesTheButtonTheUserClicked()
		{
			Assert.Equal(DialogResult.No, Answer("&No", delegate { return MWResponse.AskYesNo("Delete", "Delete this library?", "/tmp/library"); }));
			Assert.Equal(DialogResult.Yes, Answer("&Yes", delegate { return MWResponse.AskYesNo("Delete", "Delete this library?", "/tmp/library"); }));
		}

		/// <summary>
		/// Runs ask while a timer finds the open message dialog and clicks the button with the given text,
		/// as a user would. A dialog without that button is closed, so the test fails instead of waiting.
		/// </summary>
		private static DialogResult Answer(string buttonText, Func<DialogResult> ask)
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (!(form is CyroRen.Forms.WELRINORResponse) || !form.Visible)
						continue;
					timer.Stop();
					Button button = FindButton(form, buttonText);
					if (button != null)
						button.PerformClick();
					else
						form.Close();
					return;
				}
			};
			timer.Start();
			try
			{
				return ask();
			}
			finally
			{
				timer.Dispose();
			}
		}

		private static Button FindButton(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
			{
				Button button = control as Button;
				if (button != null && button.Text == text)
					return button;
				button = FindButton(control, text);
				if (button != null)
					return button;
			}
			return null;
		}
	}
}
