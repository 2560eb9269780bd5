namespace CalveRen.MainWatchForm
{
    partial class MainWatchItemListView
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWatchItemListView));
            this.MainWatchListView = new System.Windows.Forms.ListView();
            this.VersionNumberColHeader = new System.Windows.Forms.ColumnHeader();
            this.VersionVersionColHeader = new System.Windows.Forms.ColumnHeader();
            this.VersionCommentColHeader = new System.Windows.Forms.ColumnHeader();
            this.VersionSizeColHeader = new System.Windows.Forms.ColumnHeader();
            this.MainContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openRootStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exploreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pluginstart = new System.Windows.Forms.ToolStripSeparator();
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.protectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unProtectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.oldpluginstart = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StateImageList = new System.Windows.Forms.ImageList(this.components);
            this.MainContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainWatchListView
            // 
            this.MainWatchListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.VersionNumberColHeader,
            this.VersionVersionColHeader,
            this.VersionCommentColHeader,
            this.VersionSizeColHeader});
            this.MainWatchListView.ContextMenuStrip = this.MainContextMenuStrip;
            this.MainWatchListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainWatchListView.FullRowSelect = true;
            this.MainWatchListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.MainWatchListView.Location = new System.Drawing.Point(0, 0);
            this.MainWatchListView.Name = "MainWatchListView";
            this.MainWatchListView.Size = new System.Drawing.Size(684, 266);
            this.MainWatchListView.StateImageList = this.StateImageList;
            this.MainWatchListView.TabIndex = 1;
            this.MainWatchListView.UseCompatibleStateImageBehavior = false;
            this.MainWatchListView.View = System.Windows.Forms.View.Details;
            this.MainWatchListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MainWatchListView_MouseDoubleClick);
            this.MainWatchListView.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.MainWatchListView_ColumnWidthChanged);
            this.MainWatchListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainWatchListView_MouseUp);
            this.MainWatchListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.MainWatchListView_ItemSelectionChanged);
            this.MainWatchListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.MainWatchListView_ItemDrag);
            // 
            // VersionNumberColHeader
            // 
            this.VersionNumberColHeader.Text = "";
            this.VersionNumberColHeader.Width = 40;
            // 
            // VersionVersionColHeader
            // 
            this.VersionVersionColHeader.Text = "Version";
            this.VersionVersionColHeader.Width = 159;
            // 
            // VersionCommentColHeader
            // 
            this.VersionCommentColHeader.Text = "Comment";
            this.VersionCommentColHeader.Width = 419;
            // 
            // VersionSizeColHeader
            // 
            this.VersionSizeColHeader.Text = "Size";
            this.VersionSizeColHeader.Width = 62;
            // 
            // MainContextMenuStrip
            // 
            this.MainContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openRootStripMenuItem,
            this.openStripMenuItem,
            this.exploreToolStripMenuItem,
            this.pluginstart,
            this.restoreToolStripMenuItem,
            this.protectToolStripMenuItem,
            this.unProtectToolStripMenuItem,
            this.editCommentToolStripMenuItem,
            this.oldpluginstart,
            this.deleteToolStripMenuItem});
            this.MainContextMenuStrip.Name = "MainContextMenuStrip";
            this.MainContextMenuStrip.Size = new System.Drawing.Size(219, 192);
            this.MainContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.MainContextMenuStrip_Opening);
            // 
            // openRootStripMenuItem
            // 
            this.openRootStripMenuItem.Image = global::CalveRen.Properties.Resources.OpenCurrent;
            this.openRootStripMenuItem.Name = "openRootStripMenuItem";
            this.openRootStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.openRootStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.openRootStripMenuItem.Text = "Open latest version";
            this.openRootStripMenuItem.Click += new System.EventHandler(this.openRootStripMenuItem_Click);
            // 
            // openStripMenuItem
            // 
            this.openStripMenuItem.Image = global::CalveRen.Properties.Resources.Open;
            this.openStripMenuItem.Name = "openStripMenuItem";
            this.openStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.openStripMenuItem.Text = "Open version";
            this.openStripMenuItem.Click += new System.EventHandler(this.openStripMenuItem_Click);
            // 
            // exploreToolStripMenuItem
            // 
            this.exploreToolStripMenuItem.Image = global::CalveRen.Properties.Resources.Folder;
            this.exploreToolStripMenuItem.Name = "exploreToolStripMenuItem";
            this.exploreToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
            this.exploreToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.exploreToolStripMenuItem.Text = "Explore";
            this.exploreToolStripMenuItem.Click += new System.EventHandler(this.exploreToolStripMenuItem_Click);
            // 
            // pluginstart
            // 
            this.pluginstart.Name = "pluginstart";
            this.pluginstart.Size = new System.Drawing.Size(215, 6);
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.Image = global::CalveRen.Properties.Resources.Restore;
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
            this.restoreToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.restoreToolStripMenuItem.Text = "Restore";
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.restoreToolStripMenuItem_Click);
            // 
            // protectToolStripMenuItem
            // 
            this.protectToolStripMenuItem.Image = global::CalveRen.Properties.Resources.Protected;
            this.protectToolStripMenuItem.Name = "protectToolStripMenuItem";
            this.protectToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
            this.protectToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.protectToolStripMenuItem.Text = "Protect";
            this.protectToolStripMenuItem.Click += new System.EventHandler(this.protectToolStripMenuItem_Click);
            // 
            // unProtectToolStripMenuItem
            // 
            this.unProtectToolStripMenuItem.Image = global::CalveRen.Properties.Resources.UnProtect;
            this.unProtectToolStripMenuItem.Name = "unProtectToolStripMenuItem";
            this.unProtectToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.U)));
            this.unProtectToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.unProtectToolStripMenuItem.Text = "UnProtect";
            this.unProtectToolStripMenuItem.Click += new System.EventHandler(this.unProtectToolStripMenuItem_Click);
            // 
            // editCommentToolStripMenuItem
            // 
            this.editCommentToolStripMenuItem.Image = global::CalveRen.Properties.Resources.Comments;
            this.editCommentToolStripMenuItem.Name = "editCommentToolStripMenuItem";
            this.editCommentToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.editCommentToolStripMenuItem.Text = "Edit Comment...";
            this.editCommentToolStripMenuItem.Click += new System.EventHandler(this.editCommentToolStripMenuItem_Click);
            // 
            // oldpluginstart
            // 
            this.oldpluginstart.Name = "oldpluginstart";
            this.oldpluginstart.Size = new System.Drawing.Size(215, 6);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Image = global::CalveRen.Properties.Resources.Delete;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.deleteToolStripMenuItem.Text = "Remove Revision";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // StateImageList
            // 
            this.StateImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("StateImageList.ImageStream")));
            this.StateImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.StateImageList.Images.SetKeyName(0, "Blank.png");
            this.StateImageList.Images.SetKeyName(1, "Protected.bmp");
            // 
            // MainWatchItemListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(684, 266);
            this.Controls.Add(this.MainWatchListView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainWatchItemListView";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;
            this.TabText = "Revision List";
            this.Text = "MainWatchItemListView";
            this.Load += new System.EventHandler(this.MainWatchItemListView_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainWatchItemListView_FormClosed);
            this.MainContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.ListView MainWatchListView;
        private System.Windows.Forms.ColumnHeader VersionNumberColHeader;
        private System.Windows.Forms.ColumnHeader VersionVersionColHeader;
        private System.Windows.Forms.ColumnHeader VersionCommentColHeader;
        private System.Windows.Forms.ColumnHeader VersionSizeColHeader;
        internal System.Windows.Forms.ContextMenuStrip MainContextMenuStrip;
        public System.Windows.Forms.ToolStripMenuItem openRootStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator pluginstart;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exploreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem protectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem unProtectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator oldpluginstart;
        private System.Windows.Forms.ImageList StateImageList;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editCommentToolStripMenuItem;
    }
}
