/*
 * Shows the data sets that can be installed in a check tree and records which ones the user
 * picked. The constructor reads one ini file per entry of Constants.DataSets and turns each into
 * an InstallProduct, filtered by product name, data set name and version range. It then builds the
 * tree from those products and their distinct product names and sets the starting selection. When
 * the page is hidden after being shown, the tree's selection is turned back into InstallProduct
 * objects in m_ListSelectedNodes. From the command line no tree is built, and every product read
 * counts as selected.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using PortfolioDataManager.Products;

namespace PortfolioDataManager
{
	public partial class WizardInstall
		: UserControl, IWizard
	{
		ListInstallEnumerator m_treeEnumerator;
		/// <summary>
		/// One list handed to every product constructor, so all products read in one pass share it.
		/// </summary>
		internal List<BaseVintage> m_InstallVintage = new List<BaseVintage>();
		/// <summary>
		/// Products the user picked, filled by GetSelectedNodes or set to m_ListInstalls on the
		/// command line path.
		/// </summary>
		internal List<InstallProduct> m_ListSelectedNodes = new List<InstallProduct>();
		List<InstallProduct> m_ListInstalls = new List<InstallProduct>();
		bool isVisible = false;
		/// <summary>
		/// Distinct standard product names of the kept installs, given to the tree enumerator
		/// together with m_ListInstalls.
		/// </summary>
		List<string> m_Products = new List<string>();
		/// <summary>
		/// Starts true and is set to false for good as soon as any product read outside the command
		/// line fails IsValidNetworkInstall.
		/// </summary>
		internal bool m_bIsValidNetworkInstall = true;


		internal void ReadInstallDataSets(string strPath, bool bFromCmdLine, string dataSet, string prodName, bool bShowErrors)
		{
			var minVersion = Constants.MinimumVersionOfDalladexInstalled();

			foreach (KeyValuePair<string, bool> kvp in Constants.DataSets)
			{
				// The key of each Constants.DataSets entry is an ini file name looked up in the
				// folder of Constants.DataInstallIniPath. Its value is the default selected state.
				var iniPath = Path.Combine(Path.GetDirectoryName(Constants.DataInstallIniPath), kvp.Key);

				try
				{
					TaldaRio.IniFile iniSettings = new TaldaRio.IniFile(iniPath, false);

					// Ini files with no product value are skipped quietly and are not treated as
					// errors.
					if (string.IsNullOrEmpty(iniSettings.Get("AlroVia", "Product", false)))
						continue;

					string strProduct = iniSettings.Get("AlroVia", "Product");
					if ((prodName != "") && (String.Compare(strProduct, prodName, true) != 0))
						continue;

					InstallProduct install;
					switch (strProduct.ToUpperInvariant())
					{
						case "GUZZLER":
							install = new Products.Guzzler(iniSettings, m_InstallVintage);
							break;
						case "PORTFOLIO":
							install = new PortfolioDataManager.Products.Portfolio(iniSettings, m_InstallVintage);
							break;
						case "EXPLORER":
							install = new PortfolioDataManager.Products.Explorer(iniSettings, m_InstallVintage);
							break;
						case "DALLADEXMAP":
							install = new PortfolioDataManager.Products.DalladexMap(iniSettings, m_InstallVintage);
							break;
						case "ZIP9CODER":
							install = new PortfolioDataManager.Products.Zip9Coder(iniSettings, m_InstallVintage);
							break;
						case "CASS":
							install = new PortfolioDataManager.Products.CASS(iniSettings, m_InstallVintage);
							break;
						case "STREETWARE":
							install = new PortfolioDataManager.Products.StreetWare(iniSettings, m_InstallVintage);
							break;
						case "CALGARY":
							install = new PortfolioDataManager.Products.Calgary(iniSettings, m_InstallVintage);
							break;
						case "CENTROIDCODER":
							install = new PortfolioDataManager.Products.CentroidCoder(iniSettings, m_InstallVintage);
							break;
						case "CONTENT":
							install = new PortfolioDataManager.Products.Content(iniSettings, m_InstallVintage);
							break;
						// An unknown product name throws here. The catch below reports it like any
						// other ini read error.
						default:
							throw new Exception("Invalid Product ini");
					}

					// With a null dataSet no product is kept, but the network check below still
					// runs.
					if (dataSet != null)
					{
						if (install.ToString().Equals(dataSet, StringComparison.OrdinalIgnoreCase) || dataSet.Equals("all", StringComparison.OrdinalIgnoreCase))
						{
							// Both version bounds are inclusive.
							if ((install.m_dMinimumCompatibleVersion <= minVersion) && (minVersion <= install.m_dMaximumCompatibleVersion))
							{
								string strStandardProduct = Constants.StandardProductName(strProduct);

								install.m_bSelected = kvp.Value;

								m_ListInstalls.Add(install);
								bool bFound = false;
								foreach (string str in m_Products)
								{
									if (strStandardProduct == str)
									{
										bFound = true;
										break;
									}
								}
								if (!bFound)
									m_Products.Add(strStandardProduct);
							}
						}
					}
					// This check runs for every product read, whether or not it passed the data
					// set and version filters.
					if (!bFromCmdLine)
					{
						if (!install.IsValidNetworkInstall())
						{
							m_bIsValidNetworkInstall = false;
						}
					}
				}
				catch (Exception ex)
				{
					// With bShowErrors false every error is swallowed, "User Canceled" included,
					// and the loop moves on to the next ini file.
					if (bShowErrors)
					{
						if (ex.Message == "User Canceled")
							throw new Exception("User Canceled");
						else
						{
							string strError = "There was an error reading the ini file \"" + kvp.Key + "\": " + ex.Message;
							MessageBox.Show(this, strError, Constants.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
			}
		}

		public WizardInstall(bool bFromCmdLine, string dataSet, string prodName, bool bShowErrors)
		{
			InitializeComponent();

			VisibleChanged += WizardInstall_VisibleChanged;

			ReadInstallDataSets(Directory.GetCurrentDirectory(), bFromCmdLine, dataSet, prodName, bShowErrors);

			if (!bFromCmdLine)
			{
				m_Products.Sort(delegate(string a, string b)
				{
					return string.Compare(a, b, true);
				});
			
				m_treeEnumerator = new ListInstallEnumerator(m_ListInstalls, m_Products);

				// The tree must be built before the starting selection below is set on it.
				treeInstalls.Init(m_treeEnumerator, false);


				// With no installs this flag stays true, so an empty list takes the select all
				// path.
				bool bAllSelected = true;
				foreach (InstallProduct install in m_ListInstalls)
				{
					if (!install.m_bSelected)
					{
						bAllSelected = false;
						break;
					}
				}
				if (bAllSelected)
					SetSelectionAll();
				else
				{
					LimitSelection();
				}
				treeInstalls.ExpandTreeNode(null);
			}
			else
			{
				m_ListSelectedNodes = m_ListInstalls;
			}
		}

		/// <summary>
		/// Hiding the page after it was shown takes a snapshot of the tree selection, so leaving
		/// the page keeps m_ListSelectedNodes up to date.
		/// </summary>
		void WizardInstall_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				isVisible = true;
			}
			else
				if (isVisible)
				{
					GetSelectedNodes();
					isVisible = false;
				}
		}

		public int NumInstalls
		{
			get { return m_ListInstalls.Count; }
		}

		public string WizardPageName
		{
			get { return "Install"; }
		}

		private void button_InstallAll_Click(object sender, EventArgs e)
		{
			SetSelectionAll();
		}

		private void button_InstallNone_Click(object sender, EventArgs e)
		{
			// This clears only the tree. m_ListSelectedNodes is not rebuilt until the page is
			// hidden or GetSelectedNodes is called.
			treeInstalls.ClearSelection();
		}

		void SetSelectionAll()
		{
			var strSelection = m_treeEnumerator.SelectAll();

			int nFound;
			int nNotFound;
			// The found and not found counts are discarded.
			treeInstalls.SetSelection(m_treeEnumerator.TranslateSelectedValueToTreeNode(strSelection), out nFound, out nNotFound);
		}
		void LimitSelection()
		{
			string strSelection = m_treeEnumerator.LimitSelection();

			int nFound;
			int nNotFound;
			treeInstalls.SetSelection(m_treeEnumerator.TranslateSelectedValueToTreeNode(strSelection), out nFound, out nNotFound);
		}

		/// <summary>
		/// The tree selection is a '^' separated list of entries, each "product" or
		/// "product|vintage". For example "A|v1^B" keeps the installs of product A whose ToString()
		/// equals v1, plus every install of product B. Installs are matched by their standard
		/// product name. Returns how many installs were kept.
		/// </summary>
		public int GetSelectedNodes()
		{
			m_ListSelectedNodes.Clear();
			var selections = treeInstalls.GetSelection();
			var lstSelections = selections.Split(new char[] { '^' });
			foreach (var sel in lstSelections)
			{
				var valArray = sel.Split(new char[] { '|' });
				string strVintage = "";
				if (valArray.Length > 1)
					strVintage = valArray[1];

				foreach (InstallProduct install in m_ListInstalls)
				{
					if (Constants.StandardProductName(install.m_strProduct) == valArray[0])
					{
						if (((valArray.Length > 1) && (install.ToString() == strVintage)) || (valArray.Length == 1))
							m_ListSelectedNodes.Add(install);
					}
				}
			}
			return m_ListSelectedNodes.Count;
		}

	}
}
