using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Test classes run one after another: message dialogs are found through Application.OpenForms by any
// test's DialogAnswerer, and the program's preference files and the stand-in servers' ports are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The stand-in servers of stubs/servers/start.sh (update server over HTTP, FTP server, SMTP sink),
	/// started once for the tests of the "Stub servers" collection in a scratch folder and stopped after.
	/// They listen on the fixed ports the code uses, so only one set runs at a time.
	/// </summary>
	public class StubServers : IDisposable
	{
		private string mFolder;

		public StubServers()
		{
			mFolder = Path.Combine(Path.GetTempPath(), "StubServers_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(mFolder);
			try
			{
				Run("start");
			}
			catch
			{
				Directory.Delete(mFolder, true);
				throw;
			}
		}

		/// <summary>Folder the update server serves as http://updates.example/.</summary>
		public string UpdateRoot
		{
			get { return Path.Combine(mFolder, "update"); }
		}

		/// <summary>Home folder of the FTP user; the code fetches from its Updates/ subfolder.</summary>
		public string FtpRoot
		{
			get { return Path.Combine(mFolder, "ftp"); }
		}

		/// <summary>Folder where the SMTP sink keeps each message as a .eml file.</summary>
		public string MailDir
		{
			get { return Path.Combine(mFolder, "mail"); }
		}

		public void Dispose()
		{
			Run("stop");
			Directory.Delete(mFolder, true);
		}

		private void Run(string mode)
		{
			string script = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StubServers).Assembly.CodeBase).LocalPath), "..", "stubs", "servers", "start.sh");
			ProcessStartInfo info = new ProcessStartInfo("/bin/bash", "\"" + script + "\" " + mode);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["STUB_SERVERS_DIR"] = mFolder;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException("start.sh " + mode + " failed: " + output);
			}
		}
	}

	[CollectionDefinition("Stub servers")]
	public class StubServersCollection : ICollectionFixture<StubServers>
	{
	}

	/// <summary>
	/// Answers message dialogs as a user would: while it lives, a timer on the calling thread finds each
	/// visible form that the filter accepts and clicks its button with the given text (a form without
	/// such a button is closed, so a test fails instead of waiting). The titles of the forms answered
	/// are kept in Answered.
	/// </summary>
	public sealed class DialogAnswerer : IDisposable
	{
		private System.Windows.Forms.Timer mTimer;
		private Predicate<Form> mFilter;
		private string mButtonText;
		public List<string> Answered = new List<string>();

		public DialogAnswerer(Predicate<Form> filter, string buttonText)
		{
			mFilter = filter;
			mButtonText = buttonText;
			mTimer = new System.Windows.Forms.Timer();
			mTimer.Interval = 200;
			mTimer.Tick += new EventHandler(mTimer_Tick);
			mTimer.Start();
		}

		/// <summary>Answers the message dialogs of CyroRen (MWResponse) with the given button.</summary>
		public static DialogAnswerer MessageDialogs(string buttonText)
		{
			return new DialogAnswerer(delegate(Form form) { return form is CyroRen.Forms.WELRINORResponse; }, buttonText);
		}

		private void mTimer_Tick(object sender, EventArgs e)
		{
			List<Form> forms = new List<Form>();
			foreach (Form form in Application.OpenForms)
				forms.Add(form);
			foreach (Form form in forms)
			{
				if (!form.Visible || !mFilter(form))
					continue;
				Answered.Add(form.Text);
				Button button = FindButton(form, mButtonText);
				if (button != null)
					button.PerformClick();
				else
					form.Close();
			}
		}

		public void Dispose()
		{
			mTimer.Dispose();
		}

		/// <summary>Lets queued window messages and timers run for the given time (a modeless form's life).</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static Button FindButton(Control parent, string text)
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

		public static T FindControl<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				T found = control as T;
				if (found == null)
					found = FindControl<T>(control);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>The first visible open form of type T, or null.</summary>
		public static T FindOpenForm<T>() where T : Form
		{
			foreach (Form form in Application.OpenForms)
			{
				T found = form as T;
				if (found != null && found.Visible)
					return found;
			}
			return null;
		}
	}
}
