/*
 * Shows one label as the wizard's welcome page, choosing the uninstall or install welcome text
 * from Constants by the constructor's first flag.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Security.Principal;

using TaldaRio;

namespace PortfolioDataManager {
	public class WizardWelcome : UserControl, IWizard
	{
        private System.ComponentModel.IContainer components;
        private Label label_WelcomeMessage;

        public WizardWelcome(bool bUninstall, bool bUninstallValid, bool bInstallValid)
        {
            InitializeComponent();
            // bUninstall picks the message, which always replaces the placeholder text set in
            // InitializeComponent.
            if (bUninstall)
                label_WelcomeMessage.Text = Constants.WelcomeUninstallMessage;
            else
                label_WelcomeMessage.Text = Constants.WelcomeMessage;
        }

        public string WizardPageName
        {
            get { return "Welcome"; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the label text here is a placeholder the constructor overwrites.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_WelcomeMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_WelcomeMessage
            // 
            this.label_WelcomeMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_WelcomeMessage.Location = new System.Drawing.Point(8, 8);
            this.label_WelcomeMessage.Name = "label_WelcomeMessage";
            this.label_WelcomeMessage.Size = new System.Drawing.Size(312, 160);
            this.label_WelcomeMessage.TabIndex = 0;
            this.label_WelcomeMessage.Text = "Welcome to the XXX Install.  Blah Blah Blah";
            // 
            // WizardWelcome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label_WelcomeMessage);
            this.Name = "WizardWelcome";
            this.Size = new System.Drawing.Size(331, 179);
            this.ResumeLayout(false);
        }
    }
}
