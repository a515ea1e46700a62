/*
 * Describes one installable map product read from the installer ini and writes its registration.
 * The constructor reads one of two ini layouts. The old way is an [Install] section with DataSet
 * and Description lists. The section way is a [DataSet] section followed by optional [DataSet1] to
 * [DataSet99] sections, each becoming one entry and one BaseVintage in the caller's list.
 * DoRegister writes machine registry entries for whichever layout was read, and
 * DoProgramDataIniFileWrite writes a per-dataset ini for the section layout only; both add what
 * they create to the UndoLog lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;
using PortfolioDataManager;

using TaldaRio;

namespace PortfolioDataManager.Products
{
    class DalladexMap : InstallProduct
    {
        /// <summary>
        /// True when [Install] has a DataSet value. It decides which layout the constructor reads
        /// and which branch DoRegister and ToString take.
        /// </summary>
        private bool oldWay;

        /// <summary>
        /// One [DataSet] or [DataSetN] section. The registry value names match the ini keys, except
        /// CountryCode, which is stored as DbSetCountryCode.
        /// </summary>
        class DataSetRegInfo
        {
            public string strInstallDS;
            public string strInstallDS_Cosmetic;
            public string strInstallDS_Country;
            public string strInstallDS_BaseName;
            public string strInstallDS_BaseNameDesc;
            public string strInstallDS_Vintage;
            public string strInstallDS_FileName;
            public string strInstallDS_CheckPreviousForUninstall;
        }


        /// <summary>
        /// Section-layout entries in section order; stays empty in the old layout.
        /// </summary>
        private List<DataSetRegInfo> listDsRegInfo = new List<DataSetRegInfo>();

        /// <summary>
        /// Old layout only: dataset names and their descriptions, matched by index.
        /// </summary>
        private List<string> listDataSets = new List<string>();
        private List<string> listDescriptions = new List<string>();
        public DalladexMap(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            // Without an [Install] DataSet value the exception is caught right here and the
            // sections are read below; in the old way a count mismatch or an empty list stops
            // construction.
            try
            {
                string strOldWay = iniFile.Get("Install", "DataSet");
                if (!string.IsNullOrEmpty(strOldWay))
                {
                    listDataSets.Add(strOldWay);
                    listDescriptions.Add(iniFile.Get("Install", "Description"));
                    oldWay = true;
                }

                iniFile.ReadList("Install", "DataSet", listDataSets);
                iniFile.ReadList("Install", "Description", listDescriptions);
                // DoRegister looks up each description by its dataset's index, so the two lists
                // must have the same length.
                if (listDataSets.Count != listDescriptions.Count)
                    throw new Exception("There must be the same # of DataSet & Description items in the ini");

                if (listDataSets.Count == 0)
                    throw new Exception("There must be at least 1 dataset in the ini");
            }
            catch
            {
                // Errors matter only in the old layout. Otherwise the exception just means there
                // is no [Install] DataSet value, and the section layout is read below.
                if (oldWay)
                    throw;
            }

            if (!oldWay)
            {
                // The first section must exist. Sections DataSet1 to DataSet99 are optional, and
                // the first one that fails to read ends the list, so a missing DataSet2 hides
                // DataSet3 and every later section.
                for (int i = 0; i < 100; i++)
                {
                    DataSetRegInfo info = null;
                    if (i == 0)
                    {
                        info = ReadDsRegInfo(iniFile, @"DataSet", true);
                        m_strBasename = info.strInstallDS_BaseName;
                        m_strVintage = info.strInstallDS_Vintage;
                        // The first section also supplies the base name, vintage and uninstall
                        // flag held by the base class; the flag defaults to "false".
                        m_strCheckPreviousForUninstall = iniFile.Get("DataSet", "CheckPreviousForUninstall", "false");
                    }
                    else
                    {
                        info = ReadDsRegInfo(iniFile, "DataSet" + i.ToString(), false);
                    }

                    if (info == null)
                        break;

                    listDsRegInfo.Add(info);

                    // Each entry goes into the caller's vintage list under the product code that
                    // StandardProductName groups for display.
                    listInstallVintage.Add(new BaseVintage("DALLADEXMAP", info.strInstallDS_Cosmetic, info.strInstallDS_BaseName, info.strInstallDS_Vintage));
                }
            }
        }

        /// <summary>
        /// Reads every key of one section. Get without a default throws when a key is missing, so
        /// one missing key either fails the constructor (when bRequired is set) or returns null,
        /// which ends the section loop.
        /// </summary>
        private DataSetRegInfo ReadDsRegInfo(IniFile iniFile, string strSection, bool bRequired)
        {
            try
            {
                DataSetRegInfo info = new DataSetRegInfo()
                {
                    strInstallDS_Cosmetic = iniFile.Get(strSection, "DbSetDesc"),
                    strInstallDS = iniFile.Get(strSection, "DbSet"),
                    strInstallDS_Country = iniFile.Get(strSection, "CountryCode"),
                    strInstallDS_BaseName = iniFile.Get(strSection, "DbSetBaseName"),
                    strInstallDS_BaseNameDesc = iniFile.Get(strSection, "DbSetBaseNameDesc"),
                    strInstallDS_Vintage = iniFile.Get(strSection, "DbSetVintage"),
                    strInstallDS_FileName = iniFile.Get(strSection, "DbSetFileName"),
                    strInstallDS_CheckPreviousForUninstall = iniFile.Get(strSection, "CheckPreviousForUninstall", "false")
                };

                return info;
            }
            catch (Exception e)
            {
                if (bRequired)
                    throw e;

                return null;
            }
        }

        /// <summary>
        /// Display text, used for example in the command-line install log: the first description in
        /// the old layout, otherwise the first section's DbSetDesc.
        /// </summary>
        public override string ToString()
        {
            if (oldWay)
                return listDescriptions[0];
            else
                return listDsRegInfo[0].strInstallDS_Cosmetic;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // CreateSubKey opens the key or creates it, so installing again overwrites existing
            // values.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\Dalladex\Maps");
            if (oldWay)
            {
                RegistryKey key2 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\Dalladex\Maps\Desc");
                // Old layout: each dataset name becomes a value holding the install path, and its
                // description is stored under the same name in the Desc subkey. Both values are
                // logged.
                for (int i = 0; i < listDataSets.Count; i++)
                {
                    string strDS = listDataSets[i];
                    key.SetValue(strDS, strDestPath);
                    key2.SetValue(strDS, listDescriptions[i]);

                    log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\Dalladex\Maps", strDS));
                    log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\Dalladex\Maps\Desc", strDS));
                }

                key2.Close();
                key.Close();
                return;
            }

            foreach (DataSetRegInfo info in listDsRegInfo)
            {
                // The section layout logs a whole subkey per dataset, named by its DbSet value,
                // before creating it.
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\Dalladex\Maps\" + info.strInstallDS);

                RegistryKey key2 = key.CreateSubKey(info.strInstallDS);
                key2.SetValue("DataPath", strDestPath);
                key2.SetValue("DbSetDesc", info.strInstallDS_Cosmetic);
                key2.SetValue("DbSetBaseName", info.strInstallDS_BaseName);
                key2.SetValue("DbSetBaseNameDesc", info.strInstallDS_BaseNameDesc);
                key2.SetValue("DbSetVintage", info.strInstallDS_Vintage);
                key2.SetValue("DbSetCountryCode", info.strInstallDS_Country);
                key2.SetValue("DbSetFileName", info.strInstallDS_FileName);
                key2.Close();

                // Unrestricted datasets are also listed by name, with an empty value, under the
                // public datasets key. That key and its parent are logged once per dataset, so two
                // datasets log each key twice.
                if (!restrictedUse)
                {
                    RegistryKey keyPublic = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Maps");
                    keyPublic.SetValue(info.strInstallDS, "");
                    keyPublic.Close();
                    log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Maps", info.strInstallDS));
                    log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Maps");
                    log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets");
                }
            }
            key.Close();
        }

        /// <summary>
        /// Writes one ini per dataset, named after its DbSet value, holding the install path, the
        /// registry values and whether the dataset is public. Nothing is written in the old layout,
        /// because listDsRegInfo is empty.
        /// </summary>
        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            foreach (DataSetRegInfo info in listDsRegInfo)
            {
                string strIni = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                             Constants.ProgramDataFolder + "DataSets\\Maps");
                // The folder is created on demand under common application data.
                if (!Directory.Exists(strIni))
                    Directory.CreateDirectory(strIni);

                strIni = Path.Combine(strIni, info.strInstallDS + ".ini");

                // The ini path is logged before the file is written.
                log.m_listFiles.Add(strIni);

                IniFile iniFile = new IniFile(strIni, true);
                // The minimum-version setting is written only when the base class holds one.
                if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
                    iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);

                iniFile.Write("Settings", "DataPath", strDestPath);
                iniFile.Write("Settings", "DbSetDesc", info.strInstallDS_Cosmetic);
                iniFile.Write("Settings", "DbSetBaseName", info.strInstallDS_BaseName);
                iniFile.Write("Settings", "DbSetBaseNameDesc", info.strInstallDS_BaseNameDesc);
                iniFile.Write("Settings", "DbSetVintage", info.strInstallDS_Vintage);
                iniFile.Write("Settings", "DbSetCountryCode", info.strInstallDS_Country);
                iniFile.Write("Settings", "DbSetFileName", info.strInstallDS_FileName);
                // Stored as "True" or "False", the inverse of restrictedUse.
                iniFile.Write("Settings", "PublicDataset", (!restrictedUse).ToString());
            }
        }
    }
}
