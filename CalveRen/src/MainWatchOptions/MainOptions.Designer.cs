namespace CalveRen.MainWatchOptions
{
    partial class MainOptions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Core Options", 0, 0);
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Plugin Options", 1, 1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainOptions));
            this.OptionsOkButton = new System.Windows.Forms.Button();
            this.OptionsPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.OptionsTreeView = new System.Windows.Forms.TreeView();
            this.PluginImageList = new System.Windows.Forms.ImageList(this.components);
            this.OptionsPluginRichTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // OptionsOkButton
            // 
            this.OptionsOkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OptionsOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OptionsOkButton.Location = new System.Drawing.Point(444, 395);
            this.OptionsOkButton.Name = "OptionsOkButton";
            this.OptionsOkButton.Size = new System.Drawing.Size(75, 23);
            this.OptionsOkButton.TabIndex = 1;
            this.OptionsOkButton.Text = "Ok";
            this.OptionsOkButton.UseVisualStyleBackColor = true;
            // 
            // OptionsPropertyGrid
            // 
            this.OptionsPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.OptionsPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.OptionsPropertyGrid.Location = new System.Drawing.Point(185, 12);
            this.OptionsPropertyGrid.Name = "OptionsPropertyGrid";
            this.OptionsPropertyGrid.Size = new System.Drawing.Size(328, 377);
            this.OptionsPropertyGrid.TabIndex = 4;
            // 
            // OptionsTreeView
            // 
            this.OptionsTreeView.ImageIndex = 2;
            this.OptionsTreeView.ImageList = this.PluginImageList;
            this.OptionsTreeView.Location = new System.Drawing.Point(12, 12);
            this.OptionsTreeView.Name = "OptionsTreeView";
            treeNode1.ImageIndex = 0;
            treeNode1.Name = "CoreNode";
            treeNode1.SelectedImageIndex = 0;
            treeNode1.Text = "Core Options";
            treeNode2.ImageIndex = 1;
            treeNode2.Name = "PluginNode";
            treeNode2.SelectedImageIndex = 1;
            treeNode2.Text = "Plugin Options";
            this.OptionsTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2});
            this.OptionsTreeView.SelectedImageIndex = 2;
            this.OptionsTreeView.Size = new System.Drawing.Size(167, 377);
            this.OptionsTreeView.TabIndex = 5;
            this.OptionsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OptionsTreeView_AfterSelect);
            // 
            // PluginImageList
            // 
            this.PluginImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("PluginImageList.ImageStream")));
            this.PluginImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.PluginImageList.Images.SetKeyName(0, "CoreOptions.png");
            this.PluginImageList.Images.SetKeyName(1, "Plugin.png");
            this.PluginImageList.Images.SetKeyName(2, "UnknownPlugin.png");
            // 
            // OptionsPluginRichTextBox
            // 
            this.OptionsPluginRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.OptionsPluginRichTextBox.Location = new System.Drawing.Point(185, 12);
            this.OptionsPluginRichTextBox.Name = "OptionsPluginRichTextBox";
            this.OptionsPluginRichTextBox.Size = new System.Drawing.Size(328, 377);
            this.OptionsPluginRichTextBox.TabIndex = 6;
            this.OptionsPluginRichTextBox.Text = "";
            this.OptionsPluginRichTextBox.Visible = false;
            this.OptionsPluginRichTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.OptionsPluginRichTextBox_LinkClicked);
            // 
            // MainOptions
            // 
            this.AcceptButton = this.OptionsOkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(525, 423);
            this.Controls.Add(this.OptionsTreeView);
            this.Controls.Add(this.OptionsPropertyGrid);
            this.Controls.Add(this.OptionsOkButton);
            this.Controls.Add(this.OptionsPluginRichTextBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainOptions_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainOptions_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button OptionsOkButton;
        private System.Windows.Forms.PropertyGrid OptionsPropertyGrid;
        private System.Windows.Forms.TreeView OptionsTreeView;
        private System.Windows.Forms.ImageList PluginImageList;
        private System.Windows.Forms.RichTextBox OptionsPluginRichTextBox;
    }
}
