/*
 * Shows the license agreement from an embedded RTF resource and tracks whether the user ticked the
 * accept box. The given delegate is called each time the box changes and each time the page
 * becomes visible.
 */
using System;
using System.Windows.Forms;

namespace PortfolioDataManager
{
	public partial class WizardLicense
		: UserControl, IWizard
	{
		private bool m_bLicenseAccepted;

		public event setLicenseAcceptedDelegate valueChanged;


		public WizardLicense(setLicenseAcceptedDelegate setLicenseAccepted)
		{
			InitializeComponent();

			System.IO.Stream file = typeof(WizardLicense).Assembly.GetManifestResourceStream("PortfolioDataManager.license.rtf");
			var reader = new System.IO.StreamReader(file);
			richTextBox1.Rtf = reader.ReadToEnd();

			if (setLicenseAccepted != null)
			{
				// Assigning instead of using += means the constructor's delegate is the only
				// subscriber at this point.
				valueChanged = setLicenseAccepted;
			}

		}
		public string WizardPageName
		{
			get { return "License"; }
		}

		public bool LicenseAccepted
		{
			get { return m_bLicenseAccepted; }
		}

		public delegate void setLicenseAcceptedDelegate();

		private void checkBoxAcceptLicense_CheckedChanged(object sender, EventArgs e)
		{
			m_bLicenseAccepted = checkBoxAcceptLicense.Checked;
			if (valueChanged != null)
			{
				valueChanged();
			}
		}

		private void WizardLicense_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible && valueChanged != null)
			{
				valueChanged();
			}
		}


	}
}
