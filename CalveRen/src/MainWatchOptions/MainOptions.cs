/*
 * Shows a CoreInheritedOptions object in a property grid, with a tree listing each active plugin
 * that has an options type. Selecting a node switches the grid between the core options and that
 * plugin's options from GetPluginOptions, or shows a rich text panel for the "Plugin Options"
 * node. The window title is built from the kind of item the options belong to. Closing with
 * DialogResult OK saves and then updates the options object; closing any other way, such as with
 * Escape, skips both.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CalveRen.MainWatchOptions;
using ZalriNix;
using CyroRen.WELRINORResponse;


namespace CalveRen.MainWatchOptions
{
	public partial class MainOptions : Form
	{
		/// <summary>
		/// The mine revision aware options handler.
		/// We use this to get objects and set options.
		/// </summary>
		CoreInheritedOptions mCoreOptions;


		public MainOptions(CoreInheritedOptions options)
		{
			mCoreOptions = options;

			InitializeComponent();

			// Build tree view to allow plugin selection
			foreach (Plugin p in PluginManager.Instance.mPlugins)
			{
				// Only active plugins with a non-null options type get a node, since the grid has
				// nothing to show for the others.
				if (p.IsActive == true && p.GetOptionsType() != null)
				{
					TreeNode lNewNode = new TreeNode(p.Name);
					lNewNode.Tag = p;
					// Images are keyed by plugin name, so a second plugin with the same name gets
					// no image key and shows the tree's default image at index 2.
					if (p.Image != null && PluginImageList.Images.ContainsKey(p.Name) == false)
					{
						PluginImageList.Images.Add(p.Name, p.Image);
						lNewNode.ImageKey = p.Name;
						lNewNode.SelectedImageKey = p.Name;
					}
					// Looks up the designer node by its Name, "PluginNode"; renaming that node in
					// the designer makes this lookup return null.
					OptionsTreeView.Nodes["PluginNode"].Nodes.Add(lNewNode);
				}
			}
			OptionsTreeView.ExpandAll();

			// Set up property grid and title bar
			this.OptionsPropertyGrid.SelectedObject = mCoreOptions;

			string lTitle = "Options";
			// For example, a WatchItem whose FullFilename ends in notes.txt gives "WatchItem
			// NOTES.TXT Options"; any other type keeps "Options".
			if (mCoreOptions is Library)
			{
				lTitle = "Library " + (mCoreOptions as Library).Name.ToUpper() + " Options";
			}
			else if (mCoreOptions is WatchItem)
			{
				string lItemName = Path.GetFileName((mCoreOptions as WatchItem).FullFilename);
				lTitle = "WatchItem " + lItemName.ToUpper() + " Options";
			}
			else if (mCoreOptions is Subfolder)
			{
				string lItemName = Path.GetFileName((mCoreOptions as Subfolder).FullPath);
				lTitle = "Subfolder " + lItemName.ToUpper() + " Options";
			}
			else if (mCoreOptions is Document)
			{
				string lItemName = Path.GetFileName((mCoreOptions as Document).SourceFullFilename);
				lTitle = "Document " + lItemName.ToUpper() + " Options";
			}
			this.Text = lTitle;



			// Load plugin RTF
			try
			{
				// A missing file leaves the box empty, while a file that fails to load is replaced
				// by plain fallback text.
				if (File.Exists(Application.StartupPath + "\\" + "FileHamsterPlugins.rtf") == true)
				{
					OptionsPluginRichTextBox.LoadFile(Application.StartupPath + "\\" + "FileHamsterPlugins.rtf");
				}
			}
			catch
			{
				OptionsPluginRichTextBox.Text = "FileHamster Plugin Options";
			}
		}


		private void MainOptions_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.DialogResult == DialogResult.OK)
			{
				ZalriNix.Utilities.SaveObject(mCoreOptions);
				ZalriNix.Utilities.UpdateObject(mCoreOptions);
			}
		}


		private void OptionsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Assign the proper PropertyGrid region for plugins and CoreItem
			if (mCoreOptions != null)
			{
				// Only the plugin nodes added in the constructor carry a Plugin Tag; the two
				// designer nodes have a null Tag.
				Plugin plugin = OptionsTreeView.SelectedNode.Tag as Plugin;
				if (plugin != null)
				{
					OptionsPropertyGrid.Visible = true;
					OptionsPluginRichTextBox.Visible = false;
					OptionsPropertyGrid.SelectedObject = mCoreOptions.GetPluginOptions(plugin.GetOptionsType());
				}
				else
				{
					// If plugin opts, then display its RTF
					if (OptionsTreeView.SelectedNode.Text == "Plugin Options")
					{
						OptionsPropertyGrid.Visible = false;
						OptionsPluginRichTextBox.Visible = true;
					}
					else
					{
						OptionsPropertyGrid.Visible = true;
						OptionsPluginRichTextBox.Visible = false;
						OptionsPropertyGrid.SelectedObject = mCoreOptions;
					}
				}
			}
		}


		private void OptionsPluginRichTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			try
			{
				// Prefixes the link text with a web scheme; if no browser can start, the error is
				// reported instead of thrown.
				System.Diagnostics.Process.Start("http://" + e.LinkText);
			}
			catch
			{
				MWResponse.TellError("FileHamster could not open web browser to URL", "http://" + e.LinkText);
			}
		}


		private void MainOptions_KeyUp(object sender, KeyEventArgs e)
		{
			// KeyPreview is true, so Escape closes the form even when a child control has focus.
			if (e.KeyData == Keys.Escape) this.Close();
		}
	}
}
