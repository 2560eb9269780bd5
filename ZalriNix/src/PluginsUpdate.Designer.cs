namespace ZalriNix
{
    partial class PluginsUpdate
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Plugin", "PluginDownload01");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginsUpdate));
            this.PluginsList = new System.Windows.Forms.ListView();
            this.NameHeader = new System.Windows.Forms.ColumnHeader();
            this.VersionHeader = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.DownloadImageList = new System.Windows.Forms.ImageList(this.components);
            this.btnUpdate = new System.Windows.Forms.Button();
            this.FtpConnectPictureBox = new System.Windows.Forms.PictureBox();
            this.FtpLabel = new System.Windows.Forms.Label();
            this.UpdateCloseButton = new System.Windows.Forms.Button();
            this.FtpPassiveCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.FtpConnectPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // PluginsList
            // 
            this.PluginsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PluginsList.CheckBoxes = true;
            this.PluginsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.NameHeader,
            this.VersionHeader,
            this.columnHeader1,
            this.columnHeader2});
            this.PluginsList.FullRowSelect = true;
            this.PluginsList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            listViewItem1.StateImageIndex = 0;
            this.PluginsList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
            this.PluginsList.Location = new System.Drawing.Point(12, 41);
            this.PluginsList.Name = "PluginsList";
            this.PluginsList.ShowItemToolTips = true;
            this.PluginsList.Size = new System.Drawing.Size(485, 163);
            this.PluginsList.SmallImageList = this.DownloadImageList;
            this.PluginsList.TabIndex = 2;
            this.PluginsList.UseCompatibleStateImageBehavior = false;
            this.PluginsList.View = System.Windows.Forms.View.Details;
            // 
            // NameHeader
            // 
            this.NameHeader.Text = "Name";
            this.NameHeader.Width = 142;
            // 
            // VersionHeader
            // 
            this.VersionHeader.Text = "Old Version";
            this.VersionHeader.Width = 104;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "New Version";
            this.columnHeader1.Width = 95;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Status";
            this.columnHeader2.Width = 139;
            // 
            // DownloadImageList
            // 
            this.DownloadImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("DownloadImageList.ImageStream")));
            this.DownloadImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.DownloadImageList.Images.SetKeyName(0, "PluginDownloadCurrent");
            this.DownloadImageList.Images.SetKeyName(1, "PluginDownloadOld");
            this.DownloadImageList.Images.SetKeyName(2, "PluginDownload01");
            this.DownloadImageList.Images.SetKeyName(3, "PluginDownload02");
            this.DownloadImageList.Images.SetKeyName(4, "PluginDownload03");
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.Location = new System.Drawing.Point(341, 210);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 4;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // FtpConnectPictureBox
            // 
            this.FtpConnectPictureBox.Image = global::ZalriNix.Properties.Resources.ftpunconnected;
            this.FtpConnectPictureBox.Location = new System.Drawing.Point(12, 3);
            this.FtpConnectPictureBox.Name = "FtpConnectPictureBox";
            this.FtpConnectPictureBox.Size = new System.Drawing.Size(33, 36);
            this.FtpConnectPictureBox.TabIndex = 5;
            this.FtpConnectPictureBox.TabStop = false;
            // 
            // FtpLabel
            // 
            this.FtpLabel.AutoSize = true;
            this.FtpLabel.Location = new System.Drawing.Point(51, 15);
            this.FtpLabel.Name = "FtpLabel";
            this.FtpLabel.Size = new System.Drawing.Size(87, 13);
            this.FtpLabel.TabIndex = 6;
            this.FtpLabel.Text = "Not connected...";
            // 
            // UpdateCloseButton
            // 
            this.UpdateCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.UpdateCloseButton.Enabled = false;
            this.UpdateCloseButton.Location = new System.Drawing.Point(422, 210);
            this.UpdateCloseButton.Name = "UpdateCloseButton";
            this.UpdateCloseButton.Size = new System.Drawing.Size(75, 23);
            this.UpdateCloseButton.TabIndex = 7;
            this.UpdateCloseButton.Text = "Close";
            this.UpdateCloseButton.UseVisualStyleBackColor = true;
            this.UpdateCloseButton.Click += new System.EventHandler(this.UpdateCloseButton_Click);
            // 
            // FtpPassiveCheckBox
            // 
            this.FtpPassiveCheckBox.AutoSize = true;
            this.FtpPassiveCheckBox.Location = new System.Drawing.Point(12, 210);
            this.FtpPassiveCheckBox.Name = "FtpPassiveCheckBox";
            this.FtpPassiveCheckBox.Size = new System.Drawing.Size(92, 17);
            this.FtpPassiveCheckBox.TabIndex = 8;
            this.FtpPassiveCheckBox.Text = "Passive mode";
            this.FtpPassiveCheckBox.UseVisualStyleBackColor = true;
            // 
            // PluginsUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(509, 245);
            this.Controls.Add(this.FtpPassiveCheckBox);
            this.Controls.Add(this.UpdateCloseButton);
            this.Controls.Add(this.FtpLabel);
            this.Controls.Add(this.FtpConnectPictureBox);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.PluginsList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PluginsUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PluginsUpdate";
            ((System.ComponentModel.ISupportInitialize)(this.FtpConnectPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView PluginsList;
        private System.Windows.Forms.ColumnHeader NameHeader;
        private System.Windows.Forms.ColumnHeader VersionHeader;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.ImageList DownloadImageList;
        private System.Windows.Forms.PictureBox FtpConnectPictureBox;
        private System.Windows.Forms.Label FtpLabel;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button UpdateCloseButton;
        private System.Windows.Forms.CheckBox FtpPassiveCheckBox;
    }
}
