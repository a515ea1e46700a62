/*
 * Reads one or more data-set descriptions from an installer INI file and installs them for the
 * Guzzler product. The constructor reads each data set once and keeps the list. Later, DoRegister
 * writes each entry to the local-machine registry, and DoProgramDataIniFileWrite writes each to
 * its own INI file under the common application-data folder. Both methods record every key, value
 * and file they create in the UndoLog so the install can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;

namespace PortfolioDataManager.Products
{
    class Guzzler : InstallProduct
    {
        /// <summary>
        /// Holds the raw strings read from one INI section; fields are left as returned by
        /// IniFile.Get and are not validated.
        /// </summary>
        private class DataSetRegInfo
        {
            public string strInstallDS;
            public string strInstallDS_Cosmetic;
            public string strInstallDS_SettingsFile;
            public string strInstallDS_Country;
            public string strInstallDS_BaseName;
            public string strInstallDS_BaseNameDesc;
            public string strInstallDS_Vintage;
            public string strInstallDS_CheckPreviousForUninstall;
        }

        public Guzzler(TaldaRio.IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            // Section 0 is "DataSet" and later ones are "DataSet1" to "DataSet99", so at most 100
            // data sets are read. For example, with DataSet, DataSet1 and DataSet2 readable and
            // DataSet3 throwing, the loop stops with three entries.
            for (int i = 0; i < 100; i++)
            {
                DataSetRegInfo dsregInfo = null;
                if (i == 0)
                {
                    // The first section is required, so a failure here propagates out of the
                    // constructor rather than yielding null. The list therefore has at least one
                    // entry whenever construction succeeds.
                    dsregInfo = ReadDsRegInfo(iniFile, "DataSet", true);
                    this.m_strBasename = dsregInfo.strInstallDS_BaseName;
                    this.m_strVintage = dsregInfo.strInstallDS_Vintage;
                    // This read is separate from the copy in dsregInfo and defaults to "false"
                    // when absent.
                    this.m_strCheckPreviousForUninstall = iniFile.Get("DataSet", "CheckPreviousForUninstall", "false");
                }
                else
                {
                    dsregInfo = ReadDsRegInfo(iniFile, "DataSet" + i.ToString(), false);
                }
                // Only optional sections can come back null; the first null ends the scan, so a
                // gap (DataSet2 failing) hides any later sections.
                if (dsregInfo == null)
                {
                    break;
                }
                listDsRegInfo.Add(dsregInfo);
                // Each data set is also appended to the caller's shared vintage list, tagged
                // "GUZZLER".
                listInstallVintage.Add(new BaseVintage("GUZZLER", dsregInfo.strInstallDS_Cosmetic, dsregInfo.strInstallDS_BaseName, dsregInfo.strInstallDS_Vintage));
            }
        }

        List<DataSetRegInfo> listDsRegInfo = new List<DataSetRegInfo>();
        /// <summary>
        /// Returns null only when a Get call throws and the section is optional; for the required
        /// section the exception is rethrown.
        /// </summary>
        private DataSetRegInfo ReadDsRegInfo(TaldaRio.IniFile iniFile, string strSection, bool bRequired)
        {
            try
            {
                DataSetRegInfo dsregInfo = new DataSetRegInfo();

                dsregInfo.strInstallDS_Cosmetic = iniFile.Get(strSection, "DbSetDesc");
                dsregInfo.strInstallDS = iniFile.Get(strSection, "DbSet");
                dsregInfo.strInstallDS_SettingsFile = iniFile.Get(strSection, "SettingsFileName");
                dsregInfo.strInstallDS_Country = iniFile.Get(strSection, "CountryCode");
                dsregInfo.strInstallDS_BaseName = iniFile.Get(strSection, "DbSetBaseName");
                dsregInfo.strInstallDS_BaseNameDesc = iniFile.Get(strSection, "DbSetBaseNameDesc");
                dsregInfo.strInstallDS_Vintage = iniFile.Get(strSection, "DbSetVintage");
                dsregInfo.strInstallDS_CheckPreviousForUninstall = iniFile.Get(strSection, "CheckPreviousForUninstall", "false");
                return dsregInfo;
            }
            catch (Exception ex)
            {
                if (bRequired)
                {
                    throw ex;
                }
            }
            return null;
        }
        public override string ToString()
        {
            // Index 0 exists because construction either added the required first section or
            // threw.
            return listDsRegInfo[0].strInstallDS_Cosmetic;
        }
        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // Only the first data set in list order becomes the current one, both globally and for
            // its country code.
            bool bFirst = true;
            RegistryKey rkMaster;
            RegistryKey rk;
            RegistryKey rkDefault;
            foreach (DataSetRegInfo dsregInfo in listDsRegInfo)
            {
                // Logged before creation so the undo pass removes this data set's subkey.
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\Guzzler\1.0\" + dsregInfo.strInstallDS);

                // The master key is reopened on every iteration because it is closed at the end of
                // each pass.
                rkMaster = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\Guzzler\1.0");
                if (bFirst)
                {
                    rkMaster.SetValue("CurrentDbSet", dsregInfo.strInstallDS);
                    // For example, country "US" and data set "ABC" produce the value
                    // CurrentDbSet_US = ABC.
                    rkMaster.SetValue("CurrentDbSet_" + dsregInfo.strInstallDS_Country, dsregInfo.strInstallDS);
                    bFirst = false;
                }

                rk = rkMaster.CreateSubKey(dsregInfo.strInstallDS);
                // Every data set gets the same DataPath, the destination passed in.
                rk.SetValue("DataPath", strDestPath);
                rk.SetValue("DbSetDesc", dsregInfo.strInstallDS_Cosmetic);
                rk.SetValue("SettingsFileName", dsregInfo.strInstallDS_SettingsFile);
                rk.SetValue("DbSetBaseName", dsregInfo.strInstallDS_BaseName);
                rk.SetValue("DbSetBaseNameDesc", dsregInfo.strInstallDS_BaseNameDesc);
                rk.SetValue("DbSetVintage", dsregInfo.strInstallDS_Vintage);
                rk.SetValue("DbSetCountryCode", dsregInfo.strInstallDS_Country);
                rk.Close();
                rkMaster.Close();

                // Public registration adds an empty-string value named after the data set. The
                // value and both parent keys are logged on every pass, so the undo list can hold
                // the same parent key more than once.
                if (!restrictedUse)
                {
                    rkDefault = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Guzzler");
                    rkDefault.SetValue(dsregInfo.strInstallDS, "");
                    rkDefault.Close();

                    log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Guzzler", dsregInfo.strInstallDS));
                    log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Guzzler");
                    log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets");
                }
            }
        }
        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // The folder is built as CommonApplicationData joined with Constants.ProgramDataFolder
            // followed by "DataSets\Guzzler", and it is created once before the loop.
            string strProgramDataFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "DataSets\\Guzzler");
            if (!System.IO.Directory.Exists(strProgramDataFolder))
            {
                System.IO.Directory.CreateDirectory(strProgramDataFolder);
            }
            foreach (DataSetRegInfo dsRegInfo in listDsRegInfo)
            {
                // One INI per data set, named by its DbSet value, is logged so undo deletes it.
                string strIniFile = System.IO.Path.Combine(strProgramDataFolder, dsRegInfo.strInstallDS + ".ini");
                log.m_listFiles.Add(strIniFile);

                TaldaRio.IniFile iniFile = new TaldaRio.IniFile(strIniFile, true);
                // The minimum version line is written only when the inherited setting is
                // non-empty.
                if (!String.IsNullOrEmpty(m_strMinimumDalladexVersion))
                {
                    iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
                }
                iniFile.Write("Settings", "DataPath", strDestPath);
                iniFile.Write("Settings", "DbSetDesc", dsRegInfo.strInstallDS_Cosmetic);
                iniFile.Write("Settings", "SettingsFileName", dsRegInfo.strInstallDS_SettingsFile);
                iniFile.Write("Settings", "DbSetBaseName", dsRegInfo.strInstallDS_BaseName);
                iniFile.Write("Settings", "DbSetBaseNameDesc", dsRegInfo.strInstallDS_BaseNameDesc);
                iniFile.Write("Settings", "DbSetVintage", dsRegInfo.strInstallDS_Vintage);
                iniFile.Write("Settings", "DbSetCountryCode", dsRegInfo.strInstallDS_Country);
                iniFile.Write("Settings", "Version", "1.0");
                // bool.ToString writes "True" or "False", the inverse of restrictedUse.
                iniFile.Write("Settings", "PublicDataset", (!restrictedUse).ToString());

                // The existence of this file is no longer the way that a public data product is registered
                // but we clean it up if it exits, just to eliminate obsolete clutter.
                string strPublicDataFile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "DataSets\\Guzzler\\Defaults.ini");
                // Deletion errors are ignored so a locked or protected file does not abort the
                // install. Because this runs inside the loop, only the first pass normally finds
                // the file.
                try
                {
                    if (System.IO.File.Exists(strPublicDataFile))
                    {
                        System.IO.File.Delete(strPublicDataFile);
                    }
                }
                catch { }
            }
        }
    }
}
