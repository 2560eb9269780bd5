namespace CalveRen
{
    partial class NewWatchForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewWatchForm));
            this.label1 = new System.Windows.Forms.Label();
            this.WatchOkButton = new System.Windows.Forms.Button();
            this.WatchAssetTextBox = new System.Windows.Forms.TextBox();
            this.WatchStyleGroupBox = new System.Windows.Forms.GroupBox();
            this.WatchPatternTextBox = new System.Windows.Forms.TextBox();
            this.WatchLearningRadioButton = new System.Windows.Forms.RadioButton();
            this.WatchPatternRadioButton = new System.Windows.Forms.RadioButton();
            this.WatchEverythingRadioButton = new System.Windows.Forms.RadioButton();
            this.WatchToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.WatchAdvancedButton = new System.Windows.Forms.Button();
            this.WatchPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.WatchCancelButton = new System.Windows.Forms.Button();
            this.WatchStyleGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "New watch for:";
            // 
            // WatchOkButton
            // 
            this.WatchOkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.WatchOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.WatchOkButton.Location = new System.Drawing.Point(247, 444);
            this.WatchOkButton.Name = "WatchOkButton";
            this.WatchOkButton.Size = new System.Drawing.Size(75, 23);
            this.WatchOkButton.TabIndex = 1;
            this.WatchOkButton.Text = "OK";
            this.WatchOkButton.UseVisualStyleBackColor = true;
            this.WatchOkButton.Click += new System.EventHandler(this.WatchOkButton_Click);
            // 
            // WatchAssetTextBox
            // 
            this.WatchAssetTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WatchAssetTextBox.Location = new System.Drawing.Point(15, 25);
            this.WatchAssetTextBox.Name = "WatchAssetTextBox";
            this.WatchAssetTextBox.ReadOnly = true;
            this.WatchAssetTextBox.Size = new System.Drawing.Size(306, 20);
            this.WatchAssetTextBox.TabIndex = 3;
            // 
            // WatchStyleGroupBox
            // 
            this.WatchStyleGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WatchStyleGroupBox.Controls.Add(this.WatchPatternTextBox);
            this.WatchStyleGroupBox.Controls.Add(this.WatchLearningRadioButton);
            this.WatchStyleGroupBox.Controls.Add(this.WatchPatternRadioButton);
            this.WatchStyleGroupBox.Controls.Add(this.WatchEverythingRadioButton);
            this.WatchStyleGroupBox.Location = new System.Drawing.Point(15, 51);
            this.WatchStyleGroupBox.Name = "WatchStyleGroupBox";
            this.WatchStyleGroupBox.Size = new System.Drawing.Size(306, 90);
            this.WatchStyleGroupBox.TabIndex = 4;
            this.WatchStyleGroupBox.TabStop = false;
            this.WatchStyleGroupBox.Text = "How do you want to watch?";
            // 
            // WatchPatternTextBox
            // 
            this.WatchPatternTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WatchPatternTextBox.Location = new System.Drawing.Point(170, 42);
            this.WatchPatternTextBox.Name = "WatchPatternTextBox";
            this.WatchPatternTextBox.Size = new System.Drawing.Size(128, 20);
            this.WatchPatternTextBox.TabIndex = 3;
            this.WatchToolTip.SetToolTip(this.WatchPatternTextBox, "Example: *.txt, *.doc");
            this.WatchPatternTextBox.TextChanged += new System.EventHandler(this.WatchPatternTextBox_TextChanged);
            // 
            // WatchLearningRadioButton
            // 
            this.WatchLearningRadioButton.AutoSize = true;
            this.WatchLearningRadioButton.Location = new System.Drawing.Point(17, 65);
            this.WatchLearningRadioButton.Name = "WatchLearningRadioButton";
            this.WatchLearningRadioButton.Size = new System.Drawing.Size(95, 17);
            this.WatchLearningRadioButton.TabIndex = 2;
            this.WatchLearningRadioButton.Text = "Ask me as I go";
            this.WatchToolTip.SetToolTip(this.WatchLearningRadioButton, "FileHamster can learn.  Any file that is not explicitly set to be ignored or watc" +
                    "hed will result in a one-time confirmation prompt.");
            this.WatchLearningRadioButton.UseVisualStyleBackColor = true;
            this.WatchLearningRadioButton.CheckedChanged += new System.EventHandler(this.WatchLearningRadioButton_CheckedChanged);
            // 
            // WatchPatternRadioButton
            // 
            this.WatchPatternRadioButton.AutoSize = true;
            this.WatchPatternRadioButton.Location = new System.Drawing.Point(17, 42);
            this.WatchPatternRadioButton.Name = "WatchPatternRadioButton";
            this.WatchPatternRadioButton.Size = new System.Drawing.Size(150, 17);
            this.WatchPatternRadioButton.TabIndex = 1;
            this.WatchPatternRadioButton.Text = "Watch this type or pattern:";
            this.WatchToolTip.SetToolTip(this.WatchPatternRadioButton, "Be more specific.  Specify any file pattern(s) that you would like FileHamster t" +
                    "o watch. I.E. *.txt, *.doc");
            this.WatchPatternRadioButton.UseVisualStyleBackColor = true;
            this.WatchPatternRadioButton.CheckedChanged += new System.EventHandler(this.WatchPatternRadioButton_CheckedChanged);
            // 
            // WatchEverythingRadioButton
            // 
            this.WatchEverythingRadioButton.AutoSize = true;
            this.WatchEverythingRadioButton.Checked = true;
            this.WatchEverythingRadioButton.Location = new System.Drawing.Point(17, 19);
            this.WatchEverythingRadioButton.Name = "WatchEverythingRadioButton";
            this.WatchEverythingRadioButton.Size = new System.Drawing.Size(110, 17);
            this.WatchEverythingRadioButton.TabIndex = 0;
            this.WatchEverythingRadioButton.TabStop = true;
            this.WatchEverythingRadioButton.Text = "Watch Everything";
            this.WatchToolTip.SetToolTip(this.WatchEverythingRadioButton, "Watch it all.  FileHamster will revision every file within this directory.  You " +
                    "can later, through the watch properties, ignore specific files or file types.");
            this.WatchEverythingRadioButton.UseVisualStyleBackColor = true;
            this.WatchEverythingRadioButton.CheckedChanged += new System.EventHandler(this.WatchEverythingRadioButton_CheckedChanged);
            // 
            // WatchAdvancedButton
            // 
            this.WatchAdvancedButton.Location = new System.Drawing.Point(16, 147);
            this.WatchAdvancedButton.Name = "WatchAdvancedButton";
            this.WatchAdvancedButton.Size = new System.Drawing.Size(75, 23);
            this.WatchAdvancedButton.TabIndex = 5;
            this.WatchAdvancedButton.Text = "Advanced";
            this.WatchAdvancedButton.UseVisualStyleBackColor = true;
            this.WatchAdvancedButton.Click += new System.EventHandler(this.WatchAdvancedButton_Click);
            // 
            // WatchPropertyGrid
            // 
            this.WatchPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WatchPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.WatchPropertyGrid.Location = new System.Drawing.Point(12, 176);
            this.WatchPropertyGrid.Name = "WatchPropertyGrid";
            this.WatchPropertyGrid.Size = new System.Drawing.Size(310, 262);
            this.WatchPropertyGrid.TabIndex = 6;
            // 
            // WatchCancelButton
            // 
            this.WatchCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.WatchCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.WatchCancelButton.Location = new System.Drawing.Point(166, 444);
            this.WatchCancelButton.Name = "WatchCancelButton";
            this.WatchCancelButton.Size = new System.Drawing.Size(75, 23);
            this.WatchCancelButton.TabIndex = 7;
            this.WatchCancelButton.Text = "Cancel";
            this.WatchCancelButton.UseVisualStyleBackColor = true;
            // 
            // NewWatchForm
            // 
            this.AcceptButton = this.WatchOkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.WatchCancelButton;
            this.ClientSize = new System.Drawing.Size(334, 479);
            this.Controls.Add(this.WatchCancelButton);
            this.Controls.Add(this.WatchPropertyGrid);
            this.Controls.Add(this.WatchAdvancedButton);
            this.Controls.Add(this.WatchStyleGroupBox);
            this.Controls.Add(this.WatchAssetTextBox);
            this.Controls.Add(this.WatchOkButton);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewWatchForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit new watch";
            this.WatchStyleGroupBox.ResumeLayout(false);
            this.WatchStyleGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button WatchOkButton;
        private System.Windows.Forms.TextBox WatchAssetTextBox;
        private System.Windows.Forms.GroupBox WatchStyleGroupBox;
        private System.Windows.Forms.TextBox WatchPatternTextBox;
        private System.Windows.Forms.RadioButton WatchLearningRadioButton;
        private System.Windows.Forms.RadioButton WatchPatternRadioButton;
        private System.Windows.Forms.RadioButton WatchEverythingRadioButton;
        private System.Windows.Forms.ToolTip WatchToolTip;
        private System.Windows.Forms.Button WatchAdvancedButton;
        private System.Windows.Forms.PropertyGrid WatchPropertyGrid;
        private System.Windows.Forms.Button WatchCancelButton;
    }
}
