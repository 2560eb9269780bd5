/*
 * Tests that drive the program's main window through its controls, as a user would. Each test gets
 * a fresh MainWindowScratch, which sets up the following. The three preference files are saved and
 * reset, and the update check is turned off. A library watching the scratch folder "w" is saved,
 * and then the window is shown. Tests wait for the window's file-watch reactions with
 * Scratch.WaitFor. Modal dialogs are answered by Answer<T> timers, which tick inside the dialog's
 * own message loop. Dispose stops the watches, closes the forms the test opened, deletes the
 * folder and restores the preference files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalveRen;
using CalveRen.Forms;
using ZalriNix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The program as it starts: the main window (CalveRen.CalveRen) with its panel WatchFullListForm,
	/// the tree and the revision list (MainWatchItemListView), driven through its controls as a user would.
	/// </summary>
	public class MainWindowTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance of the test class for each test method, so every test gets
		/// its own scratch folder and window, and Dispose tears them down after each.
		/// </summary>
		private MainWindowScratch s = new MainWindowScratch();

		public void Dispose()
		{
			s.Dispose();
		}

		[Fact]
		public void LiveChange_InTheSelectedWatch_ShowsANewRowInTheRevisionList()
		{
			s.SelectWatch();
			// The first write must yield exactly one row. The second is then awaited as the row
			// whose revision file holds "second", with two rows in total.
			s.WriteAndWaitForRows("first", 1);

			ListViewItem row = s.WriteAndWaitForRows("second", 2);
			// A row's Tag is its Revision, so the newest row's backup file must hold the newest
			// text.
			Assert.Equal("second", File.ReadAllText(((Revision)row.Tag).RevisionFilename.FullFilename));
		}

		[Fact]
		public void RevisionUpdate_OfAListedRevisionWhoseFileIsGone_ShowsNoSize()
		{
			s.SelectWatch();
			ListViewItem row = s.WriteAndWaitForRows("first", 1);
			// The engine's own object of the listed revision, as its update event hands it on.
			Revision revision = ((Revision)row.Tag).GetDocument().GetRevisions()[0];
			// Removing the backup file of a listed revision is the case under test: when
			// AddRevision updates that row, its size column (sub-item 3) shows "N/A".
			File.Delete(revision.RevisionFilename.FullFilename);

			((global::CalveRen.MainWatchForm.MainWatchItemListView)s.List.FindForm()).AddRevision(revision);

			Assert.Equal("N/A", row.SubItems[3].Text);
		}

		[Fact]
		public void Restore_WithTwoRowsSelected_RestoresNothingAndSaysSo()
		{
			s.SelectWatch();
			s.WriteAndWaitForRows("first", 1);
			s.WriteAndWaitForRows("second", 2);
			ListViewItem newest = s.WriteAndWaitForRows("third", 3);
			// Selects the two older rows and leaves the newest unselected, so two revisions are
			// selected when Restore is clicked.
			foreach (ListViewItem row in s.List.Items)
				row.Selected = row != newest;

			List<string> messages = new List<string>();
			// Every message dialog shown during the click has its texts recorded and is accepted,
			// so the modal call returns.
			using (MainWindowScratch.Answer<CyroRen.Forms.WELRINORResponse>(delegate(CyroRen.Forms.WELRINORResponse dialog)
			{
				messages.Add(MainWindowScratch.Texts(dialog));
				((Button)dialog.AcceptButton).PerformClick();
			}))
				s.ClickListMenu("Restore");

			// Exactly one message, and the watched file still holds "third", so nothing was
			// restored.
			Assert.Single(messages);
			Assert.Contains("can only restore one revision", messages[0]);
			Assert.Equal("third", File.ReadAllText(s.WatchedFile));
		}

		[Fact]
		public void NewLibrary_ThroughNewLibraryForm_IsInTheTreeAndInLibrariesInfo()
		{
			// The scratch folder's GUID in the name keeps this library's tree node distinct from
			// any other.
			string name = "New " + Path.GetFileName(s.Root);
			string location = Path.Combine(s.Root, "new");

			// The form is filled through its named text boxes and accepted while the menu click's
			// ShowDialog is still open.
			using (MainWindowScratch.Answer<NewLibraryForm>(delegate(NewLibraryForm form)
			{
				form.Controls.Find("NewNameTextBox", true)[0].Text = name;
				form.Controls.Find("NewBackupDirectoryTextBox", true)[0].Text = location;
				form.Controls.Find("NewDescriptionTextBox", true)[0].Text = "made by a user";
				((Button)form.AcceptButton).PerformClick();
			}))
				s.ClickMainMenu("New Library...");

			// The tree node may appear after the click returns, so it is awaited rather than
			// checked at once.
			Assert.True(Scratch.WaitFor(delegate { return s.FindLibraryNode(name) != null; }), "no tree node " + name);
			Assert.Equal(location, ((Library)s.FindLibraryNode(name).Tag).Location);
			Assert.True(File.Exists(Path.Combine(location, "Library.Info")));
			// Reads Libraries.Info afresh and expects a key named by the new location in its
			// "Libraries" section.
			WELRINOR_Ini libraries = new WELRINOR_Ini(LibraryManager.BuildDefaultPreferenceFilename("Libraries.Info"));
			Assert.True(libraries.KeyExist("Libraries", location));
		}

		[Fact]
		public void NewLibraryForm_OkOnTheGivenTexts_GivesThemBack()
		{
			string location = Path.Combine(s.Root, "new");
			// The form is shown directly, and accepting it unchanged must give back the three
			// texts passed to its constructor.
			NewLibraryForm form = new NewLibraryForm("Default backpak name", location, "Default description");
			using (MainWindowScratch.Answer<NewLibraryForm>(delegate(NewLibraryForm shown) { ((Button)shown.AcceptButton).PerformClick(); }))
				Assert.Equal(DialogResult.OK, form.ShowDialog());

			Assert.Equal("Default backpak name", form.LibraryName);
			Assert.Equal(location, form.LibraryLocation);
			Assert.Equal("Default description", form.LibraryDescription);
		}

		[Fact]
		public void NewWatch_OnAWatchedPathIsRefused_AndCancelOverKeptBackupsLeavesNoWatchInfo()
		{
			s.SelectWatch();
			File.WriteAllText(s.WatchedFile, "kept");
			Assert.True(Scratch.WaitFor(delegate { return s.List.Items.Count > 0; }), "no revision");
			string revision = ((Revision)s.List.Items[0].Tag).RevisionFilename.FullFilename;
			WatchItem watch = (WatchItem)s.Tree.SelectedNode.Tag;
			Library library = watch.GetLibrary();
			string info = WatchItem.GenerateWatchInfoFilename(watch.GetLocationWithinLibrary());
			// The watch info file's text is kept so the refused NewWatch can be shown to leave it
			// untouched.
			string infoBefore = File.ReadAllText(info);
			List<string> messages = new List<string>();
			int newWatchForms = 0;
			// The two answerers are nested so both stay active across both NewWatch calls.
			// NewWatchForm is counted and cancelled, and message dialogs are recorded and
			// accepted.
			using (MainWindowScratch.Answer<NewWatchForm>(delegate(NewWatchForm form)
			{
				newWatchForms++;
				((Button)form.CancelButton).PerformClick();
			}))
			{
				using (MainWindowScratch.Answer<CyroRen.Forms.WELRINORResponse>(delegate(CyroRen.Forms.WELRINORResponse dialog)
				{
					messages.Add(MainWindowScratch.Texts(dialog));
					((Button)dialog.AcceptButton).PerformClick();
				}))
					s.NewWatch(library, watch.FullFilename);

				// A path already watched gets one refusal message and no NewWatchForm, and the
				// info file and the single watch are unchanged.
				Assert.Contains("Watch already added within the system", Assert.Single(messages));
				Assert.Equal(0, newWatchForms);
				Assert.Equal(infoBefore, File.ReadAllText(info));
				Assert.Single(library.GetWatchItems());

				// Removed with its backups kept, then watched again and cancelled: the backups stay, the watch does not.
				using (Scratch.Answer("&No", new List<string>()))
					Assert.True(ZalriNix.Utilities.DeleteObject(watch));
				// After the delete the path is no longer watched, so this call opens the form,
				// which is cancelled; that makes newWatchForms 1.
				s.NewWatch(library, watch.FullFilename);
			}
			Assert.Equal(1, newWatchForms);
			Assert.False(File.Exists(info));
			Assert.Equal("kept", File.ReadAllText(revision));
			// Loading the library afresh from disk shows that the cancelled watch was not saved.
			Assert.Empty(Library.Load(new LibraryManager(), library.Location).GetWatchItems());
		}

		[Fact]
		public void NewWatchForm_AskMeAsIGoSetInTheGrid_ChecksItsButton()
		{
			string folder = Path.Combine(s.Root, "w2");
			Directory.CreateDirectory(folder);
			bool asked = false;
			using (MainWindowScratch.Answer<NewWatchForm>(delegate(NewWatchForm form)
			{
				((Button)form.Controls.Find("WatchAdvancedButton", true)[0]).PerformClick();
				PropertyGrid grid = (PropertyGrid)form.Controls.Find("WatchPropertyGrid", true)[0];
				GridItem root = grid.SelectedGridItem;
				// Climbs from the selected item to the grid's root so FindGridItem searches every
				// category.
				while (root.Parent != null)
					root = root.Parent;
				GridItem item = FindGridItem(root, "AskMeAsIGoPrompt");
				grid.SelectedGridItem = item;
				// What the grid does when the user picks True in the row.
				item.GetType().GetMethod("SetValue").Invoke(item, new object[] { true, null });
				// The radio button is read right after the grid change, while the form is still
				// open.
				asked = ((RadioButton)form.Controls.Find("WatchLearningRadioButton", true)[0]).Checked;
				((Button)form.CancelButton).PerformClick();
			}))
				s.NewWatch((Library)s.FindLibraryNode("Library " + Path.GetFileName(s.Root)).Tag, folder);

			Assert.True(asked, "Ask me as I go is not checked");
		}

		/// <summary>
		/// Depth-first search by label: it returns the first matching child, or that child's first
		/// matching descendant, and null when nothing under parent matches.
		/// </summary>
		private static GridItem FindGridItem(GridItem parent, string label)
		{
			foreach (GridItem child in parent.GridItems)
			{
				GridItem found = child.Label == label ? child : FindGridItem(child, label);
				if (found != null)
					return found;
			}
			return null;
		}

		[Fact]
		public void WatchThisFileType_ReloadsTheWatchAndTheSelectedDocumentStaysSelected()
		{
			s.SelectWatch();
			TreeNode watchNode = s.Tree.SelectedNode;
			// b.txt is written before a.txt, and both must appear as child nodes of the watch
			// before a.txt is selected.
			File.WriteAllText(Path.Combine(Path.GetDirectoryName(s.WatchedFile), "b.txt"), "b");
			File.WriteAllText(s.WatchedFile, "a");
			Assert.True(Scratch.WaitFor(delegate { return watchNode.Nodes.Count == 2; }), "no nodes for a.txt and b.txt");
			TreeNode node = watchNode.Nodes.Cast<TreeNode>().First(n => n.Text == "a.txt");
			s.Tree.SelectedNode = node;
			Document before = (Document)node.Tag;
			Assert.True(Scratch.WaitFor(delegate { return s.List.Items.Cast<ListViewItem>().Any(row => row.Tag is Revision); }), "no revision of a.txt");

			ZalriNix.Utilities.WatchThisFileType(before);

			// The reload makes new objects; the tree is filled again and the new a.txt is selected.
			Assert.True(Scratch.WaitFor(delegate { return s.Tree.SelectedNode != null && s.Tree.SelectedNode.Tag != before; }), "nothing selected again");
			// The selected Tag is a different object from before but must be Equal to it, meaning
			// the same document was reselected after the reload.
			Assert.True(before.Equals(s.Tree.SelectedNode.Tag), "selected: " + s.Tree.SelectedNode.Text);
			// Exactly one revision row is listed, and its backup holds "a".
			Assert.Equal("a", File.ReadAllText(((Revision)s.List.Items.Cast<ListViewItem>().Single(row => row.Tag is Revision).Tag).RevisionFilename.FullFilename));
		}

		[Fact]
		public void TreeFill_WithNoRootFolder_AddsANodePerPathPart()
		{
			// The type is looked up by name in the main window's assembly and called through
			// reflection, so the test depends on its name and on the method spelling
			// "IntializeFileTree".
			Type type = typeof(global::CalveRen.CalveRen).Assembly.GetType("CalveRen.Utilities.Utils_TreeViewAddNodes");
			TreeNode root = new TreeNode();

			// The arguments are the root node, one relative path "w/a.txt" and two nulls, so there
			// is no root folder. The expected tree is node "w" holding node "a.txt".
			type.GetMethod("IntializeFileTree").Invoke(Activator.CreateInstance(type), new object[] { root, new List<string> { Path.Combine("w", "a.txt") }, null, null });

			Assert.Equal("w", Assert.Single(root.Nodes.Cast<TreeNode>()).Text);
			Assert.Equal("a.txt", Assert.Single(root.Nodes[0].Nodes.Cast<TreeNode>()).Text);
		}

		[Fact]
		public void Rename_UnderTheSelectedWatch_ListsEachRevisionOnceUnderTheNewName()
		{
			s.SelectWatch();
			s.WriteAndWaitForRows("first", 1);
			s.WriteAndWaitForRows("second", 2);

			// mv renames in place (the watcher reports Renamed); File.Move links and unlinks here.
			Process.Start("mv", s.WatchedFile + " " + Path.Combine(Path.GetDirectoryName(s.WatchedFile), "a2.txt")).WaitForExit();

			// Waits until the list has exactly one group, headed by the new name; on timeout the
			// message shows each group's header and item count.
			Assert.True(Scratch.WaitFor(delegate { return s.List.Groups.Count == 1 && s.List.Groups[0].Header == "a2.txt"; }), "groups: " + string.Join(",", s.List.Groups.Cast<ListViewGroup>().Select(g => g.Header + g.Items.Count)));
			// A further second passes before counting, so any late duplicate rows would already be
			// in the list.
			Stopwatch pause = Stopwatch.StartNew();
			Scratch.WaitFor(delegate { return pause.ElapsedMilliseconds > 1000; });
			// Sorted texts make the check independent of row order: exactly one row for "first"
			// and one for "second".
			Assert.Equal(new[] { "first", "second" }, s.List.Items.Cast<ListViewItem>().Select(row => File.ReadAllText(((Revision)row.Tag).RevisionFilename.FullFilename)).OrderBy(text => text));
		}
	}

	/// <summary>
	/// A scratch folder under /tmp with a library "lib" watching the folder "w", and the main window
	/// started on it with the update check off; the preference files are put back as they were after.
	/// </summary>
	internal sealed class MainWindowScratch : IDisposable
	{
		/// <summary>
		/// The GUID gives each test its own folder under the temp path.
		/// </summary>
		public string Root = Path.Combine(Path.GetTempPath(), "MainWindowTests_" + Guid.NewGuid().ToString("N"));
		public string WatchedFile;
		public global::CalveRen.CalveRen Main;
		public TreeView Tree;
		public ListView List;
		private Dictionary<string, string> mPreferences = new Dictionary<string, string>();
		private List<Form> mFormsBefore;

		public MainWindowScratch()
		{
			// The prefix check keeps the recursive Directory.Delete in Dispose under /tmp.
			Assert.StartsWith("/tmp/", Root);
			string watched = Path.Combine(Root, "w");
			Directory.CreateDirectory(watched);
			WatchedFile = Path.Combine(watched, "a.txt");

			// Each file's text is saved, or null when it does not exist, for Dispose to restore.
			// Libraries.Info and offlineFiles.ini are deleted, so the window starts with only this
			// library, while settings.ini is kept and edited.
			foreach (string name in new[] { "settings.ini", "Libraries.Info", "offlineFiles.ini" })
			{
				string file = LibraryManager.BuildDefaultPreferenceFilename(name);
				mPreferences[file] = File.Exists(file) ? File.ReadAllText(file) : null;
				if (name != "settings.ini")
					File.Delete(file);
			}
			WELRINOR_Ini settings = LibraryManager.OpenPreferenceFile("settings.ini");
			settings.PutString("PRC", "CheckForUpdates", "False");
			LibraryManager.ClosePreferenceFile(settings);

			// The library and its watch are made and saved the way the engine keeps them, then the
			// main window loads them from Libraries.Info.
			LibraryManager manager = new LibraryManager();
			// The watch's file watch and the manager are shut down before the main window loads
			// the same library from Libraries.Info.
			manager.NewLibrary("Library " + Path.GetFileName(Root), Path.Combine(Root, "lib"), "").AddWatchItem(watched, "w").ShutdownSystemFileWatch();
			manager.Shutdown();

			// Forms open before the window are recorded so Dispose closes only those the test
			// opened.
			mFormsBefore = Application.OpenForms.Cast<Form>().ToList();
			Main = new global::CalveRen.CalveRen();
			Main.Show();
			Tree = (TreeView)Main.Controls.Find("mTreeView", true)[0];
			List = (ListView)Main.Controls.Find("MainWatchListView", true)[0];
		}

		/// <summary>Selects the watch's node in the tree, as a click on it does.</summary>
		public void SelectWatch()
		{
			// The watch is the library node's first child; the type check fails early if the tree
			// holds something else there.
			Tree.SelectedNode = FindLibraryNode("Library " + Path.GetFileName(Root)).Nodes[0];
			Assert.IsType<WatchItem>(Tree.SelectedNode.Tag);
		}

		public TreeNode FindLibraryNode(string name)
		{
			foreach (TreeNode node in Tree.Nodes)
				if (node.Text == name)
					return node;
			return null;
		}

		/// <summary>Writes the watched file and waits for the list to show the row of its new revision, the count-th row.</summary>
		public ListViewItem WriteAndWaitForRows(string text, int count)
		{
			File.WriteAllText(WatchedFile, text);
			ListViewItem found = null;
			Scratch.WaitFor(delegate
			{
				found = List.Items.Cast<ListViewItem>().FirstOrDefault(row => File.ReadAllText(((Revision)row.Tag).RevisionFilename.FullFilename) == text);
				return found != null;
			});
			// On timeout found stays null, and the message lists each row's backup text next to
			// the wanted count.
			string[] rows = List.Items.Cast<ListViewItem>().Select(row => File.ReadAllText(((Revision)row.Tag).RevisionFilename.FullFilename)).ToArray();
			Assert.True(found != null && rows.Length == count, "rows: " + string.Join(", ", rows) + "; wanted " + count + " with " + text);
			return found;
		}

		/// <summary>The main window's NewWatch, as File > New Folder Watch... calls it once the folder is chosen.</summary>
		public void NewWatch(Library library, string fullFilename)
		{
			// NewWatch is a non-public instance method invoked by reflection, which skips the
			// folder picker.
			typeof(global::CalveRen.CalveRen).GetMethod("NewWatch", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Main, new object[] { library, fullFilename });
		}

		public void ClickMainMenu(string text)
		{
			// Only the drop-down items directly under each top-level menu are searched, and every
			// item with a matching text is clicked.
			foreach (ToolStripMenuItem menu in Main.MainMenuStrip.Items)
				foreach (ToolStripItem item in menu.DropDownItems)
					if (item.Text == text)
						item.PerformClick();
		}

		/// <summary>Opens the revision list's context menu and clicks the entry.</summary>
		public void ClickListMenu(string text)
		{
			ContextMenuStrip menu = List.ContextMenuStrip;
			menu.Show(List, 10, 10);
			foreach (ToolStripItem item in menu.Items)
				if (item.Text == text)
				{
					// A disabled entry fails the test. The menu is closed before the click, so it
					// is not left open while the click runs.
					Assert.True(item.Enabled, text + " is disabled");
					menu.Close();
					item.PerformClick();
				}
		}

		/// <summary>
		/// While the returned timer lives, each visible open form of type T is answered once, as a user would.
		/// </summary>
		public static System.Windows.Forms.Timer Answer<T>(Action<T> answer) where T : Form
		{
			// Answered forms are remembered so a dialog still visible on the next tick is not
			// answered twice.
			List<Form> answered = new List<Form>();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// OpenForms is copied first because an answer may close forms, which would change
				// the collection during enumeration.
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
					if (form is T && form.Visible && !answered.Contains(form))
					{
						answered.Add(form);
						answer((T)form);
					}
			};
			timer.Start();
			return timer;
		}

		/// <summary>The texts of the control and of all its children.</summary>
		public static string Texts(Control control)
		{
			// Recursive and newline-separated: a dialog with a label and a button gives
			// "title\nlabel\nOK".
			string texts = control.Text;
			foreach (Control child in control.Controls)
				texts += "\n" + Texts(child);
			return texts;
		}

		public void Dispose()
		{
			// Every library node's watches are shut down first so no new changes start revisions
			// while the window closes.
			foreach (TreeNode node in Tree.Nodes)
				foreach (WatchItem watch in ((Library)node.Tag).GetWatchItems())
					watch.ShutdownSystemFileWatch();
			// Changes already queued still start revision timers: let them start, then the close ends them.
			Stopwatch pause = Stopwatch.StartNew();
			Scratch.WaitFor(delegate { return pause.ElapsedMilliseconds > 300; });
			Main.Close();
			// Only forms opened during the test are closed.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				if (!mFormsBefore.Contains(form))
				{
					// The banner and the bubbles of the new revisions; a bubble leaves its animator first.
					if (form is Bubble)
						BubbleAnimator.Instance.RemoveBubble((Bubble)form);
					form.Close();
				}
			Directory.Delete(Root, true);
			// Files that did not exist before are deleted; the others get their saved text back.
			foreach (KeyValuePair<string, string> preference in mPreferences)
				if (preference.Value == null)
					File.Delete(preference.Key);
				else
					File.WriteAllText(preference.Key, preference.Value);
		}
	}
}
