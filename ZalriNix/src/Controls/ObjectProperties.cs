/*
 * Shows a tree of option pages beside a property grid for one options object. The tree has a fixed
 * core node and a fixed plugin node, and the constructor adds a child under the plugin node for
 * each active plugin that has an options type. Assigning SelectedObject puts the object itself in
 * the grid and selects the core node. Selecting a plugin child then asks that object for the
 * plugin's options by type and shows those instead. Selecting the plugin parent swaps the grid for
 * a rich-text panel that fills the same space and opens clicked links as web addresses.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing;
using ZalriNix;
using ZalriNix.Forms;
using CyroRen.WELRINORResponse;
using CyroRen.Utils;

namespace ZalriNix.Controls
{
	/// <summary>
	/// UserControl used to allow the user to edit property information of an selected object
	/// </summary>
	public class ObjectProperties : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ImageList PluginImageList;
		private System.Windows.Forms.TreeView OptionsTreeView;
		private System.Windows.Forms.PropertyGrid OptionsPropertyGrid;
		private System.Windows.Forms.RichTextBox OptionsPluginRichTextBox;

		/// <summary>
		/// The object being edited. Plugin nodes fetch their options from it.
		/// </summary>
		CoreInheritedOptions mCoreOptions = null;

		/// <summary>
		/// Every assignment, null included, resets the view to the core page through
		/// SetPropertyGrid.
		/// </summary>
		public CoreInheritedOptions SelectedObject
		{
			get { return mCoreOptions; }
			set 
			{ 
				mCoreOptions = value;
				SetPropertyGrid();
			}
		}

		public ObjectProperties( )
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// Only active plugins with an options type get a node. Tag holds the Plugin so
			// AfterSelect can tell these nodes from the two fixed ones.
			foreach( Plugin p in PluginManager.Instance.mPlugins )
			{
				if( p.IsActive && p.GetOptionsType() != null )
				{
					TreeNode node = new TreeNode( p.Name );
					node.Tag = p;

					// Images are keyed by plugin name. A later plugin with a name already in the
					// list gets no key and shows the tree's default image, index 2.
					if( p.Image != null && !PluginImageList.Images.ContainsKey( p.Name ) )
					{
						PluginImageList.Images.Add( p.Name, p.Image );
						node.ImageKey = p.Name;
						node.SelectedImageKey = p.Name;
					}

					// "PluginNode" is the Name given in InitializeComponent, so the two must
					// match.
					OptionsTreeView.Nodes["PluginNode"].Nodes.Add( node );
				}
			}

			// Expansion runs after all children are added, so every plugin node is visible under
			// its parent from the start.
			OptionsTreeView.ExpandAll();

			// A missing file leaves the box empty; any exception while loading replaces the text
			// with a fixed heading instead.
			try 
			{
				if( File.Exists( Application.StartupPath + "\\FileHamsterPlugins.rtf" ) )
				{
					// LoadFile with only a path expects rich-text content, so a file in another
					// format throws and falls to the catch below.
					OptionsPluginRichTextBox.LoadFile( Application.StartupPath + "\\FileHamsterPlugins.rtf" );
				}
			}
			catch{ OptionsPluginRichTextBox.Text = "FileHamster Plugin Options"; }
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ObjectProperties ) );
			System.Windows.Forms.TreeNode coreNode = new System.Windows.Forms.TreeNode( "Core Options", 0, 0 );
			System.Windows.Forms.TreeNode pluginNode = new System.Windows.Forms.TreeNode( "Plugin Options", 1, 1 );
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.PluginImageList = new System.Windows.Forms.ImageList( this.components );
			this.OptionsTreeView = new System.Windows.Forms.TreeView();
			this.OptionsPropertyGrid = new System.Windows.Forms.PropertyGrid();
			this.OptionsPluginRichTextBox = new System.Windows.Forms.RichTextBox();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point( 0, 0 );
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add( this.OptionsTreeView );
			this.splitContainer1.Panel2.Controls.Add( this.OptionsPropertyGrid );
			this.splitContainer1.Panel2.Controls.Add( this.OptionsPluginRichTextBox );
			this.splitContainer1.Size = new System.Drawing.Size( 486, 269 );
			this.splitContainer1.SplitterDistance = 162;
			this.splitContainer1.TabIndex = 0;
			// 
			// PluginImageList
			// 
			this.PluginImageList.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "PluginImageList.ImageStream" ) ) );
			this.PluginImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.PluginImageList.Images.SetKeyName( 0, "CoreOptions.png" );
			this.PluginImageList.Images.SetKeyName( 1, "Plugin.png" );
			this.PluginImageList.Images.SetKeyName( 2, "UnknownPlugin.png" );
			// 
			// OptionsTreeView
			// 
			this.OptionsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.OptionsTreeView.ImageIndex = 2;
			this.OptionsTreeView.ImageList = this.PluginImageList;
			this.OptionsTreeView.Location = new System.Drawing.Point( 0, 0 );
			this.OptionsTreeView.Name = "OptionsTreeView";
			coreNode.ImageIndex = 0;
			coreNode.Name = "CoreNode";
			coreNode.SelectedImageIndex = 0;
			coreNode.Text = "Core Options";
			pluginNode.ImageIndex = 1;
			pluginNode.Name = "PluginNode";
			pluginNode.SelectedImageIndex = 1;
			pluginNode.Text = "Plugin Options";
			this.OptionsTreeView.Nodes.AddRange( new System.Windows.Forms.TreeNode[] {
				coreNode,
				pluginNode} );
			this.OptionsTreeView.SelectedImageIndex = 2;
			this.OptionsTreeView.Size = new System.Drawing.Size( 162, 269 );
			this.OptionsTreeView.TabIndex = 6;
			this.OptionsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.OptionsTreeView_AfterSelect );
			// 
			// OptionsPropertyGrid
			// 
			this.OptionsPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.OptionsPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.OptionsPropertyGrid.Location = new System.Drawing.Point( 0, 0 );
			this.OptionsPropertyGrid.Name = "OptionsPropertyGrid";
			this.OptionsPropertyGrid.Size = new System.Drawing.Size( 320, 269 );
			this.OptionsPropertyGrid.TabIndex = 5;
			// 
			// OptionsPluginRichTextBox
			// 
			this.OptionsPluginRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.OptionsPluginRichTextBox.Location = new System.Drawing.Point( 0, 0 );
			this.OptionsPluginRichTextBox.Name = "OptionsPluginRichTextBox";
			this.OptionsPluginRichTextBox.Size = new System.Drawing.Size( 320, 269 );
			this.OptionsPluginRichTextBox.TabIndex = 7;
			this.OptionsPluginRichTextBox.Text = "";
			this.OptionsPluginRichTextBox.Visible = false;
			this.OptionsPluginRichTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler( this.OptionsPluginRichTextBox_LinkClicked );
			// 
			// ObjectProperties
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.splitContainer1 );
			this.Name = "ObjectProperties";
			this.Size = new System.Drawing.Size( 486, 269 );
			this.splitContainer1.Panel1.ResumeLayout( false );
			this.splitContainer1.Panel2.ResumeLayout( false );
			this.splitContainer1.ResumeLayout( false );
			this.ResumeLayout( false );
		}

		#endregion

		private void SetPropertyGrid( )
		{
			// Every assignment shows the core options and selects their node.
			OptionsTreeView.SelectedNode = OptionsTreeView.Nodes["CoreNode"];
			// With a null value AfterSelect does no work, so this direct assignment is what
			// empties the grid.
			OptionsPropertyGrid.SelectedObject = mCoreOptions;

			if( mCoreOptions is Library )
			{
				string titleName = (mCoreOptions as Library).Name;
				string prompt = "Library " + titleName.ToUpper() + " Options";
			}
			else if( mCoreOptions is WatchItem )
			{
				string titleName = Path.GetFileName( (mCoreOptions as WatchItem).FullFilename );
				string prompt = "WatchItem " + titleName.ToUpper() + " Options";
			}
			else if( mCoreOptions is Document )
			{
				string titleName = Path.GetFileName( (mCoreOptions as Document).SourceFullFilename );
				string prompt = "Document " + titleName.ToUpper() + " Options";
			}
		}

		private void OptionsTreeView_AfterSelect( object sender, TreeViewEventArgs e )
		{
			// Selecting nodes does nothing until SelectedObject has been set.
			if( mCoreOptions != null )
			{
				// Only plugin children carry a Tag, so the fixed nodes cast to null and take the
				// else branch.
				Plugin p = OptionsTreeView.SelectedNode.Tag as Plugin;
				if( p != null )
				{
					OptionsPropertyGrid.Visible = true;
					OptionsPluginRichTextBox.Visible = false;
					// The options are fetched again on every selection from the current object, so
					// the grid edits whatever instance it returns for that type.
					PluginOptions pluginOptions = mCoreOptions.GetPluginOptions( p.GetOptionsType() );
					OptionsPropertyGrid.SelectedObject = pluginOptions;
				}
				else
				{
					// Matched by display text, not by node Name.
					if( OptionsTreeView.SelectedNode.Text == "Plugin Options" )
					{
						OptionsPropertyGrid.Visible = false;
						OptionsPluginRichTextBox.Visible = true;
					}
					else
					{
						// Any fixed node other than the plugin parent, in practice the core node,
						// shows the object itself again.
						OptionsPropertyGrid.Visible = true;
						OptionsPluginRichTextBox.Visible = false;
						OptionsPropertyGrid.SelectedObject = mCoreOptions;
					}
				}
			}
		}

		private void OptionsPluginRichTextBox_LinkClicked( object sender, LinkClickedEventArgs e )
		{
			try
			{
				Process.Start( "http://" + e.LinkText );
			}
			catch
			{
				// A failure to start the process is reported with the attempted address instead of
				// propagating out of the event.
				MWResponse.TellError( "FileHamster could not open web browser to URL", "http://" + e.LinkText );
			}
		}
	}
}
