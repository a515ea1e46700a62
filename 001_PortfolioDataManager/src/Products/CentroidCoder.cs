/*
 * The constructor reads a geocoder data set's identity from its DataSet section and records it in
 * the shared vintage list. On install it writes the same fields either as values under one
 * registry key per data set or as Settings entries in one ini per data set. Each write path adds
 * what it creates to the UndoLog. restrictedUse decides whether the set is also listed as public.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using TaldaRio;

namespace PortfolioDataManager.Products
{
    /// <summary>
    /// Geocoder data set described by the "DataSet" section of its own settings file; registered
    /// under the local machine registry or in a per-data-set ini file in DataSets\CentroidCoders.
    /// </summary>
    class CentroidCoder : InstallProduct
    {
        /// <summary>
        /// Raw DbSet value, which names both the registry subkey and the ini file, so two sets with
        /// the same DbSet share one key and one ini.
        /// </summary>
        private string strInstallDS;
        private string strInstallDS_Cosmetic;
        private string strInstallDS_Country;
        private string strInstallDS_BaseName;
        private string strInstallDS_BaseNameDesc;
        private string strInstallDS_Vintage;

        /// <summary>
        /// Each construction appends one entry to listInstallVintage; the base constructor has
        /// already read the AlroVia section before these DataSet reads.
        /// </summary>
        public CentroidCoder(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            strInstallDS_Cosmetic = iniFile.Get("DataSet", "DbSetDesc");
            strInstallDS = iniFile.Get("DataSet", "DbSet");
            strInstallDS_Country = iniFile.Get("DataSet", "CountryCode");
            strInstallDS_BaseName = iniFile.Get("DataSet", "DbSetBaseName");
            strInstallDS_BaseNameDesc = iniFile.Get("DataSet", "DbSetBaseNameDesc");
            strInstallDS_Vintage = iniFile.Get("DataSet", "DbSetVintage");

            listInstallVintage.Add(new BaseVintage("CENTROIDCODER", strInstallDS_Cosmetic, strInstallDS_BaseName, strInstallDS_Vintage));
            this.m_strBasename = strInstallDS_BaseName;
            this.m_strVintage = strInstallDS_Vintage;

            // Defaults to "false"; CheckUninstall compares it case-insensitively with "true".
            m_strCheckPreviousForUninstall = iniFile.Get("DataSet", "CheckPreviousForUninstall", "false");
        }

        /// <summary>
        /// Install passes this description to the UndoLog constructor, so it also labels the log.
        /// </summary>
        public override string ToString()
        {
            return strInstallDS_Cosmetic;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // The whole key is logged, so removal deletes every value below in one step; the
            // uninstall page reads DbSetBaseName and DbSetVintage back from it.
            string strRegKeyName = @"SOFTWARE\TELBELOR\CentroidCoder\" + strInstallDS;
            log.m_listRegLocalMachineKeys.Add(strRegKeyName);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(strRegKeyName);
            // strDestPath is the data folder Install chose, which for a network registration is
            // the source folder rather than the local folder in strLocalDestPath.
            key.SetValue("DataPath", strDestPath);
            key.SetValue("DbSetDesc", strInstallDS_Cosmetic);
            key.SetValue("DbSetBaseName", strInstallDS_BaseName);
            key.SetValue("DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
            key.SetValue("DbSetVintage", strInstallDS_Vintage);
            key.SetValue("CountryCode", strInstallDS_Country);

            // Only public sets get an empty-string value named by DbSet under
            // PublicDataSets\CentroidCoder; that value and both parent keys go into the log, while
            // restricted sets skip the listing entirely.
            if (!restrictedUse)
            {
                RegistryKey key2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\CentroidCoder");
                key2.SetValue(strInstallDS, "");
                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\CentroidCoder", strInstallDS));
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\CentroidCoder");
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets");
            }
        }

        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // The uninstall page maps the CentroidCoders folder back to this product.
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\CentroidCoders");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            // The file is named by DbSet, so reinstalling the same set writes into the existing
            // ini.
            string iniFilePath = Path.Combine(folderPath, strInstallDS + ".ini");
            log.m_listFiles.Add(iniFilePath);

            IniFile iniFile = new IniFile(iniFilePath, true);
            // The minimum Dalladex version is written only when the product ini gives one; the
            // registry path never stores it.
            if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
            {
                iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
            }

            iniFile.Write("Settings", "DataPath", strDestPath);
            iniFile.Write("Settings", "DbSetDesc", strInstallDS_Cosmetic);
            iniFile.Write("Settings", "DbSetBaseName", strInstallDS_BaseName);
            iniFile.Write("Settings", "DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
            iniFile.Write("Settings", "DbSetVintage", strInstallDS_Vintage);
            iniFile.Write("Settings", "CountryCode", strInstallDS_Country);
            // Written with bool.ToString, so the ini holds "True" or "False"; a product with
            // RestrictedUse=true gets "False".
            iniFile.Write("Settings", "PublicDataset", (!restrictedUse).ToString());
        }
    }
}
