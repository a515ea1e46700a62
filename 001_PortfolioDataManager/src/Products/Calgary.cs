/*
 * Installs one dataset product described by the DataSet section of its ini file. The constructor
 * reads the set's name, description, data file name, base name and vintage, and adds a vintage
 * entry tagged CALGARY. DoRegister creates a machine registry key for each set and, when use is
 * unrestricted, lists the set as public. DoProgramDataIniFileWrite writes the same details to an
 * ini file named after the set. Each step adds undo log entries for what it wrote.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using TaldaRio;

namespace PortfolioDataManager.Products
{
    class Calgary : InstallProduct
    {
        /// <summary>
        /// Set identifier that names both the registry subkey and the ini file; e.g. a DbSet of
        /// "ABC" gives a key ending in Calgary\ABC and a file ABC.ini.
        /// </summary>
        private string strInstallDS;
        private string strInstallDS_Cosmetic;
        private string strInstallDS_CydbFile;
        private string strInstallDS_BaseName;
        private string strInstallDS_BaseNameDesc;
        private string strInstallDS_Vintage;

        public Calgary(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            strInstallDS_Cosmetic = iniFile.Get("DataSet", "DbSetDesc");
            strInstallDS = iniFile.Get("DataSet", "DbSet");
            strInstallDS_CydbFile = iniFile.Get("DataSet", "CydbFileName");
            strInstallDS_BaseName = iniFile.Get("DataSet", "DbSetBaseName");
            strInstallDS_BaseNameDesc = iniFile.Get("DataSet", "DbSetBaseNameDesc");
            strInstallDS_Vintage = iniFile.Get("DataSet", "DbSetVintage");

            listInstallVintage.Add(new BaseVintage("CALGARY", strInstallDS_Cosmetic, strInstallDS_BaseName, strInstallDS_Vintage));
            this.m_strBasename = strInstallDS_BaseName;
            this.m_strVintage = strInstallDS_Vintage;

            // Defaults to the text "false" when the setting is absent, and is stored as text
            // without being parsed.
            m_strCheckPreviousForUninstall = iniFile.Get("DataSet", "CheckPreviousForUninstall", "false");
        }

        public override string ToString()
        {
            return strInstallDS_Cosmetic;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // The key goes into the undo log before it is created, so the log holds it even if a
            // later SetValue throws.
            log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\Calgary\" + strInstallDS);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\Calgary\" + strInstallDS);
            key.SetValue("DbSetDesc", strInstallDS_Cosmetic);
            // The stored data file name is made absolute by joining it to the install path.
            key.SetValue("CydbFileName", Path.Combine(strDestPath, strInstallDS_CydbFile));
            key.SetValue("DbSetBaseName", strInstallDS_BaseName);
            key.SetValue("DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
            key.SetValue("DbSetVintage", strInstallDS_Vintage);
            key.Close();

            // Unrestricted installs add an empty-valued entry named after the set under the public
            // datasets key; undo records that value and both parent keys.
            if (!restrictedUse)
            {
                RegistryKey key2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Calgary");
                key2.SetValue(strInstallDS, "");
                key2.Close();
                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Calgary", strInstallDS));
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Calgary");
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets");
            }
        }

        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\Calgary");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            string iniFilePath = Path.Combine(folderPath, strInstallDS + ".ini");
            // The whole ini file goes into the undo file list instead of single ini values.
            log.m_listFiles.Add(iniFilePath);

            IniFile iniFile = new IniFile(iniFilePath, true);

            if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
            {
                iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
            }

            iniFile.Write("Settings", "DbSetDesc", strInstallDS_Cosmetic);
            iniFile.Write("Settings", "CydbFileName", Path.Combine(strDestPath, strInstallDS_CydbFile));
            iniFile.Write("Settings", "DbSetBaseName", strInstallDS_BaseName);
            iniFile.Write("Settings", "DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
            iniFile.Write("Settings", "DbSetVintage", strInstallDS_Vintage);
            // bool.ToString writes "True" for unrestricted use and "False" otherwise.
            iniFile.Write("Settings", "PublicDataset", (!restrictedUse).ToString());
        }
    }
}
