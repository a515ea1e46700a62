// Stand-in for DalladexConnect32.exe, the suite's 32-bit helper that CallConnection32 (TaldaRio,
// DotNetSlaveControl.cs) starts from the bin32 folder beside TaldaRio.dll, so that a 64-bit process
// can reach a "32bit:" connection. This one runs TaldaRio's own code in its own process:
//   /RDBMS  tests the CONNECTION= of the /LOG= file; on failure writes the error back, exit code 1.
//   /VQB    shows the query builder for CONNECTION= and PREV=; on OK writes the query back, exit code 1.
// Anything else, or nothing to send back, exits 0. /FMT= is the connection's format, /PTX= and /PTY=
// where the dialog is centred; the HELP= file is not opened here.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TaldaRio;

namespace DalladexConnect32
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string strMode = "";
            string strLogFile = "";
            string strHelpFile = "";
            int nFileFormat = -1;
            int nX = 0;
            int nY = 0;
            foreach (string arg in args)
            {
                if (string.Equals(arg, "/RDBMS", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "/VQB", StringComparison.OrdinalIgnoreCase))
                    strMode = arg.ToUpperInvariant();
                else if (arg.StartsWith("/LOG=", StringComparison.OrdinalIgnoreCase))
                    strLogFile = arg.Substring(5);
                else if (arg.StartsWith("/FMT=", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(arg.Substring(5), out nFileFormat);
                else if (arg.StartsWith("/PTX=", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(arg.Substring(5), out nX);
                else if (arg.StartsWith("/PTY=", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(arg.Substring(5), out nY);
                else if (arg.StartsWith("HELP=", StringComparison.OrdinalIgnoreCase))
                    strHelpFile = arg.Substring(5);
            }
            if (strMode == "" || strLogFile == "")
                return 0;

            // The caller writes CONNECTION= then PREV= (UTF-16); a query may run over several lines.
            string strConnection = "";
            string strPrevQuery = null;
            if (File.Exists(strLogFile))
            {
                foreach (string strLine in File.ReadAllLines(strLogFile, Encoding.Unicode))
                {
                    if (strPrevQuery != null)
                        strPrevQuery += "\n" + strLine;
                    else if (strLine.StartsWith("CONNECTION="))
                        strConnection = strLine.Substring(11);
                    else if (strLine.StartsWith("PREV="))
                        strPrevQuery = strLine.Substring(5);
                }
            }
            if (strPrevQuery == null)
                strPrevQuery = "";
            string strTempPath = Path.GetDirectoryName(Path.GetFullPath(strLogFile)) + Path.DirectorySeparatorChar;

            string strReply = "";
            if (strMode == "/RDBMS")
            {
                var test = new TestDatabaseConnections(strConnection, nFileFormat, strTempPath);
                test.TestConnection(ref strReply);
            }
            else
            {
                try
                {
                    var call = new CallBuildQuery(nFileFormat, strConnection, strPrevQuery, strHelpFile, strTempPath, null, null, new Point(nX, nY));
                    strReply = call.m_strQuery;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Query Builder");
                }
            }

            if (strReply == "")
                return 0;
            File.WriteAllText(strLogFile, strReply, Encoding.Unicode);
            return 1;
        }
    }
}
