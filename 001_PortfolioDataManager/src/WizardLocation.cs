/*
 * Builds the "Location" page of an install wizard, where the user picks a local install directory,
 * prepares a network install or registers from a network location. The constructor seeds the local
 * directory from an INI file or registry value, falling back to a built-in default. ModeChanged
 * enables only the path panel of the checked option. Each time the page is shown, it is enabled
 * only if the shared WizardInstall has at least one selected node.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace PortfolioDataManager
{
	public class WizardLocation : UserControl, IWizard
	{	WizardInstall m_wizardInstall;

		private IContainer components = null;
		private Panel panel_InstallDir;
		private Button button_BrowseDir;
		internal TextBox textBox_InstallDir;
		internal RadioButton radioButton_InstallNetwork;
		internal RadioButton radioButton_InstallLocal;
		private Panel panel_PrepareNetwork;
		internal TextBox textBox_Preparenetwork;
		private Button button_PrepareNetworkBrowse;
		internal RadioButton radioButton_PrepareNetwork;

		public WizardLocation(bool bIsValidNetworkInstall, WizardInstall wizardInstall)
		{
			InitializeComponent();
			m_wizardInstall = wizardInstall;
			
			// The network-register option stays visible but cannot be picked when the caller
			// reports no valid network install.
			if (!bIsValidNetworkInstall)
				radioButton_InstallNetwork.Enabled = false;

			String strDataProductsPath = Constants.DefaultInstallDir;

			if (Constants.bIniFilesInstallMethod)
			{
				TaldaRio.IniFile iniFile = new TaldaRio.IniFile(Constants.DataProductsIniPath, false);
				// The current default is passed as the fallback, so a missing key leaves
				// Constants.DefaultInstallDir in place.
				strDataProductsPath = iniFile.Get("Settings", "DefaultInstallPath", strDataProductsPath);
			}
			else
			{
				using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\TELBELOR\\DataProducts", false))
					if (key != null)
						strDataProductsPath = key.GetValue("DefaultInstallPath", strDataProductsPath).ToString();
			}
		
			textBox_InstallDir.Text = strDataProductsPath;
			// Syncs the panels with the initial radio state, where InstallLocal is checked: the
			// local panel is enabled and the prepare panel disabled.
			ModeChanged(null, null);

			this.VisibleChanged += new EventHandler(WizardLocation_VisibleChanged);	
		}

		void WizardLocation_VisibleChanged(object sender, EventArgs e)
		{
			// Rechecked on every show, so the page follows the current selection count.
			if (this.Visible)
				// only enabled if at least 1 product is selected
				Enabled = m_wizardInstall.m_ListSelectedNodes.Count > 0;
		}

		public String WizardPageName
		{	get { return "Location"; }
		}

		private void button_BrowseDir_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = textBox_InstallDir.Text;
			dialog.Description = "Install Directory";
			// Cancelling the dialog leaves the typed path unchanged.
			if (dialog.ShowDialog(this) == DialogResult.OK)
				textBox_InstallDir.Text = dialog.SelectedPath;
			dialog.Dispose();
		}

		private void ModeChanged(object sender, EventArgs e)
		{
			panel_InstallDir.Enabled = radioButton_InstallLocal.Checked;
			panel_PrepareNetwork.Enabled = radioButton_PrepareNetwork.Checked;
		}

		private void button_PrepareNetworkBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = textBox_Preparenetwork.Text;
			dialog.Description = "Network Install Directory";
			if (dialog.ShowDialog(this) == DialogResult.OK)
				textBox_Preparenetwork.Text = dialog.SelectedPath;
			dialog.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel_InstallDir = new Panel();
			this.textBox_InstallDir = new TextBox();
			this.button_BrowseDir = new Button();
			this.radioButton_InstallNetwork = new RadioButton();
			this.radioButton_InstallLocal = new RadioButton();
			this.panel_PrepareNetwork = new Panel();
			this.textBox_Preparenetwork = new TextBox();
			this.button_PrepareNetworkBrowse = new Button();
			this.radioButton_PrepareNetwork = new RadioButton();
			this.panel_InstallDir.SuspendLayout();
			this.panel_PrepareNetwork.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel_InstallDir
			// 
			this.panel_InstallDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panel_InstallDir.Controls.Add(this.textBox_InstallDir);
			this.panel_InstallDir.Controls.Add(this.button_BrowseDir);
			this.panel_InstallDir.Location = new Point(24, 28);
			this.panel_InstallDir.Name = "panel_InstallDir";
			this.panel_InstallDir.Size = new Size(376, 24);
			this.panel_InstallDir.TabIndex = 1;
			// 
			// textBox_InstallDir
			// 
			this.textBox_InstallDir.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_InstallDir.AutoCompleteMode = AutoCompleteMode.Suggest;
			this.textBox_InstallDir.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
			this.textBox_InstallDir.Location = new Point(0, 0);
			this.textBox_InstallDir.Name = "textBox_InstallDir";
			this.textBox_InstallDir.Size = new Size(352, 20);
			this.textBox_InstallDir.TabIndex = 0;
			// 
			// button_BrowseDir
			// 
			this.button_BrowseDir.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.button_BrowseDir.Location = new Point(352, 0);
			this.button_BrowseDir.Name = "button_BrowseDir";
			this.button_BrowseDir.Size = new Size(24, 20);
			this.button_BrowseDir.TabIndex = 1;
			this.button_BrowseDir.Text = "...";
			this.button_BrowseDir.UseVisualStyleBackColor = true;
			this.button_BrowseDir.Click += new EventHandler(this.button_BrowseDir_Click);
			// 
			// radioButton_InstallNetwork
			// 
			this.radioButton_InstallNetwork.AutoSize = true;
			this.radioButton_InstallNetwork.Location = new Point(8, 120);
			this.radioButton_InstallNetwork.Name = "radioButton_InstallNetwork";
			this.radioButton_InstallNetwork.Size = new Size(183, 17);
			this.radioButton_InstallNetwork.TabIndex = 4;
			this.radioButton_InstallNetwork.Text = "Register from a Network Location";
			this.radioButton_InstallNetwork.UseVisualStyleBackColor = true;
			this.radioButton_InstallNetwork.CheckedChanged += new EventHandler(this.ModeChanged);
			// 
			// radioButton_InstallLocal
			// 
			this.radioButton_InstallLocal.AutoSize = true;
			this.radioButton_InstallLocal.Checked = true;
			this.radioButton_InstallLocal.Location = new Point(8, 8);
			this.radioButton_InstallLocal.Name = "radioButton_InstallLocal";
			this.radioButton_InstallLocal.Size = new Size(147, 17);
			this.radioButton_InstallLocal.TabIndex = 0;
			this.radioButton_InstallLocal.Text = "Install to a Local Directory";
			this.radioButton_InstallLocal.UseVisualStyleBackColor = true;
			this.radioButton_InstallLocal.CheckedChanged += new EventHandler(this.ModeChanged);
			// 
			// panel_PrepareNetwork
			// 
			this.panel_PrepareNetwork.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panel_PrepareNetwork.Controls.Add(this.textBox_Preparenetwork);
			this.panel_PrepareNetwork.Controls.Add(this.button_PrepareNetworkBrowse);
			this.panel_PrepareNetwork.Location = new Point(24, 84);
			this.panel_PrepareNetwork.Name = "panel_PrepareNetwork";
			this.panel_PrepareNetwork.Size = new Size(376, 24);
			this.panel_PrepareNetwork.TabIndex = 3;
			// 
			// textBox_Preparenetwork
			// 
			this.textBox_Preparenetwork.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_Preparenetwork.AutoCompleteMode = AutoCompleteMode.Suggest;
			this.textBox_Preparenetwork.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
			this.textBox_Preparenetwork.Location = new Point(0, 0);
			this.textBox_Preparenetwork.Name = "textBox_Preparenetwork";
			this.textBox_Preparenetwork.Size = new Size(352, 20);
			this.textBox_Preparenetwork.TabIndex = 0;
			// 
			// button_PrepareNetworkBrowse
			// 
			this.button_PrepareNetworkBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.button_PrepareNetworkBrowse.Location = new Point(352, 0);
			this.button_PrepareNetworkBrowse.Name = "button_PrepareNetworkBrowse";
			this.button_PrepareNetworkBrowse.Size = new Size(24, 20);
			this.button_PrepareNetworkBrowse.TabIndex = 1;
			this.button_PrepareNetworkBrowse.Text = "...";
			this.button_PrepareNetworkBrowse.UseVisualStyleBackColor = true;
			this.button_PrepareNetworkBrowse.Click += new EventHandler(this.button_PrepareNetworkBrowse_Click);
			// 
			// radioButton_PrepareNetwork
			// 
			this.radioButton_PrepareNetwork.AutoSize = true;
			this.radioButton_PrepareNetwork.Location = new Point(8, 64);
			this.radioButton_PrepareNetwork.Name = "radioButton_PrepareNetwork";
			this.radioButton_PrepareNetwork.Size = new Size(144, 17);
			this.radioButton_PrepareNetwork.TabIndex = 2;
			this.radioButton_PrepareNetwork.Text = "Prepare a Network Install";
			this.radioButton_PrepareNetwork.UseVisualStyleBackColor = true;
			// 
			// WizardLocation
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panel_PrepareNetwork);
			this.Controls.Add(this.radioButton_PrepareNetwork);
			this.Controls.Add(this.panel_InstallDir);
			this.Controls.Add(this.radioButton_InstallNetwork);
			this.Controls.Add(this.radioButton_InstallLocal);
			this.Name = "WizardLocation";
			this.Size = new Size(409, 285);
			this.panel_InstallDir.ResumeLayout(false);
			this.panel_InstallDir.PerformLayout();
			this.panel_PrepareNetwork.ResumeLayout(false);
			this.panel_PrepareNetwork.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
