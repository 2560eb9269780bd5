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
			using (DialogAnswerer.MessageDialogs("&No"))
				Assert.Equal(DialogResult.No, MWResponse.AskYesNo("Delete", "Delete this library?", "/tmp/library"));
			using (DialogAnswerer.MessageDialogs("&Yes"))
				Assert.Equal(DialogResult.Yes, MWResponse.AskYesNo("Delete", "Delete this library?", "/tmp/library"));
		}
	}
}
