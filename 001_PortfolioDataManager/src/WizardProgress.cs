/*
 * A wizard page shows install or uninstall progress. Worker-thread callers report text and a 0..1
 * fraction through SetText and SetProgress, which store the values under a lock. The values reach
 * the controls at most about every 500 ms, marshalled to the UI thread. Each call returns whether
 * Cancel was pressed, so the worker polls cancellation as it reports. SetNumProducts sets the
 * total and resets the count, which SetProduct raises by one per call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace PortfolioDataManager
{
	public class WizardProgress : UserControl, TaldaRio._7ZipClient.IProgress, IWizard
	{	Boolean m_bCanceled = false;
		Stopwatch m_sw;
		object thisLock = new Object();
		/// <summary>
		/// Stopwatch milliseconds of the last UI push; SetText with bForce resets it to 0, so the
		/// next check passes once the stopwatch is past 500 ms.
		/// </summary>
		long nLastUpdate;
		String strCurrentText = "";
		bool bFileChanged = false;
		double dCurrentProgress = 0;
		int m_nNumProducts, m_nCurrentProduct = 0;
		bool bUninstall = false;

		private IContainer components = null;
		private Label label_CurrentProduct;
		private Button button_Cancel;
		private Label label_StatusMessage;
		private ProgressBar progressBar1;

		public WizardProgress(bool bUninstall)
		{
			InitializeComponent();
			this.bUninstall = bUninstall;
			m_sw = Stopwatch.StartNew();
		}
		public void Reset()
		{
			progressBar1.Value = 0;
			SetNumProducts(0);
			button_Cancel.Enabled = true;
			m_bCanceled = false;
		}
		public void SetNumProducts(int nNumProducts)
		{
			m_nNumProducts = nNumProducts;
			m_nCurrentProduct = 0;
		}

		delegate void SetProductDelegate(String strDescription);
		public void SetProduct(String strDescription)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new SetProductDelegate(SetProduct), new object[] { strDescription });
				return;
			}
			m_nCurrentProduct++;
			// Doubling each & stops the label from treating it as a mnemonic prefix.
			label_CurrentProduct.Text = m_nCurrentProduct.ToString() + " of " + m_nNumProducts.ToString() + ": " + strDescription.Replace("&","&&");

			label_StatusMessage.Text = "";
		}

		delegate void DoSetProgressDelegate();
		void DoSetProgress()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new DoSetProgressDelegate(DoSetProgress), new object[] { });
				return;
			}

			lock (thisLock)
			{
				if (bFileChanged)
				{
					label_StatusMessage.Text = strCurrentText;
					bFileChanged = false;
				}
				// dCurrentProgress is a fraction: 0.42 becomes bar value 42 on the default 0..100
				// range.
				progressBar1.Value = Convert.ToInt32(dCurrentProgress * 100);
			}
		}

		// only update the UI every once in a while
		void SetProgress()
		{
			long elapsed = m_sw.ElapsedMilliseconds;
			// With the last push at 1000 ms, a call at 1400 is skipped and one at 1600 pushes; a
			// skipped value stays stored and shows only if a later call pushes.
			if (nLastUpdate < elapsed - 500)
			{
				nLastUpdate = elapsed;
				DoSetProgress();
			}
		}
		public Boolean SetText(String strText, Boolean bForce)
		{
			lock (thisLock)
			{
				if (bForce)
					nLastUpdate = 0;
				strCurrentText = strText;
				bFileChanged = true;
			}
			SetProgress();
			return m_bCanceled;
		}
		public Boolean SetText(String strText)
		{
			return SetText(strText, false);
		}
		public Boolean SetProgress(double dProgress)
		{
			lock (thisLock)
				dCurrentProgress = dProgress;
			SetProgress();
			return m_bCanceled;
		}
		public bool RequestCancel()
		{ return m_bCanceled;
		}

		private void button_Cancel_Click(object sender, EventArgs e)
		{
			m_bCanceled = true;
			button_Cancel.Enabled = false;
		}

		public String WizardPageName
		{ get { return (!bUninstall)? "Installing" : "Uninstalling";  }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label_CurrentProduct = new Label();
			this.button_Cancel = new Button();
			this.label_StatusMessage = new Label();
			this.progressBar1 = new ProgressBar();
			this.SuspendLayout();
			// 
			// label_CurrentProduct
			// 
			this.label_CurrentProduct.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label_CurrentProduct.Location = new Point(7, 8);
			this.label_CurrentProduct.Name = "label_CurrentProduct";
			this.label_CurrentProduct.Size = new Size(385, 31);
			this.label_CurrentProduct.TabIndex = 7;
			this.label_CurrentProduct.Text = "Installing...";
			this.label_CurrentProduct.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = AnchorStyles.Top;
			this.button_Cancel.Location = new Point(156, 128);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new Size(88, 23);
			this.button_Cancel.TabIndex = 6;
			this.button_Cancel.Text = "Cancel Install";
			this.button_Cancel.UseVisualStyleBackColor = true;
			this.button_Cancel.Click += new EventHandler(this.button_Cancel_Click);
			// 
			// label_StatusMessage
			// 
			this.label_StatusMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label_StatusMessage.Location = new Point(7, 48);
			this.label_StatusMessage.Name = "label_StatusMessage";
			this.label_StatusMessage.Size = new Size(385, 40);
			this.label_StatusMessage.TabIndex = 5;
			this.label_StatusMessage.Text = "Current File: ";
			this.label_StatusMessage.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.progressBar1.Location = new Point(7, 96);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(385, 23);
			this.progressBar1.Step = 1;
			this.progressBar1.TabIndex = 4;
			// 
			// WizardProgress
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.label_CurrentProduct);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.label_StatusMessage);
			this.Controls.Add(this.progressBar1);
			this.Name = "WizardProgress";
			this.Size = new Size(400, 156);
			this.ResumeLayout(false);
		}
	}
}
