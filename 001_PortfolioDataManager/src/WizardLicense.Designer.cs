namespace PortfolioDataManager
{
	partial class WizardLicense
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
			this.label1 = new System.Windows.Forms.Label();
			this.checkBoxAcceptLicense = new System.Windows.Forms.CheckBox();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(214, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please review the license agreement below.";
			// 
			// checkBoxAcceptLicense
			// 
			this.checkBoxAcceptLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxAcceptLicense.AutoSize = true;
			this.checkBoxAcceptLicense.Location = new System.Drawing.Point(4, 346);
			this.checkBoxAcceptLicense.Name = "checkBoxAcceptLicense";
			this.checkBoxAcceptLicense.Size = new System.Drawing.Size(172, 17);
			this.checkBoxAcceptLicense.TabIndex = 2;
			this.checkBoxAcceptLicense.Text = "I accept the license agreement";
			this.checkBoxAcceptLicense.UseVisualStyleBackColor = true;
			this.checkBoxAcceptLicense.CheckedChanged += new System.EventHandler(this.checkBoxAcceptLicense_CheckedChanged);
			// 
			// richTextBox1
			// 
			this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.richTextBox1.BackColor = System.Drawing.Color.White;
			this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox1.Location = new System.Drawing.Point(7, 20);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new System.Drawing.Size(424, 320);
			this.richTextBox1.TabIndex = 3;
			this.richTextBox1.Text = "";
			// 
			// WizardLicense
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.richTextBox1);
			this.Controls.Add(this.checkBoxAcceptLicense);
			this.Controls.Add(this.label1);
			this.Name = "WizardLicense";
			this.Size = new System.Drawing.Size(434, 366);
			this.VisibleChanged += new System.EventHandler(this.WizardLicense_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxAcceptLicense;
		private System.Windows.Forms.RichTextBox richTextBox1;
	}
}
