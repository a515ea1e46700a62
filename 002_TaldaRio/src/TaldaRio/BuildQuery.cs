/*
 * Implements a modal dialog where the user picks a table, builds a query visually, picks a stored
 * procedure and fills in its arguments, or types SQL, and then reads the answer back through
 * GetResult. The constructor normalises the incoming connection string by file format, decides
 * which tabs apply, and opens the tab named by a per-user registry default or implied by the
 * incoming query. m_strPreviousSQL is the shared state: each tab writes its query into it when the
 * user leaves, and LoadUpAppropriateTab starts the next tab from it. The visual builder, the table
 * list and the stored procedure list are each loaded on first use and then reused, guarded by
 * their loaded flags. The table list is also kept in an on-disk cache file chosen by the
 * connection string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.OleDb;
using System.Data.OracleClient;

using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using ActiveDatabaseSoftware.ActiveQueryBuilder;   // for QueryBuilder
using ActiveDatabaseSoftware.ActiveQueryBuilder.View;   // for QueryBuilder

using System.Text.RegularExpressions;

using Microsoft.Win32;
using System.Text;
using System.IO;

namespace TaldaRio
{
	public class BuildQuery : System.Windows.Forms.Form
	{
        /// <summary>
        /// One parameter of a stored procedure, as read from the procedure list XML; strValue holds
        /// the text entered for it, and null means the parameter is sent as NULL in the EXEC text.
        /// </summary>
        public class SprocParamInfo
        {
            public string strParamName;
            public string strParamType;
            public string strValue;
        }

        /// <summary>
        /// A stored procedure and its parameters. strSprocName holds the procedure name passed in
        /// by load_SprocsTabData.
        /// </summary>
        public class SprocInfo
        {
            public string strSprocName;
            /// <summary>
            /// SprocParamInfo entries in the order the XML lists them; the parameter grid shows
            /// them in this same order, so grid row i is entry i.
            /// </summary>
            public System.Collections.ArrayList param_info;
            public SprocInfo(string sproc_name)
            {
                strSprocName = sproc_name;
                param_info = new System.Collections.ArrayList();
            }
        }
        /// <summary>
        /// Help is raised through this event by the Help button and by F1; it has no subscribers
        /// until SetHelpHandler is called.
        /// </summary>
        public delegate void HelpClickedDelgate();
        private event HelpClickedDelgate HelpClicked;
        /// <summary>
        /// Wires F1 and the Help button to the handler. KeyPreview makes the form see key presses
        /// before the focused control, so F1 works from any tab. Each call adds another set of
        /// subscriptions, so after two calls the handler runs twice per click.
        /// </summary>
        public void SetHelpHandler(HelpClickedDelgate helpDelegate)
        {
            this.KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(BuildQuery_KeyDown);
            button_Help.Click += new System.EventHandler(button_Help_Click);

            this.HelpClicked += helpDelegate;
        }

        private void button_Help_Click(object sender, System.EventArgs e)
        {
            if (this.HelpClicked != null)
            {
                HelpClicked();
            }
        }

        private void BuildQuery_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1)
            {
                button_Help_Click(sender, e);
            }
        }

        /// <summary>
        /// Disconnects the builder's metadata provider only when one exists and is connected, so
        /// this can be called whether or not the builder tab was ever loaded.
        /// </summary>
        public void CloseConnection()
        {
            if (queryBuilder1 != null && queryBuilder1.MetadataProvider != null && queryBuilder1.MetadataProvider.Connected)
            {
                queryBuilder1.MetadataProvider.Disconnect();
            }
        }

        /// <summary>
        /// Kept parallel to listBox_Sprocs.Items: entry i describes list item i.
        /// </summary>
        System.Collections.ArrayList m_Sprocs = new System.Collections.ArrayList();
        /// <summary>
        /// Index of the stored procedure whose parameters are in the grid, or -1 before any has
        /// been shown; used to save the grid back into that procedure when the selection changes.
        /// </summary>
        int m_nPreviousSprocIndex = -1;

        /// <summary>
        /// The tab being left. It stays null until the constructor has loaded the first tab, and
        /// TableTabIsSelected uses that to tell start-up from a later switch.
        /// </summary>
        TabPage m_PreviousTab;
        int m_nFileFormat;
        string m_strPreviousSQL = "";
        string m_strConnectionString = "";
        /// <summary>
        /// Saved default tab: one of None, Table, VQB, SQL or SProcs, the same strings stored in
        /// the registry value.
        /// </summary>
        string m_strDefaultTabIs = "None";
		bool m_bUseQueryBuilder = true;
		bool m_bIsExcel = false;
        bool m_bSprocsSupported = true;
        bool m_bTablesAreLoaded;
        bool m_bVQBIsLoaded;
        bool m_bSprocsAreLoaded;
        Point m_pt;
        public string m_tableSelected;

        /// <summary>
        /// pt is the point the dialog is centred on, strConnect the connection text for format
        /// nFileFormat, and strQuery the query to reopen, which may be empty.
        /// </summary>
        public BuildQuery(int nFileFormat, string strConnect, string strQuery, Icon icon, Point pt)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			StartPosition = FormStartPosition.Manual;
			// Centres the dialog on pt, using the Width and Height already set by
			// InitializeComponent.
			this.Location = new Point (pt.X - this.Width/2, pt.Y - this.Height/2);

			Icon = icon;
			
			m_nFileFormat = nFileFormat;
			m_strConnectionString = strConnect;
            
            // Drops everything from the last bar on, but only when the bar is not the first
            // character; for example "path|extra" becomes "path".
            int pos = -1;
            if ((pos = m_strConnectionString.LastIndexOf("|")) > 0)
            {
                m_strConnectionString = m_strConnectionString.Substring(0, pos);
            }

			m_pt = pt;

            switch (nFileFormat)
            {
                // These formats take a file path and wrap it in an OLE DB connection string; only
                // DWDB_ACCESS uses the older provider.
                case DataWrapC.DWDB_ACCESS:		// JET
                case 24:
                case 32:
                    {
                        string strIntroStr;
                        if (nFileFormat == DataWrapC.DWDB_ACCESS)
                        {
                            strIntroStr = "Provider=Microsoft.Jet.OLEDB.4.0";
                        }
                        else
                        {
                            strIntroStr = "Provider=Microsoft.ACE.OLEDB.12.0";
                        }

                        strIntroStr = strIntroStr + ";Data Source=";
                        strIntroStr = strIntroStr + m_strConnectionString;
                        m_strConnectionString = strIntroStr;
                    }
                    break;

                // Workbooks list their sheets in the Tables tab and never use the visual builder.
                // The path is wrapped in an OLE DB string whose Excel version depends on the
                // format.
                case DataWrapC.DWDB_EXCEL97:		// Excel
                case DataWrapC.DWDB_EXCEL:	// Excel
                case DataWrapC.DWDB_XLSX:
                    {
                        this.Text = "Choose Sheet or Specify Query";
                        ClientSize = new System.Drawing.Size(379, 419);
                        this.tabPage_Tables.Text = "Sheets";

                        m_bIsExcel = true;
                        m_bUseQueryBuilder = false;
                        string strIntroStr;
                        if (nFileFormat == DataWrapC.DWDB_EXCEL97)
                        {
                            strIntroStr = "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=\"Excel 8.0";
                        }
                        else
                        {
                            strIntroStr = "Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0";
                        }
                        strIntroStr = strIntroStr + ";IMEX=1;Locale Identifier=1033\";Data Source=";
                        strIntroStr = strIntroStr + m_strConnectionString;
                        m_strConnectionString = strIntroStr;
                    }
                    break;

                // Several formats arrive with a short scheme prefix, which is compared
                // case-insensitively and stripped so the rest is a plain connection string; for
                // example "oci:u1/pw@db1" becomes "u1/pw@db1".
                case 17:	// Oracle
                    if (string.Compare("oci:", 0, m_strConnectionString, 0, 4, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(4);
                    }
                    break;

                case 43:	// ODBC Bulk
                    if (string.Compare("ocib:", 0, m_strConnectionString, 0, 5, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(5);
                    }
                    break;

                case 18:	// SQLBase
                    if (string.Compare("odb:", 0, m_strConnectionString, 0, 4, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(4);
                    }

                    // Formats 18 and 28 also remove these two settings from the string before it
                    // is used.
                    if (m_strConnectionString.IndexOf("Asynchronous Processing=0") >= 0)
                    {
                        m_strConnectionString = m_strConnectionString.Replace("Asynchronous Processing=0", "");
                    }
                    if (m_strConnectionString.IndexOf("Integrated Security=\"\"") >= 0)
                    {
                        m_strConnectionString = m_strConnectionString.Replace("Integrated Security=\"\"", "");
                    }
                    break;

                // For format 20 the prefix sits on the query rather than on the connection string,
                // and GetResult adds it back; the visual builder is off.
                case 20:	// Geodatabase
                    m_bUseQueryBuilder = false;
                    if (string.Compare("gdb:", 0, strQuery, 0, 4, true) == 0)
                    {
                        strQuery = strQuery.Substring(4);
                    }
                    break;

                case 23:	// ODBC
                    if (string.Compare("odbc:", 0, m_strConnectionString, 0, 5, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(5);
                    }
                    break;

                case 26:	// SQL Server
                    if (string.Compare("sdbc:", 0, m_strConnectionString, 0, 5, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(5);
                    }
                    break;

                case 28:
                    if (string.Compare("sdb:", 0, m_strConnectionString, 0, 4, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(4);
                    }

                    if (m_strConnectionString.IndexOf("Asynchronous Processing=0") >= 0)
                    {
                        m_strConnectionString = m_strConnectionString.Replace("Asynchronous Processing=0", "");
                    }
                    if (m_strConnectionString.IndexOf("Integrated Security=\"\"") >= 0)
                    {
                        m_strConnectionString = m_strConnectionString.Replace("Integrated Security=\"\"", "");
                    }
                    break;

                case 41:	// TDBL
                    if (string.Compare("tdbl:", 0, m_strConnectionString, 0, 5, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(5);
                    }
                    break;

                case 44:	// VORA BULK
                    if (string.Compare("ssvb:", 0, m_strConnectionString, 0, 5, true) == 0)
                    {
                        m_strConnectionString = m_strConnectionString.Substring(5);
                    }
                    break;

                // Any other format keeps its connection string as given but cannot use the visual
                // builder.
                default:		// Just ignore these File Formats.
                    m_bUseQueryBuilder = false;
                    break;
            }

            m_strPreviousSQL = strQuery;
			// The builder tab is the first choice; it is removed when the format cannot use it.
			tabControl1.SelectedTab = tabPage_VisualQuery;

			if (!m_bUseQueryBuilder)
			{
				tabControl1.TabPages.Remove(tabPage_VisualQuery);
                tabControl1.SelectedTab = tabPage_Tables;
            }

			// A saved default overrides the first tab. GetValue returns null when the value is
			// absent, which matches no branch, and the VQB default counts only while the builder
			// tab still exists.
			RegistryKey pDalladexRegKey_CU = Registry.CurrentUser.OpenSubKey("SOFTWARE\\TELBELOR\\Dalladex");
			if (pDalladexRegKey_CU != null)
			{
				m_strDefaultTabIs = pDalladexRegKey_CU.GetValue("QueryBuilderDefault") as string;

                if (m_strDefaultTabIs == "Table")
                {
                    tabControl1.SelectedTab = tabPage_Tables;
                }
                else if (m_strDefaultTabIs == "VQB" && m_bUseQueryBuilder)
                {
                    tabControl1.SelectedTab = tabPage_VisualQuery;
                }
                else if (m_strDefaultTabIs == "SQL")
                {
                    tabControl1.SelectedTab = tabPage_SQL;
                }
                else if (m_strDefaultTabIs == "SProcs")
                {
                    tabControl1.SelectedTab = tabPage_Sprocs;
                }
            }

			// bLoaded tells LoadUpAppropriateTab that the builder was already loaded and synced
			// here, so it must not sync again.
			bool bLoaded = false;
            if (m_strPreviousSQL.Length > 0)
            {
                // A query starting with "SELECT " is loaded into the builder with the cancellable
                // progress dialog, unless the SQL tab was chosen.
                if (string.Compare("SELECT ", 0, m_strPreviousSQL, 0, 7, true) == 0)   // Its a SQL statement.
                {
                    if ( tabControl1.TabPages.Contains(tabPage_VisualQuery) &&
                         tabControl1.SelectedTab != tabPage_SQL)
                    {
                        bLoaded = true;
                        bool bOK = LoadVisualQueryBuilder(true);
                        // VQB_SyncSQL returns true on a parse failure. The editor is shown with
                        // the original text when the builder loaded but rejected the query, or
                        // when the SQL the builder now holds differs from the original text;
                        // otherwise the builder tab stays.
                        if ((bOK && VQB_SyncSQL(m_strPreviousSQL) == true) || queryBuilder1.SQL != m_strPreviousSQL)
                        {
                            tabControl1.SelectedTab = tabPage_SQL;
                            richTextBox_SQL.Text = m_strPreviousSQL;
                        }
                        else
                        {
                            tabControl1.SelectedTab = tabPage_VisualQuery;
                        }
                    }
                }
                else if (tabControl1.TabPages.Contains(tabPage_Sprocs) &&
                         string.Compare("EXEC ", 0, m_strPreviousSQL, 0, 5, true) == 0)   // Its a Sproc, show that instead of VQB or SQL.
                {
                    bLoaded = true;
                    load_SprocsTabData();
                    tabControl1.SelectedTab = tabPage_Sprocs;
                }
				else if (m_strPreviousSQL.IndexOf("SELECT", System.StringComparison.InvariantCultureIgnoreCase) < 0)
				{
					tabControl1.SelectedTab = tabPage_Tables;
				}
            }

            LoadUpAppropriateTab(bLoaded);
			// Set only after the first tab is loaded, so m_PreviousTab is null during that load.
			m_PreviousTab = tabControl1.SelectedTab;

            SizeLastColumn(listBox_Tables);
		}

		private void listBox_Tables_Resize(object sender, System.EventArgs e)
		{
			SizeLastColumn(listBox_Tables);
		}

		/// <summary>
		/// Widens the last column to the table list's client width so the single, headerless column
		/// fills the view.
		/// </summary>
		private void SizeLastColumn(ListView lv)
		{
			lv.Columns[lv.Columns.Count - 1].Width = listBox_Tables.ClientSize.Width;
		}
	
		//******************************************************************
		// Private Member(s)
		//******************************************************************
		private void listBox_Tables_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// OK is enabled only while a table is selected. The selection also becomes "SELECT *
			// FROM name" in m_strPreviousSQL so other tabs open on it; clearing the selection
			// leaves the previous text.
			button_OK.Enabled = !(listBox_Tables.SelectedItem == null);
			
			m_tableSelected = listBox_Tables.SelectedItem != null ? listBox_Tables.SelectedItem.Text : null;
            
			if (listBox_Tables.SelectedItem != null)
			{
				m_strPreviousSQL = "SELECT * FROM " + listBox_Tables.SelectedItem.Text;
			}
		}

        private delegate bool LoadVQBDelegate(bool bWithMetaDataCancel);

        /// <summary>
        /// Connects the visual builder, choosing a metadata provider from the file format and a SQL
        /// dialect from the connected driver or provider name. bWithMetaDataCancel loads the schema
        /// under a cancellable progress dialog and removes the builder tab if that is cancelled or
        /// fails; otherwise the schema tree is built directly. Returns false when schema loading
        /// failed or was cancelled.
        /// </summary>
        public bool LoadVisualQueryBuilder(bool bWithMetaDataCancel)
		{
			bool return_value = true;

			// m_bVQBIsLoaded is set at the end even after a failure, so later calls return true
			// without retrying; only an exception thrown from the connection step leaves it unset.
			if (m_bVQBIsLoaded)
			{
				return return_value;
			}

			BuildQueryProgress	pProgress = new BuildQueryProgress(m_pt);
			string				connection_provider = "";

            try
            {
				// These formats connect through ODBC, and connection_provider becomes the ODBC
				// driver name.
				if (m_nFileFormat == 23 ||
					m_nFileFormat == 26 ||
					m_nFileFormat == 41 ||	// TDBL
					m_nFileFormat == 44)	// VORA BULK
				{
					ODBCMetadataProvider MetadataProvider = new ODBCMetadataProvider();
					MetadataProvider.Connection = new OdbcConnection(m_strConnectionString);
					queryBuilder1.MetadataProvider = MetadataProvider;
					queryBuilder1.MetadataProvider.Connect();

					OdbcConnection o = (MetadataProvider.Connection) as OdbcConnection;
					connection_provider = o.Driver;
				}
				else if (m_nFileFormat == 17)	// ORACLE
				{
					// The connection string is read as user/password@server and rewritten in keyed
					// form; for example "u1/pw@db1" gives User Id=u1, Password=pw and Data
					// Source=db1.
					OracleMetadataProvider MetadataProvider = new OracleMetadataProvider();
					int pos1;
					int pos2;
					string userid = "";
					string password = "";
					string server = "";
					if ((pos1 = m_strConnectionString.IndexOf("/")) > 0)
					{
						userid = m_strConnectionString.Substring(0, pos1);
					}
					if ((pos2 = m_strConnectionString.IndexOf("@")) > 0)
					{
						// Moves past the slash so the password is the text between '/' and '@'.
						pos1++;
						password = m_strConnectionString.Substring(pos1, pos2 - pos1);
						server = m_strConnectionString.Substring(pos2 + 1);
					}

					string conn = "User Id=" + userid +";Password=" + password +";Data Source=" + server +";";

					var con = new OracleConnection(conn);

					MetadataProvider.Connection = con;
					queryBuilder1.MetadataProvider = MetadataProvider;
					queryBuilder1.MetadataProvider.Connect();
				}
				else
				{
					OLEDBMetadataProvider MetadataProvider = new OLEDBMetadataProvider();
					MetadataProvider.Connection = new OleDbConnection(m_strConnectionString);
					queryBuilder1.MetadataProvider = MetadataProvider;
					queryBuilder1.MetadataProvider.Connect();

					OleDbConnection o = (MetadataProvider.Connection) as OleDbConnection;
					connection_provider = o.Provider;
				}
			}
            catch (Exception e)
            {
                // In a 32-bit process every connection failure is rethrown with a Connection Error
                // prefix. In a 64-bit process a failure saying one of these two file providers is
                // not registered is swallowed and setup continues; any other failure is rethrown.
                if (IntPtr.Size == 4 ||
                    (   IntPtr.Size == 8 && 
                        (    !e.Message.Contains("The 'Microsoft.Jet.OLEDB.4.0' provider is not registered on the local machine") 
                          && !e.Message.Contains("The 'Microsoft.ACE.OLEDB.12.0' provider is not registered on the local machine"))))
                {
					throw new Exception("Connection Error:\r\n" + e.Message);
                }
            }

            try
            {
                // The file formats get the Access dialect. The rest are matched on the start of
                // the driver or provider name, since IndexOf(...) == 0 means the name begins with
                // that text. Format 17 has no provider name, so it is matched by its number.
                if (m_nFileFormat == DataWrapC.DWDB_ACCESS ||
					m_nFileFormat == DataWrapC.DWDB_EXCEL97 ||
					m_nFileFormat == 24 ||
					m_nFileFormat == 32 ||
					m_nFileFormat == DataWrapC.DWDB_EXCEL ||
                    m_nFileFormat == DataWrapC.DWDB_XLSX)
                {
                    queryBuilder1.SyntaxProvider = new MSAccessSyntaxProvider();
				}
				else if (connection_provider.IndexOf("OraOLEDB") == 0 || connection_provider.IndexOf("SQORA32.DLL") == 0 || connection_provider.IndexOf("MSDAORA") == 0 || m_nFileFormat == 17)
				{
					queryBuilder1.SyntaxProvider = new OracleSyntaxProvider();
				}
				else if (connection_provider.IndexOf("IBMDADB2") == 0 || connection_provider.IndexOf("DB2CLI.DLL") == 0)
				{
					queryBuilder1.SyntaxProvider = new DB2SyntaxProvider();
				}
				else if (connection_provider.IndexOf("SQLOLEDB") == 0 || connection_provider.IndexOf("SQLSRV32.DLL") == 0 || connection_provider.IndexOf("sqlncli10", StringComparison.CurrentCultureIgnoreCase) == 0 || connection_provider.IndexOf("sqlncli11", StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					queryBuilder1.SyntaxProvider = new MSSQLSyntaxProvider();
				}
				else if (connection_provider.StartsWith("myodbc", StringComparison.CurrentCultureIgnoreCase))
				{
					queryBuilder1.SyntaxProvider = new MySQLSyntaxProvider();
				}
				else if (connection_provider.IndexOf("TDOLEDB") == 0 || connection_provider.IndexOf("TDATA32.DLL") == 0)	// TDBL
				{
					queryBuilder1.SyntaxProvider = new TeradataSyntaxProvider();
				}
				else if (connection_provider.IndexOf("NZOLEDB") == 0 ||  connection_provider.IndexOf("nsqlodbc.dll") == 0)
				{
					queryBuilder1.SyntaxProvider = new NetezzaSyntaxProvider();
				}
				else if (connection_provider.IndexOf("ASEOLEDB") == 0 ||  connection_provider.IndexOf("Adaptive Server Enterprise") == 0 || connection_provider.IndexOf("SAOLEDB") == 0 || connection_provider.IndexOf("DBODBC10.DLL") == 0)
				{
					queryBuilder1.SyntaxProvider = new SybaseSyntaxProvider();
				}
				else if (connection_provider.IndexOf("PSQLODBC.DLL") == 0 || connection_provider.IndexOf("PSQLODBC35W.DLL") == 0 || connection_provider.IndexOf("PostgreSQL.1") == 0 ||  connection_provider.IndexOf("PGNP.1") == 0 )
				{
					queryBuilder1.SyntaxProvider = new PostgreSQLSyntaxProvider();
				}
				else if (connection_provider.IndexOf("Simba Impala ODBC Driver") == 0 || connection_provider.IndexOf("Simba Spark ODBC Driver") == 0)
				{
					queryBuilder1.SyntaxProvider = new Impala_Spark_SyntaxProvider();
				}
				else if (connection_provider.IndexOf("libodbcHDB.dll") == 0)
				{
					queryBuilder1.SyntaxProvider = new HanaDBSyntaxProvider();
				}
				else if (connection_provider.IndexOf("Simba Cassandra ODBC Driver") == 0)
				{
					queryBuilder1.SyntaxProvider = new CassandraSyntaxProvider();
				}
				else
				{
					// Names that match nothing fall back to the builder's automatic dialect
					// detection.
					queryBuilder1.SyntaxProvider = new AutoSyntaxProvider();
				}

				queryBuilder1.OfflineMode = false;
				queryBuilder1.PanesConfigurationOptions.RightTreePaneVisible = true;

				if (bWithMetaDataCancel)
				{
					// The progress dialog and the builder go to DoWork.Go before the dialog is
					// shown modally; its bCancelled and bErrored flags are checked after it
					// closes.
					DoWork.Go(pProgress, queryBuilder1);
					pProgress.ShowDialog();
				}
				else
				{	
					queryBuilder1.InitializeDatabaseSchemaTree();
				}
			}
			catch (Exception e)
			{
				// A failure about the Foreign_Keys schema is ignored and the load still counts as
				// a success; any other failure is logged and makes the result false.
				if (!e.Message.Contains("The Foreign_Keys OleDbSchemaGuid is not a supported schema"))
				{
					return_value = false;
					DoWork.WriteErrorLog(e, queryBuilder1);
				}
			}

			if (bWithMetaDataCancel)
			{
				if (pProgress.bCancelled || pProgress.bErrored)
				{
					return_value = false;
					tabControl1.TabPages.Remove(tabPage_VisualQuery);
					tabControl1.SelectedTab = tabPage_Tables;
				}
			}

			m_bVQBIsLoaded = true;
			return return_value;
		}

        private string[] m_tableCache = null;

        /// <summary>
        /// Returns the cached table names. The cache file is read first, and the data source is
        /// queried only when the file cannot be read or is empty. The loaded flag is set either
        /// way, so a failed load is not retried here and the result can be null. The Refresh button
        /// fetches again regardless.
        /// </summary>
        public string[] LoadTables()
        {
            if (m_bTablesAreLoaded)
            {
                return m_tableCache;
            }

            if (!ReadTableCache())
            {
                LoadTablesFromDataWrap();
                ReadTableCache();
            }

            m_bTablesAreLoaded = true;
            return m_tableCache;
        }

		/// <summary>
		/// Runs on every tab switch: it first saves the query of the tab being left into
		/// m_strPreviousSQL, then starts the new tab from it.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_PreviousTab == tabPage_VisualQuery)
			{
				// The builder reports exactly "Select *" for an empty query, so that is saved as
				// empty text rather than as a query.
				if ((string.Compare(queryBuilder1.SQL, "Select *", true) == 0) && queryBuilder1.SQL.Length == 8)
				{
					m_strPreviousSQL = "";
				}
				else
				{
					m_strPreviousSQL = queryBuilder1.SQL;
				}
			}
			else if (m_PreviousTab == tabPage_SQL)
			{
				m_strPreviousSQL = richTextBox_SQL.Text;
			}
			else if (m_PreviousTab == tabPage_Sprocs)
			{
				m_strPreviousSQL = listBox_Sprocs_SQL();
			}

			try
			{
				LoadUpAppropriateTab(false);  // false because we already loaded/checked it otherwise the VQB cancel will not work.
				m_PreviousTab = tabControl1.SelectedTab;
			}
			catch (Exception f)
			{
                // If the new tab fails to load, the error is shown and the old tab is selected
                // again, which runs this handler again with m_PreviousTab unchanged.
                MessageBox.Show(f.Message, "Error");
                tabControl1.SelectedTab = m_PreviousTab;
			}

			// OK is enabled for the builder and SQL tabs; the table and procedure tabs decide it
			// from their current selection through their own handlers.
			if (tabControl1.SelectedTab == tabPage_Tables)
			{
				listBox_Tables_SelectedIndexChanged(sender, e);
			}
			else if (tabControl1.SelectedTab == tabPage_Sprocs)
			{
				listBox_Sprocs_SelectedIndexChanged(sender, e);
			}
			else
			{
				button_OK.Enabled = true;
			}
		}

		/// <summary>
		/// Loads strSQL into the builder. The result is inverted: true means the builder rejected
		/// the text, after the parser's message was shown, and false means it was accepted.
		/// </summary>
		public bool VQB_SyncSQL(string strSQL)
		{
			
			bool return_bool = false;
			try
			{
				queryBuilder1.SQL = strSQL;
			}
			catch (Exception f)
			{
       			MessageBox.Show(f.Message, "Parsing error");
				return_bool = true;
			}
			return return_bool;
		}

		/// <summary>
		/// Returns the answer from whichever tab is showing: the bare table name for the Tables tab
		/// (not a SELECT), the builder's SQL, the EXEC text, or the editor text. An exception
		/// leaves the empty string.
		/// </summary>
		public string GetResult()
		{
			string result = "";

			try
			{
				if (tabControl1.SelectedTab == tabPage_Tables)
				{
					result = m_tableSelected;
				}
				else if (tabControl1.SelectedTab == tabPage_VisualQuery)
				{
					result = queryBuilder1.SQL;
				}
                else if (tabControl1.SelectedTab == tabPage_Sprocs)
                {
                    result = listBox_Sprocs_SQL();
                }
				else
				{
					result = richTextBox_SQL.Text;
				}

                // Restores the prefix that the constructor stripped from the query for format 20.
                if (m_nFileFormat == 20)
                {
                    result = "gdb:" + result;
                }
			}
			catch (Exception)
			{
			}

			return result;
		}

		/// <summary>
		/// Shows m_strPreviousSQL in the editor and enables Test Query only when there is text.
		/// With bReload it also selects the SQL tab, setting m_PreviousTab first so that the
		/// tab-change handler this raises reads the editor, which already holds the same query.
		/// </summary>
		private void SQLEditorTabIsSelected(bool bReload)
		{
			richTextBox_SQL.Text = m_strPreviousSQL;
            checkBoxDefaultTab.Text = "Open SQL Editor view by default";
			checkBoxDefaultTab.Checked = (m_strDefaultTabIs == "SQL");

            buttonTest.Visible = true;
            buttonTest.Enabled = m_strPreviousSQL.Length > 0;

			if (bReload)
			{
				 m_PreviousTab = tabPage_SQL;
				 tabControl1.SelectedTab = tabPage_SQL;
			}
		}

        /// <summary>
        /// Selects the table named by m_strPreviousSQL after removing a leading "SELECT * FROM " of
        /// 14 characters, so "SELECT * FROM Orders" selects Orders. The match is exact and
        /// case-sensitive, and when nothing matches, nothing is selected.
        /// </summary>
        private void TableTabIsSelected()
        {
			string[] tables = LoadTables();
			
            string strTable = m_strPreviousSQL;
            if (string.Compare("SELECT * FROM ", 0, m_strPreviousSQL, 0, 14, true) == 0)
            {
                strTable = m_strPreviousSQL.Substring(14);
            }

			int index = (tables == null) ? -1 : System.Array.FindIndex(tables, t => t.Equals(strTable));;

			try
			{
				listBox_Tables.AccessibilityObject.ToString();
			}
			catch (Exception)
			{
			}

			listBox_Tables.SelectedIndex = index;
			if (listBox_Tables.SelectedItem != null)
			{
				listBox_Tables.Focus();
				listBox_Tables.EnsureVisible(index);

			}

			// For a workbook with no query, the first sheet is selected.
			if (m_bIsExcel && listBox_Tables.SelectedIndex < 0 && strTable.Length == 0)
			{
				listBox_Tables.SelectedIndex = 0;
			}

			// Only during start-up, a non-empty query that names no listed table is shown in the
			// SQL editor instead.
			if (listBox_Tables.SelectedIndex < 0 && strTable.Length > 0 && m_PreviousTab == null)
			{
				SQLEditorTabIsSelected(true);
				return;
			}

			checkBoxDefaultTab.Text = "Open Tables view by default";
			checkBoxDefaultTab.Checked = (m_strDefaultTabIs == "Table");
		}

		/// <summary>
		/// Fills the procedure list if needed. It then selects the procedure named in an EXEC query
		/// and loads its argument values, or selects the procedure shown last.
		/// </summary>
		private void SprocsTabIsSelected()
		{
            labelNoSprocsAllowed.Visible = false;
            checkBoxDefaultTab.Text = "Open Stored Procedures view by default";
			checkBoxDefaultTab.Checked = (m_strDefaultTabIs == "SProcs");
			load_SprocsTabData();
			string strQuery = m_strPreviousSQL;

			// The name is the text between "EXEC " and the next space. For "EXEC GetOrders 1,
			// 'a'", temp becomes "GetOrders 1, 'a'" and pos is 9. Substring(6 + 9) skips "EXEC ",
			// the name and the space, which leaves "1, 'a'".
			if (string.Compare("EXEC ", 0, m_strPreviousSQL, 0, 5, true) == 0)
			{
				string temp = m_strPreviousSQL.Substring(5);
				int pos = temp.IndexOf(" ");
				if (pos != -1)
				{
					temp = temp.Substring(0, pos);
				}
				else
				{
					// No space means there are no arguments, so the empty string passed below sets
					// every parameter to NULL.
					pos = 0;
				}

				int sproc_index = listBox_Sprocs.FindStringExact(temp);
				if (sproc_index != -1)
				{
					if (pos > 0)
					{
						load_SprocsValues(sproc_index, strQuery.Substring(6 + pos));
					}
					else
					{
						load_SprocsValues(sproc_index, "");
					}

					// Selecting the item runs listBox_Sprocs_SelectedIndexChanged, which puts the
					// stored values into the grid, so the parsed values must be loaded before
					// this.
					listBox_Sprocs.SelectedIndex = sproc_index;
				}
				else
				{
					// An unknown name is reported and the query is copied into the SQL editor,
					// while this tab stays selected.
					MessageBox.Show("Unable to find Stored Procedure: " + temp, "Find error");
					richTextBox_SQL.Text = strQuery;
				}
			}
			else if (m_nPreviousSprocIndex == -1)
			{
				// An empty list is disabled. It either shows a placeholder, or, when the source
				// reported no support, the list and grid are hidden behind a notice.
				if (listBox_Sprocs.Items.Count == 0)
				{
					listBox_Sprocs.Enabled = false;
                    if (m_bSprocsSupported)
                    {
                        // This placeholder has no entry in m_Sprocs; the list is disabled so it
                        // cannot be selected.
                        listBox_Sprocs.Items.Add("No Stored Procedures");
                    }
                    else
                    {
                        labelNoSprocsAllowed.Visible = true;
                        listBox_Sprocs.Visible = false;
                        dataGridView_Sprocs.Visible = false;
                        tabPage_Sprocs.BorderStyle = BorderStyle.Fixed3D;
                    }
				}
				else
				{
					listBox_Sprocs.SelectedIndex = -1;
				}
			}
			else
			{
                listBox_Sprocs.SelectedIndex = m_nPreviousSprocIndex;
            }
		}

		/// <summary>
		/// Starts whichever tab is now selected. Test Query is hidden first and only the SQL editor
		/// shows it again. When bLoaded is true the builder is not synced, because the caller
		/// already did that; when the sync fails, the SQL editor is selected instead.
		/// </summary>
		private void LoadUpAppropriateTab(bool bLoaded)
		{
			buttonTest.Visible = false;
			buttonTest.Enabled = false;
			if (tabControl1.SelectedTab == tabPage_Tables)
			{
				TableTabIsSelected();
			}
			else if (tabControl1.SelectedTab == tabPage_VisualQuery)
			{
				bool bOk = LoadVisualQueryBuilder(bLoaded);
				if (bLoaded == false)
				{
					if (bOk)
					{
						if (VQB_SyncSQL(m_strPreviousSQL))
						{
							SQLEditorTabIsSelected(true);
							return;
						}
					}
				}

				checkBoxDefaultTab.Text = "Open Visual Query Builder view by default";
				checkBoxDefaultTab.Checked = (m_strDefaultTabIs == "VQB");
			}
			else if (tabControl1.SelectedTab == tabPage_SQL)
			{
				SQLEditorTabIsSelected(false);
			}
			else if (tabControl1.SelectedTab == tabPage_Sprocs)
			{
				SprocsTabIsSelected();
			}
		}

		private void listBox_Tables_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-clicking a table accepts the dialog with that table.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Builds "EXEC name v1, v2" from the grid's Value column, writing values exactly as typed
		/// and NULL for cells with no value; values 1 and an unset cell give "EXEC GetOrders 1,
		/// NULL". With no procedure selected it returns m_strPreviousSQL unchanged.
		/// </summary>
		private string listBox_Sprocs_SQL()
        {
			string strSQL = m_strPreviousSQL;
            if (listBox_Sprocs.SelectedItem != null)
			{
				strSQL = "EXEC " + listBox_Sprocs.SelectedItem.ToString();

                for (int param_indx = 0; param_indx < dataGridView_Sprocs.Rows.Count; param_indx++)
				{
					if (param_indx != 0)
					{
						strSQL += ",";
					}

					// check for null vs setting a quoted empty string.
					if (dataGridView_Sprocs[2, param_indx].Value != null)
					{
						strSQL += " " + dataGridView_Sprocs[2, param_indx].Value.ToString();
					}
					else
					{
						strSQL += " NULL";
					}
				}
			}
			return strSQL;
		}

		private void listBox_Sprocs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listBox_Sprocs.SelectedItem != null)
			{
				// List positions match m_Sprocs positions because load_SprocsTabData adds to both
				// in the same order.
				var sproc = (SprocInfo)m_Sprocs[listBox_Sprocs.SelectedIndex];

                // Saves each grid value into the procedure shown last, which relies on grid row i
                // being that procedure's parameter i. Each non-null value is also copied to the
                // new procedure's parameter with the same name and type, so shared arguments carry
                // over.
                if (m_nPreviousSprocIndex != -1 &&
                    m_nPreviousSprocIndex != listBox_Sprocs.SelectedIndex)
                {
                    int param_indx = 0;
                    var oldSproc = (SprocInfo)m_Sprocs[m_nPreviousSprocIndex];
                    foreach (SprocParamInfo param_oldinfo in oldSproc.param_info)
                    {
                        if (dataGridView_Sprocs[2, param_indx].Value != null)
                        {
                            param_oldinfo.strValue = dataGridView_Sprocs[2, param_indx].Value.ToString();
                            // Push out values so that each Sproc being filled out retains its data.
                            foreach (SprocParamInfo param_info in sproc.param_info)
                            {
                                if ((param_oldinfo.strParamName == param_info.strParamName) &&
                                    (param_oldinfo.strParamType == param_info.strParamType))
                                {
                                    param_info.strValue = param_oldinfo.strValue;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            param_oldinfo.strValue = null;
                        }
                        param_indx++;
                    }
                }

			
				// The grid is rebuilt from the new procedure, and the EXEC text and OK state are
				// then recomputed from it.
				dataGridView_Sprocs.Rows.Clear();
                foreach (SprocParamInfo param_info in sproc.param_info)
                {
					dataGridView_Sprocs.Rows.Add(param_info.strParamName, param_info.strParamType, param_info.strValue);
				}

				dataGridView_Sprocs.AutoResizeColumns();

				m_nPreviousSprocIndex = listBox_Sprocs.SelectedIndex;

				m_strPreviousSQL = listBox_Sprocs_SQL();
				button_OK.Enabled = (m_strPreviousSQL != "");
			}
		}

		private void dataGridView_Sprocs_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
		{
			// Any edit in the parameter grid enables OK.
			button_OK.Enabled = true;
		}

		/// <summary>
		/// Reads the procedure list from DataWrapC as XML: Procedure elements with a Name
		/// attribute, each holding Param children with Name and type attributes. A procedure named
		/// "Not Supported" marks the connection as lacking procedures and stops the read. An error
		/// ends the read and keeps what was added so far; the loaded flag is set either way.
		/// </summary>
		private void load_SprocsTabData()
		{
			if (m_bSprocsAreLoaded)
			{
				return;
			}

            try
            {
                string strXmlValues = DataWrapC.DWC_GetSprocList2(m_strConnectionString, m_nFileFormat);

                XmlDocument pXmlDoc = new XmlDocument();
                pXmlDoc.LoadXml(strXmlValues.ToString());
                foreach (System.Xml.XmlElement proc_item in TelbelorNetXmlUtil.GetChildren(pXmlDoc.DocumentElement, "Procedure"))
				{
					string sproc_name = proc_item.GetAttribute("Name");
                    if (sproc_name == "Not Supported")
                    {
                        m_bSprocsSupported = false;
                        m_bSprocsAreLoaded = true;
                        return;
                    }
                    listBox_Sprocs.Items.Add(sproc_name);

					var sproc_values = new SprocInfo(sproc_name);

					foreach (System.Xml.XmlElement param_item in TelbelorNetXmlUtil.GetChildren(proc_item, "Param"))
					{
						var param_values = new SprocParamInfo();
						param_values.strParamName = param_item.GetAttribute("Name");

                        param_values.strParamType = param_item.GetAttribute("type");

						sproc_values.param_info.Add(param_values);
					}
					m_Sprocs.Add(sproc_values);
				}
            }
			catch (Exception)
			{
			}

            m_bSprocsAreLoaded = true;
        }

		/// <summary>
		/// Assigns the comma-separated pieces of strValues to the procedure's parameters in order;
		/// missing or empty pieces become the text NULL.
		/// </summary>
		private void load_SprocsValues(int pindex, string strValues)
		{
			var sproc = (SprocInfo)m_Sprocs[pindex];

			// The lookahead accepts a comma only when an even number of quotes follows it, meaning
			// it lies outside a quoted string. "1, 'a,b', x" splits into "1", " 'a,b'" and " x",
			// which are then trimmed.
			var pRegex = new Regex(",(?=(?:[^']*'[^']*')*(?![^']*'))");
			string[] pMatches = pRegex.Split(strValues);

			int param_index = 0;
			foreach (SprocParamInfo param_info in sproc.param_info)
			{
				if (param_index < pMatches.Length && pMatches[param_index].Length != 0)
				{
					param_info.strValue = pMatches[param_index].Trim();
				}
				else
				{
					param_info.strValue = "NULL";
				}
				param_index++;
			}
		}

		/// <summary>
		/// Keeps the saved default in step with the check box for the current tab. The tab setup
		/// methods set Checked whenever a tab opens, which also raises this event, and the two
		/// early returns make those changes do nothing. Checking the box saves the current tab as
		/// the default; unchecking it on the current default resets the default to None.
		/// </summary>
		private void checkBoxDefaultTab_CheckedChanged(object sender, System.EventArgs e)
		{
			string strDefaultTabIs = "None";
			if (tabControl1.SelectedTab == tabPage_Tables)
			{
				strDefaultTabIs = "Table";
			}
			else if (tabControl1.SelectedTab == tabPage_VisualQuery)
			{
				strDefaultTabIs = "VQB";
			}
			else if (tabControl1.SelectedTab == tabPage_SQL)
			{
				strDefaultTabIs = "SQL";
			}
			else if (tabControl1.SelectedTab == tabPage_Sprocs)
			{
				strDefaultTabIs = "SProcs";
			}

			if (checkBoxDefaultTab.Checked == false && m_strDefaultTabIs != strDefaultTabIs)
			{
				return;
			}

			if (m_strDefaultTabIs == strDefaultTabIs)
			{
				if (checkBoxDefaultTab.Checked)
				{
					return;
				}
				strDefaultTabIs = "None";
			}

			// CreateSubKey opens the per-user key, creating it if absent; the constructor reads
			// this value the next time the dialog opens.
			RegistryKey pDalladexRegKey_CU = Registry.CurrentUser.CreateSubKey("SOFTWARE\\TELBELOR\\Dalladex");
			if (pDalladexRegKey_CU != null)
			{
				pDalladexRegKey_CU.SetValue("QueryBuilderDefault", strDefaultTabIs);
				pDalladexRegKey_CU.Close();
			}
			m_strDefaultTabIs = strDefaultTabIs;
		}

		void LoadTablesFromDataWrap()
		{
			// Fetches the table list into the cache file under a wait cursor; a failure replaces
			// the list with the error text.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			ClearError();
			try
			{
                WriteTableCache();
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        
		/// <summary>
		/// Line breaks are normalised by turning each CRLF into LF and then each LF into CRLF, so
		/// "a\nb\r\nc" shows as three lines in the multiline box.
		/// </summary>
		void ShowError(Exception error)
		{
			//Put the error message into the text area.
			textBoxError.Text = "Get Table List Error: " + error.Message.Replace("\r\n", "\n").Replace("\n", "\r\n");
			//Show the error area.
			textBoxError.Visible = true;
			listBox_Tables.Visible = false;
		}

		//Hide the error area and show the table list.
		void ClearError()
		{
			textBoxError.Visible = false;
			listBox_Tables.Visible = true;
		}

		private void buttonTableCacheRefresh_Click(object sender, System.EventArgs e)
		{
			// Refresh fetches again even after LoadTables has cached the list, because
			// ReadTableCache replaces m_tableCache and the list size directly.
			LoadTablesFromDataWrap();
			ReadTableCache();
		}

		// Returns empty string if no cache location.
		private static string getCacheLocation()
		{
			// The result is the user's application data folder plus Dalladex\VQBCache. An empty
			// result turns caching off.
			string result = "";
			try
			{
				// Any failure, including when creating the folder, leaves the empty result.
				string cache_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalladex\\VQBCache");
				if (!System.IO.Directory.Exists(cache_dir))
					System.IO.Directory.CreateDirectory(cache_dir);
				result = cache_dir;
			}
			catch
			{
			}
			return result;
		}

		private string GetCacheFileName()
		{
			// The name is the SHA-256 of the connection string as 64 hex digits plus ".txt", so
			// each connection string gets its own file and the string itself never appears in the
			// name.
			using (var sha = System.Security.Cryptography.SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(m_strConnectionString));
				return BitConverter.ToString(hash).Replace("-", "") + ".txt";
			}
		}

		private void WriteTableCache()
		{
            // Writes one table name per line, overwriting any earlier file. An empty list writes
            // nothing, so the next read still finds no cache, and an empty cache location also
            // skips the write.
            var tableList = DataWrapC.DWC_GetTableList2(m_strConnectionString, m_nFileFormat);

            if (tableList.Count == 0)
            {
                return;
            }

			string cacheLocation = getCacheLocation();
			if (cacheLocation.Length == 0)
				return;


			try
			{
				string filename = GetCacheFileName();
				string tablecache = Path.Combine(cacheLocation, filename);
												
				using (StreamWriter file = new StreamWriter(tablecache))
				{
					for (int table_indx = 0; table_indx < tableList.Count; table_indx++)
					{
						file.WriteLine(tableList[table_indx]);
					}
				}

				RefreshLabel(tablecache);
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}


		private void RefreshLabel(string filename)
		{
			// Shows the file's last write time as month/day/year with a 12-hour clock.
			var time = File.GetLastWriteTime(filename);
			labelTableCacheTime.Text = "Table List is Cached.  Last Refresh " + time.ToString("M/d/yyyy hh:mm tt");
		}

		// returns false if reading was unsuccesful for any reason.
		private bool ReadTableCache()
		{
			// Splits the file on either line ending, dropping empty lines, and sizes the virtual
			// list to match. In virtual mode Items.Count equals VirtualListSize, so success means
			// at least one name was read; a missing file throws and returns false, leaving the old
			// cache in place.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			string cacheLocation = getCacheLocation();
			if (cacheLocation.Length == 0)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return false;
			}

			try
			{
				string filename = GetCacheFileName();
				string tablecache = Path.Combine(cacheLocation, filename);

                string result;

				using (var file = new StreamReader(tablecache))
				{
					result = file.ReadToEnd();
				}

				m_tableCache = result.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				listBox_Tables.VirtualListSize = m_tableCache.Length;

				if (listBox_Tables.Items.Count > 0)
				{
					RefreshLabel(tablecache);
				}
			}
			catch
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return false;
			}

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			return listBox_Tables.Items.Count > 0;
		}

		private void listBox_Tables_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			// The virtual list asks for each visible row by index, and the index stays below
			// VirtualListSize, which ReadTableCache set to the cache length.
			string value = LoadTables()[e.ItemIndex];
			e.Item = new ListViewItem(new string[] { value });
		}

        /// <summary>
        /// Tests the editor's SQL by opening DataWrapC with preview and metadata-only options on
        /// "connection|query", the same bar-joined form the constructor strips. Success just means
        /// no exception was thrown, and the wrapper is closed in finally whenever it was created.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            DataWrapC pDataWrap = null;
            try
            {
                string strInfo = "<FormatSpecificOptions><PreviewOnly>true</PreviewOnly><MetadataOnly>true</MetadataOnly></FormatSpecificOptions>";
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                string	dataWrapStr = m_strConnectionString + "|" + richTextBox_SQL.Text;
                pDataWrap = new DataWrapC(dataWrapStr, strInfo, m_nFileFormat);
                MessageBox.Show("A successful connection was made and no errors were found parsing the query.", "Test Query Success");
            }
            catch(Exception error)
            {
                MessageBox.Show(error.Message, "Test Query Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
				if (pDataWrap != null)
				{
					pDataWrap.Close();
				}
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        private void richTextBox_SQL_TextChanged(object sender, EventArgs e)
        {
            // Test Query is enabled exactly when the editor holds text.
            if (richTextBox_SQL.Text.Length > 0 && buttonTest.Enabled == false)
            {
                buttonTest.Enabled = true;
            }
            else if (richTextBox_SQL.Text.Length == 0 && buttonTest.Enabled == true)
            {
                buttonTest.Enabled = false;
            }
        }

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button button_Cancel;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage_Tables;
		private System.Windows.Forms.TabPage tabPage_VisualQuery;
		private System.Windows.Forms.TabPage tabPage_SQL;
		private DalladexListView listBox_Tables;
		private System.Windows.Forms.RichTextBox richTextBox_SQL;
		private System.Windows.Forms.Button button_Help;
		private System.Windows.Forms.TabPage tabPage_Sprocs;
		private System.Windows.Forms.ListBox listBox_Sprocs;
		private System.Windows.Forms.DataGridView dataGridView_Sprocs;
		/// <summary>
		/// Grid column 0 is the parameter name, column 1 its type, and column 2 the Value column
		/// that the procedure code reads by index.
		/// </summary>
		private System.Windows.Forms.DataGridViewTextBoxColumn Col_Param;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
		private System.Windows.Forms.DataGridViewTextBoxColumn Value;
		private ActiveDatabaseSoftware.ActiveQueryBuilder.QueryBuilder queryBuilder1;
		private System.Windows.Forms.CheckBox checkBoxDefaultTab;
		private System.Windows.Forms.Label labelTableCacheTime;
		private System.Windows.Forms.Label labelNoSprocsAllowed;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Button buttonTableCacheRefresh;
		private System.Windows.Forms.TextBox textBoxError;
		private System.Windows.Forms.ColumnHeader columnHeader1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The table list runs in virtual mode, so its rows come from
		/// listBox_Tables_RetrieveVirtualItem. The builder has automatic metadata loading turned
		/// off, so its schema is read only by LoadVisualQueryBuilder. OK and Cancel close the
		/// dialog through their DialogResult values, and the editor's starting text is replaced
		/// whenever the SQL tab opens.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuildQuery));
			this.button_Cancel = new System.Windows.Forms.Button();
			this.button_OK = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage_Tables = new System.Windows.Forms.TabPage();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.buttonTableCacheRefresh = new System.Windows.Forms.Button();
			this.labelTableCacheTime = new System.Windows.Forms.Label();
			this.listBox_Tables = new DalladexListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.textBoxError = new System.Windows.Forms.TextBox();
			this.tabPage_VisualQuery = new System.Windows.Forms.TabPage();
			this.queryBuilder1 = new ActiveDatabaseSoftware.ActiveQueryBuilder.QueryBuilder();
			this.tabPage_Sprocs = new System.Windows.Forms.TabPage();
			this.labelNoSprocsAllowed = new System.Windows.Forms.Label();
			this.dataGridView_Sprocs = new System.Windows.Forms.DataGridView();
			this.Col_Param = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.listBox_Sprocs = new System.Windows.Forms.ListBox();
			this.tabPage_SQL = new System.Windows.Forms.TabPage();
			this.richTextBox_SQL = new System.Windows.Forms.RichTextBox();
			this.button_Help = new System.Windows.Forms.Button();
			this.checkBoxDefaultTab = new System.Windows.Forms.CheckBox();
			this.buttonTest = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPage_Tables.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tabPage_VisualQuery.SuspendLayout();
			this.tabPage_Sprocs.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView_Sprocs)).BeginInit();
			this.tabPage_SQL.SuspendLayout();
			this.SuspendLayout();
			// 
			// button_Cancel
			// 
			this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(440, 525);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 4;
			this.button_Cancel.Text = "Cancel";
			this.button_Cancel.UseVisualStyleBackColor = true;
			// 
			// button_OK
			// 
			this.button_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(360, 525);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 4;
			this.button_OK.Text = "OK";
			this.button_OK.UseVisualStyleBackColor = true;
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.Buttons;
			this.tabControl1.Controls.Add(this.tabPage_Tables);
			this.tabControl1.Controls.Add(this.tabPage_VisualQuery);
			this.tabControl1.Controls.Add(this.tabPage_Sprocs);
			this.tabControl1.Controls.Add(this.tabPage_SQL);
			this.tabControl1.Location = new System.Drawing.Point(7, 10);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(588, 509);
			this.tabControl1.TabIndex = 5;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPage_Tables
			// 
			this.tabPage_Tables.Controls.Add(this.tableLayoutPanel1);
			this.tabPage_Tables.Controls.Add(this.listBox_Tables);
			this.tabPage_Tables.Controls.Add(this.textBoxError);
			this.tabPage_Tables.Location = new System.Drawing.Point(4, 25);
			this.tabPage_Tables.Name = "tabPage_Tables";
			this.tabPage_Tables.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage_Tables.Size = new System.Drawing.Size(580, 480);
			this.tabPage_Tables.TabIndex = 0;
			this.tabPage_Tables.Text = "Tables";
			this.tabPage_Tables.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.buttonTableCacheRefresh, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.labelTableCacheTime, 0, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 442);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(568, 32);
			this.tableLayoutPanel1.TabIndex = 9;
			// 
			// buttonTableCacheRefresh
			// 
			this.buttonTableCacheRefresh.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.buttonTableCacheRefresh.Location = new System.Drawing.Point(283, 4);
			this.buttonTableCacheRefresh.Name = "buttonTableCacheRefresh";
			this.buttonTableCacheRefresh.Size = new System.Drawing.Size(75, 23);
			this.buttonTableCacheRefresh.TabIndex = 7;
			this.buttonTableCacheRefresh.Text = "Refresh";
			this.buttonTableCacheRefresh.UseVisualStyleBackColor = true;
			this.buttonTableCacheRefresh.Click += new System.EventHandler(this.buttonTableCacheRefresh_Click);
			// 
			// labelTableCacheTime
			// 
			this.labelTableCacheTime.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelTableCacheTime.AutoSize = true;
			this.labelTableCacheTime.Location = new System.Drawing.Point(3, 9);
			this.labelTableCacheTime.Name = "labelTableCacheTime";
			this.labelTableCacheTime.Size = new System.Drawing.Size(274, 13);
			this.labelTableCacheTime.TabIndex = 8;
			this.labelTableCacheTime.Text = "Table List is Cached.  Last Refresh 6/09/2014 11:00 am";
			// 
			// listBox_Tables
			// 
			this.listBox_Tables.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.listBox_Tables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1});
			this.listBox_Tables.FullRowSelect = true;
			this.listBox_Tables.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listBox_Tables.HideSelection = false;
			this.listBox_Tables.Location = new System.Drawing.Point(3, 3);
			this.listBox_Tables.Margin = new System.Windows.Forms.Padding(0);
			this.listBox_Tables.MultiSelect = false;
			this.listBox_Tables.Name = "listBox_Tables";
			this.listBox_Tables.SelectedIndex = -1;
			this.listBox_Tables.ShowGroups = false;
			this.listBox_Tables.Size = new System.Drawing.Size(571, 433);
			this.listBox_Tables.TabIndex = 0;
			this.listBox_Tables.UseCompatibleStateImageBehavior = false;
			this.listBox_Tables.View = System.Windows.Forms.View.Details;
			this.listBox_Tables.VirtualMode = true;
			this.listBox_Tables.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listBox_Tables_RetrieveVirtualItem);
			this.listBox_Tables.SelectedIndexChanged += new System.EventHandler(this.listBox_Tables_SelectedIndexChanged);
			this.listBox_Tables.DoubleClick += new System.EventHandler(this.listBox_Tables_DoubleClick);
			this.listBox_Tables.Resize += new System.EventHandler(this.listBox_Tables_Resize);
			// 
			// textBoxError
			// 
			this.textBoxError.AcceptsReturn = true;
			this.textBoxError.AcceptsTab = true;
			this.textBoxError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxError.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxError.Location = new System.Drawing.Point(3, 3);
			this.textBoxError.Multiline = true;
			this.textBoxError.Name = "textBoxError";
			this.textBoxError.ReadOnly = true;
			this.textBoxError.Size = new System.Drawing.Size(571, 433);
			this.textBoxError.TabIndex = 0;
			this.textBoxError.Visible = false;
			// 
			// tabPage_VisualQuery
			// 
			this.tabPage_VisualQuery.Controls.Add(this.queryBuilder1);
			this.tabPage_VisualQuery.Location = new System.Drawing.Point(4, 25);
			this.tabPage_VisualQuery.Name = "tabPage_VisualQuery";
			this.tabPage_VisualQuery.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage_VisualQuery.Size = new System.Drawing.Size(580, 480);
			this.tabPage_VisualQuery.TabIndex = 1;
			this.tabPage_VisualQuery.Text = "Visual Query Builder";
			this.tabPage_VisualQuery.UseVisualStyleBackColor = true;
			// 
			// queryBuilder1
			// 
			this.queryBuilder1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.queryBuilder1.DatabaseSchemaTreeOptions.DefaultExpandLevel = 0;
			this.queryBuilder1.DataSourceOptions.MarkColumnOptions.PrimaryKeyIcon = ((System.Drawing.Image)(resources.GetObject("resource.PrimaryKeyIcon")));
			this.queryBuilder1.Location = new System.Drawing.Point(3, 0);
			this.queryBuilder1.MetadataLoadingOptions.DisableAutomaticMetadataLoading = true;
			this.queryBuilder1.MetadataLoadingOptions.LoadDefaultDatabaseOnly = false;
			this.queryBuilder1.MetadataStructureOptions.ProceduresFolderText = "Procedures";
			this.queryBuilder1.MetadataStructureOptions.SynonymsFolderText = "Synonyms";
			this.queryBuilder1.MetadataStructureOptions.TablesFolderText = "Tables";
			this.queryBuilder1.MetadataStructureOptions.ViewsFolderText = "Views";
			this.queryBuilder1.Name = "queryBuilder1";
			this.queryBuilder1.PanesConfigurationOptions.LeftTreePaneVisible = false;
			this.queryBuilder1.PanesConfigurationOptions.RightTreePaneWidth = 200;
			this.queryBuilder1.QueryStructureTreeOptions.QueriesImageIndex = 17;
			this.queryBuilder1.Size = new System.Drawing.Size(577, 469);
			this.queryBuilder1.TabIndex = 0;
			// 
			// tabPage_Sprocs
			// 
			this.tabPage_Sprocs.Controls.Add(this.labelNoSprocsAllowed);
			this.tabPage_Sprocs.Controls.Add(this.dataGridView_Sprocs);
			this.tabPage_Sprocs.Controls.Add(this.listBox_Sprocs);
			this.tabPage_Sprocs.Location = new System.Drawing.Point(4, 25);
			this.tabPage_Sprocs.Name = "tabPage_Sprocs";
			this.tabPage_Sprocs.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage_Sprocs.Size = new System.Drawing.Size(580, 480);
			this.tabPage_Sprocs.TabIndex = 3;
			this.tabPage_Sprocs.Text = "Stored Procedures";
			this.tabPage_Sprocs.UseVisualStyleBackColor = true;
			// 
			// labelNoSprocsAllowed
			// 
			this.labelNoSprocsAllowed.AutoSize = true;
			this.labelNoSprocsAllowed.Location = new System.Drawing.Point(6, 36);
			this.labelNoSprocsAllowed.Name = "labelNoSprocsAllowed";
			this.labelNoSprocsAllowed.Size = new System.Drawing.Size(309, 13);
			this.labelNoSprocsAllowed.TabIndex = 2;
			this.labelNoSprocsAllowed.Text = "Stored Procedures are not supported for this type of connection.";
			// 
			// dataGridView_Sprocs
			// 
			this.dataGridView_Sprocs.AllowUserToAddRows = false;
			this.dataGridView_Sprocs.AllowUserToDeleteRows = false;
			this.dataGridView_Sprocs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView_Sprocs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView_Sprocs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.Col_Param,
			this.Column2,
			this.Value});
			this.dataGridView_Sprocs.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.dataGridView_Sprocs.Location = new System.Drawing.Point(198, 6);
			this.dataGridView_Sprocs.MultiSelect = false;
			this.dataGridView_Sprocs.Name = "dataGridView_Sprocs";
			this.dataGridView_Sprocs.RowHeadersVisible = false;
			this.dataGridView_Sprocs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.dataGridView_Sprocs.Size = new System.Drawing.Size(382, 471);
			this.dataGridView_Sprocs.TabIndex = 1;
			this.dataGridView_Sprocs.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView_Sprocs_CurrentCellDirtyStateChanged);
			// 
			// Col_Param
			// 
			this.Col_Param.HeaderText = "Parameter";
			this.Col_Param.Name = "Col_Param";
			this.Col_Param.ReadOnly = true;
			this.Col_Param.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// Column2
			// 
			this.Column2.HeaderText = "Datatype";
			this.Column2.Name = "Column2";
			this.Column2.ReadOnly = true;
			this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// Value
			// 
			this.Value.HeaderText = "Value";
			this.Value.MinimumWidth = 200;
			this.Value.Name = "Value";
			this.Value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Value.Width = 200;
			// 
			// listBox_Sprocs
			// 
			this.listBox_Sprocs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left)));
			this.listBox_Sprocs.FormattingEnabled = true;
			this.listBox_Sprocs.Location = new System.Drawing.Point(6, 6);
			this.listBox_Sprocs.Name = "listBox_Sprocs";
			this.listBox_Sprocs.Size = new System.Drawing.Size(186, 459);
			this.listBox_Sprocs.TabIndex = 0;
			this.listBox_Sprocs.SelectedIndexChanged += new System.EventHandler(this.listBox_Sprocs_SelectedIndexChanged);
			// 
			// tabPage_SQL
			// 
			this.tabPage_SQL.Controls.Add(this.richTextBox_SQL);
			this.tabPage_SQL.Location = new System.Drawing.Point(4, 25);
			this.tabPage_SQL.Name = "tabPage_SQL";
			this.tabPage_SQL.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage_SQL.Size = new System.Drawing.Size(580, 480);
			this.tabPage_SQL.TabIndex = 2;
			this.tabPage_SQL.Text = "SQL Editor";
			this.tabPage_SQL.UseVisualStyleBackColor = true;
			// 
			// richTextBox_SQL
			// 
			this.richTextBox_SQL.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.richTextBox_SQL.Location = new System.Drawing.Point(3, 3);
			this.richTextBox_SQL.Name = "richTextBox_SQL";
			this.richTextBox_SQL.Size = new System.Drawing.Size(574, 477);
			this.richTextBox_SQL.TabIndex = 0;
			this.richTextBox_SQL.Text = " SELECT * FROM";
			this.richTextBox_SQL.TextChanged += new System.EventHandler(this.richTextBox_SQL_TextChanged);
			// 
			// button_Help
			// 
			this.button_Help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Help.Location = new System.Drawing.Point(520, 525);
			this.button_Help.Name = "button_Help";
			this.button_Help.Size = new System.Drawing.Size(75, 23);
			this.button_Help.TabIndex = 4;
			this.button_Help.Text = "Help";
			this.button_Help.UseVisualStyleBackColor = true;
			// 
			// checkBoxDefaultTab
			// 
			this.checkBoxDefaultTab.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkBoxDefaultTab.AutoSize = true;
			this.checkBoxDefaultTab.Location = new System.Drawing.Point(12, 527);
			this.checkBoxDefaultTab.Name = "checkBoxDefaultTab";
			this.checkBoxDefaultTab.Size = new System.Drawing.Size(175, 17);
			this.checkBoxDefaultTab.TabIndex = 6;
			this.checkBoxDefaultTab.Text = "Make the table view the default";
			this.checkBoxDefaultTab.UseVisualStyleBackColor = true;
			this.checkBoxDefaultTab.CheckedChanged += new System.EventHandler(this.checkBoxDefaultTab_CheckedChanged);
			// 
			// buttonTest
			// 
			this.buttonTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonTest.Location = new System.Drawing.Point(253, 525);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(85, 23);
			this.buttonTest.TabIndex = 7;
			this.buttonTest.Text = "Test Query";
			this.buttonTest.UseVisualStyleBackColor = true;
			this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
			// 
			// BuildQuery
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(600, 556);
			this.Controls.Add(this.buttonTest);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.checkBoxDefaultTab);
			this.Controls.Add(this.button_Help);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.MinimumSize = new System.Drawing.Size(616, 594);
			this.Name = "BuildQuery";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose Table or Specify Query";
			this.tabControl1.ResumeLayout(false);
			this.tabPage_Tables.ResumeLayout(false);
			this.tabPage_Tables.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tabPage_VisualQuery.ResumeLayout(false);
			this.tabPage_Sprocs.ResumeLayout(false);
			this.tabPage_Sprocs.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView_Sprocs)).EndInit();
			this.tabPage_SQL.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
    }
}
