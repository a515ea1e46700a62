/*
 * Installs one dataset product defined by a DataSet section that also carries a country code and
 * description. The constructor reads those fields, tags its vintage entry EXPLORER and stores the
 * base name and vintage in the inherited fields. DoRegister writes a machine registry key for each
 * set with the data path, names and country, plus a public datasets entry unless use is
 * restricted. DoProgramDataIniFileWrite writes the same fields to an ini file named after the set
 * under the common application data folder, and logs that file for undo.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using TaldaRio;

namespace PortfolioDataManager.Products
{
    class Explorer : InstallProduct
    {
        private string strInstallDS;
        /// <summary>
        /// Display text, returned by ToString. It is written as DataSetNameAndVersion in the
        /// registry and as both DbSetName and DbSetDesc in the ini file.
        /// </summary>
        private string strInstallDS_Cosmetic;
        private string strInstallDS_Country;
        private string strInstallDS_CountryDesc;
        private string strInstallDS_BaseName;
        private string strInstallDS_BaseNameDesc;
        private string strInstallDS_Vintage;

        public Explorer(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            strInstallDS_Cosmetic = iniFile.Get("DataSet", "DbSetDesc");
            strInstallDS_CountryDesc = iniFile.Get("DataSet", "CountryDesc");
            strInstallDS = iniFile.Get("DataSet", "DbSet");
            strInstallDS_Country = iniFile.Get("DataSet", "CountryCode");
            strInstallDS_BaseName = iniFile.Get("DataSet", "DbSetBaseName");
            strInstallDS_BaseNameDesc = iniFile.Get("DataSet", "DbSetBaseNameDesc");
            strInstallDS_Vintage = iniFile.Get("DataSet", "DbSetVintage");

            listInstallVintage.Add(new BaseVintage("EXPLORER", strInstallDS_Cosmetic, strInstallDS_BaseName, strInstallDS_Vintage));
            this.m_strBasename = strInstallDS_BaseName;
            this.m_strVintage = strInstallDS_Vintage;

            // Kept as text and defaults to "false" when the setting is absent.
            m_strCheckPreviousForUninstall = iniFile.Get("DataSet", "CheckPreviousForUninstall", "false");
        }

        public override string ToString()
        {
            return strInstallDS_Cosmetic;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // Each set gets its own subkey, so several sets can be registered side by side; the
            // whole key goes into the undo log.
            string strRegKeyName = @"SOFTWARE\TELBELOR\PortfolioExplorer\" + strInstallDS;
            log.m_listRegLocalMachineKeys.Add(strRegKeyName);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(strRegKeyName);
            key.SetValue("DataSetPath", strDestPath);
            key.SetValue("DataSetNameAndVersion", strInstallDS_Cosmetic);
            key.SetValue("DbSetBaseName", strInstallDS_BaseName);
            key.SetValue("DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
            key.SetValue("DbSetVintage", strInstallDS_Vintage);
            key.SetValue("CountryCode", strInstallDS_Country);
            key.SetValue("CountryDesc", strInstallDS_CountryDesc);
            key.Close();

            // Unrestricted installs also add an empty value named after the set under the public
            // datasets key, and log it along with its two parent keys.
            if (!restrictedUse)
            {
                RegistryKey key2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\PortfolioExplorer");
                key2.SetValue(strInstallDS, "");
                key2.Close();
                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\PortfolioExplorer", strInstallDS));
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\PortfolioExplorer");
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets");
            }
        }

        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\Explorer");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            string iniFilePath = Path.Combine(folderPath, strInstallDS + ".ini");
            log.m_listFiles.Add(iniFilePath);

            IniFile iniFile = new IniFile(iniFilePath, true);
            if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
            {
                iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
            }

            // The ini file names the install path DataPath, where the registry names it
            // DataSetPath.
            iniFile.Write("Settings", "DataPath", strDestPath);
            iniFile.Write("Settings", "DbSetName", strInstallDS_Cosmetic);
            iniFile.Write("Settings", "DbSetDesc", strInstallDS_Cosmetic);
            iniFile.Write("Settings", "DbSetBaseName", strInstallDS_BaseName);
            iniFile.Write("Settings", "DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
            iniFile.Write("Settings", "DbSetVintage", strInstallDS_Vintage);
            iniFile.Write("Settings", "CountryCode", strInstallDS_Country);
            iniFile.Write("Settings", "CountryDesc", strInstallDS_CountryDesc);
            // "True" when use is unrestricted, "False" otherwise.
            iniFile.Write("Settings", "PublicDataset", (!restrictedUse).ToString());
        }
    }
}
