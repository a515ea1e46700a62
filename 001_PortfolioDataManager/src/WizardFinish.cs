/*
 * Final wizard page that shows a completion message and a link that launches a license manager
 * executable. The constructor sets the install or uninstall message from its flag. Each time the
 * page becomes visible, the message is chosen again from the count of selected nodes in the shared
 * WizardInstall, so that later check replaces the flag's choice. Clicking the link reads an
 * install directory from the registry, checking the machine hive before the current-user hive. It
 * tries a 64-bit layout and then a 32-bit layout, and starts the first executable it finds on
 * disk, or shows an error box.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PortfolioDataManager
{
    public class WizardFinish : UserControl, IWizard
    {
        /// <summary>
        /// Source of the selected-node list that decides the message; when null, the visibility
        /// check is skipped and the constructor's text stays.
        /// </summary>
        private WizardInstall m_wizardInstall = null;
        private IContainer components;
        private LinkLabel linkLabel_ManagerLicenses;
        internal Label label_ConstantFinishMessage;
        internal TextBox textBox_FinishMessage;

        public WizardFinish(bool bUninstall, WizardInstall wizardInstall)
        {
            InitializeComponent();
            m_wizardInstall = wizardInstall;

            // The flag only sets the initial text, since the visibility handler may overwrite it
            // before the user sees the page.
            if (bUninstall)
            {
                label_ConstantFinishMessage.Text = Constants.FinishUninstallMessage;
            }
            else
            {
                label_ConstantFinishMessage.Text = Constants.FinishMessage;
            }

            // Without this subscription the message would stay fixed at the constructor's choice
            // even if the selection changes.
            this.VisibleChanged += new System.EventHandler(this.WizardFinish_VisibleChanged);
        }

        private void WizardFinish_VisibleChanged(object sender, System.EventArgs e)
        {
            // Checked again each time the page is shown, since the selection can change after
            // construction. An empty selection shows the uninstall message, any other the install
            // message.
            if (this.Visible == true && m_wizardInstall != null)
            {
                label_ConstantFinishMessage.Text = m_wizardInstall.m_ListSelectedNodes.Count == 0 ? Constants.FinishUninstallMessage : Constants.FinishMessage;
            }
        }

        #region IWizard Members

        public string WizardPageName
        {
            // Fixed title the wizard reads through IWizard for this page.
            get { return "Complete"; }
        }

        private void linkLabel_ManagerLicenses_LinkClicked(object sender,
            System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Get the install dir of the Designer to find the license manager.
                Microsoft.Win32.RegistryKey regKeyLocalMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\TELBELOR\\Dalladex", false);
                // Both strings start empty, so a zero Length below means "not found"; the path is
                // filled only after File.Exists confirms the file.
                string strInstallDir = "";
                string strLicenseManagerPath = "";
                if (regKeyLocalMachine != null)
                {
                    // The "" default turns a missing value into an empty string instead of null.
                    // For example, InstallDir64 = C:\X gives C:\X\bin32\ plus the exe name, and if
                    // that file is absent the InstallDir value is tried with the exe directly
                    // under it.
                    strInstallDir = regKeyLocalMachine.GetValue("InstallDir64", "").ToString();
                    if (strInstallDir.Length > 0 && File.Exists(
                        strInstallDir + "\\bin32\\TelbelorLicenseManager.exe"))
                    {
                        strLicenseManagerPath = strInstallDir + "\\bin32\\TelbelorLicenseManager.exe";
                    }
                    else
                    {
                        // If the 64bit path isn't listed in the registry, check for the 32 bit
                        strInstallDir = regKeyLocalMachine.GetValue("InstallDir", "").ToString();
                        if (strInstallDir.Length > 0 && File.Exists(
                                strInstallDir + "\\TelbelorLicenseManager.exe"))
                        {
                            strLicenseManagerPath = strInstallDir + "\\TelbelorLicenseManager.exe";
                        }
                    }
                }
                // The current-user hive is consulted only when the machine hive gave no existing
                // file, whether the key was missing or neither layout held the exe.
                if (strLicenseManagerPath.Length == 0)
                {
                    // If we couldn't find the license manager for the machine, then look to the current user.
                    Microsoft.Win32.RegistryKey regKeyCurrentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\TELBELOR\\Dalladex", false);
                    if (regKeyCurrentUser != null)
                    {
                        strInstallDir = regKeyCurrentUser.GetValue("InstallDir64", "").ToString();
                        if (strInstallDir.Length > 0 && File.Exists(strInstallDir + "\\bin32\\TelbelorLicenseManager.exe"))
                        {
                            strLicenseManagerPath = strInstallDir + "\\bin32\\TelbelorLicenseManager.exe";
                        }
                        else
                        {
                            // If the 64bit path isn't listed in the registry, check for the 32 bit
                            strInstallDir = regKeyCurrentUser.GetValue("InstallDir", "").ToString();
                            if (strInstallDir.Length > 0 && File.Exists(
                                    strInstallDir + "\\TelbelorLicenseManager.exe"))
                            {
                                strLicenseManagerPath = strInstallDir + "\\TelbelorLicenseManager.exe";
                            }
                        }
                    }
                }
                if (strLicenseManagerPath.Length > 0)
                {
                    // An empty argument string is passed, and the process is started without
                    // waiting for it.
                    System.Diagnostics.Process.Start(strLicenseManagerPath, "");
                }
                else
                {
                    MessageBox.Show("There was an error starting the license manager.  It may not be installed.",
                                    Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (System.Exception)
            {
                // Any exception from the registry lookup or the launch ends here, with a wording
                // slightly different from the not-found case.
                MessageBox.Show("There was an error starting the license manager.  It may not be installed properly.",
                                Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        #endregion

        #region Clean up

        /// <summary>
        /// Designer components are released only on explicit disposal, not from the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The link's LinkClicked wiring in this method is what connects the license lookup. The
        /// read-only multiline text box is anchored on all four sides, so it stretches with the
        /// page while the link stays at the bottom left.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_ConstantFinishMessage = new System.Windows.Forms.Label();
            this.linkLabel_ManagerLicenses = new System.Windows.Forms.LinkLabel();
            this.textBox_FinishMessage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label_ConstantFinishMessage
            // 
            this.label_ConstantFinishMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_ConstantFinishMessage.Location = new System.Drawing.Point(8, 8);
            this.label_ConstantFinishMessage.Name = "label_ConstantFinishMessage";
            this.label_ConstantFinishMessage.Size = new System.Drawing.Size(384, 56);
            this.label_ConstantFinishMessage.TabIndex = 1;
            this.label_ConstantFinishMessage.Text = "Congratulations - you have finished.";
            // 
            // linkLabel_ManagerLicenses
            // 
            this.linkLabel_ManagerLicenses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabel_ManagerLicenses.AutoSize = true;
            this.linkLabel_ManagerLicenses.Location = new System.Drawing.Point(8, 376);
            this.linkLabel_ManagerLicenses.Name = "linkLabel_ManagerLicenses";
            this.linkLabel_ManagerLicenses.Size = new System.Drawing.Size(118, 13);
            this.linkLabel_ManagerLicenses.TabIndex = 5;
            this.linkLabel_ManagerLicenses.TabStop = true;
            this.linkLabel_ManagerLicenses.Text = "Open License Manager";
            this.linkLabel_ManagerLicenses.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_ManagerLicenses_LinkClicked);
            // 
            // textBox_FinishMessage
            // 
            this.textBox_FinishMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_FinishMessage.Location = new System.Drawing.Point(8, 72);
            this.textBox_FinishMessage.Multiline = true;
            this.textBox_FinishMessage.Name = "textBox_FinishMessage";
            this.textBox_FinishMessage.ReadOnly = true;
            this.textBox_FinishMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox_FinishMessage.Size = new System.Drawing.Size(384, 296);
            this.textBox_FinishMessage.TabIndex = 6;
            // 
            // WizardFinish
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBox_FinishMessage);
            this.Controls.Add(this.linkLabel_ManagerLicenses);
            this.Controls.Add(this.label_ConstantFinishMessage);
            this.Name = "WizardFinish";
            this.Size = new System.Drawing.Size(400, 400);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
