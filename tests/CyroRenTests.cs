/*
 * Tests CyroRen.dll from outside. Each test works in its own temp folder, which the constructor
 * creates and Dispose deletes. Network tests talk to a local TcpListener started by Serve, which
 * replays one fixed HTTP response on every connection and records each request line. Dialogs the
 * library raises are answered by DialogAnswerer, whose Answered list shows how many appeared.
 * Stopping the listener in Dispose makes its pending accept throw, and that ends the server
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyroRen;
using CyroRen.Utilities;
using CyroRen.WELRINORResponse;
using Xunit;

namespace Tests
{
	/// <summary>
	/// CyroRen.dll: the INI file, the message dialog, the HTTP client (against a small server of
	/// its own), the update file checks, the zip helpers and the bitmap shape.
	/// </summary>
	public class CyroRenTests : IDisposable
	{
		private string mFolder;
		/// <summary>
		/// Holds only the listener from the latest Serve call; Dispose stops it.
		/// </summary>
		private TcpListener mListener;
		/// <summary>
		/// The first line of each request Serve received. It is locked on every add because the
		/// server thread writes to it.
		/// </summary>
		private List<string> mRequests = new List<string>();

		public CyroRenTests()
		{
			// The "N" Guid format gives 32 hex digits with no dashes, so concurrent or leftover
			// runs never share a folder.
			mFolder = Path.Combine(Path.GetTempPath(), "CyroRenTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(mFolder);
		}

		public void Dispose()
		{
			if (mListener != null)
				mListener.Stop();
			// The recursive delete also removes every file the test left inside the folder.
			Directory.Delete(mFolder, true);
		}

		[Fact]
		public void Ini_WrittenSavedAndReadBack()
		{
			string filename = Path.Combine(mFolder, "settings.ini");
			Ini ini = new Ini(filename);
			ini.PutString("PRC", "CheckForUpdates", "False");
			// The value contains '=', and reading it back whole shows that only the first '=' of a
			// line splits key from value.
			ini.PutString("Watch", "Path", "/tmp/a=b");
			// Adds a bare key with no value; it reads back as the single key at index 0 of
			// Libraries.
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
			// The file uses one casing, and the lookups below use three other casings.
			File.WriteAllText(filename, "[DownloadInfo]\nVersion=1.2\n");

			Ini ini = new Ini(filename);
			Assert.True(ini.SectionExist("downloadinfo"));
			Assert.True(ini.KeyExist("DOWNLOADINFO", "version"));
			Assert.Equal("1.2", ini.GetString("downloadInfo", "VERSION", "none"));
		}

		[Fact]
		public void Ini_MissingFileOrKeyGivesTheDefault()
		{
			// Nothing is created for a missing file: lookups give false, zero or an empty string.
			Ini missingFile = new Ini(Path.Combine(mFolder, "missing.ini"));
			Assert.False(missingFile.SectionExist("PRC"));
			Assert.Equal(0, missingFile.CountKeys("PRC"));
			Assert.Equal("", missingFile.GetString("PRC", "CheckForUpdates"));

			// This puts the section in place, so the default below is tested for a missing key
			// inside a section that exists.
			missingFile.PutString("PRC", "Other", "1");
			Assert.False(missingFile.KeyExist("PRC", "CheckForUpdates"));
			Assert.Equal("True", missingFile.GetString("PRC", "CheckForUpdates", "True"));
		}

		[Fact]
		public void AskYesNo_GivesTheButtonTheUserClicked()
		{
			// The "&" in the caption is the WinForms mnemonic marker, which is part of the button
			// text the answerer matches.
			using (DialogAnswerer.MessageDialogs("&No"))
				Assert.Equal(DialogResult.No, MWResponse.AskYesNo("Delete", "Delete this library?", "/tmp/library"));
			using (DialogAnswerer.MessageDialogs("&Yes"))
				Assert.Equal(DialogResult.Yes, MWResponse.AskYesNo("Delete", "Delete this library?", "/tmp/library"));
		}
		[Fact]
		public void Download_LostConnectionAndNoRetry_FailsAndKeepsTheTarget()
		{
			// The response promises 100 bytes but sends 10 and then closes, so the download always
			// ends short.
			HttpConnection connection = new HttpConnection("http://127.0.0.1", Serve("HTTP/1.1 200 OK\r\nContent-Length: 100\r\nConnection: close\r\n\r\n0123456789"), "", "");
			string target = Path.Combine(mFolder, "update.zip");
			File.WriteAllText(target, "installed");

			// "&No" declines the retry question the short download raises. The call must then
			// throw, and the earlier target content must stay untouched.
			using (DialogAnswerer answer = DialogAnswerer.MessageDialogs("&No"))
			{
				Assert.Throws<WebException>(delegate { connection.Download("update.zip", target); });
				Assert.Equal(1, answer.Answered.Count);
			}
			Assert.Equal("installed", File.ReadAllText(target));
		}

		[Fact]
		public void Download_OfUnknownLength_CompletesWithoutRetryQuestionOrNegativePercentage()
		{
			// Chunked encoding sends no Content-Length, so the total is unknown. Chunks of 5 and 6
			// bytes join to "hello world", followed by the zero-length end chunk.
			HttpConnection connection = new HttpConnection("http://127.0.0.1", Serve("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n5\r\nhello\r\n6\r\n world\r\n0\r\n\r\n"), "", "");
			List<int> percentages = new List<int>();
			// Only events carrying a LocalFile report download progress; only their percentages
			// are collected.
			connection.MessageReceived += delegate(object sender, HttpConnectionEventArgs e) { if (e.LocalFile != null) percentages.Add(e.Percentage); };
			string target = Path.Combine(mFolder, "news.rtf");

			using (DialogAnswerer answer = DialogAnswerer.MessageDialogs("&No"))
			{
				connection.Download("news.rtf", target);
				Assert.Empty(answer.Answered);
			}
			Assert.Equal("hello world", File.ReadAllText(target));
			Assert.NotEmpty(percentages);
			Assert.All(percentages, delegate(int percentage) { Assert.True(percentage >= 0, percentage.ToString()); });
		}

		[Fact]
		public void GetFileTimeStamp_WithDetectProxy_AsksTheProxyForTheFile()
		{
			int port = Serve("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\nLast-Modified: Tue, 01 Jan 2019 10:00:00 GMT\r\n\r\n");
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			// DefaultWebProxy is process-wide, so it is pointed at the local server here and
			// restored in the finally block whatever happens.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			try
			{
				// The host name is never resolved. With DetectProxy set, the request goes to the
				// proxy, which is the local server.
				HttpConnection connection = new HttpConnection("http://updates.example/MUpdates", 80, "updateuser", "");
				connection.DetectProxy = true;
				Assert.Equal(new DateTime(2019, 1, 1, 10, 0, 0, DateTimeKind.Utc), connection.GetFileTimeStamp("News_updateInfo.txt").ToUniversalTime());
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxy;
			}
			// A request through a proxy carries the absolute URL in its request line. Its path
			// shows exactly how the connection joined the base path and the file name.
			Assert.Equal(new List<string> { "GET http://updates.example/MUpdates//News_updateInfo.txt HTTP/1.1" }, mRequests);
		}

		[Fact]
		public void UpdateAllInfos_OfAnUpdateOnAGivenConnection_KeepsItsCache()
		{
			// A unique name gives this update its own folder, which the finally block deletes.
			string special = "CyroRenTests_" + Guid.NewGuid().ToString("N");
			// Every request answers 404, so each listed update file appears missing.
			FtpWebUpdate update = new FtpWebUpdate(special, new HttpConnection("http://127.0.0.1", Serve("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"), "", ""));
			update.UpdateFileAdd("News.rtf");
			// UpdatePathComplete uses backslashes. They are swapped for the platform separator so
			// the folder can be found here.
			string folder = update.UpdatePathComplete.Replace('\\', Path.DirectorySeparatorChar);
			try
			{
				update.UpdateAllInfos();
				// The cache file records the missing file as Exists=False.
				Assert.Contains("Exists=False", File.ReadAllText(Path.Combine(folder, "localUpdateInfoCache.ini")));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void GetLocalBinVersion_LeavesTheBinaryUnloaded()
		{
			string bin = Path.Combine(mFolder, "UpdateInstallerv2.exe");
			// Copies the installer from beside the test assembly into the temp folder.
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(CyroRenTests).Assembly.Location), "UpdateInstallerv2.exe"), bin);

			Assert.Equal("0.0.0.0", new FtpWebUpdateFile(bin, mFolder, "").GetLocalBinVersion());
			// No loaded assembly may come from the copied file. Dynamic assemblies have no file
			// location, so they are compared as an empty string.
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				Assert.NotEqual(bin, assembly.IsDynamic ? "" : assembly.Location);
		}

		[Fact]
		public void ReadGZip_OfATruncatedArchive_Fails()
		{
			string source = Path.Combine(mFolder, "revision.txt");
			// 2000 lines of random Guids, about 74 KB, compress poorly. Cutting the archive in
			// half therefore lands inside the compressed data.
			File.WriteAllText(source, TextOf(2000));
			string archive = Path.Combine(mFolder, "revision.txt.gz");
			Assert.True(MZip.WriteGZip(source, archive));
			using (FileStream stream = File.Open(archive, FileMode.Open))
				stream.SetLength(stream.Length / 2);

			Assert.False(MZip.ReadGZip(archive, Path.Combine(mFolder, "read.txt")));
		}

		[Fact]
		public void ExtractZip_OfCorruptEntryData_FailsAndListsNoFile()
		{
			string source = Path.Combine(mFolder, "CalveRen.exe");
			File.WriteAllText(source, TextOf(2000));
			string archive = Path.Combine(mFolder, "CalveRen.zip");
			Assert.True(MZip.WriteZip(source, archive));
			byte[] bytes = File.ReadAllBytes(archive);
			// XOR with 0xFF flips every bit of the middle byte. With poorly compressible content,
			// that byte lies inside the entry data.
			bytes[bytes.Length / 2] ^= 0xFF;
			File.WriteAllBytes(archive, bytes);

			List<string> extracted = new List<string>();
			// Extraction must report failure and list no file, not even a partly written one.
			Assert.False(MZip.ExtractZip(archive, Path.Combine(mFolder, "out"), ref extracted));
			Assert.Empty(extracted);
		}

		[Fact]
		public void CalculateGraphicsPathFromBitmap_LeavesOutANamedTransparentColor()
		{
			// DrawHelper is looked up by name through reflection, taking the overload with a
			// Bitmap and a Color.
			MethodInfo calculate = typeof(HttpConnection).Assembly.GetType("CyroRen.DrawHelper").GetMethod("CalculateGraphicsPathFromBitmap", new Type[] { typeof(Bitmap), typeof(Color) });
			using (Bitmap bitmap = new Bitmap(3, 1))
			{
				bitmap.SetPixel(0, 0, Color.Magenta);
				bitmap.SetPixel(1, 0, Color.Blue);
				bitmap.SetPixel(2, 0, Color.Magenta);
				// Only the middle pixel differs from the transparent color, so the path covers
				// just the 1×1 square at x = 1.
				using (GraphicsPath path = (GraphicsPath)calculate.Invoke(null, new object[] { bitmap, Color.Magenta }))
					Assert.Equal(new RectangleF(1, 0, 1, 1), path.GetBounds());
			}
		}

		/// <summary>
		/// Serves on a free port of 127.0.0.1, answering each request with the given response and closing
		/// the connection; the first line of each request is kept in mRequests.
		/// </summary>
		private int Serve(string response)
		{
			mListener = new TcpListener(IPAddress.Loopback, 0);
			mListener.Start();
			// The thread captures this listener, so a later Serve that replaces mListener does not
			// change what this thread accepts on.
			TcpListener listener = mListener;
			Thread thread = new Thread(delegate()
			{
				try
				{
					// Connections are served one at a time until the listener stops and the accept
					// throws.
					while (true)
					{
						using (TcpClient client = listener.AcceptTcpClient())
						{
							NetworkStream stream = client.GetStream();
							// Reads the request line and skips the headers up to the blank line;
							// any request body is never read.
							StreamReader reader = new StreamReader(stream, Encoding.ASCII);
							lock (mRequests)
								mRequests.Add(reader.ReadLine());
							// ReadLine gives null at end of stream, so a client that closes early
							// also ends the header loop.
							while (!string.IsNullOrEmpty(reader.ReadLine()))
							{
							}
							// Every connection gets the same bytes. Disposing the client after the
							// write closes the connection, which matches the Connection: close
							// header.
							byte[] bytes = Encoding.ASCII.GetBytes(response);
							stream.Write(bytes, 0, bytes.Length);
						}
					}
				}
				catch (Exception)
				{
					// The listener was stopped.
				}
			});
			// A background thread does not keep the test process alive once the tests finish.
			thread.IsBackground = true;
			thread.Start();
			return ((IPEndPoint)mListener.LocalEndpoint).Port;
		}

		/// <summary>Text that compresses little: the given number of lines of a new Guid each.</summary>
		private static string TextOf(int lines)
		{
			StringBuilder text = new StringBuilder();
			// Each line is a 36-character Guid plus a line break.
			for (int i = 0; i < lines; i++)
				text.AppendLine(Guid.NewGuid().ToString());
			return text.ToString();
		}
	}
}
