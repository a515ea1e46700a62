namespace PortfolioDataManager
{
    partial class MainWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.panelHeader = new System.Windows.Forms.Panel();
            this.pictureBox_Close = new System.Windows.Forms.PictureBox();
            this.label_Title = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel_Body = new System.Windows.Forms.Panel();
            this.panel_WizardPage = new System.Windows.Forms.Panel();
            this.panel_WizardPageNames = new System.Windows.Forms.Panel();
            this.label_PageNameTemplate = new System.Windows.Forms.Label();
            this.panel_Footer = new System.Windows.Forms.Panel();
            this.button_Help = new System.Windows.Forms.Button();
            this.button_Back = new System.Windows.Forms.Button();
            this.button_Next = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Close)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel_Body.SuspendLayout();
            this.panel_WizardPageNames.SuspendLayout();
            this.panel_Footer.SuspendLayout();
            this.panel6.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.White;
            this.panelHeader.Controls.Add(this.pictureBox_Close);
            this.panelHeader.Controls.Add(this.label_Title);
            this.panelHeader.Controls.Add(this.pictureBox1);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(514, 72);
            this.panelHeader.TabIndex = 6;
            this.panelHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseDown);
            this.panelHeader.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseMove);
            this.panelHeader.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseUp);
            // 
            // pictureBox_Close
            // 
            this.pictureBox_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox_Close.Location = new System.Drawing.Point(492, 0);
            this.pictureBox_Close.Name = "pictureBox_Close";
            this.pictureBox_Close.Size = new System.Drawing.Size(21, 21);
            this.pictureBox_Close.TabIndex = 2;
            this.pictureBox_Close.TabStop = false;
            this.pictureBox_Close.Click += new System.EventHandler(this.pictureBox_Close_Click);
            this.pictureBox_Close.MouseEnter += new System.EventHandler(this.pictureBox_Close_MouseEnter);
            this.pictureBox_Close.MouseLeave += new System.EventHandler(this.pictureBox_Close_MouseLeave);
            // 
            // label_Title
            // 
            this.label_Title.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label_Title.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Title.ForeColor = System.Drawing.Color.Gray;
            this.label_Title.Location = new System.Drawing.Point(88, 0);
            this.label_Title.Name = "label_Title";
            this.label_Title.Size = new System.Drawing.Size(396, 64);
            this.label_Title.TabIndex = 1;
            this.label_Title.Text = "Dalladex 6.0 Spatial Data Install";
            this.label_Title.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_Title.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseDown);
            this.label_Title.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseMove);
            this.label_Title.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseUp);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseDown);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseMove);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseUp);
            // 
            // panel_Body
            // 
            this.panel_Body.BackColor = System.Drawing.SystemColors.Control;
            this.panel_Body.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_Body.Controls.Add(this.panel_WizardPage);
            this.panel_Body.Controls.Add(this.panel_WizardPageNames);
            this.panel_Body.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Body.Location = new System.Drawing.Point(0, 72);
            this.panel_Body.Name = "panel_Body";
            this.panel_Body.Size = new System.Drawing.Size(514, 305);
            this.panel_Body.TabIndex = 7;
            // 
            // panel_WizardPage
            // 
            this.panel_WizardPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_WizardPage.Location = new System.Drawing.Point(104, 0);
            this.panel_WizardPage.Name = "panel_WizardPage";
            this.panel_WizardPage.Size = new System.Drawing.Size(408, 303);
            this.panel_WizardPage.TabIndex = 6;
            // 
            // panel_WizardPageNames
            // 
            this.panel_WizardPageNames.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel_WizardPageNames.Controls.Add(this.label_PageNameTemplate);
            this.panel_WizardPageNames.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel_WizardPageNames.Location = new System.Drawing.Point(0, 0);
            this.panel_WizardPageNames.Name = "panel_WizardPageNames";
            this.panel_WizardPageNames.Padding = new System.Windows.Forms.Padding(8, 8, 0, 0);
            this.panel_WizardPageNames.Size = new System.Drawing.Size(104, 303);
            this.panel_WizardPageNames.TabIndex = 7;
            // 
            // label_PageNameTemplate
            // 
            this.label_PageNameTemplate.Dock = System.Windows.Forms.DockStyle.Top;
            this.label_PageNameTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_PageNameTemplate.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.label_PageNameTemplate.Location = new System.Drawing.Point(8, 8);
            this.label_PageNameTemplate.Margin = new System.Windows.Forms.Padding(0);
            this.label_PageNameTemplate.Name = "label_PageNameTemplate";
            this.label_PageNameTemplate.Size = new System.Drawing.Size(96, 32);
            this.label_PageNameTemplate.TabIndex = 0;
            this.label_PageNameTemplate.Text = "Welcome";
            this.label_PageNameTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel_Footer
            // 
            this.panel_Footer.BackColor = System.Drawing.Color.White;
            this.panel_Footer.Controls.Add(this.button_Help);
            this.panel_Footer.Controls.Add(this.button_Back);
            this.panel_Footer.Controls.Add(this.button_Next);
            this.panel_Footer.Controls.Add(this.button_Cancel);
            this.panel_Footer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Footer.Location = new System.Drawing.Point(0, 377);
            this.panel_Footer.Name = "panel_Footer";
            this.panel_Footer.Size = new System.Drawing.Size(514, 41);
            this.panel_Footer.TabIndex = 8;
            this.panel_Footer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseDown);
            this.panel_Footer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseMove);
            this.panel_Footer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseUp);
            // 
            // button_Help
            // 
            this.button_Help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Help.Location = new System.Drawing.Point(432, 8);
            this.button_Help.Name = "button_Help";
            this.button_Help.Size = new System.Drawing.Size(72, 23);
            this.button_Help.TabIndex = 1;
            this.button_Help.Text = "Help";
            this.button_Help.UseVisualStyleBackColor = true;
            this.button_Help.Click += new System.EventHandler(this.button_Help_Click);
            // 
            // button_Back
            // 
            this.button_Back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Back.Location = new System.Drawing.Point(200, 8);
            this.button_Back.Name = "button_Back";
            this.button_Back.Size = new System.Drawing.Size(72, 23);
            this.button_Back.TabIndex = 0;
            this.button_Back.Text = "< &Back";
            this.button_Back.UseVisualStyleBackColor = true;
            this.button_Back.Click += new System.EventHandler(this.button_Back_Click);
            // 
            // button_Next
            // 
            this.button_Next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Next.Location = new System.Drawing.Point(272, 8);
            this.button_Next.Name = "button_Next";
            this.button_Next.Size = new System.Drawing.Size(72, 23);
            this.button_Next.TabIndex = 0;
            this.button_Next.Text = "&Next >";
            this.button_Next.UseVisualStyleBackColor = true;
            this.button_Next.Click += new System.EventHandler(this.button_Next_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(352, 8);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(72, 23);
            this.button_Cancel.TabIndex = 0;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // panel6
            // 
            this.panel6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel6.Controls.Add(this.panel_Body);
            this.panel6.Controls.Add(this.panelHeader);
            this.panel6.Controls.Add(this.panel_Footer);
            this.panel6.Location = new System.Drawing.Point(2, 2);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(518, 422);
            this.panel6.TabIndex = 9;
            // 
            // MainWindow
            // 
            this.AcceptButton = this.button_Next;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(522, 426);
            this.ControlBox = false;
            this.Controls.Add(this.panel6);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "MainWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.panelHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Close)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel_Body.ResumeLayout(false);
            this.panel_WizardPageNames.ResumeLayout(false);
            this.panel_Footer.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Label label_Title;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox_Close;
        private System.Windows.Forms.Panel panel_Body;
        private System.Windows.Forms.Panel panel_Footer;
        private System.Windows.Forms.Button button_Back;
        private System.Windows.Forms.Button button_Next;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Panel panel_WizardPage;
        private System.Windows.Forms.Panel panel_WizardPageNames;
        private System.Windows.Forms.Label label_PageNameTemplate;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Button button_Help;
    }
}
