namespace PortfolioDataManager
{
	partial class WizardInstall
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button_InstallNone = new System.Windows.Forms.Button();
			this.button_InstallAll = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.treeInstalls = new TaldaRio.TreeEnumerator.TreeEnumeratorGUI();
			this.SuspendLayout();
			// 
			// button_InstallNone
			// 
			this.button_InstallNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_InstallNone.Location = new System.Drawing.Point(416, 56);
			this.button_InstallNone.Name = "button_InstallNone";
			this.button_InstallNone.Size = new System.Drawing.Size(55, 23);
			this.button_InstallNone.TabIndex = 13;
			this.button_InstallNone.Text = "None";
			this.button_InstallNone.UseVisualStyleBackColor = true;
			this.button_InstallNone.Click += new System.EventHandler(this.button_InstallNone_Click);
			// 
			// button_InstallAll
			// 
			this.button_InstallAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_InstallAll.Location = new System.Drawing.Point(416, 27);
			this.button_InstallAll.Name = "button_InstallAll";
			this.button_InstallAll.Size = new System.Drawing.Size(55, 23);
			this.button_InstallAll.TabIndex = 12;
			this.button_InstallAll.Text = "All";
			this.button_InstallAll.UseVisualStyleBackColor = true;
			this.button_InstallAll.Click += new System.EventHandler(this.button_InstallAll_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(164, 13);
			this.label1.TabIndex = 10;
			this.label1.Text = "Choose Which Datasets to Install";
			// 
			// treeInstalls
			// 
			this.treeInstalls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.treeInstalls.Location = new System.Drawing.Point(8, 24);
			this.treeInstalls.Name = "treeInstalls";
			this.treeInstalls.Size = new System.Drawing.Size(407, 317);
			this.treeInstalls.TabIndex = 36;
			// 
			// WizardInstall
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.treeInstalls);
			this.Controls.Add(this.button_InstallNone);
			this.Controls.Add(this.button_InstallAll);
			this.Controls.Add(this.label1);
			this.Name = "WizardInstall";
			this.Size = new System.Drawing.Size(474, 344);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button button_InstallNone;
		private System.Windows.Forms.Button button_InstallAll;
		private System.Windows.Forms.Label label1;
		private TaldaRio.TreeEnumerator.TreeEnumeratorGUI treeInstalls;
	}
}
