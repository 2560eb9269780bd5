namespace CalveRen.Forms
{
	partial class DragDropNameForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DragDropNameForm));
			this.label1 = new System.Windows.Forms.Label();
			this.NewNameTextBox = new System.Windows.Forms.TextBox();
			this.NewNameOkButton = new System.Windows.Forms.Button();
			this.NewNameCancelButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.NewNameRevisionFilenameLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 51);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(115, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter name of new file:";
			// 
			// NewNameTextBox
			// 
			this.NewNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.NewNameTextBox.Location = new System.Drawing.Point(15, 67);
			this.NewNameTextBox.Name = "NewNameTextBox";
			this.NewNameTextBox.Size = new System.Drawing.Size(296, 20);
			this.NewNameTextBox.TabIndex = 1;
			this.NewNameTextBox.Text = "New Document";
			this.NewNameTextBox.TextChanged += new System.EventHandler(this.NewNameTextBox_TextChanged);
			// 
			// NewNameOkButton
			// 
			this.NewNameOkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.NewNameOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.NewNameOkButton.Location = new System.Drawing.Point(236, 96);
			this.NewNameOkButton.Name = "NewNameOkButton";
			this.NewNameOkButton.Size = new System.Drawing.Size(75, 23);
			this.NewNameOkButton.TabIndex = 2;
			this.NewNameOkButton.Text = "OK";
			this.NewNameOkButton.UseVisualStyleBackColor = true;
			// 
			// NewNameCancelButton
			// 
			this.NewNameCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.NewNameCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.NewNameCancelButton.Location = new System.Drawing.Point(155, 96);
			this.NewNameCancelButton.Name = "NewNameCancelButton";
			this.NewNameCancelButton.Size = new System.Drawing.Size(75, 23);
			this.NewNameCancelButton.TabIndex = 3;
			this.NewNameCancelButton.Text = "Cancel";
			this.NewNameCancelButton.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 9);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(159, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Create new watch based on file:";
			// 
			// NewNameRevisionFilenameLabel
			// 
			this.NewNameRevisionFilenameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.NewNameRevisionFilenameLabel.AutoSize = true;
			this.NewNameRevisionFilenameLabel.Location = new System.Drawing.Point(12, 22);
			this.NewNameRevisionFilenameLabel.Name = "NewNameRevisionFilenameLabel";
			this.NewNameRevisionFilenameLabel.Size = new System.Drawing.Size(105, 13);
			this.NewNameRevisionFilenameLabel.TabIndex = 5;
			this.NewNameRevisionFilenameLabel.Text = "c:\\myPath\\MyFile.txt";
			// 
			// DragDropNameForm
			// 
			this.AcceptButton = this.NewNameOkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.NewNameCancelButton;
			this.ClientSize = new System.Drawing.Size(323, 131);
			this.Controls.Add(this.NewNameRevisionFilenameLabel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.NewNameCancelButton);
			this.Controls.Add(this.NewNameOkButton);
			this.Controls.Add(this.NewNameTextBox);
			this.Controls.Add(this.label1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(186, 165);
			this.Name = "DragDropNameForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter new name";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DragDropNameForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox NewNameTextBox;
		private System.Windows.Forms.Button NewNameOkButton;
		private System.Windows.Forms.Button NewNameCancelButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label NewNameRevisionFilenameLabel;
	}
}
