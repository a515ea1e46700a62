using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

using TaldaRio;
using TaldaRio._7ZipClient;

namespace PortfolioDataManager
{
    /// <summary>
    /// Base of every data product. The [AlroVia] section of the product's ini holds what all
    /// products share: Product, the data files File1..FileN (relative to the ini's folder, a .7z
    /// is unpacked), the compatible version range MinimumCompatibleVersion and
    /// MaximumCompatibleVersion (absent = any), MinimumDalladexVersion and RestrictedUse.
    /// </summary>
    abstract class InstallProduct
    {
        internal TaldaRio.IniFile m_iniFile;
        internal string m_strProduct;
        internal string m_strBasename;
        internal string m_strVintage;
        internal string m_strCheckPreviousForUninstall;
        internal string m_strMinimumDalladexVersion;
        internal double m_dMinimumCompatibleVersion;
        internal double m_dMaximumCompatibleVersion;
        internal bool m_bSelected;

        private bool m_bRestrictedUse;
        private List<string> m_listDataFiles = new List<string>();

        protected InstallProduct(TaldaRio.IniFile iniFile)
        {
            m_iniFile = iniFile;
            m_strProduct = iniFile.Get("AlroVia", "Product");
            m_strMinimumDalladexVersion = iniFile.Get("AlroVia", "MinimumDalladexVersion", "");
            m_dMinimumCompatibleVersion = Convert.ToDouble(iniFile.Get("AlroVia", "MinimumCompatibleVersion", "0"), CultureInfo.InvariantCulture);
            // Absent means no upper bound, so the 9999.99 of "nothing installed" stays in range.
            string strMax = iniFile.Get("AlroVia", "MaximumCompatibleVersion", "");
            m_dMaximumCompatibleVersion = strMax.Length == 0 ? double.MaxValue : Convert.ToDouble(strMax, CultureInfo.InvariantCulture);
            string strRestricted = iniFile.Get("AlroVia", "RestrictedUse", "false");
            m_bRestrictedUse = string.Equals(strRestricted, "true", StringComparison.OrdinalIgnoreCase);
            iniFile.ReadList("AlroVia", "File", m_listDataFiles);
        }

        protected abstract void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse);
        protected abstract void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse);

        /// <summary>
        /// Places the data files named by the ini (relative to strLastDir) in strDestPath and
        /// registers them. bNetwork registers the data where they lie and keeps only the undo log
        /// and settings in strDestPath. bPrepareNetworkInstall copies the data and the product ini
        /// to strDestPath, unpacked, and registers nothing unless bNetwork is also set. progress
        /// is null in silent runs.
        /// </summary>
        public void Install(ref string strLastDir, string strDestPath, bool bNetwork, WizardProgress progress, bool bPrepareNetworkInstall)
        {
            Directory.CreateDirectory(strDestPath);
            string strIniRootName = Path.GetFileNameWithoutExtension(m_iniFile.m_strIniFile);
            UndoLog log = new UndoLog(ToString(), m_strProduct, strDestPath, strIniRootName);

            // Registering from a network location leaves the data where they lie, unless this same
            // run prepares that location.
            string strDataPath = strDestPath;
            if (bNetwork && !bPrepareNetworkInstall)
            {
                strDataPath = strLastDir;
            }
            else
            {
                foreach (string strFile in m_listDataFiles)
                {
                    string strSource = Path.Combine(strLastDir, strFile);
                    // SetText is true once the user has canceled: stop before the next file.
                    if (progress != null && progress.SetText("Copying " + strFile, true))
                        throw new Exception("User Canceled");

                    if (string.Equals(Path.GetExtension(strFile), ".7z", StringComparison.OrdinalIgnoreCase))
                    {
                        Un7Zip.DoUn7Zip(strDestPath, strSource, log.m_listFiles, (IProgress)progress);
                    }
                    else
                    {
                        string strDest = Path.Combine(strDestPath, strFile);
                        Directory.CreateDirectory(Path.GetDirectoryName(strDest));
                        if (File.Exists(strDest))
                            File.SetAttributes(strDest, FileAttributes.Normal);
                        File.Copy(strSource, strDest, true);
                        log.m_listFiles.Add(strDest);
                    }
                }
            }

            if (bPrepareNetworkInstall)
            {
                // The copied ini names the data unpacked, so the prepared folder can be
                // registered in place.
                string strIniDest = Path.Combine(strDestPath, Path.GetFileName(m_iniFile.m_strIniFile));
                if (File.Exists(strIniDest))
                    File.SetAttributes(strIniDest, FileAttributes.Normal);
                File.Copy(m_iniFile.m_strIniFile, strIniDest, true);
                List<string> listPlaced = new List<string>();
                foreach (string strFile in log.m_listFiles)
                {
                    if (File.Exists(strFile))
                        listPlaced.Add(strFile.Substring(strDestPath.Length).TrimStart('/', '\\'));
                }
                new IniFile(strIniDest, false).WriteList("AlroVia", "File", listPlaced);
                if (!bNetwork)
                    return;
            }

            if (Constants.bIniFilesInstallMethod)
                DoProgramDataIniFileWrite(strDataPath, strDestPath, log, progress, m_bRestrictedUse);
            else
                DoRegister(strDataPath, strDestPath, log, progress, m_bRestrictedUse);

            log.Write();
        }

        /// <summary>
        /// True when the data lie unpacked beside the ini, so they can be registered in place.
        /// </summary>
        public bool IsValidNetworkInstall()
        {
            string strDir = Path.GetDirectoryName(m_iniFile.m_strIniFile);
            foreach (string strFile in m_listDataFiles)
            {
                if (string.Equals(Path.GetExtension(strFile), ".7z", StringComparison.OrdinalIgnoreCase) || !File.Exists(Path.Combine(strDir, strFile)))
                    return false;
            }
            return true;
        }

        public bool CheckUninstall()
        {
            return string.Equals(m_strCheckPreviousForUninstall, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool Is64Machine()
        {
            return Environment.Is64BitOperatingSystem;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    }
}
