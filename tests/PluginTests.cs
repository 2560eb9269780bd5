/*
 * Builds tiny plugin assemblies at run time with CSharpCodeProvider and drops them into per-test
 * folders under the runner's plugins directory, then drives the shared PluginManager through
 * loading, activation, options and updates. Compile writes a plugin whose Activate either stores
 * its argument in a static Owner field or throws. PluginFile hands out each target path and
 * records its folder in mFolders, so Dispose can remove it. The update tests also compile a newer
 * build into the FTP root of StubServers. UpdateAsAUser then works the PluginsUpdate window from a
 * timer, while DialogAnswerer answers message boxes by button text.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CalveRen.MainWatchOptions;
using Microsoft.CSharp;
using ZalriNix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Plugins: small plugins compiled here and placed in plugins/ beside the runner copy (Application.StartupPath),
	/// loaded and activated by PluginManager, their options on a watch and in MainOptions, and the update of an
	/// old one by FTP from the stand-in server. Each test uses its own plugin names, since PluginManager is one
	/// instance for the whole run.
	/// </summary>
	[Collection("Stub servers")]
	public class PluginTests : IDisposable
	{
		private StubServers mServers;
		/// <summary>
		/// Dispose removes this folder only when it ends up empty, so plugins that other code
		/// placed here are kept.
		/// </summary>
		private string mPlugins = Path.Combine(Application.StartupPath, "plugins");
		/// <summary>
		/// Eight hex characters of a fresh GUID; xUnit builds a new instance for each test, so
		/// every test gets its own plugin and folder names.
		/// </summary>
		private string mSuffix = Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Folders joined with '|', each followed by one; the trailing separator leaves an empty
		/// piece that RemoveEmptyEntries drops in Dispose.
		/// </summary>
		private string mFolders = "";

		public PluginTests(StubServers servers)
		{
			mServers = servers;
		}

		public void Dispose()
		{
			// Recursive delete takes the compiled dll along with its folder.
			foreach (string folder in mFolders.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
				Directory.Delete(folder, true);
			if (Directory.Exists(mPlugins) && Directory.GetFileSystemEntries(mPlugins).Length == 0)
				Directory.Delete(mPlugins);
		}

		[Fact]
		public void Plugin_IsLoadedActivatedAndItsOptionsPageShowsInMainOptions()
		{
			string name = "Good" + mSuffix;
			// The folder is x plus the suffix while the dll is named Good plus the suffix, so
			// loading does not depend on the folder and file names matching.
			Compile(name, "15.0.0.0", false, PluginFile("x" + mSuffix, name));
			Form owner = new Form();

			PluginManager.Instance.LoadPlugins(owner);
			Plugin plugin = PluginManager.Instance.FindPlugin(name);
			Assert.NotNull(plugin);
			Assert.True(plugin.IsMounted);
			PluginManager.Instance.ActivatePlugins();
			Assert.True(plugin.IsActive);
			// The plugin type exists only in the runtime-built assembly, so its static Owner is
			// read by reflection; being the same form shows that activation passed on the owner
			// given to LoadPlugins.
			Assert.Same(owner, plugin.GetType().GetField("Owner").GetValue(null));

			using (Scratch s = new Scratch())
			{
				WatchItem watch = s.Watch();
				PluginOptions options = watch.GetPluginOptions(plugin.GetOptionsType());
				Assert.NotNull(options);
				// Lookup by options type and lookup by plugin name must return one and the same
				// instance.
				Assert.Same(options, watch.GetPluginOptions(name));

				using (MainOptions form = new MainOptions(watch))
				{
					form.Show();
					TreeView tree = DialogAnswerer.FindControl<TreeView>(form);
					TreeNode page = null;
					// Plugin pages sit under the node keyed PluginNode, each titled with the
					// plugin's Name.
					foreach (TreeNode node in tree.Nodes["PluginNode"].Nodes)
					{
						if (node.Text == name)
							page = node;
					}
					Assert.NotNull(page);
					tree.SelectedNode = page;
					// Selecting the page must show that very options object in the property grid.
					Assert.Same(options, DialogAnswerer.FindControl<PropertyGrid>(form).SelectedObject);
					form.Close();
				}
			}

			// AutoLoad is kept in settings.ini.
			plugin.AutoLoad = false;
			PluginManager.Instance.Save();
			// Save writes to the Plugins.<name> section of settings.ini; CloseNoSave reads it back
			// without writing anything.
			WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
			Assert.Equal("False", settings.GetString("Plugins." + name, "AutoLoad"));
			settings.CloseNoSave();
		}

		[Fact]
		public void Plugin_ThatFailsToActivateAsksForAnUpdateAndStaysInactive()
		{
			string name = "Bad" + mSuffix;
			// failing is true, so the compiled Activate throws InvalidOperationException before
			// base.Activate runs.
			Compile(name, "15.0.0.0", true, PluginFile("x" + mSuffix, name));

			PluginManager.Instance.LoadPlugins(new Form());
			Plugin plugin = PluginManager.Instance.FindPlugin(name);
			// It stays in PluginManager for the rest of the run, where ActivatePlugins must not try it again.
			plugin.AutoLoad = false;
			// The answer declines the offered update; exactly one box, titled Plugin Load Error,
			// must appear.
			using (DialogAnswerer answerer = DialogAnswerer.MessageDialogs("&No"))
			{
				PluginManager.Instance.ActivatePlugin(plugin);
				Assert.Equal(new[] { "Plugin Load Error" }, answerer.Answered);
			}
			Assert.False(plugin.IsActive);
		}

		[Fact]
		public void UpdateAllMajorVersionOld_FetchesTheServedPluginByFtp()
		{
			string name = "Old" + mSuffix + "Plugin";
			string installed = PluginFile(name, name);
			// Installed build has major version 1; the served build in FtpRoot/Updates has major
			// version 15.
			Compile(name, "1.0.0.0", false, installed);
			Compile(name, "15.1.0.0", false, Path.Combine(mServers.FtpRoot, "Updates", name + ".dll"));

			// Yes accepts the Update plugins prompt, and the timer then clicks Update and closes
			// the window.
			using (DialogAnswerer answerer = DialogAnswerer.MessageDialogs("&Yes"))
			using (Timer user = UpdateAsAUser())
			{
				PluginManager.Instance.UpdateAllMajorVersionOld();
				Assert.Equal(new[] { "Update plugins" }, answerer.Answered);
			}

			Assert.Equal("15.1.0.0", FileVersionInfo.GetVersionInfo(installed).FileVersion);
			// The replaced dll is kept beside the new one under Old/<old version>/, and no .Update
			// file remains.
			string old = Path.Combine(Path.GetDirectoryName(installed), "Old", "1.0.0.0", name + ".dll");
			Assert.Equal("1.0.0.0", FileVersionInfo.GetVersionInfo(old).FileVersion);
			Assert.False(File.Exists(installed + ".Update"));
		}

		[Fact]
		public void UpdateAllMajorVersionOld_OffersAPluginOfASingleDigitMajorVersion()
		{
			string name = "Nine" + mSuffix + "Plugin";
			// Compared as text, "9" would sort after "15"; the test requires that this plugin is
			// still offered for update.
			Compile(name, "9.0.0.0", false, PluginFile(name, name));

			using (DialogAnswerer answerer = DialogAnswerer.MessageDialogs("&No"))
			{
				PluginManager.Instance.UpdateAllMajorVersionOld();
				Assert.Equal(new[] { "Update plugins" }, answerer.Answered);
			}
		}

		[Fact]
		public void PluginsUpdate_OfAPluginTheServerLacksTellsTheErrorAndLeavesItInstalledNeedingUpdate()
		{
			string name = "Lost" + mSuffix + "Plugin";
			string installed = PluginFile(name, name);
			Compile(name, "1.0.0.0", false, installed);
			// Maps each plugin name to its installed version, which is the input PluginsUpdate
			// lists.
			System.Collections.Generic.SortedList<string, string> plugins = new System.Collections.Generic.SortedList<string, string>();
			plugins.Add(name, "1.0.0.0");

			using (PluginsUpdate form = new PluginsUpdate(plugins))
			{
				using (DialogAnswerer answerer = DialogAnswerer.MessageDialogs("OK"))
				using (Timer user = UpdateAsAUser())
				{
					form.ShowDialog();
					Assert.NotEmpty(answerer.Answered);
					// Nothing for this name is served over FTP, so every message shown must be
					// titled Error.
					Assert.All(answerer.Answered, delegate(string title) { Assert.Equal("Error", title); });
				}
				// Column 3 of the row holds the status; Close stays disabled, which leaves
				// UpdateAsAUser to close the window with its close box.
				Assert.Equal("Needs update", DialogAnswerer.FindControl<ListView>(form).Items[0].SubItems[3].Text);
				Assert.False(DialogAnswerer.FindButton(form, "Close").Enabled);
			}
			Assert.Equal("1.0.0.0", FileVersionInfo.GetVersionInfo(installed).FileVersion);
		}

		[Fact]
		public void PluginsUpdate_TakesNoSecondClickOnUpdateWhileAnUpdateRuns()
		{
			string name = "Twice" + mSuffix + "Plugin";
			Compile(name, "1.0.0.0", false, PluginFile(name, name));
			Compile(name, "15.1.0.0", false, Path.Combine(mServers.FtpRoot, "Updates", name + ".dll"));
			System.Collections.Generic.SortedList<string, string> plugins = new System.Collections.Generic.SortedList<string, string>();
			plugins.Add(name, "1.0.0.0");

			// Each Initializing... status marks the start of one update session; exactly one may
			// start.
			int sessions = 0;
			using (PluginsUpdate form = new PluginsUpdate(plugins))
			{
				// Controls.Find searches child controls recursively; indexing [0] throws if the
				// label is absent.
				Label status = (Label)form.Controls.Find("FtpLabel", true)[0];
				status.TextChanged += delegate
				{
					if (status.Text == "Initializing...")
						sessions++;
					// The user clicks Update again while the first click's update runs.
					if (status.Text == "Connected and updating..." && sessions == 1)
						DialogAnswerer.FindButton(form, "Update").PerformClick();
				};
				using (Timer user = UpdateAsAUser())
					form.ShowDialog();
			}
			Assert.Equal(1, sessions);
		}

		/// <summary>
		/// A user in the plugin update window: clicks Update once, then closes the window (with Close
		/// when it is enabled, else with the window's close box).
		/// </summary>
		private static Timer UpdateAsAUser()
		{
			bool clicked = false;
			bool updated = false;
			// A WinForms timer ticks on the UI thread, so it keeps firing while ShowDialog runs
			// its modal loop.
			Timer timer = new Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				PluginsUpdate form = DialogAnswerer.FindOpenForm<PluginsUpdate>();
				// Ticks do nothing until the update window opens, and nothing while a
				// WELRINORResponse form is open, leaving that box to DialogAnswerer.
				if (form == null || DialogAnswerer.FindOpenForm<CyroRen.Forms.WELRINORResponse>() != null)
					return;
				if (!clicked)
				{
					clicked = true;
					DialogAnswerer.FindButton(form, "Update").PerformClick();
					updated = true;
				}
				else if (updated)
				{
					Button close = DialogAnswerer.FindButton(form, "Close");
					// A failed update leaves Close disabled, so the form is closed directly
					// instead.
					if (close.Enabled)
						close.PerformClick();
					else
						form.Close();
				}
			};
			timer.Start();
			return timer;
		}

		/// <summary>
		/// plugins/folder/name.dll beside the runner; the folder is removed after the test.
		/// </summary>
		private string PluginFile(string folder, string name)
		{
			string path = Path.Combine(mPlugins, folder);
			Directory.CreateDirectory(path);
			// Recorded before the path is returned, so the folder is cleaned up even if compiling
			// into it fails.
			mFolders += path + "|";
			return Path.Combine(path, name + ".dll");
		}

		/// <summary>
		/// Compiles plugin name (type name.Plugin, options type name.Options) with the given assembly and
		/// file version; a failing plugin throws from Activate.
		/// </summary>
		private static void Compile(string name, string version, bool failing, string output)
		{
			// One source string holds both types, a plugin whose Name is the given name and its
			// options class, with AssemblyVersion and AssemblyFileVersion both set to the given
			// version.
			string source =
				"using System;\n" +
				"using ZalriNix;\n" +
				"[assembly: System.Reflection.AssemblyVersion(\"" + version + "\")]\n" +
				"[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")]\n" +
				"namespace " + name + " {\n" +
				"  public class Plugin : ZalriNix.Plugin {\n" +
				"    public static object Owner;\n" +
				"    public override string Name { get { return \"" + name + "\"; } }\n" +
				"    public override bool Activate(object obj) {\n" +
				(failing ? "      throw new InvalidOperationException(\"incompatible\");\n" : "") +
				"      Owner = obj;\n" +
				"      return base.Activate(obj);\n" +
				"    }\n" +
				"    public override PluginOptions CreateOptions(CoreInheritedOptions fallback, CoreInheritedOptions owner) {\n" +
				"      return new Options(null, owner);\n" +
				"    }\n" +
				"    public override Type GetOptionsType() { return typeof(Options); }\n" +
				"  }\n" +
				"  public class Options : PluginOptions {\n" +
				"    public Options(PluginOptions fallback, CoreInheritedOptions owner) : base(fallback, owner) { }\n" +
				"  }\n" +
				"}\n";

			CompilerParameters parameters = new CompilerParameters();
			parameters.OutputAssembly = output;
			parameters.ReferencedAssemblies.Add("System.dll");
			// References the assembly that defines Plugin by its CodeBase, turned from a URI into
			// a local path.
			parameters.ReferencedAssemblies.Add(new Uri(typeof(Plugin).Assembly.CodeBase).LocalPath);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
			// Warnings pass; any real compile error fails the test with the error's text.
			foreach (CompilerError error in results.Errors)
				Assert.True(error.IsWarning, error.ToString());
		}
	}
}
