/*
 * Reads one data set's install settings from an ini file and publishes them in two forms: values
 * under HKLM in the registry, and per-part ini files under the common application data folder. The
 * constructor copies every setting into fields and adds the data set to the caller's vintage list.
 * DoRegister and DoProgramDataIniFileWrite later read only those fields. Both join file names to
 * the install path and folder names to the local path, and both record the keys, values and files
 * they add in the UndoLog. Numbered file lists are merged with whatever an earlier install stored,
 * minus the names listed for removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using Microsoft.Win32;
using System.IO;

namespace PortfolioDataManager.Products
{
    /// <summary>
    /// Keeps the settings between construction and the two base-class write steps. The cluster-file
    /// check and the file-list check decide which registry branches and ini files get written.
    /// </summary>
    class Portfolio : InstallProduct
    {
        private string Install_Name;
        private string PortfolioVersion;
        private string DBSet_Name, DBSet_Description, DBSet_CountryCode;
        /// <summary>
        /// File names that are joined to the install path when written. A null or empty value means
        /// the setting is left out entirely.
        /// </summary>
        private string Common_DemoKeys, Common_BlockCentroids, Common_BlockCentroidsSol, Common_PolygonFile;
        private string Allocate_ReverseDemoKeys, Allocate_DemoKeysCentroids, Allocate_TempVarHistoryFile;
        private string Solocast_ClusterFile, Solocast_DemoFile, Solocast_DefaultReportTemplate, Solocast_WebHelpDir;
        private string DemoFiles_Primary;
        /// <summary>
        /// Filled by ReadList in the constructor. Two entries with the same file name make
        /// WriteRegistryList and WriteIniFileList throw.
        /// </summary>
        private List<string> DemoFiles_Other = new List<string>();
        private List<string> VGFs = new List<string>();
        /// <summary>
        /// Names read from the _Remove sections. Only their file names matter: earlier entries with
        /// matching names are dropped from the merged lists.
        /// </summary>
        private List<string> DemoFiles_Other_Deleting = new List<string>();
        private List<string> VGFs_Deleting = new List<string>();
        /// <summary>
        /// Folder names. Each one is merged through MergeFolders and stored joined to the local
        /// destination path, not the install path.
        /// </summary>
        private string AllDirectories_HelpDir, AllDirectories_LicenseDir, AllDirectories_ReportDir, AllDirectories_VirtualVarDir;
        private string SolDirectories_HelpDir, SolDirectories_LicenseDir, SolDirectories_ProfileDir, SolDirectories_ReportDir;
        /// <summary>
        /// Optional base name, description and vintage. When the base name is non-empty, all three
        /// are written, and the current-set values become "Latest:" plus the base name.
        /// </summary>
        string strInstallDS_BaseName = null;
        string strInstallDS_BaseNameDesc = null;
        string strInstallDS_Vintage = null;

        /// <summary>
        /// Reads every section up front; neither write step goes back to the source ini file.
        /// </summary>
        public Portfolio(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            Install_Name = iniFile.Get("Install", "Name");
            PortfolioVersion = iniFile.Get("Install", "PortfolioVersion");
            DBSet_Name = iniFile.Get("DBSet", "Name");
            DBSet_Description = iniFile.Get("DBSet", "Description");
            DBSet_CountryCode = iniFile.Get("DBSet", "CountryCode");
            strInstallDS_BaseName = iniFile.Get("DBSet", "DbSetBaseName", false);
            strInstallDS_BaseNameDesc = iniFile.Get("DBSet", "DbSetBaseNameDesc", false);
            strInstallDS_Vintage = iniFile.Get("DBSet", "DbSetVintage", false);

            Common_DemoKeys = iniFile.Get("Common", "DemoKeys", false);
            Common_BlockCentroids = iniFile.Get("Common", "BlockCentroids", false);
            Common_BlockCentroidsSol = iniFile.Get("Common", "BlockCentroidsSol", false);
            Common_PolygonFile = iniFile.Get("Common", "PolygonFile", false);

            Allocate_ReverseDemoKeys = iniFile.Get("Allocate", "ReverseDemoKeys", false);
            Allocate_DemoKeysCentroids = iniFile.Get("Allocate", "DemoKeysCentroids", false);
            Allocate_TempVarHistoryFile = iniFile.Get("Allocate", "TempVarHistoryFile", false);

            Solocast_ClusterFile = iniFile.Get("Solocast", "ClusterFile", false);
            Solocast_DemoFile = iniFile.Get("Solocast", "DemoFile", false);
            Solocast_DefaultReportTemplate = iniFile.Get("Solocast", "DefaultReportTemplate", false);
            Solocast_WebHelpDir = iniFile.Get("Solocast", "WebHelpDir", false);

            DemoFiles_Primary = iniFile.Get("DemoFiles", "Primary", false);
            iniFile.ReadList("DemoFiles", "SuppDemoFile", DemoFiles_Other);
            iniFile.ReadList("VGFs", "VGF", VGFs);

            iniFile.ReadList("DemoFiles_Remove", "SuppDemoFile", DemoFiles_Other_Deleting);
            iniFile.ReadList("VGFs_Remove", "VGF", VGFs_Deleting);

            AllDirectories_HelpDir = iniFile.Get("AllDirectories", "HelpDir", false);
            AllDirectories_LicenseDir = iniFile.Get("AllDirectories", "LicenseDir", false);
            AllDirectories_ReportDir = iniFile.Get("AllDirectories", "ReportDir", false);
            AllDirectories_VirtualVarDir = iniFile.Get("AllDirectories", "VirtualVarDir", false);

            SolDirectories_HelpDir = iniFile.Get("SolDirectories", "HelpDir", false);
            SolDirectories_LicenseDir = iniFile.Get("SolDirectories", "LicenseDir", false);
            SolDirectories_ProfileDir = iniFile.Get("SolDirectories", "ProfileDir", false);
            SolDirectories_ReportDir = iniFile.Get("SolDirectories", "ReportDir", false);

            // Must stay after all the reads above, because ToString uses the cluster file and both
            // file lists to choose its suffix. The base name and vintage are passed even when
            // null.
            listInstallVintage.Add(new BaseVintage("PORTFOLIO", ToString(), strInstallDS_BaseName, strInstallDS_Vintage));
            m_strBasename = strInstallDS_BaseName;
            m_strVintage = strInstallDS_Vintage;

            // Read as text, with the string "false" passed as the Get default.
            m_strCheckPreviousForUninstall = iniFile.Get("DBSet", "CheckPreviousForUninstall", "false");
        }

        private bool HasAllocate()
        {
            // True when at least one supplementary demo file or VGF is listed. A primary demo file
            // alone does not count.
            return DemoFiles_Other.Count > 0 || VGFs.Count > 0;
        }
        private bool HasSolocast()
        {
            // True only when a cluster file name is set.
            return !string.IsNullOrEmpty(Solocast_ClusterFile);
        }
        public override string ToString()
        {
            // Checked first, so a data set with neither a cluster file nor any listed files still
            // gets this first suffix.
            if (!HasSolocast())
                return Install_Name + " (Allocate)";

            if (!HasAllocate())
                return Install_Name + " (Solocast)";

            return Install_Name + " (Allocate & Solocast)";
        }

        /// <summary>
        /// Joins the value to strDestPath before storing it. Path.Combine returns the value
        /// unchanged when it is already rooted; for example, ("D:\Data", "keys.dat") gives
        /// "D:\Data\keys.dat".
        /// </summary>
        private void SetRegistryIfValid(RegistryKey reg, string strName, string strDestPath, string strValue)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                string strPath = Path.Combine(strDestPath, strValue);
                reg.SetValue(strName, strPath);
            }
        }
        /// <summary>
        /// Stores the value exactly as given, for settings that are not paths under the install
        /// folder.
        /// </summary>
        private void SetRegistryIfValid(RegistryKey reg, string strName, string strValue)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                reg.SetValue(strName, strValue);
            }
        }

        /// <summary>
        /// Ini counterpart of the joining registry overload. An empty value writes nothing, so an
        /// older value in the file stays.
        /// </summary>
        private void SetIniValueIfValid(IniFile ini, string strSection, string strName, string strDestPath, string strValue)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                string strPath = Path.Combine(strDestPath, strValue);
                ini.Write(strSection, strName, strPath);
            }
        }
        private void SetIniValueIfValid(IniFile ini, string strSection, string strName, string strValue)
        {
            if (!string.IsNullOrEmpty(strValue))
            {
                ini.Write(strSection, strName, strValue);
            }
        }
        /// <summary>
        /// Rebuilds a numbered list in the key (a Num count plus entries 1..n). New files come
        /// first, joined to strDestPath, followed by earlier entries whose file names are neither
        /// new nor marked for removal. Matching uses the file name only and ignores case, so a new
        /// D:\A\x.vgf replaces an old E:\B\X.VGF.
        /// </summary>
        private void WriteRegistryList(RegistryKey reg, string strRoot, string strDestPath, List<string> listFiles, List<string> listFilesDelete)
        {
            Dictionary<string, bool> dictFiles = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
            List<string> listFilesKeep = new List<string>();
            foreach (string file in listFiles)
            {
                string strPath = Path.Combine(strDestPath, file);
                string strFilename = Path.GetFileName(strPath);
                if (dictFiles.ContainsKey(strFilename))
                    throw new Exception("Duplicate Demo File \"" + strFilename + "\" in ini");

                dictFiles.Add(strFilename, true);
                listFilesKeep.Add(strPath);
            }
            foreach (string file in listFilesDelete)
            {
                // Uses the indexer rather than Add, so a removal name that repeats, or that
                // matches a new file, does not throw. A new file with that name stays in the kept
                // list.
                dictFiles[Path.GetFileName(file)] = true;
            }

            // A missing count comes back as null, which Convert.ToInt32 turns into 0, so a first
            // install reads no old entries.
            int nCount = Convert.ToInt32(reg.GetValue("Num" + strRoot));
            for (int i = 1; i <= nCount; i++)
            {
                // A missing numbered value throws on ToString and is skipped here, so one bad slot
                // does not stop the merge.
                try
                {
                    string strFile = reg.GetValue(strRoot + i.ToString()).ToString();
                    string strFilename = Path.GetFileName(strFile);
                    if (strFile != null && !string.IsNullOrEmpty(strFile) && !dictFiles.ContainsKey(strFilename))
                    {
                        dictFiles.Add(strFilename, true);
                        listFilesKeep.Add(strFile);
                    }
                }
                catch
                {
                    // Ignore
                }
            }
            // Only slots 1..count are rewritten. With 5 old entries and 3 kept, Num becomes 3
            // while slots 4 and 5 stay in the key beyond the count.
            reg.SetValue("Num" + strRoot, listFilesKeep.Count);
            for (int i = 0; i < listFilesKeep.Count; i++)
            {
                reg.SetValue(strRoot + (i + 1).ToString(), listFilesKeep[i]);
            }
        }
        /// <summary>
        /// Same merge as WriteRegistryList, against the Num count and the numbered keys of one ini
        /// section; the kept list is handed to WriteList.
        /// </summary>
        private void WriteIniFileList(IniFile ini, string strSection, string strRoot, string strDestPath, List<string> listFiles, List<string> listFilesDelete)
        {
            Dictionary<string, bool> dictFiles = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
            List<string> listFilesKeep = new List<string>();
            foreach (string file in listFiles)
            {
                string strPath = Path.Combine(strDestPath, file);
                string strFilename = Path.GetFileName(strPath);
                if (dictFiles.ContainsKey(strFilename))
                    throw new Exception("Duplicate Demo File \"" + strFilename + "\" in ini");

                dictFiles.Add(strFilename, true);
                listFilesKeep.Add(strPath);
            }
            foreach (string file in listFilesDelete)
            {
                dictFiles[Path.GetFileName(file)] = true;
            }

            // Defaults to "0" when absent. A non-numeric count throws here, because only the
            // per-entry reads are inside the try.
            int nCount = Convert.ToInt32(ini.Get(strSection, "Num" + strRoot, "0"));
            for (int i = 1; i <= nCount; i++)
            {
                try
                {
                    string strFile = ini.Get(strSection, strRoot + i.ToString());
                    string strFilename = Path.GetFileName(strFile);
                    if (strFile != null && !string.IsNullOrEmpty(strFile) && !dictFiles.ContainsKey(strFilename))
                    {
                        dictFiles.Add(strFilename, true);
                        listFilesKeep.Add(strFile);
                    }
                }
                catch
                {
                    // Ignore
                }
            }
            ini.Write(strSection, "Num" + strRoot, listFilesKeep.Count.ToString());
            ini.WriteList(strSection, strRoot, listFilesKeep);
        }

        /// <summary>
        /// Does nothing for an empty folder name. Otherwise it merges the folder and then records
        /// it joined to the local destination path, so the stored path names the local copy.
        /// </summary>
        private void DealWithFolder(RegistryKey key, string strRegName, string strFolder, string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress)
        {
            if (string.IsNullOrEmpty(strFolder))
                return;

            MergeFolders(strRegName, strFolder, strDestPath, strLocalDestPath, log, progress);

            SetRegistryIfValid(key, strRegName, strLocalDestPath, strFolder);
        }

        /// <summary>
        /// Ini version of the folder step above, writing into the given section instead of a
        /// registry key.
        /// </summary>
        private void DealWithFolder(IniFile ini, string strSection, string strRegName, string strFolder, string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress)
        {
            if (string.IsNullOrEmpty(strFolder))
                return;

            MergeFolders(strRegName, strFolder, strDestPath, strLocalDestPath, log, progress);

            SetIniValueIfValid(ini, strSection, strRegName, strLocalDestPath, strFolder);
        }

        /// <summary>
        /// Runs only when the two roots differ as exact, case-sensitive strings. It creates the
        /// local folder before calling DirectoryCopy.Copy, passing the local folder first, the
        /// data-set folder second, and the undo log's file list.
        /// </summary>
        private static void MergeFolders(string strRegName, string strFolder, string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress)
        {
            // Merge in the files from local dest path, but only if they're different
            if (strDestPath != strLocalDestPath)
            {
                string strLocalStuff = Path.Combine(strLocalDestPath, strFolder);
                Directory.CreateDirectory(strLocalStuff);
                string strDbStuff = Path.Combine(strDestPath, strFolder);

                if (progress != null)
                    progress.SetText("Copying " + strRegName);

                TaldaRio.DirectoryCopy.DirectoryCopy.Copy(strLocalStuff, strDbStuff, log.m_listFiles, progress);
            }

        }

        /// <summary>
        /// Writes the data set under HKLM\SOFTWARE\TELBELOR\Portfolio\&lt;version&gt;\&lt;DBSet name&gt;
        /// and logs each key and value it creates so the undo log can remove them. Paths from the
        /// ini are stored joined to strDestPath. Folder settings are stored joined to
        /// strLocalDestPath.
        /// </summary>
        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            string strRoot = "SOFTWARE\\TELBELOR\\Portfolio\\";
            string strRootVersion = strRoot + PortfolioVersion;

            // The version key stays open to the end for the current-set values and the serial
            // number. Only the data-set subkey below it goes into the undo key list.
            RegistryKey keyVersion = Registry.LocalMachine.CreateSubKey(strRootVersion);
            string strSubKey = strRootVersion + "\\" + DBSet_Name;
            log.m_listRegLocalMachineKeys.Add(strSubKey);
            RegistryKey key = Registry.LocalMachine.CreateSubKey(strSubKey);

            key.SetValue("CountryCode", DBSet_CountryCode);
            key.SetValue("DBSetDesc", DBSet_Description);
            // The current-set values default to the full subkey path. A base name replaces it; for
            // example, base name "CA" gives "Latest:CA".
            string strNameForLocals = strSubKey;

            if (!string.IsNullOrEmpty(strInstallDS_BaseName))
            {
                key.SetValue("DbSetBaseName", strInstallDS_BaseName);
                key.SetValue("DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
                key.SetValue("DbSetVintage", strInstallDS_Vintage);
                strNameForLocals = "Latest:" + strInstallDS_BaseName;
            }

            // The C:\Users\username\Documents\TelbelorDataProducts\...
            string strToCreate = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                @"TelbelorDataProducts\Portfolio\" + DBSet_Name);
            // Built from the running user's documents folder, so the workspace path stored below
            // belongs to whoever runs the install.
            string strPathTmp = strToCreate + @"\Workspaces";

            // Create a workspace dir for all users
            DirectoryInfo dir = new DirectoryInfo(strPathTmp);
            // DirectoryInfo.Create does nothing when the folder already exists, so reinstalling is
            // harmless here.
            dir.Create();

            key.SetValue("WorkspaceDir", strPathTmp);
            key.Close();

            RegistryKey keyCommon = Registry.LocalMachine.CreateSubKey(strSubKey + "\\Common");
            // Empty settings are not written, so a value left in this key by an earlier install
            // stays in place.
            SetRegistryIfValid(keyCommon, "DemoKeysFile", strDestPath, Common_DemoKeys);
            SetRegistryIfValid(keyCommon, "BlockCentroidFile", strDestPath, Common_BlockCentroids);
            SetRegistryIfValid(keyCommon, "BlockCentroidFileSol", strDestPath, Common_BlockCentroidsSol);
            SetRegistryIfValid(keyCommon, "PolygonFile", strDestPath, Common_PolygonFile);
            keyCommon.Close();

            RegistryKey keySol = Registry.LocalMachine.CreateSubKey(strSubKey + "\\Sol");
            SetRegistryIfValid(keySol, "ClusterFile", strDestPath, Solocast_ClusterFile);
            SetRegistryIfValid(keySol, "DemoFile", strDestPath, Solocast_DemoFile);
            SetRegistryIfValid(keySol, "DefaultReportTemplate", strDestPath, Solocast_DefaultReportTemplate);
            // The web help value is stored unjoined, and the HelpDir folder step on the next line
            // overwrites it whenever a help folder is also set.
            SetRegistryIfValid(keySol, "HelpDir", Solocast_WebHelpDir);
            DealWithFolder(keySol, "HelpDir", SolDirectories_HelpDir, strDestPath, strLocalDestPath, log, progress);
            DealWithFolder(keySol, "LicenseDir", SolDirectories_LicenseDir, strDestPath, strLocalDestPath, log, progress);
            DealWithFolder(keySol, "ProfileDir", SolDirectories_ProfileDir, strDestPath, strLocalDestPath, log, progress);
            DealWithFolder(keySol, "ReportDir", SolDirectories_ReportDir, strDestPath, strLocalDestPath, log, progress);
            keySol.Close();
            if (HasSolocast())
            {
                // Logged as a single value on the version key, not as a key, so removing it leaves
                // the version key and its other data sets.
                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(strRootVersion, "CurrentDBSet_Sol"));
                keyVersion.SetValue("CurrentDBSet_Sol", strNameForLocals);
            }

            RegistryKey keyAll = Registry.LocalMachine.CreateSubKey(strSubKey + "\\All");
            SetRegistryIfValid(keyAll, "ReverseDemoKeys", strDestPath, Allocate_ReverseDemoKeys);
            SetRegistryIfValid(keyAll, "DemoKeysCentroids", strDestPath, Allocate_DemoKeysCentroids);
            SetRegistryIfValid(keyAll, "TemporaryFilePath", strDestPath, Allocate_TempVarHistoryFile);
            // Counter raised on every registration: a missing value reads as 0, so the first run
            // stores 1. The cast needs the stored value to be an integer.
            int i = ((int)keyAll.GetValue("LastRegistryUpdate", 0));
            keyAll.SetValue("LastRegistryUpdate", i+1);
            SetRegistryIfValid(keyAll, "DemoFile", strDestPath, DemoFiles_Primary);
            DealWithFolder(keyAll, "HelpDir", AllDirectories_HelpDir, strDestPath, strLocalDestPath, log, progress);
            DealWithFolder(keyAll, "LicenseDir", AllDirectories_LicenseDir, strDestPath, strLocalDestPath, log, progress);
            DealWithFolder(keyAll, "ReportDir", AllDirectories_ReportDir, strDestPath, strLocalDestPath, log, progress);
            DealWithFolder(keyAll, "VirtualVarDir", AllDirectories_VirtualVarDir, strDestPath, strLocalDestPath, log, progress);
            // Supplementary demo files and VGFs use the same merge, each with its own removal
            // list.
            WriteRegistryList(keyAll, "SuppDemoFile", strDestPath, DemoFiles_Other, DemoFiles_Other_Deleting);
            WriteRegistryList(keyAll, "VGF", strDestPath, VGFs, VGFs_Deleting);
            if (HasAllocate())
            {
                // The IndexBases folder and its value exist only when the file-list check passes,
                // as does the CurrentDBSet_All value.
                string strIndexBaseDir = strToCreate + @"\IndexBases";
                dir = new DirectoryInfo(strIndexBaseDir);
                dir.Create();

                keyAll.SetValue("IndexBaseDir", strIndexBaseDir);

                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(strRootVersion, "CurrentDBSet_All"));
                keyVersion.SetValue("CurrentDBSet_All", strNameForLocals);
            }
            keyAll.Close();

            if (!restrictedUse)
            {
                // Skipped for restricted use. Otherwise the data set's name is added as an empty
                // value under the PublicDataSets key.
                RegistryKey keyDataProds = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Portfolio");
                keyDataProds.SetValue(DBSet_Name, "");
                keyDataProds.Close();
                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Portfolio", DBSet_Name));
                // Both the key and its parent are logged, as well as the value.
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets\Portfolio");
                log.m_listRegLocalMachineKeys.Add(@"SOFTWARE\TELBELOR\DataProducts\PublicDataSets");
            }

            // If there is no serialnumber currently, look for one and add it
            object objSerialNumber = keyVersion.GetValue("SerialNumber");
            // An existing serial number is never replaced; one is copied only when this version
            // has none.
            if (objSerialNumber == null)
            {
                string nVal = null;
                double fHighestVersion = Convert.ToDouble(PortfolioVersion);
                using (RegistryKey regPS = Registry.LocalMachine.OpenSubKey(strRoot))
                {
                    // Visits every version subkey newer than this one. With current 2.0 and
                    // subkeys seen as 1.5, 2.1, 3.0, the code skips 1.5, reads 2.1, then reads
                    // 3.0. If 3.0 has no serial, 2.1's serial is kept.
                    foreach (string versions in regPS.GetSubKeyNames())
                    {
                        double fVer = Convert.ToDouble(versions);
                        if (fVer > fHighestVersion)
                        {
                            using (RegistryKey key1 = Registry.LocalMachine.OpenSubKey(strRoot + versions))
                            {
                                objSerialNumber = key1.GetValue("SerialNumber");
                                if (objSerialNumber != null)
                                {
                                    nVal = objSerialNumber.ToString();
                                }
                                // The threshold rises even when this version has no serial, and
                                // nVal keeps any earlier find.
                                fHighestVersion = fVer;
                            }
                        }
                    }
                }
                if (nVal != null)
                {
                    keyVersion.SetValue("SerialNumber", nVal);
                }
            }
            keyVersion.Close();
        }

        /// <summary>
        /// Ini-file counterpart of DoRegister. It writes one file named after the data set for each
        /// part present, under the common application data folder, and adds each path to the undo
        /// file list before the file is written.
        /// </summary>
        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {           
            // The C:\Users\username\Documents\TelbelorDataProducts\...
            string strToCreate = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                @"TelbelorDataProducts\Portfolio\" + DBSet_Name);
            string strWorkspacePathTmp = strToCreate + @"\Workspaces";

            // Create a workspace dir for all users
            DirectoryInfo dir = new DirectoryInfo(strWorkspacePathTmp);
            dir.Create();

            // Written only when the cluster-file check passes; the second file below depends on
            // the file-list check instead, so either, both or neither may be written.
            if (HasSolocast())
            {
                // Write out Solocast ini file
                string strIniFileFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\Solocast");
                if (!Directory.Exists(strIniFileFolder))
                    Directory.CreateDirectory(strIniFileFolder);
                string strIniFile = System.IO.Path.Combine(strIniFileFolder, DBSet_Name + ".ini");
                log.m_listFiles.Add(strIniFile);

                IniFile ini = new IniFile(strIniFile, true);

                // Common values go in first; the part-specific settings below can then overwrite
                // keys such as DemoFile.
                WriteCommonValues(strDestPath, strWorkspacePathTmp, ini, restrictedUse);
                SetIniValueIfValid(ini, "Settings", "ClusterFile", strDestPath, Solocast_ClusterFile);
                SetIniValueIfValid(ini, "Settings", "DemoFile", strDestPath, Solocast_DemoFile);
                SetIniValueIfValid(ini, "Settings", "DefaultReportTemplate", strDestPath, Solocast_DefaultReportTemplate);
                // As in the registry, the unjoined web help value is replaced when a help folder
                // is also set.
                SetIniValueIfValid(ini, "Settings", "HelpDir", Solocast_WebHelpDir);
                DealWithFolder(ini, "Settings", "HelpDir", SolDirectories_HelpDir, strDestPath, strLocalDestPath, log, progress);
                DealWithFolder(ini, "Settings", "LicenseDir", SolDirectories_LicenseDir, strDestPath, strLocalDestPath, log, progress);
                DealWithFolder(ini, "Settings", "ProfileDir", SolDirectories_ProfileDir, strDestPath, strLocalDestPath, log, progress);
                DealWithFolder(ini, "Settings", "ReportDir", SolDirectories_ReportDir, strDestPath, strLocalDestPath, log, progress);
                // Removes the shared Defaults.ini for this part once the per-data-set file has
                // been written.
                DeleteBadIniFile("DataSets\\Solocast\\Defaults.ini");
            }
            if (HasAllocate())
            {
                // Write out Allocate ini file
                string strIniFileFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\Allocate");
                if (!Directory.Exists(strIniFileFolder))
                    Directory.CreateDirectory(strIniFileFolder);
                string strIniFile = System.IO.Path.Combine(strIniFileFolder, DBSet_Name + ".ini");
                log.m_listFiles.Add(strIniFile);

                IniFile ini = new IniFile(strIniFile, true);

                // The VGF list reaches this file through WriteCommonValues, while the
                // supplementary demo list is written only here.
                WriteCommonValues(strDestPath, strWorkspacePathTmp, ini, restrictedUse);
                SetIniValueIfValid(ini, "Settings", "TemporaryFilePath", strDestPath, Allocate_TempVarHistoryFile);
                // Per-file counter: absent reads as "0", so the first run writes 1. A non-numeric
                // value throws.
                int i = Convert.ToInt32(ini.Get("Settings", "LastUpdate", "0"));
                ini.Write("Settings", "LastUpdate", (i+1).ToString());
                SetIniValueIfValid(ini, "Settings", "DemoFile", strDestPath, DemoFiles_Primary);
                DealWithFolder(ini, "Settings", "HelpDir", AllDirectories_HelpDir, strDestPath, strLocalDestPath, log, progress);
                DealWithFolder(ini, "Settings", "LicenseDir", AllDirectories_LicenseDir, strDestPath, strLocalDestPath, log, progress);
                DealWithFolder(ini, "Settings", "ReportDir", AllDirectories_ReportDir, strDestPath, strLocalDestPath, log, progress);
                DealWithFolder(ini, "Settings", "VirtualVarDir", AllDirectories_VirtualVarDir, strDestPath, strLocalDestPath, log, progress);
                WriteIniFileList(ini, "Settings", "SuppDemoFile", strDestPath, DemoFiles_Other, DemoFiles_Other_Deleting);

                // Same IndexBases folder as DoRegister creates, under the per-user data-set
                // folder.
                string strIndexBaseDir = strToCreate + @"\IndexBases";
                dir = new DirectoryInfo(strIndexBaseDir);
                dir.Create();

                ini.Write("Settings", "IndexBaseDir", strIndexBaseDir);

                DeleteBadIniFile("DataSets\\Allocate\\Defaults.ini");
            }
        }

        /// <summary>
        /// Deletes the given file under the common data folder. Any failure, such as a locked file,
        /// is ignored so it cannot stop the install.
        /// </summary>
        private void DeleteBadIniFile(string strFile)
        {
            // Delete the 1.4 file if found
            string strIniFilePreviousVersion = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + strFile);
            try
            {
                if (File.Exists(strIniFilePreviousVersion))
                    File.Delete(strIniFilePreviousVersion);
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Settings shared by both ini files: data-set identity, workspace, public flag, common
        /// file paths and the VGF list.
        /// </summary>
        private void WriteCommonValues(string strDestPath, string strWorkspaceDir, IniFile ini, bool restrictedUse)
        {
            // The explicit minimum version wins, and the data set's own version is the fallback.
            // If both are empty, nothing is written.
            if (!String.IsNullOrEmpty(m_strMinimumDalladexVersion))
            {
                ini.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
            }
            else if (!String.IsNullOrEmpty(this.PortfolioVersion))
            {
                ini.Write("Settings", "MinimumDalladexVersion", this.PortfolioVersion);
            }

            string strRoot = "SOFTWARE\\TELBELOR\\Portfolio\\";
            string strRootVersion = strRoot + PortfolioVersion;
            string strSubKey = strRootVersion + "\\" + DBSet_Name;

            // DbSetName holds the same registry subkey path that DoRegister creates, although this
            // method never touches the registry.
            ini.Write("Settings", "DbSetName", strSubKey);
            ini.Write("Settings", "CountryCode", DBSet_CountryCode);
            ini.Write("Settings", "DBSetDesc", DBSet_Description);
            ini.Write("Settings", "WorkspaceDir", strWorkspaceDir);

            if (!string.IsNullOrEmpty(strInstallDS_BaseName))
            {
                ini.Write("Settings", "DbSetBaseName", strInstallDS_BaseName);
                ini.Write("Settings", "DbSetBaseNameDesc", strInstallDS_BaseNameDesc);
                ini.Write("Settings", "DbSetVintage", strInstallDS_Vintage);
            }

            // Written as "True" or "False" by bool.ToString, the opposite of restrictedUse.
            ini.Write("Settings", "PublicDataset", (!restrictedUse).ToString());


            SetIniValueIfValid(ini, "Settings", "DemoKeysFile", strDestPath, Common_DemoKeys);
            SetIniValueIfValid(ini, "Settings", "BlockCentroidFile", strDestPath, Common_BlockCentroids);
            SetIniValueIfValid(ini, "Settings", "BlockCentroidFileSol", strDestPath, Common_BlockCentroidsSol);
            SetIniValueIfValid(ini, "Settings", "PolygonFile", strDestPath, Common_PolygonFile);
            SetIniValueIfValid(ini, "Settings", "ReverseDemoKeys", strDestPath, Allocate_ReverseDemoKeys);
            SetIniValueIfValid(ini, "Settings", "DemoKeysCentroids", strDestPath, Allocate_DemoKeysCentroids);
            // Merged against this file's own earlier VGF entries, so each ini file keeps its own
            // list.
            WriteIniFileList(ini, "Settings", "VGF", strDestPath, VGFs, VGFs_Deleting);
        }

    }
}
