/*
 * Runs an install/uninstall wizard in a borderless window. The constructor reads settings, decides
 * between uninstall and install mode from the arguments, and builds an ordered page list with a
 * name label for each page. One page at a time is then shown through nCurrentWizardPage and
 * RefreshCurrentPage. A page's role comes from its distance to the end of the list: the last page
 * is Finish, the second to last is Progress, and the third to last starts the job. DoFinish
 * gathers selections, confirms uninstalls, writes the summary and hands off to Run.DoRun.
 * RunComplete, marshalled onto the UI thread, then moves one page forward on success or one back
 * on error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace PortfolioDataManager
{
    public partial class MainWindow : Form
    {
        #region Constructor

        public MainWindow(string[] args)
        {
            InitializeComponent();



            // Settings must be loaded first, because the help button, window text and title below
            // all read them.
            Constants.ReadIni(args);

            this.button_Help.Enabled = !String.IsNullOrEmpty(Constants.HelpLink);

            this.Text = Constants.AppName;

            this.label_Title.Text = Constants.ProductName;


            // GetIcon returns null on failure, so either close image may be missing without any
            // error.
            m_ImageClose = GetIcon("PortfolioDataManager.Close.PNG");
            m_ImageCloseActive = GetIcon("PortfolioDataManager.CloseActive.png");
            pictureBox_Close.Image = m_ImageClose;

            for (int i = 0; i < args.Length; i++)
            {
                // Any argument may ask for uninstall mode; the match is exact and case-sensitive.
                if (args[i] == "/Uninstall")
                    bUninstall = true;
            }

            // The uninstall wizard is created in both modes, because the welcome page, page list
            // and DoFinish all read its counts and selections.
            m_wizardUninstall = new WizardUninstall(bUninstall, false, "all", "");

            if (!bUninstall)
            {
                try
                {
                    m_wizardInstall = new WizardInstall(false, "all", "", true);
                    m_wizardUninstall.SetInstall(m_wizardInstall, false);
                }
                catch
                {
                    // The constructor returns before any page is added, so the form has no pages
                    // and none is shown; bVersionFailure is the only sign of this state.
                    bVersionFailure = true;
                    return;
                }
            }

            // In uninstall mode m_wizardInstall stays null; the && short-circuit keeps NumInstalls
            // from being read then.
            m_WizardPages.Add(new WizardPageInfo(new WizardWelcome(bUninstall, m_wizardUninstall.NumUninstalls > 0, !bUninstall && m_wizardInstall.NumInstalls > 0)));
            if (!bUninstall)
            {
                // Passing nextButtonEnabled lets the license page switch Next on or off as
                // acceptance changes.
                m_wizardLicense = new WizardLicense(new WizardLicense.setLicenseAcceptedDelegate(nextButtonEnabled));
                m_WizardPages.Add(new WizardPageInfo(m_wizardLicense));
            }
            if (!bUninstall && m_wizardInstall.NumInstalls > 0)
            {
                m_WizardPages.Add(new WizardPageInfo(m_wizardInstall));
                // The location page is created here but added only after the uninstall page. The
                // fullest order is Welcome, License, Install, Uninstall, Location, Progress,
                // Finish.
                m_wizardLocation = new WizardLocation(m_wizardInstall.m_bIsValidNetworkInstall, m_wizardInstall);
            }
            if (m_wizardUninstall.NumUninstalls > 0)
                m_WizardPages.Add(new WizardPageInfo(m_wizardUninstall));
            if (!bUninstall && m_wizardInstall.NumInstalls > 0)
            {
                m_WizardPages.Add(new WizardPageInfo(m_wizardLocation));
            }

            // Progress and Finish must stay the last two pages, because RefreshCurrentPage and
            // button_Next_Click find them by position. For example, uninstall mode with uninstalls
            // gives Welcome, Uninstall, Progress, Finish, so Next on Uninstall starts the job.
            // With no uninstalls it gives three pages, and Next on Welcome starts it.
            m_wizardProgress = new WizardProgress(bUninstall);
            m_WizardPages.Add(new WizardPageInfo(m_wizardProgress));

            m_wizardFinish = new WizardFinish(bUninstall, m_wizardInstall);
            m_WizardPages.Add(new WizardPageInfo(m_wizardFinish));

            // Each page must be a UserControl, or the cast yields null. Labels copy only the
            // template's font.
            foreach (WizardPageInfo item in m_WizardPages)
            {
                Label lbl = new Label();
                lbl.Font = label_PageNameTemplate.Font;
                lbl.Text = item.wiz.WizardPageName;
                lbl.Dock = DockStyle.Top;
                item.label = lbl;

                UserControl w = item.wiz as UserControl;
                w.Visible = false;
                w.Dock = DockStyle.Fill;
                panel_WizardPage.Controls.Add(w);
            }

            // Top-docked controls added later are placed above earlier ones, so adding in reverse
            // puts the first page's label at the top.
            for (int i = m_WizardPages.Count - 1; i >= 0; i--)
            {
                panel_WizardPageNames.Controls.Add(m_WizardPages[i].label);
            }
            // The template label exists only to supply the font and is discarded once every label
            // has been made.
            panel_WizardPageNames.Controls.Remove(label_PageNameTemplate);
            this.label_PageNameTemplate.Dispose();
            this.label_PageNameTemplate = null;

            RefreshCurrentPage();
        }

        #endregion Constructor

        #region Decls

        private Image m_ImageClose;
        private Image m_ImageCloseActive;
        private class WizardPageInfo
        {
            public IWizard wiz;
            public Label label;
            public WizardPageInfo(IWizard wiz)
            {
                this.wiz = wiz;
            }

        }

        private List<WizardPageInfo> m_WizardPages = new List<WizardPageInfo>();
        private int nCurrentWizardPage = 0;

        internal WizardUninstall m_wizardUninstall = null;
        private WizardInstall m_wizardInstall = null;
        private WizardLicense m_wizardLicense = null;
        private WizardLocation m_wizardLocation = null;
        internal WizardProgress m_wizardProgress = null;
        private WizardFinish m_wizardFinish = null;

        internal bool bUninstall = false;
        internal bool bVersionFailure = false;

        //For panelHeader dragging
        private Point m_dragOriginPoint;
        private bool bMove = false;

        #endregion Decls

        #region Methods

        /// <summary>
        /// Resets every label to grey and hides every page, then highlights and shows only the
        /// current one. The close box and footer are re-enabled on each call, so leaving the
        /// Progress page unlocks them again.
        /// </summary>
        private void RefreshCurrentPage()
        {
            foreach (WizardPageInfo w in m_WizardPages)
            {
                w.label.ForeColor = SystemColors.ControlLight;
                (w.wiz as UserControl).Visible = false;
            }
            m_WizardPages[nCurrentWizardPage].label.ForeColor = SystemColors.WindowText;
            (m_WizardPages[nCurrentWizardPage].wiz as UserControl).Visible = true;

            // Back is disabled on the first page and on the Finish page, where nothing may be
            // undone.
            button_Back.Enabled = !((nCurrentWizardPage == 0) || (nCurrentWizardPage == (m_WizardPages.Count - 1)));
            pictureBox_Close.Enabled = true;

            panel_Footer.Enabled = true;

            string strCurrentPageName = m_WizardPages[nCurrentWizardPage].label.Text;
            // The match depends on the license page's WizardPageName being exactly "License"; any
            // other page keeps Next enabled.
            button_Next.Enabled = (strCurrentPageName == "License" && m_wizardLicense != null) ? this.m_wizardLicense.LicenseAccepted : true;

            // With seven pages, index 6 shows Close, index 5 locks navigation during the run, and
            // index 4 relabels Next as Finish. With three pages, index 0 is the start page, so
            // Welcome itself shows Finish.
            if (nCurrentWizardPage == (m_WizardPages.Count - 1))
            {
                // Finish activated
                button_Next.Text = "&Close";
                button_Cancel.Enabled = false;
            }
            else if (nCurrentWizardPage == (m_WizardPages.Count - 2))
            {
                // Progress activated
                pictureBox_Close.Enabled = false;
                panel_Footer.Enabled = false;
            }
            else if (nCurrentWizardPage == (m_WizardPages.Count - 3))
            {
                // Next on this page starts the job, hence the Finish strList.
                button_Next.Text = "&Finish";
            }
            else
            {
                button_Next.Text = "&Next >";
            }
        }

        /// <summary>
        /// Loads an embedded resource by its full manifest name. A missing resource gives a null
        /// stream, which makes Image.FromStream throw. That exception and any other are swallowed,
        /// and the method returns null.
        /// </summary>
        public Image GetIcon(string iconName)
        {
            try
            {
                System.IO.Stream myStream = this.GetType().Assembly.GetManifestResourceStream(iconName);
                Image buttonImage = Image.FromStream(myStream);
                ((Bitmap)buttonImage).MakeTransparent();
                return buttonImage;
            }
            catch (Exception)
            {
            }
            return null;
        }

        #endregion Methods

        #region Event Handlers

        private void button_Back_Click(object sender, EventArgs e)
        {
            if (nCurrentWizardPage > 0)
            {
                nCurrentWizardPage--;
                RefreshCurrentPage();
            }
        }

        /// <summary>
        /// Called back by the license page; it reads the acceptance flag directly rather than
        /// taking a value.
        /// </summary>
        public void nextButtonEnabled()
        {

            button_Next.Enabled = this.m_wizardLicense.LicenseAccepted;
        }

        /// <summary>
        /// On the last page Next closes the window. On the third-to-last it first moves to
        /// Progress, so that page is shown and locked before DoFinish runs. Otherwise it just
        /// advances.
        /// </summary>
        private void button_Next_Click(object sender, EventArgs e)
        {
            if (nCurrentWizardPage == (m_WizardPages.Count - 1))
            {
                Close();
                return;
            }
            if (nCurrentWizardPage == (m_WizardPages.Count - 3))
            {
                ++nCurrentWizardPage;
                RefreshCurrentPage();
                DoFinish();
                return;
            }
            nCurrentWizardPage++;

            RefreshCurrentPage();
        }

        /// <summary>
        /// Every abort is raised as an exception. The catch steps back from Progress to the page
        /// that started the job and shows the message, including the user-cancel case.
        /// </summary>
        private void DoFinish()
        {
            try
            {
                // When m_wizardInstall is null, as in uninstall mode, this check never throws,
                // even with nothing selected.
                if (m_wizardUninstall.m_ListSelectedNodes.Count == 0 && m_wizardInstall != null && m_wizardInstall.m_ListSelectedNodes.Count == 0)
                    throw new Exception("There are no datasets selected to Install or Uninstall.");

                string strFinishString = "";

                string strTab = "     ";
                // Two texts are built in parallel: strList for the confirmation box and
                // strFinishString for the Finish page.
                if (m_wizardUninstall.m_ListSelectedNodes.Count > 0)
                {
                    strFinishString = "Uninstalled the following datasets:\r\n\r\n";

                    string msg = "Are you sure you want to uninstall the following datasets?";
                    string strList = "";

                    string strProduct = "";
                    string strProductName = "";

                    foreach (IUninstall node in m_wizardUninstall.m_ListSelectedNodes)
                    {
                        strProductName = "";

                        if (node is UndoLog)
                        {
                            UndoLog log = (node as UndoLog);

                            strProductName = Constants.StandardProductName(log.m_strProduct);

                            // A heading is written whenever the product differs, ignoring case,
                            // from the previous node's. Products A, A, B, A therefore give the
                            // headings A, B, A.
                            if (!strProduct.Equals(strProductName, StringComparison.OrdinalIgnoreCase))
                            {
                                strList += strProductName + ":\r\n";
                                strFinishString += strProductName + ":\r\n";
                                strProduct = strProductName;
                            }

                            // Only UndoLog nodes appear in the texts; any other selected node is
                            // still passed to Run.DoRun.
                            strList += strTab + WizardUninstall.GetBaseDescription(log) + "\r\n";
                            strFinishString += strTab + WizardUninstall.GetBaseDescription(log) + "\r\n";
                        }
                    }
                    strFinishString += "\r\n\r\n";

                    if (ConfirmMessageBox.Show(this, msg, strList, Constants.AppName) != DialogResult.Yes)
                        throw new Exception("User Canceled");
                }

                // The list starts empty, so Run.DoRun receives an empty install list when nothing
                // is to be installed.
                List<InstallProduct> listInstall = new List<InstallProduct>();

                string strInstallDir = "";
                bool bIsServer = false;
                bool bIsValidPrepareLocation = false;

                if (m_wizardInstall != null && m_wizardInstall.m_ListSelectedNodes.Count > 0)
                {
                    listInstall = m_wizardInstall.m_ListSelectedNodes;

                    strFinishString += "Installed the following datasets:\r\n\r\n";

                    string strProduct = "";
                    string strProductName = "";
                    foreach (InstallProduct prod in listInstall)
                    {
                        strProductName = Constants.StandardProductName(prod.m_strProduct);

                        if (!strProduct.Equals(strProductName, StringComparison.OrdinalIgnoreCase))
                        {
                            strFinishString += strProductName + ":\r\n";
                            strProduct = strProductName;
                        }

                        strFinishString += strTab + prod.ToString() + "\r\n";

                    }

                    // A network install goes to ProgramDataDir as a server. Preparing a network
                    // location uses the typed folder, which is created and then checked. Otherwise
                    // the local install directory is used.
                    if (m_wizardLocation.radioButton_InstallNetwork.Checked)
                    {
                        strInstallDir = Constants.ProgramDataDir;
                        bIsServer = true;
                    }
                    else if (m_wizardLocation.radioButton_PrepareNetwork.Checked)
                    {
                        bIsValidPrepareLocation = true;
                        strInstallDir = m_wizardLocation.textBox_Preparenetwork.Text;

                        if (String.IsNullOrEmpty(strInstallDir))
                            throw new Exception("A destination directory must be specified.");
                        // CreateDirectory does nothing for an existing folder and throws on an
                        // invalid path; the catch below reports that path error.
                        System.IO.Directory.CreateDirectory(strInstallDir);

                        if (!System.IO.Directory.Exists(strInstallDir))
                            throw new Exception("The directory \"" + strInstallDir + "\" is not a valid directory.");
                    }
                    else
                    {
                        strInstallDir = m_wizardLocation.textBox_InstallDir.Text;
                        bIsServer = false;
                    }
                }
                // Only the add-on-only list from AddOnData is passed to Run.DoRun.
                AddOnData addOnData = new AddOnData(m_wizardUninstall, m_wizardInstall);

                m_wizardProgress.Reset();

                // The summary is set before the run starts, so it is already in place when
                // RunComplete moves to Finish.
                m_wizardFinish.textBox_FinishMessage.Text = strFinishString;

                Run.DoRun(m_wizardUninstall.m_ListSelectedNodes, listInstall, strInstallDir, bIsServer, this, bIsValidPrepareLocation, addOnData.m_ListAddOnOnly);
            }
            catch (Exception ex)
            {
                nCurrentWizardPage--;
                RefreshCurrentPage();

                string msg = "There was an error: " + ex.Message;
                MessageBox.Show(this, msg, Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private delegate void RunCompleteDelegate(string strError);
        /// <summary>
        /// When called off the UI thread, it re-invokes itself on the UI thread through Invoke and
        /// returns. From Progress (count-2), an error steps back to the starting page (count-3),
        /// and success steps forward to Finish (count-1).
        /// </summary>
        internal void RunComplete(string strError)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RunCompleteDelegate(RunComplete), new object[] { strError });
                return;
            }

            if (!String.IsNullOrEmpty(strError))
            {
                MessageBox.Show(this, strError, Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                nCurrentWizardPage--;
                RefreshCurrentPage();
            }
            else
            {
                nCurrentWizardPage++;
                RefreshCurrentPage();
            }
        }

        /// <summary>
        /// The header, title, logo and footer share these handlers. Capturing the mouse keeps move
        /// events arriving after the pointer leaves the control. The press point is stored in the
        /// sender's coordinates.
        /// </summary>
        private void panelHeader_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                (sender as Control).Capture = true;
                bMove = true;
                m_dragOriginPoint = e.Location;
            }
        }

        private void panelHeader_MouseUp(object sender, MouseEventArgs e)
        {
            (sender as Control).Capture = false;
            bMove = false;
        }

        /// <summary>
        /// The form moves by the pointer's offset from the press point. Pressing at (10,5) and
        /// moving to (14,8) moves the form by (4,3); the control moves with it, so the press point
        /// stays valid.
        /// </summary>
        private void panelHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (bMove)
            {
                Location = new Point(Location.X + e.X - m_dragOriginPoint.X, Location.Y + e.Y - m_dragOriginPoint.Y);
            }
        }

        /// <summary>
        /// The close box swaps to its active image on hover and back on leave.
        /// </summary>
        private void pictureBox_Close_MouseEnter(object sender, EventArgs e)
        {
            pictureBox_Close.Image = m_ImageCloseActive;
        }

        private void pictureBox_Close_MouseLeave(object sender, EventArgs e)
        {
            pictureBox_Close.Image = m_ImageClose;
        }

        private void pictureBox_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A link starting with "http", in any case (including https), is opened as is. Any other
        /// link is resolved against the settings file's folder and must exist. For example,
        /// "docs\help.pdf" beside C:\x\setup.ini becomes C:\x\docs\help.pdf.
        /// </summary>
        private void button_Help_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Constants.HelpLink))
            {
                string strPath;
                if (String.Compare("http", 0, Constants.HelpLink, 0, 4, true) == 0)
                    strPath = Constants.HelpLink;
                else
                {
                    strPath = Path.Combine(Path.GetDirectoryName(Constants.DataInstallIniPath), Constants.HelpLink);
                    if (!File.Exists(strPath))
                    {
                        MessageBox.Show("The Help file \"" + strPath + "\" is not available.", Constants.AppName);
                        return;
                    }
                }
                // UseShellExecute lets the system open the URL or file with its default handler.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strPath) { UseShellExecute = true });
            }
        }

        #endregion Event Handlers
    }
}
