/*
 * Tests FtpWebUpdater and NewsForm against the HTTP update root of StubServers. ServeUpdate writes
 * <name>.zip and an INI-style <name>_updateInfo.txt under UpdateRoot/MUpdates, and stamps the info
 * file's write time, which the updater weighs against its cached copy. A test runs
 * CheckForUpdates, finds the FtpWebUpdaterForm it leaves open, and reads the row for its name
 * through FindItem; the row's Tag is the FtpWebUpdateFile whose InfoStatus tracks progress.
 * NoMessage wraps steps that must show no message box. Dispose closes any updater or news window a
 * failing test left open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CalveRen.Forms;
using CyroRen.Utilities;
using ZalriNix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Check for updates (FtpWebUpdater against the update server stand-in) and news (NewsForm.NewsCheck).
	/// Each test serves its own update file name, since FtpWebUpdater keeps one update folder and cache.
	/// </summary>
	[Collection("Stub servers")]
	public class UpdateTests : IDisposable
	{
		private StubServers mServers;
		private string mServed;
		private string mUpdatePath;

		public UpdateTests(StubServers servers)
		{
			mServers = servers;
			// FtpWebUpdate asks for http://updates.example/MUpdates/<Name>_updateInfo.txt.
			mServed = Path.Combine(mServers.UpdateRoot, "MUpdates");
			// Runs for each test; creating an existing folder does nothing.
			Directory.CreateDirectory(mServed);
			// UpdatePath uses backslashes, which are swapped for the platform separator so
			// Path.Combine results are usable everywhere.
			mUpdatePath = FtpWebUpdater.UpdatePath.Replace('\\', Path.DirectorySeparatorChar);
		}

		public void Dispose()
		{
			// Copies the open forms first, because closing one changes Application.OpenForms
			// during the loop.
			foreach (Form form in new List<Form>(OpenForms()))
			{
				if (form is FtpWebUpdaterForm || form is NewsForm)
					form.Close();
			}
		}

		[Fact]
		public void CheckForUpdates_DownloadsAndUnzipsTheServedUpdate()
		{
			string name = "UpdTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
			ServeUpdate(name, "1.2.0", "Binary update", DateTime.UtcNow);

			NoMessage(delegate { FtpWebUpdater.CheckForUpdates(new List<string> { name + ".dll" }, true); });

			FtpWebUpdaterForm form = DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>();
			Assert.NotNull(form);
			ListViewItem item = FindItem(form, name);
			// Row columns: 1 is the version, 2 the info text, 3 the status.
			Assert.Equal("1.2.0", item.SubItems[1].Text);
			Assert.Equal("Binary update", item.SubItems[2].Text);
			FtpWebUpdateFile file = (FtpWebUpdateFile)item.Tag;
			Assert.Equal(FtpWebUpdateFile.UpdateStatus.UpdateAvailable, file.InfoStatus);

			// PerformClick is passed as the Action itself; a failed download would show a message
			// and fail the step.
			NoMessage(DialogAnswerer.FindButton(form, "&Download").PerformClick);

			// The zip is extracted into FHRoot under the update path and then deleted, and the
			// status becomes Ready to install.
			string extracted = Path.Combine(mUpdatePath, "FHRoot", name + ".dll");
			Assert.True(File.Exists(extracted), extracted);
			Assert.Equal("content of " + name, File.ReadAllText(extracted));
			Assert.False(File.Exists(Path.Combine(mUpdatePath, "FHRoot", name + ".zip")));
			Assert.Equal(FtpWebUpdateFile.UpdateStatus.ReadyToInstall, file.InfoStatus);
			Assert.Equal("Ready to install", item.SubItems[3].Text);
			form.Close();
		}

		[Fact]
		public void CheckForUpdates_InfoOlderThanTheCacheIsNotDownloadedAgain()
		{
			string name = "UpdTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// Dated ten minutes back, so a later file can be dated either side of it.
			DateTime first = DateTime.UtcNow.AddMinutes(-10);
			ServeUpdate(name, "1.0.0", "First", first);
			Assert.Equal("1.0.0", Check(name));

			// A changed info file dated before the cached one is not fetched again.
			ServeUpdate(name, "2.0.0", "Second", first.AddDays(-1));
			Assert.Equal("1.0.0", Check(name));
			// The cached info file in the update folder still holds the first version.
			Assert.Contains("Version=1.0.0", File.ReadAllText(Path.Combine(mUpdatePath, name + "_updateInfo.txt")));

			// Dated after it, it is.
			ServeUpdate(name, "2.0.0", "Second", first.AddMinutes(5));
			// Five minutes after the cached date, so it counts as newer.
			Assert.Equal("2.0.0", Check(name));
		}

		[Fact]
		public void CheckForUpdates_FromTheMainWindow_DoesNotDownloadABinaryOlderThanTheInstalledOne()
		{
			string installed = Path.Combine(Application.StartupPath, "ZalriNix.dll");
			// Serves version 0.1.0 of the installed library, dated a day before that library's
			// write time.
			ServeUpdate("ZalriNix", "0.1.0", "Older", File.GetLastWriteTimeUtc(installed).AddDays(-1));

			using (MainWindowScratch s = new MainWindowScratch())
			using (DialogAnswerer.MessageDialogs("OK"))
			{
				s.ClickMainMenu("Check for Updates");
				DialogAnswerer.FindButton(DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>(), "&Download").PerformClick();
			}
			Assert.False(File.Exists(Path.Combine(mUpdatePath, "FHRoot", "ZalriNix.dll")));
		}

		[Fact]
		public void CheckForUpdates_MissingInfoOnTheServerGivesTheTimeOutWarning()
		{
			// Nothing is served under this name.
			string name = "UpdTest" + Guid.NewGuid().ToString("N").Substring(0, 8);

			using (DialogAnswerer answer = DialogAnswerer.MessageDialogs("OK"))
			{
				FtpWebUpdater.CheckForUpdates(new List<string> { name + ".dll" }, true);
				Assert.Equal(new List<string> { "Web Connection Time-Out" }, answer.Answered);
			}

			FtpWebUpdaterForm form = DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>();
			// Without server info, the row stays UpToDate.
			Assert.Equal(FtpWebUpdateFile.UpdateStatus.UpToDate, ((FtpWebUpdateFile)FindItem(form, name).Tag).InfoStatus);
			form.Close();
		}

		[Fact]
		public void CheckForUpdates_WithTheUpdateWindow_CallsTheCompletedHandlerOnceChecked()
		{
			string name = "UpdTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
			ServeUpdate(name, "1.0.0", "Completed", DateTime.UtcNow);
			// Starts at Downloading so the assertion shows that the handler ran and replaced it.
			FtpWebUpdateFile.UpdateStatus completedWith = FtpWebUpdateFile.UpdateStatus.Downloading;

			NoMessage(delegate
			{
				FtpWebUpdater.CheckForUpdates(new List<string> { name + ".dll" }, true, delegate
				{
					completedWith = ((FtpWebUpdateFile)FindItem(DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>(), name).Tag).InfoStatus;
				});
			});

			Assert.Equal(FtpWebUpdateFile.UpdateStatus.UpdateAvailable, completedWith);
			DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>().Close();
		}

		[Fact]
		public void NewsCheck_ShowsDownloadedNewsNewerThanNewsDateOnce()
		{
			DateTime date = DateTime.UtcNow.AddMinutes(-1);
			WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
			// NewsDate is stored as a UTC file time one day older than the news, so the news
			// counts as new.
			settings.PutString("PRC", "NewsDate", date.AddDays(-1).ToFileTimeUtc().ToString());
			LibraryManager.ClosePreferenceFile(settings);

			// The news file is an update file installed by itself into the update folder.
			string content = Path.Combine(Path.GetTempPath(), "FileHamsterNews.rtf");
			File.WriteAllText(content, @"{\rtf1\ansi Served news of the day\par}");
			Assert.True(MZip.WriteZip(content, Path.Combine(mServed, "FileHamsterNews.zip")));
			File.Delete(content);
			string infoFile = Path.Combine(mServed, "FileHamsterNews_updateInfo.txt");
			// AutoInstall=True installs the news during the check itself, without a Download
			// click; the extracted rtf must land in the update folder.
			File.WriteAllText(infoFile, "[DownloadInfo]\r\nName=News\r\nVersion=1\r\nInfo=News\r\nDate=" + date.ToFileTimeUtc() +
				"\r\nSource=FileHamsterNews.zip\r\nTarget=FileHamsterNews.zip\r\nAutoInstall=True\r\n");

			NoMessage(delegate { FtpWebUpdater.CheckForUpdates(new List<string> { "FileHamsterNews.rtf" }, true); });
			DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>().Close();
			Assert.True(File.Exists(Path.Combine(mUpdatePath, "FileHamsterNews.rtf")));

			NewsForm.NewsCheck();
			NewsForm news = DialogAnswerer.FindOpenForm<NewsForm>();
			Assert.NotNull(news);
			Assert.Contains("Served news of the day", DialogAnswerer.FindControl<RichTextBox>(news).Text);
			news.Close();

			NewsForm.NewsCheck();
			// The second check opens no window, so the same news is shown only once.
			Assert.Null(DialogAnswerer.FindOpenForm<NewsForm>());
		}

		/// <summary>
		/// Runs a step that should show no message; one shown (a failed check or download) is answered,
		/// so the test fails instead of waiting on it.
		/// </summary>
		private static void NoMessage(Action step)
		{
			using (DialogAnswerer answer = DialogAnswerer.MessageDialogs("OK"))
			{
				step();
				// Answering keeps the test from hanging on a shown box; the empty list then fails
				// it.
				Assert.Empty(answer.Answered);
			}
		}

		/// <summary>
		/// Checks one file with the update window shown and gives the version the window lists.
		/// </summary>
		private string Check(string name)
		{
			NoMessage(delegate { FtpWebUpdater.CheckForUpdates(new List<string> { name + ".dll" }, true); });
			FtpWebUpdaterForm form = DialogAnswerer.FindOpenForm<FtpWebUpdaterForm>();
			string version = FindItem(form, name).SubItems[1].Text;
			form.Close();
			return version;
		}

		/// <summary>
		/// Serves name_updateInfo.txt, dated (Last-Modified and Date) at the given time, and name.zip
		/// holding name.dll.
		/// </summary>
		private void ServeUpdate(string name, string version, string info, DateTime utc)
		{
			string content = Path.Combine(Path.GetTempPath(), name + ".dll");
			File.WriteAllText(content, "content of " + name);
			// WriteZip reports success as a bool.
			Assert.True(MZip.WriteZip(content, Path.Combine(mServed, name + ".zip")));
			File.Delete(content);

			string infoFile = Path.Combine(mServed, name + "_updateInfo.txt");
			File.WriteAllText(infoFile,
				"[DownloadInfo]\r\n" +
				"Name=" + name + "\r\n" +
				"Version=" + version + "\r\n" +
				"Info=" + info + "\r\n" +
				"Date=" + utc.ToFileTimeUtc() + "\r\n" +
				"Source=" + name + ".zip\r\n" +
				"Target=" + name + ".zip\r\n" +
				"AutoInstall=False\r\n");
			// The write time is set to the same instant as Date= in the file.
			File.SetLastWriteTimeUtc(infoFile, utc);
		}

		private static ListViewItem FindItem(Form form, string name)
		{
			foreach (ListViewItem item in DialogAnswerer.FindControl<ListView>(form).Items)
			{
				if (item.Text == name)
					return item;
			}
			// An unlisted name throws, and the message names it.
			throw new InvalidOperationException(name + " is not listed");
		}

		private static IEnumerable<Form> OpenForms()
		{
			// Application.OpenForms is a non-generic collection, so each item is yielded as a
			// Form.
			foreach (Form form in Application.OpenForms)
				yield return form;
		}
	}
}
