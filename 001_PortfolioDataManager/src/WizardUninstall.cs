/*
 * Builds the wizard page that lists installed datasets for removal and decides which of them start
 * selected. ReadUninstall gathers undo logs from a LocalMachine registry key (for administrators)
 * and from ini files in the common application data Uninstall folder, and filters them by product
 * and dataset. It then derives BaseVintage entries from registry keys, dataset ini files and
 * add-on data folders. A nested enumerator shows the logs as a two-level tree of products and base
 * descriptions, with '^' between selected ids and '|' inside them. When the page is shown,
 * CreateSelectedNodes matches the install page's chosen products against those vintages to
 * preselect logs; when it is hidden, GetSelectedNodes turns the tree selection back into
 * m_ListSelectedNodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Security.Principal;

using Microsoft.Win32;

using TaldaRio;
using TaldaRio.TreeEnumerator;

namespace PortfolioDataManager {
    class WizardUninstall : UserControl, IWizard
    {
        /// <summary>
        /// Counts every undo log that could be read, before the product and dataset filters apply;
        /// NumUninstalls returns it.
        /// </summary>
        private int m_NumTotalInstalled = 0;
        /// <summary>
        /// Installed dataset entries (product, description, base name, vintage) that
        /// CreateSelectedNodes compares install products against.
        /// </summary>
        internal List<BaseVintage> m_UninstallVintage = new List<BaseVintage>();
        /// <summary>
        /// Undo logs chosen for removal; GetSelectedNodes and CreateSelectedNodes each clear it
        /// before refilling it.
        /// </summary>
        internal List<IUninstall> m_ListSelectedNodes = new List<IUninstall>();
        /// <summary>
        /// Logs that passed the filters, sorted; the tree enumerator reads this same list.
        /// </summary>
        internal List<IUninstall> m_ListUninstalls = new List<IUninstall>();
        /// <summary>
        /// The same logs as m_ListUninstalls, kept typed as UndoLog for the vintage passes.
        /// </summary>
        private List<UndoLog> m_ListUndoLogs = new List<UndoLog>();
        /// <summary>
        /// Install page whose selected products drive preselection; stays null until SetInstall
        /// receives one with vintages.
        /// </summary>
        private WizardInstall newProducts = null;
        private ListUninstallEnumerator m_treeEnumerator;
        /// <summary>
        /// Set while the page is shown, so hiding it reads the tree selection only after it was
        /// visible.
        /// </summary>
        private bool isVisible = false;

        private System.ComponentModel.IContainer components;
        private Button button_None;
        private Button button_All;
        private Label label2;
        private Button button_Replace;
        private TaldaRio.TreeEnumerator.TreeEnumeratorGUI treeUninstalls;
        private ToolTip toolTip1;

        /// <summary>
        /// Logs are read before the tree is set up, since the enumerator holds m_ListUninstalls. An
        /// empty prodName keeps logs of every product; a dataSet of "All", in any case, keeps every
        /// dataset.
        /// </summary>
        public WizardUninstall (bool bSelectAll, bool bFromCmdLine, string dataSet, string prodName)
        {
            InitializeComponent();
            this.VisibleChanged += new EventHandler(WizardUninstall_VisibleChanged);
            ReadUninstall(dataSet, prodName);
            if (!bFromCmdLine)
            {
                m_treeEnumerator = new ListUninstallEnumerator(m_ListUninstalls);
                treeUninstalls.Init(m_treeEnumerator, false);
                if (bSelectAll)
                    SetSelectionAll();

                treeUninstalls.ExpandTreeNode(null);

                this.toolTip1.SetToolTip(this.button_Replace, "Removes the previous vintage dataset(s) and replaces with the current dataset(s).");
                this.toolTip1.SetToolTip(this.button_All, "Selects all of the datasets.");
                this.toolTip1.SetToolTip(this.button_None, "Deselects all of the datasets.");

            }
            else
            {
                // Without a tree, select-all makes m_ListSelectedNodes refer to the same list
                // object as m_ListUninstalls.
                if (bSelectAll)
                    m_ListSelectedNodes = m_ListUninstalls;
            }
        }

        /// <summary>
        /// Showing the page recomputes the preselection from the install page; hiding it after it
        /// was shown copies the user's tree choice into m_ListSelectedNodes, so the choice is
        /// captured when the user leaves the page.
        /// </summary>
        void WizardUninstall_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                CreateSelectedNodes(false, false);
                isVisible = true;
            }
            else if (isVisible)
            {
                GetSelectedNodes();
                isVisible = false;
            }
        }

        /// <summary>
        /// Fills m_ListUndoLogs, m_ListUninstalls and m_UninstallVintage; it only appends to them
        /// and never clears them.
        /// </summary>
        internal void ReadUninstall(string dataSetName, string prodName)
        {
            bool bReadAllDatasets = dataSetName.Equals("All", StringComparison.OrdinalIgnoreCase);
            List<string> listUndoLogPaths = new List<string>();
            // First get the list of Registry Uninstall Log Files (new portfolios only)
            try
            {
                // Registry entries are read only for administrators, and the value names
                // themselves are the log paths. Any failure here is swallowed and reading
                // continues with the files.
                if (Constants.IsUserAdministrator())
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\TELBELOR\\DataProducts\\Uninstall", false);
                    if (rk != null)
                    {
                        foreach (String keyName in rk.GetValueNames())
                            listUndoLogPaths.Add(keyName);
                        rk.Close();
                    }
                }
            }
            catch { }

            // Get the local User Uninstall Log Files
            string strUninstallFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "Uninstall");
            if (Directory.Exists(strUninstallFilesPath))
            {
                foreach (string strFile in Directory.GetFiles(strUninstallFilesPath))
                {
                    IniFile iniFile = new IniFile(strFile, false);
                    // Non-administrators keep only logs whose InstalledBy entry equals their own
                    // Windows account name.
                    if (Constants.IsUserAdministrator() || iniFile.Get("Uninstall", "InstalledBy", false) == WindowsIdentity.GetCurrent().Name)
                        listUndoLogPaths.Add(iniFile.Get("Uninstall", "LogFilePath"));
                }
            }

            // Next add any product undo logs
            foreach (string strLogPath in listUndoLogPaths)
            {
                // Logs for which UndoLog.Read returns null are neither counted nor listed.
                UndoLog u = UndoLog.Read(strLogPath);
                if (u != null)
                {
                    m_NumTotalInstalled++;
                    // The product test ignores case.
                    if (prodName != "" && string.Compare(u.m_strProduct, prodName, true) != 0)
                        continue;

                    if (bReadAllDatasets)
                    {
                        m_ListUndoLogs.Add(u);
                        m_ListUninstalls.Add(u);
                    }
                    else
                    {
                        // Comparing base descriptions lets a description with a trailing old
                        // product name in parentheses still match the plain dataset name, ignoring
                        // case.
                        string strBaseDesc = GetBaseDescription(u);
                        if (string.Compare(strBaseDesc, dataSetName, true) == 0)
                        {
                            m_ListUndoLogs.Add(u);
                            m_ListUninstalls.Add(u);
                        }
                    }
                }
            }

            // Orders the tree list by each entry's ToString text, ignoring case.
            m_ListUninstalls.Sort(delegate(IUninstall a, IUninstall b) { return string.Compare(a.ToString(), b.ToString(), true); });

            // Derives vintage entries per kept log: CASS logs parse their own description, others
            // read the registry keys and map values the log recorded.
            foreach (UndoLog u in m_ListUndoLogs)
            {
                if (u.m_strProduct == "CASS")
                    LoadBaseVintage("", "", u);
                else 
                {
                    int iCount = 0;
                    // Get the Vintage Data from the Product Keys
                    foreach (string strRegLocalMachineKey in u.m_listRegLocalMachineKeys)
                    {
                        LoadBaseVintage(strRegLocalMachineKey, "", u);
                        iCount++;
                    }

                    // Get the Vintage Data from Map Registry Key 
                    foreach (UndoLog.RegistryValue val in u.m_listRegLocalMachineValues)
                    {
                        // Only values recorded under the maps key count as map datasets; the value
                        // name becomes the base name.
                        if (val.strKey == "SOFTWARE\\TELBELOR\\Dalladex\\Maps")
                        {
                            LoadBaseVintage(val.strKey, val.strValue, u);
                            iCount++;
                        }
                    }

                    // No registry data was found, so fall back to the log description
                    if (iCount == 0)
                    {
                        if (u.m_strProduct == "Content")
                        {
                            m_UninstallVintage.Add(new BaseVintage(u.m_strProduct, u.m_strDescription, u.m_strDescription, "0000.0"));
                        }
                        else if (u.m_strProduct == "ZIP9CODER")
                        {
                            m_UninstallVintage.Add(new BaseVintage(u.m_strProduct, u.m_strDescription,
                                                                  "ZIP9CODER", "0000.0"));
                        }
                    }
                }
            }
            // Every dataset folder under common application data can add entries from its ini
            // files, as ReadInstalledDatasets decides.
            string strGlobalDatasetFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "DataSets");
            if (Directory.Exists(strGlobalDatasetFilesPath))
            {
                DirectoryInfo di = new DirectoryInfo(strGlobalDatasetFilesPath);
                foreach (DirectoryInfo dir in di.GetDirectories())
                    ReadInstalledDatasets(dir);
            }
	 
            // Each add-on ini's Settings Path, with the folder's own name removed, is compared
            // with log file paths; a log under a path containing "\Content\" gets a Content entry
            // unless a matching entry exists.
            string strAddOnDataFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "AddOnData");
            if (Directory.Exists(strAddOnDataFilesPath))
            {
                DirectoryInfo parentDir = new DirectoryInfo(strAddOnDataFilesPath);
                foreach (DirectoryInfo dir in parentDir.GetDirectories())
                {
                    foreach (FileInfo fi in dir.GetFiles("*.ini"))
                    {
                        IniFile iniFile = new IniFile(Path.Combine(dir.FullName, fi.Name), false);
                        string strFilePath = iniFile.Get("Settings", "Path", "");
                        // Replace removes every occurrence of the folder name, not only a trailing
                        // one.
                        strFilePath = strFilePath.Replace(dir.Name, "");

                        foreach (UndoLog u in m_ListUndoLogs)
                        {
                            if (u.m_strLogFilePath.StartsWith(strFilePath) && strFilePath.Contains("\\Content\\"))
                            {
                                bool bFound = false;
                                foreach (BaseVintage baseV in m_UninstallVintage)
                                    if (baseV.m_strProduct.Contains(u.m_strProduct) && baseV.m_strDescription == u.m_strDescription)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                if (!bFound)
                                    m_UninstallVintage.Add(new BaseVintage("Content", u.m_strDescription, u.m_strDescription, "0000.0"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a dataset folder name, in any case, to the product name the undo logs use. Only
        /// when a log of that product was read does it add one entry per ini file in the folder.
        /// Missing ini values default to vintage "0000.0", an empty description and a base name
        /// equal to the description.
        /// </summary>
        internal void ReadInstalledDatasets(DirectoryInfo dir)
        {
            string strProduct = "";
            switch (dir.Name.ToUpperInvariant())
            {
                case "ALLOCATE":
                case "SOLOCAST": strProduct = "Portfolio"; break;
                case "MAPS": strProduct = "DalladexMap"; break;
                case "CENTROIDCODERS": strProduct = "CentroidCoder"; break;
                default: strProduct = dir.Name; break;
            }
		
            bool bFound = false;
            foreach (UndoLog u in m_ListUndoLogs)
		        if (String.Compare(u.m_strProduct, strProduct, true) == 0)
			        bFound = true;

            if (bFound)
            {
	            foreach (FileInfo fi in dir.GetFiles("*.ini"))
	            {
		            IniFile iniFile = new IniFile(Path.Combine(dir.FullName, fi.Name), false);
		            string strVintage = iniFile.Get("Settings", "DbSetVintage", "0000.0");
		            string strDesc = iniFile.Get("Settings", "DbSetDesc", "");
		            string strBaseName = iniFile.Get("Settings", "DbSetBaseName", strDesc);

                    bool bFound2 = false;
                    // Contains, not equality: an existing product name that includes strProduct
                    // and has the same description counts as a duplicate.
                    foreach (BaseVintage baseV in m_UninstallVintage)
                    {
                        if (baseV.m_strProduct.Contains(strProduct) && baseV.m_strDescription == strDesc)
                        {
                            bFound2 = true;
                            break;
                        }
                    }
                    if (!bFound2)
		                m_UninstallVintage.Add(new BaseVintage(strProduct, strDesc, strBaseName, strVintage));   
	            }
            }
        }

        /// <summary>
        /// Total readable logs, not only those shown, so it can be non-zero while the tree is
        /// empty.
        /// </summary>
        public int NumUninstalls
        {
            get
            {
                return m_NumTotalInstalled;
            }
        }

        public string WizardPageName
        {
            get
            {
                return "Uninstall";
            }
        }

        void SetSelectionAll()
        {
            // Selects every product root, since a product-only id stands for all logs of that
            // product.
            string strCurrentSelection = m_treeEnumerator.SelectAll();
            int nFound, nNotFound;
            treeUninstalls.SetSelection(m_treeEnumerator.TranslateSelectedValueToTreeNode(strCurrentSelection), out nFound, out nNotFound);

        }

        /// <summary>
        /// Passes the '^'-joined ids through the enumerator to the tree; the found and not-found
        /// counts are not used afterwards.
        /// </summary>
        void SetCurrentSelection(string strCurrentSelection)
        {
            int nFound, nNotFound;
            treeUninstalls.SetSelection(m_treeEnumerator.TranslateSelectedValueToTreeNode(strCurrentSelection), out nFound, out nNotFound);
        }

        private void button_All_Click (object sender, EventArgs e)
        {
            SetSelectionAll();
        }

        private void button_None_Click (object sender, EventArgs e)
        {
            treeUninstalls.ClearSelection();
        }

        private void button_Replace_Click(object sender, EventArgs e)
        {
            // Replace preselects the installed datasets the install page supersedes, without
            // asking CheckUninstall.
            CreateSelectedNodes(true, false);
        }

        /// <summary>
        /// Maps the upper-cased product name to the name that appears in parentheses in
        /// descriptions; unknown names come back unchanged.
        /// </summary>
        static string OldProductName(string strProduct)
        {
			string strOldName = "";
            switch (strProduct.ToUpperInvariant())
            {
				case "GUZZLER": strOldName = "Guzzler"; break;
				case "PORTFOLIO": strOldName = "Portfolio"; break;
				case "EXPLORER": strOldName = "Explorer"; break;
				case "DALLADEXMAP": strOldName = "Dalladex Maps"; break;
				case "ZIP9CODER": strOldName = "ZIP 9 Coder"; break;
				case "CASS": strOldName = "CASS"; break;
				case "STREETWARE": strOldName = "StreetWare"; break;
				case "CALGARY": strOldName = "Calgary"; break;
                default: strOldName = strProduct; break;
			}
			return strOldName;
        }

        /// <summary>
        /// Strips a trailing "(old product name)" from the description. Example: DalladexMap with
        /// "Streets 2020 (Dalladex Maps)" gives "Streets 2020". With "Streets 2020 (Canada)", the 7
        /// characters after '(' are fewer than the 12 of "Dalladex Maps", so the full description is
        /// kept.
        /// </summary>
        static public string GetBaseDescription(UndoLog u)
        {
            string strBaseDescription = u.m_strDescription;
            int iPos = u.m_strDescription.IndexOf('(');
            // A '(' at index 0 is not taken as a suffix, so such a description is kept whole.
            if (iPos > 0)
            {
                string strOldName = OldProductName(u.m_strProduct);
                // The length test keeps the Substring below within bounds: the text after '(' must
                // be at least as long as the old name.
                if (strOldName.Length <= u.m_strDescription.Length - (iPos + 1))
                {
                    strBaseDescription = u.m_strDescription.Substring(0, iPos);
                    strBaseDescription = strBaseDescription.Trim();

                    // only remove the product from the base description if it matches
                    if (string.Compare(strOldName, u.m_strDescription.Substring(iPos + 1, strOldName.Length), true) != 0)
                        strBaseDescription = u.m_strDescription;
                }
            }
            return strBaseDescription;
        }

        /// <summary>
        /// Adds at most one vintage entry per call. strRegKey is a LocalMachine subkey path; a
        /// non-empty valueForMapOnly switches to the map case, where the entry is added only if
        /// that value holds non-empty text.
        /// </summary>
        void LoadBaseVintage(string strRegKey, string valueForMapOnly, UndoLog u)
        {
            if (u.m_strProduct == "CASS")
            {
                // CASS readers now use the following Set Name parsing
                string strBaseName = u.m_strDescription.Substring(0, u.m_strDescription.IndexOf('-')).Trim();
                string strBase = GetBaseDescription(u);
                m_UninstallVintage.Add(new BaseVintage(u.m_strProduct, strBase, strBaseName, ""));

            }
            else
            {
                // A key that cannot be opened yields null and adds nothing.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(strRegKey);
                if (rk != null)
                {
                    string strBase = GetBaseDescription(u);

                    if (valueForMapOnly != "")
                    {
                        string testKeyPath = rk.GetValue(valueForMapOnly, "").ToString();
                        if (testKeyPath != "")
                        {
                            m_UninstallVintage.Add(new BaseVintage(u.m_strProduct, strBase, valueForMapOnly, "0000.0"));
                        }
                    }
                    else
                    {
                        string strDbSetBaseName = rk.GetValue("DbSetBaseName", "").ToString();
                        string strVintage = rk.GetValue("DbSetVintage", "0000.0").ToString();
                        // Keys without DbSetBaseName add no entry; a missing DbSetVintage falls
                        // back to "0000.0".
                        if (strDbSetBaseName != "")
                        {
                            m_UninstallVintage.Add(new BaseVintage(u.m_strProduct, strBase, strDbSetBaseName, strVintage));
                        }
                    }
                    rk.Close();
                }
            }
        }

        /// <summary>
        /// Keeps the install page only when it carries at least one vintage; a call with none
        /// leaves any earlier page and the Replace button as they were.
        /// </summary>
        internal void SetInstall(WizardInstall wizardInstall, bool bFromCmdLine)
        {
            if (wizardInstall.m_InstallVintage.Count == 0)
                return;
            newProducts = wizardInstall;
            if (!bFromCmdLine)
                this.button_Replace.Enabled = true;
        }

        /// <summary>
        /// The selection is ids joined by '^', each "Product" or "Product|BaseDescription", e.g.
        /// "Portfolio^DalladexMap|Streets 2020". A product-only id selects all of that product's
        /// logs.
        /// </summary>
        public int GetSelectedNodes()
        {
            m_ListSelectedNodes.Clear();
            string strCurrentSelection = treeUninstalls.GetSelection();
            string[] selectedProducts = strCurrentSelection.Split('^');

            foreach (string s in selectedProducts)
            {
                string[] strParts = s.Split('|');
                
                string strBaseDescription = "";
                if (strParts.Length > 1)
                    strBaseDescription = strParts[1];
                
                foreach (IUninstall u in m_ListUninstalls)
                {
                    if (u is UndoLog)
                    {
                        UndoLog log = u as UndoLog;
                        // Tree ids hold standardized product names, so the log's product is
                        // standardized before comparing.
                        if (Constants.StandardProductName(log.m_strProduct) == strParts[0])
                            if ((strParts.Length > 1 && GetBaseDescription(log) == strBaseDescription) || (strParts.Length == 1))
                                m_ListSelectedNodes.Add(u);
                    }
                }
            }
            return m_ListSelectedNodes.Count;
        }

        /// <summary>
        /// bReplace comes from the Replace button and skips install.CheckUninstall(). bCmdLine
        /// collects logs straight into m_ListSelectedNodes and leaves the tree alone. With no
        /// install page or no selected products, the GUI selection is cleared.
        /// </summary>
        internal void CreateSelectedNodes(bool bReplace, bool bCmdLine)
        {
            m_ListSelectedNodes.Clear();

            if (newProducts == null || newProducts.m_ListSelectedNodes.Count == 0)
            {
                if (!bCmdLine)
                    SetCurrentSelection("");
                return;
            }

            StringBuilder sbSelected = new StringBuilder();
            bool bCASSDatasetSelected = false;

            foreach (InstallProduct install in newProducts.m_ListSelectedNodes)
            {
                bool bFound = false;
                // CASS datasets are selected only once
                if (install.m_strProduct != "CASS" || !bCASSDatasetSelected)
                {
                    foreach (BaseVintage baseV in m_UninstallVintage)
                    {
                        string strNewProduct = Constants.StandardProductName(install.m_strProduct);
							
                        // A candidate must share both the standardized product and the base name
                        // with an installed entry.
                        if (strNewProduct == baseV.m_strProduct && install.m_strBasename == baseV.m_strBasename)
                        {
                            // Vintages compare as text, ignoring case: installing "2021.1" over
                            // "2020.4" gives a positive result and qualifies, an older vintage
                            // does not. CASS qualifies whatever its vintage.
                            if ((bReplace && (install.m_strProduct == "CASS" || string.Compare(install.m_strVintage, baseV.m_strVintage, true) >= 0)) ||
                                (!bReplace && install.CheckUninstall() && (install.m_strProduct == "CASS" || string.Compare(install.m_strVintage, baseV.m_strVintage, true) >= 0)))
                            {
                                foreach (UndoLog u in m_ListUndoLogs)
                                {
                                    // On the command line a CASS Datasets match adds every CASS
                                    // log and keeps scanning.
                                    if (bCmdLine && baseV.m_strProduct == "CASS Datasets" && u.m_strProduct == "CASS")
                                    {
                                        m_ListSelectedNodes.Add(u);
                                    }
                                    else if (u.m_strDescription == baseV.m_strDescription)
                                    {
                                        // Logs match the entry by full description; the first
                                        // match ends the search for this install product.
                                        if (bCmdLine)
                                        {
                                            m_ListSelectedNodes.Add(u);
                                            bFound = true;
                                            break;
                                        }

                                        if (sbSelected.Length != 0)
                                            sbSelected.Append("^");

                                        // The first CASS Datasets match selects the whole product
                                        // node; other matches select a single product|description
                                        // child.
                                        if (!bCASSDatasetSelected && baseV.m_strProduct == "CASS Datasets")
                                        {
                                            bCASSDatasetSelected = true;
                                            sbSelected.Append(baseV.m_strProduct);
                                        }
                                        else
                                        {
                                            sbSelected.Append(baseV.m_strProduct + "|" + baseV.m_strDescription);
                                        }
                                        bFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (bFound)
                            break;
                    }
                }
            }
            // The tree is updated only when something qualified; otherwise its current selection
            // stays.
            if (sbSelected.Length != 0 && !bCmdLine)
                SetCurrentSelection(sbSelected.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; Replace starts disabled until SetInstall enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button_None = new System.Windows.Forms.Button();
            this.button_All = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.button_Replace = new System.Windows.Forms.Button();
            this.treeUninstalls = new TaldaRio.TreeEnumerator.TreeEnumeratorGUI();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // button_None
            // 
            this.button_None.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_None.Location = new System.Drawing.Point(395, 56);
            this.button_None.Name = "button_None";
            this.button_None.Size = new System.Drawing.Size(55, 23);
            this.button_None.TabIndex = 9;
            this.button_None.Text = "None";
            this.button_None.UseVisualStyleBackColor = true;
            this.button_None.Click += new System.EventHandler(this.button_None_Click);
            // 
            // button_All
            // 
            this.button_All.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_All.Location = new System.Drawing.Point(395, 24);
            this.button_All.Name = "button_All";
            this.button_All.Size = new System.Drawing.Size(55, 23);
            this.button_All.TabIndex = 8;
            this.button_All.Text = "All";
            this.button_All.UseVisualStyleBackColor = true;
            this.button_All.Click += new System.EventHandler(this.button_All_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(143, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Choose Datasets to Uninstall";
            // 
            // button_Replace
            // 
            this.button_Replace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Replace.Enabled = false;
            this.button_Replace.Location = new System.Drawing.Point(395, 88);
            this.button_Replace.Name = "button_Replace";
            this.button_Replace.Size = new System.Drawing.Size(55, 23);
            this.button_Replace.TabIndex = 10;
            this.button_Replace.Text = "Replace";
            this.button_Replace.UseVisualStyleBackColor = true;
            this.button_Replace.Click += new System.EventHandler(this.button_Replace_Click);
            // 
            // treeUninstalls
            // 
            this.treeUninstalls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeUninstalls.Location = new System.Drawing.Point(8, 24);
            this.treeUninstalls.Name = "treeUninstalls";
            this.treeUninstalls.Size = new System.Drawing.Size(381, 293);
            this.treeUninstalls.TabIndex = 35;
            // 
            // WizardUninstall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeUninstalls);
            this.Controls.Add(this.button_Replace);
            this.Controls.Add(this.button_None);
            this.Controls.Add(this.button_All);
            this.Controls.Add(this.label2);
            this.Name = "WizardUninstall";
            this.Size = new System.Drawing.Size(456, 325);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        //**************************************
        // Load Tree from List and include Enumerator class
        //**************************************
        private class ListUninstallEnumerator : ITreeEnumerator
        {

            /// <summary>
            /// The shared m_ListUninstalls list, read again on each GetChildren call.
            /// </summary>
            private List<IUninstall> m_TreeList;
            /// <summary>
            /// Distinct standardized product names, sorted ignoring case, one per root node.
            /// </summary>
            private List<String> m_Products = new List<string>();

            /// <summary>
            /// Product names are collected only here, so logs added to the list later appear only
            /// under products already present.
            /// </summary>
            public ListUninstallEnumerator(List<IUninstall> list)
            {
                m_TreeList = list;
                bool bFound = false;
                foreach (IUninstall u in m_TreeList)
                {
                    bFound = false;
                    if (u is UndoLog)
                    {
                        UndoLog log = u as UndoLog;
                        foreach (string product in m_Products)
                            if (Constants.StandardProductName(log.m_strProduct) == product)
                                bFound = true;
                        if (!bFound)
                            m_Products.Add(Constants.StandardProductName(log.m_strProduct));
                    }
                }
                m_Products.Sort(delegate(string a, string b) { return string.Compare(a, b, true); });
            }

            public string SelectAll()
            {
                // Joins every product id with '^'; in GetSelectedNodes, a selected root id picks
                // all of that product's logs.
                StringBuilder selectAll = new StringBuilder();
                foreach (string prod in m_Products)
                {
                    if (selectAll.Length != 0)
                        selectAll.Append("^");
                    selectAll.Append(prod);
                }
                return selectAll.ToString();
            }

            public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
            {
                List<ITreeEnumerator_Node> nodes = new List<ITreeEnumerator_Node>();
                foreach (string prod in m_Products)
                {
                    ITreeEnumerator_Node node = new ITreeEnumerator_Node();
                    node.Description = prod;
                    node.TreeNodeId = prod;
                    node.IsSelectable = true;
                    node.HasChildren = true;
                    nodes.Add(node);
                }
                return nodes;
            }

            /// <summary>
            /// Child ids take the form "product|base description", which GetSelectedNodes splits on
            /// '|'; two logs with the same base description yield the same id.
            /// </summary>
            public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
            {
                // Retrieve all the child nodes 
                List<ITreeEnumerator_Node> nodes = new List<ITreeEnumerator_Node>();
                foreach (IUninstall u in m_TreeList)
                {
                    if (u is UndoLog)
                    {
                        UndoLog log = u as UndoLog;
                        string strProduct = Constants.StandardProductName(log.m_strProduct);
                        if (strProduct == TreeNodeId)
                        {
                            ITreeEnumerator_Node node = new ITreeEnumerator_Node();

                            string strBaseDescription = WizardUninstall.GetBaseDescription(log);
                            node.Description = strBaseDescription;

                            node.TreeNodeId = strProduct + "|" + strBaseDescription;
                            node.IsSelectable = true;
                            node.HasChildren = false;
                            nodes.Add(node);
                        }
                    }
                }
                return nodes;
            }

            public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
            {
                // Joins the tree's selected ids with '^', the reverse of
                // TranslateSelectedValueToTreeNode.
                StringBuilder sCurrentSelection = new StringBuilder();
                foreach (string s in aTreeNodeIds)
                {
                    if (sCurrentSelection.Length != 0)
                        sCurrentSelection.Append("^");
                    sCurrentSelection.Append(s);
                }
                return sCurrentSelection.ToString();
            }

            public IEnumerable<string> TranslateSelectedValueToTreeNode(string strSavedValue)
            {
                // Splits on '^'; an empty string yields one empty id.
                string[] strArray = strSavedValue.Split('^');

                foreach (string s in strArray)
                    yield return s;
            }

            public string GetTreeNodeIdDelimiter()
            {
                // Matches the '|' that separates the parts of child ids.
                return "|";
            }
        }
    }
}
