/*
 * Checks sending a watch's properties to support, and making templates, against a watch in a
 * Scratch library and the SMTP server of StubServers, which keeps each received message as an .eml
 * file in MailDir. Every send uses a subject made unique with a GUID, so ReceivedMessage finds its
 * own message among earlier ones. Created zip folders and templates go into mCreated for Dispose.
 * SetErrorReturnEmail writes PRC/ErrorReturnEmail in settings.ini, and Dispose resets it to empty,
 * so later tests start without a return address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using ZalriNix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Send properties to support (Utilities.SaveObjectInfoToFile + CreateMessageWithAttachment to the SMTP
	/// stand-in) and Utilities.CreateTemplate, on a watch in a scratch library.
	/// </summary>
	[Collection("Stub servers")]
	public class SupportTests : IDisposable
	{
		private StubServers mServers;
		/// <summary>
		/// A Scratch library for each test instance, disposed last in Dispose.
		/// </summary>
		private Scratch s = new Scratch();
		private List<string> mCreated = new List<string>();

		public SupportTests(StubServers servers)
		{
			mServers = servers;
		}

		public void Dispose()
		{
			SetErrorReturnEmail("");
			foreach (string path in mCreated)
			{
				if (File.Exists(path))
					File.Delete(path);
				else if (Directory.Exists(path))
					Directory.Delete(path, true);
			}
			s.Dispose();
		}

		[Fact]
		public void SendProperties_ArrivesWithTheZipAttachedFromErrorReturnEmail()
		{
			WatchItem watch = s.Watch();
			SetErrorReturnEmail("user@client.example");
			string subject = "Properties " + Guid.NewGuid().ToString("N");

			string zip = Utilities.SaveObjectInfoToFile(watch);
			// The whole folder holding the zip is recorded, not just the zip.
			mCreated.Add(Path.GetDirectoryName(zip));
			List<string> entries = ZipEntries(zip);
			Assert.Contains("Library.Info", entries);
			// The watch's info sits in a subfolder; zip entry names use '/' whatever the platform.
			Assert.Contains(entries, delegate(string entry) { return entry.EndsWith("/Watch.Info"); });

			Assert.True(Utilities.CreateMessageWithAttachment(subject, zip, watch));

			string message = ReceivedMessage(subject);
			// With an address in ErrorReturnEmail, the sender is that address rather than the
			// support address.
			Assert.Matches(new Regex("^From: .*user@client\\.example", RegexOptions.Multiline), message);
			Assert.Matches(new Regex("^To: .*support@helpdesk\\.example", RegexOptions.Multiline), message);
			Assert.Equal(File.ReadAllBytes(zip), Attachment(message, "FileHamsterData.zip"));
		}

		[Fact]
		public void SendProperties_WithAnErrorReturnEmailWithoutAtKeepsTheSupportSender()
		{
			WatchItem watch = s.Watch();
			// The value has no '@', so it is not used as the sender.
			SetErrorReturnEmail("not an address");
			string subject = "Properties " + Guid.NewGuid().ToString("N");

			string zip = Utilities.SaveObjectInfoToFile(watch);
			mCreated.Add(Path.GetDirectoryName(zip));
			Assert.True(Utilities.CreateMessageWithAttachment(subject, zip, watch));

			Assert.Matches(new Regex("^From: .*support@helpdesk\\.example", RegexOptions.Multiline), ReceivedMessage(subject));
		}

		[Fact]
		public void CreateTemplate_CopiesTheWatchInfoIntoTheTemplatesFolder()
		{
			WatchItem watch = s.Watch();
			string name = "Template " + Guid.NewGuid().ToString("N").Substring(0, 8);
			string template = Path.Combine(Utilities.GetTemplateFolder(), name + ".info");
			mCreated.Add(template);

			// Only a watch makes a template.
			Utilities.CreateTemplate(s.Library, name);
			Assert.False(File.Exists(template));

			Utilities.CreateTemplate(watch, name);
			Assert.True(File.Exists(template), template);
			Assert.Equal(File.ReadAllText(Path.Combine(watch.GetLocationWithinLibrary(), "Watch.Info")), File.ReadAllText(template));
		}

		private static void SetErrorReturnEmail(string address)
		{
			WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
			settings.PutString("PRC", "ErrorReturnEmail", address);
			LibraryManager.ClosePreferenceFile(settings);
		}

		/// <summary>
		/// The raw message with the given subject that the SMTP stand-in kept (waits a little for it).
		/// </summary>
		private string ReceivedMessage(string subject)
		{
			string found = null;
			// WaitFor keeps calling the delegate, which rescans every .eml file; the subject is
			// hex after a fixed word, so it holds no regex metacharacters, and \r? accepts CRLF
			// line ends.
			Assert.True(Scratch.WaitFor(delegate
			{
				foreach (string file in Directory.GetFiles(mServers.MailDir, "*.eml"))
				{
					string text = File.ReadAllText(file);
					if (Regex.IsMatch(text, "^Subject: " + subject + "\r?$", RegexOptions.Multiline))
						found = text;
				}
				return found != null;
			}), "no message with subject " + subject);
			return found;
		}

		/// <summary>
		/// The decoded content of the base64 MIME part whose headers name the file.
		/// </summary>
		private static byte[] Attachment(string message, string filename)
		{
			// With CRLF turned into LF, one blank-line search finds the end of the part headers.
			string text = message.Replace("\r\n", "\n");
			int named = text.IndexOf("name=" + filename);
			if (named < 0)
				named = text.IndexOf("name=\"" + filename + "\"");
			Assert.True(named >= 0, "no part named " + filename);
			// The body runs from the first blank line after the name to the next line starting
			// with the boundary dashes; for example a body of "QUJD\nREVG" becomes "QUJDREVG"
			// before base64 decoding.
			int body = text.IndexOf("\n\n", named) + 2;
			int end = text.IndexOf("\n--", body);
			return Convert.FromBase64String(text.Substring(body, end - body).Replace("\n", ""));
		}

		private static List<string> ZipEntries(string zip)
		{
			List<string> entries = new List<string>();
			// ZipFile enumerates its entries, and using disposes the archive.
			using (ZipFile file = new ZipFile(zip))
			{
				foreach (ZipEntry entry in file)
					entries.Add(entry.Name);
			}
			return entries;
		}
	}
}
