using System;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace TaldaRio {
    /// <summary>
    /// A class which wraps a Windows ListView & exposes "SelectedIndex" not the readonly multi-select version
    /// The main differences are
    /// 1) we are properly indexed starting at -1
    /// 2) when we set a SelectedIndex or Item, we ensure that it is visible
    /// </summary>
    class DalladexListView: ListView {
        new public int SelectedIndex {
            get { 
                // Returns -1 when nothing is selected; otherwise the first selected index, even
                // under multi-select.
                if ( SelectedIndices.Count == 0 ) return -1;
                return SelectedIndices[0]; 
            }
            set {
                SelectedIndices.Clear();      // clear all selected
                // Any negative value just clears the selection.
                if ( value > -1 ) SelectedIndices.Add(value);
            }
        }

        new public ListViewItem SelectedItem {
            get {
                if (SelectedIndices.Count == 0) return null;
                return Items[SelectedIndices[0]];
            }
        }
    }

    /// <summary>
    /// This wrapper class is provided so that we can call the AQB QueryBuilder from COM.
    /// </summary>
    /// <remarks>
    ///   It can be started in a new thread which is necessary if the thread was spawned by a Windows Service.
    /// </remarks>
    public class CallBuildQuery {
        public string m_strQuery;						// "output"
        public string m_strResult;						// ""BuildQuery" output
        public string m_updatedConnection;              // connection changed while the dialog was open


        /// <summary>
        /// Shows the query builder for the connection and keeps the query chosen by the user.
        /// </summary>
        /// <param name="nFileFormat">the input type you are going through(sql server, access...)</param>
        /// <param name="strConnection">the connection string to set up</param>
        /// <param name="strPrevQuery">the previous query used</param>
        /// <param name="strHelpFile">the help file that describes how to connect using this type of connection</param>
        /// <param name="strDefaultTempPath">where files should live</param>
        /// <param name="helpDelegate">the handler called when help is clicked</param>
        /// <param name="icon">the little normal window icon on the top left of the window</param>
        /// <param name="pt">where you want to put the new window</param>
        public CallBuildQuery(int nFileFormat, string strConnection, string strPrevQuery, string strHelpFile, string strDefaultTempPath,
                              BuildQuery.HelpClickedDelgate helpDelegate, Icon icon, Point pt) {

            this.m_strResult = "";
            this.m_strQuery = "";
            this.m_updatedConnection = "";

            // Given that we've changed the params to this to use a dynamic lookup of aliases we need to translate it in this context
            string strTranslatedConnection = strConnection;
            // An "aka:" alias is swapped for its real connection string; an empty translation
            // keeps the alias text unchanged.
            if (strConnection.StartsWith("aka:", StringComparison.CurrentCultureIgnoreCase))
            {
                string translatedAlias = DataWrapC.TELBELOR_TranslateAlias(strConnection);
                if (translatedAlias != "")
                {
                    strTranslatedConnection = translatedAlias;
                }
            }

            // database wizard form
            if (nFileFormat == 52 || nFileFormat == 53) {
                using (var form = new TaldaRio.Hdfs.HDFS_BrowserGUI(icon, strTranslatedConnection, strPrevQuery)) {
                    if (form.ShowDialog() == DialogResult.OK) {
                        m_strQuery = form.selectedFullPath;
                        strConnection = form.getUpdatedConnectionString();
                        if (strConnection != strTranslatedConnection) {
                            m_updatedConnection = strConnection;
                        }
                        // The result is "connection|query", built from the connection the form
                        // returned.
                        m_strResult = strConnection + "|" + m_strQuery;
                    }
                }
            } else if ((System.IntPtr.Size == 8) && (strTranslatedConnection.StartsWith("32bit:", StringComparison.CurrentCultureIgnoreCase))) {
                
                // non database wizard form
                string strMyArgs = "/VQB HELP=\"" + strHelpFile + "\"";

                // Substring(6) drops the six-character "32bit:" prefix before passing the
                // connection on.
                CallConnection32 cc = new CallConnection32(strMyArgs, strTranslatedConnection.Substring(6), strPrevQuery, strDefaultTempPath, pt);
                cc.Run();

                if ( cc.m_strResult != "" ) {
                  this.m_strQuery = cc.m_strResult;
                  // This uses the untranslated strConnection, so an alias stays an alias in the
                  // result.
                  this.m_strResult = strConnection + "|" + this.m_strQuery;
                }
            } else {
                if (strTranslatedConnection.StartsWith("32bit:", StringComparison.CurrentCultureIgnoreCase)) {
                    // In a 32-bit process the marker is simply dropped and the connection opened
                    // here.
                    strTranslatedConnection = strTranslatedConnection.Replace("32bit:", "");
                }
            BuildQuery bq = new BuildQuery(nFileFormat, strTranslatedConnection, strPrevQuery, icon, pt);
            bq.SetHelpHandler(helpDelegate);
            if (bq.ShowDialog() == DialogResult.OK) {
              this.m_strQuery = bq.GetResult();
              m_strResult = strConnection + "|" + this.m_strQuery;
            }

            // Runs whether the dialog returned OK or not.
            bq.CloseConnection();
            bq.Dispose();
          }
        }

        /// <summary>
        /// True only when the HDFS branch saw the connection change.
        /// </summary>
        public Boolean BuildQueryChangedConnection() {
            return !String.IsNullOrEmpty(m_updatedConnection);
        }
    }

    /// <summary>
    /// "Largely similar to the 32 bit DLL Connection (nee' "TestDatabaseConnections") we have 
    ///  this class in both 32 & 64, because 64 does not use a helper"
    /// </summary>
    public class TestDatabaseConnections {
        // the constructor
        public TestDatabaseConnections(String strConnectionString, int nFileFormat, string strDefaultTempPath) {
            m_strConnection = strConnectionString;
            m_strDefaultTempPath = strDefaultTempPath;
            m_nFileFormat = nFileFormat;
        } // constructor

        public bool TestConnection(ref String strConnectionError) {
            bool bRet = true;

            // Same 32-bit routing as CallBuildQuery. The helper's exit code 1 together with
            // non-empty text means it is passing back an error message.
            if ((System.IntPtr.Size == 8) && (m_strConnection.StartsWith("32bit:", StringComparison.CurrentCultureIgnoreCase))) {
                /* Let's use the 32 bit app to test the database connection */

                string strArgs = "/RDBMS";
                Point pt = new Point(0, 0);

                CallConnection32 cc = new CallConnection32(strArgs, m_strConnection.Substring(6), "", m_strDefaultTempPath, pt);
                
                bool bReplied = cc.Run();
                
                // Success, or an empty reply, leaves bRet true, so failing to start the helper
                // also counts as a passing test.
                if ((bReplied == true) && (cc.m_strResult != "")) {
                  strConnectionError = cc.m_strResult;
                  bRet = false;
                }
            } else {
              if (m_strConnection.StartsWith("32bit:", StringComparison.CurrentCultureIgnoreCase)) {
                // Mutates the stored connection, so a later call takes the local path.
                m_strConnection = m_strConnection.Replace("32bit:", "");
              }
              bRet = TestLocally(ref strConnectionError);
            }

            return bRet;
        } // TestConnection

        /// <summary>
        /// Turns the stored value into a provider connection string for its format, then tries to
        /// open it. The prefix and format tests below change m_strConnection permanently.
        /// </summary>
        public bool TestLocally(ref String strConnectionError) {
            bool retVal = false;

            switch (m_nFileFormat) {
                // MS-Access
                case DataWrapC.DWDB_ACCESS: /*1*/
                case 24:
                case 32: {
                        string strConn;
                        // Format 1 uses Jet; formats 24 and 32 use ACE. The stored value is
                        // treated as the file path.
                        if (m_nFileFormat == DataWrapC.DWDB_ACCESS) {
                            strConn = "Provider=Microsoft.Jet.OLEDB.4.0";
                        }
                        else {
                            strConn = "Provider=Microsoft.ACE.OLEDB.12.0";
                        }
                        strConn += ";Data Source=";
                        strConn += m_strConnection;
                        m_strConnection = strConn;
                    } // Access 95; Access 
                    break;

                // Excel XLS
                case DataWrapC.DWDB_EXCEL97: /*8*/
                case DataWrapC.DWDB_EXCEL:   /*33 */
                case DataWrapC.DWDB_XLSX: /*50 */ {
                        string strConn;
                        if (m_nFileFormat == DataWrapC.DWDB_EXCEL97)
                        {
                            strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=\"Excel 8.0";
                        }
                        else if (m_nFileFormat == DataWrapC.DWDB_XLSX)
                        {
                            strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0";
                        }
                        else
                        {
                            strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0";
                        }

                        // Closes the quoted Extended Properties; IMEX=1 is placed inside the
                        // quotes.
                        strConn += ";IMEX=1;Locale Identifier=1033\";Data Source=";
                        strConn += m_strConnection;
                        m_strConnection = strConn;
                    } // Excel
                    break;

                // Oracle (OCI)
                case 17:
                    // Case-insensitive prefix test over the first four characters; a shorter
                    // string does not match, so nothing is stripped.
                    if (String.Compare("oci:", 0, m_strConnection, 0, 4, true) == 0) {
                        m_strConnection = m_strConnection.Substring(4);
                    }
                    break;

                // ODBC
                case 43:
                    if (String.Compare("ocib:", 0, m_strConnection, 0, 5, true) == 0) {
                        m_strConnection = m_strConnection.Substring(5);
                    }
                    break;

                case 44:
                    if (String.Compare("ssvb:", 0, m_strConnection, 0, 5, true) == 0) {
                        m_strConnection = m_strConnection.Substring(5);
                    }
                    break;

                // ADO
                case 18:
                    if (String.Compare("odb:", 0, m_strConnection, 0, 4, true) == 0) {
                        m_strConnection = m_strConnection.Substring(4);
                    }
                    // e.g.: "Asynchronous Processing=0;";
                    if (m_strConnection.IndexOf("Asynchronous Processing=0") >= 0) {
                        m_strConnection = m_strConnection.Replace("Asynchronous Processing=0", "");
                    }
                    // Integrated Security="" gets added to the connection string, and this fails in MsOdbc
                    if (m_strConnection.IndexOf("Integrated Security=\"\"") >= 0) {
                        m_strConnection = m_strConnection.Replace("Integrated Security=\"\"", "");
                    }
                    break;

                case 23:
                    if (String.Compare("odbc:", 0, m_strConnection, 0, 5, true) == 0) {
                        m_strConnection = m_strConnection.Substring(5);
                    }
                    break;

                case 26:
                    if (String.Compare("sdbc:", 0, m_strConnection, 0, 5, true) == 0) {
                        m_strConnection = m_strConnection.Substring(5);
                    }
                    break;

                case 28:
                    if (String.Compare("sdb:", 0, m_strConnection, 0, 4, true) == 0) {
                        m_strConnection = m_strConnection.Substring(4);
                    }
                    // e.g.: "Asynchronous Processing=0;";
                    if (m_strConnection.IndexOf("Asynchronous Processing=0") >= 0) {
                        m_strConnection = m_strConnection.Replace("Asynchronous Processing=0", "");
                    }
                    // Integrated Security="" gets added to the connection string, and this fails in MsOdbc
                    if (m_strConnection.IndexOf("Integrated Security=\"\"") >= 0) {
                        m_strConnection = m_strConnection.Replace("Integrated Security=\"\"", "");
                    }
                    break;


                case 29:
                   /* Vermilion */
                   if (String.Compare("vlmn:", 0, m_strConnection, 0, 5, true) == 0) {
                       m_strConnection = m_strConnection.Substring(5);
                   }

                   // Reads the alias after "Site=" up to the next ";" or the end of the string.
                   int nPos = m_strConnection.IndexOf("Site=", StringComparison.CurrentCultureIgnoreCase);
                   if ( nPos < 0 ) {
                       break;
                   }
                   String strFinVal = m_strConnection.Substring(nPos + 5);
                   int nPos2 = strFinVal.IndexOf(";");
                   String strAlias = nPos2 >= 0 ? strFinVal.Substring(0, nPos2) : strFinVal;
                   string strVal = "";
                   if ( strAlias.Length > 0 ) {
                     // look at the registry to get the alias.
                     try {
                       // A 64-bit process reads the Wow6432Node copy of the key.
                       Microsoft.Win32.RegistryKey hAliases = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(System.IntPtr.Size == 8 ? "SOFTWARE\\Wow6432Node\\TELBELOR\\Vermilion\\1.0\\Connections" : "SOFTWARE\\TELBELOR\\Vermilion\\1.0\\Connections", false);
                       if ( hAliases != null ) {
                         // A missing value gives an empty string, and m_strConnection then stays
                         // unchanged.
                         strVal = hAliases.GetValue(strAlias, string.Empty).ToString();
                         int nPos3;
                         if ( (nPos3 = strVal.IndexOf("User ID=", StringComparison.CurrentCultureIgnoreCase)) >= 0 ) {
                           string newFinal = strVal.Substring(nPos3 + 8);
                           int nPos4 = newFinal.IndexOf(";");
                           string strUserID = nPos4 >= 0 ? newFinal.Substring(0, nPos4) : newFinal;
                           // Replace swaps every occurrence of the user id text anywhere in the
                           // string, not only the User ID value.
                           m_strConnection = strVal.Replace(strUserID, "Datawrap2");
                         }
                       }
                     } catch ( Exception ) {
                       strConnectionError = "Vermilion siteAlias " + strAlias + " was not found in the registry";
                       return false;
                     }
                   }
                   break;

                // BDE and default OLEDB
                default:
                    break;

            } // switch - OLEDB vs ODBC

            try {
              // Formats 23 and 26 open through ODBC, 17 through OracleClient, and every other
              // format through OLE DB.
              if ((m_nFileFormat == 23) || (m_nFileFormat == 26)) {
                  using (System.Data.Odbc.OdbcConnection odbcConnection = new System.Data.Odbc.OdbcConnection(m_strConnection)) {
                    odbcConnection.Open(); 
                    retVal = true;
                  }
              } else if (m_nFileFormat == 17) {
                string strUserId = "";
                string strPassword = "";
                string strDataSource = "";

                // Parses "user/password@source". The password and source are read only when "@" is
                // present. If "/" is missing, nUserEnd is -1, so the password starts at index 0.
                int nUserEnd = m_strConnection.IndexOf("/");
                if ( nUserEnd > 0 ) {
                  strUserId = m_strConnection.Substring(0, nUserEnd);
                }

                int nPasswordEnd = m_strConnection.IndexOf("@");
                if ( nPasswordEnd > 0 ) {
                  nUserEnd += 1;
                  strPassword = m_strConnection.Substring(nUserEnd, nPasswordEnd - nUserEnd);
                  strDataSource = m_strConnection.Substring(nPasswordEnd + 1);
                }
                String strOraConn = "User Id=" + strUserId + ";Password=" + strPassword + ";Data Source=" + strDataSource + ";";

                using (System.Data.OracleClient.OracleConnection oracleConnection = new System.Data.OracleClient.OracleConnection(strOraConn)) {
                  oracleConnection.Open();
                  retVal = true;
                }

              } else {
                  using (System.Data.OleDb.OleDbConnection oleDbConnection = new System.Data.OleDb.OleDbConnection(m_strConnection)) {
                    oleDbConnection.Open();
                    retVal = true;
                  }

              }
            } catch ( Exception e ) {
                // On failure, returns false with the provider's message; success returns true and
                // leaves strConnectionError untouched.
                strConnectionError = e.Message;
            }

            return retVal;
        } // TestLocally

        // Private Data

        private String m_strConnection;
        private String m_strDefaultTempPath;
        private int m_nFileFormat;
    } // TestDatabaseConnections

    /// <summary>
    /// class to do 32bit DLLS for 64 bit
    /// </summary>
    public class CallConnection32 {
      public String m_strResult;						

      private String m_strMyArgs;							
      private String m_strExecutable;						
      private String m_strLogFile;						

      /// <summary>
      /// constructor for the 32bit helper for 64bit builds
      /// </summary>
      /// <param name="strArgs">arguments to pass to the command line</param>
      /// <param name="strConnection">connection string</param>
      /// <param name="strPrevQuery">previous query</param>
      /// <param name="strDefaultTempPath">the temp path to write data to</param>
      /// <param name="pt">location to open the new window</param>
      public CallConnection32(String strArgs, String strConnection, String strPrevQuery, String strDefaultTempPath, Point pt) {
        // We find the home directory of whatever assembly is actually calling us...
        // That shoud be where the other binaries are located

        var homedir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        this.m_strMyArgs = strArgs;
        // The helper must sit in the bin32 folder next to this assembly. The path is not quoted:
        // the shell start takes the file name whole, spaces and all.
        this.m_strExecutable = Path.Combine(homedir, "bin32", "DalladexConnect32.exe");
        // The log file both carries the input to the helper and holds its reply. The process id
        // plus a GUID keeps concurrent calls from sharing a file.
        this.m_strLogFile = strDefaultTempPath + Process.GetCurrentProcess().Id.ToString() + "_" + Guid.NewGuid().ToString() + ".log";

        // The file is written as UTF-16 and only when there is something to send; otherwise the
        // helper gets a path to a file that does not exist yet.
        if ( (strConnection != "") || (strPrevQuery != "") ) {
          using (System.IO.StreamWriter file = new System.IO.StreamWriter(
                 this.m_strLogFile, false, System.Text.Encoding.Unicode)) {
            if (strConnection != "") file.WriteLine("CONNECTION=" + strConnection);
            if (strPrevQuery != "") file.WriteLine("PREV=" + strPrevQuery);
          }
        }
        
        // Quoted: the temp folder may hold spaces.
        this.m_strMyArgs += " /LOG=\"" + this.m_strLogFile + "\"";

        this.m_strMyArgs += " /PTX=" + pt.X.ToString();
        this.m_strMyArgs += " /PTY=" + pt.Y.ToString();

        int nFileFormat;
        // The format is worked out from the connection without its "32bit:" prefix.
        nFileFormat = DataWrapC.DWC_GetFileFormat2(strConnection, true);
        this.m_strMyArgs += " /FMT=" + nFileFormat.ToString();
      }

      public Boolean Run() {
        int nRes = 0;

        this.m_strResult = "";								// clear "BuildQuery" return

        try {
          Process myProcess = new Process();
          // With UseShellExecute, no output streams can be redirected, so results come back only
          // through the log file.
          myProcess.StartInfo.UseShellExecute = true;
          myProcess.StartInfo.FileName = this.m_strExecutable;
          myProcess.StartInfo.Arguments = this.m_strMyArgs;
          myProcess.Start();

          // Wait to finish
          Boolean bWait = true;
          // Spins without sleeping until the helper exits, so the calling thread is blocked and a
          // core stays busy.
          while ( bWait ) {
            if ( myProcess.HasExited ) {
              bWait = false;
            }
          }
          // Get the Exit Code
          nRes = myProcess.ExitCode;
          myProcess.Close();
        }
        catch ( Exception ex ) {
          // A start failure shows a message box; nRes stays 0, so Run returns false.
          System.Windows.Forms.MessageBox.Show(ex.Message);
        }
        finally {
          // Only exit code 1 reads the reply; lines are joined with "\n", and the file is then
          // deleted. Any other exit code leaves the file on disk.
          if ( nRes == 1 ) {									// only interested in result of OK
            var file = new System.IO.FileInfo(this.m_strLogFile);
            if ( file.Exists ) {
              using (System.IO.StreamReader sr = new System.IO.StreamReader(this.m_strLogFile)) {
                Int32 myCounter = 0;
                String myLine = null;
                while ((myLine = sr.ReadLine()) != null) {
                  if ( myCounter > 0 ) {
                    this.m_strResult += "\n";
                  }
                  this.m_strResult += myLine;
                  myCounter++;
                }
              }
              System.IO.File.Delete(this.m_strLogFile);
            }
          }
        }
        return (nRes == 1);
      }
    }    // class CallConnection32 



    /// <summary>
    ///\brief TELBELOR Composer Error
    /// </summary>
    public class ComposerError : System.Exception {
      public ComposerError(string error)
        : base(error) {
      }

    } // ComposerError
} // namespace TaldaRio
