/*
 * Installs one dataset product whose settings come from the CASS section of an ini file, and which
 * shares a folder of support files with other installs. The constructor reads that section, picks
 * the base name from the Canada flag and adds an entry to the shared vintage list. DoRegister
 * records the install path, a shared folder and a per-architecture counter under a machine
 * registry key. DoProgramDataIniFileWrite writes the same values to CASS.ini under the common
 * application data folder. Both methods fill the shared folder through CheckAndCopyFile and add
 * undo entries for each step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using TaldaRio;
using System.Security.Principal;
using System.Security.AccessControl;

namespace PortfolioDataManager.Products
{
    /// <summary>
    /// Install product whose shared folder carries counters: each DoRegister or
    /// DoProgramDataIniFileWrite call raises SharedCountx86, and also SharedCountx64 on 64-bit
    /// machines, and names that counter in its undo entries.
    /// </summary>
    class CASS : InstallProduct
    {
        private string strDescription;
        /// <summary>
        /// True when the IsCanada setting starts with T in either case; it switches the base name
        /// and the name of the install directory value.
        /// </summary>
        private bool bIsCanada;
        /// <summary>
        /// Subfolder name, relative to both the install path and the shared folder, whose files are
        /// copied for 32-bit use; strCopyDir64 is the 64-bit counterpart.
        /// </summary>
        private string strCopyDir;
        private string strCopyDir64;
        private string strLicense;
        private string strVintage;

        public CASS(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            this.strDescription = iniFile.Get("CASS", "Description");
            string strIsCanada = iniFile.Get("CASS", "IsCanada", "false");
            // Only the first character counts: "True", "t" or "Tuesday" give true, while "false",
            // "1" or an empty value give false.
            this.bIsCanada = (strIsCanada.Length > 0 && strIsCanada.ToUpperInvariant()[0] == 'T');
            this.strCopyDir = iniFile.Get("CASS", "CopyDir", "");
            this.strCopyDir64 = iniFile.Get("CASS", "CopyDir64", "");
            this.strLicense = iniFile.Get("CASS", "License", true);
            this.strVintage = iniFile.Get("CASS", "CASSVintage", true);

            // The dataset name is the description up to the first hyphen, e.g. "Postal File -
            // Cycle N" gives "Postal File " with its trailing space. A description with no hyphen
            // makes IndexOf return -1 and Substring throw.
            string strDataset = this.strDescription.Substring(0, this.strDescription.IndexOf('-'));
            listInstallVintage.Add(new BaseVintage("CASS", this.strDescription, strDataset, this.strVintage));
            if (this.bIsCanada)
            {
                m_strBasename = "Dalladex CanadaAddress";
            }
            else
            {
                m_strBasename = "CASS";
            }

            // For this product the flag is fixed here instead of read from the ini file.
            m_strCheckPreviousForUninstall = "true";
        }

        public override string ToString()
        {
            return this.strDescription;
        }

        /// <summary>
        /// Makes sure the shared folder and its strCopyDir subfolder exist and clears attributes on
        /// files already there. It then copies every top-level file from the same-named subfolder
        /// of the install path, overwriting earlier copies. Subfolders of the source are not
        /// copied. It returns strSharedDir unchanged, and callers put that value into their undo
        /// entries.
        /// </summary>
        private string CheckAndCopyFile(string strSharedDir, string strDestPath, string strCopyDir, WizardProgress progress)
        {
            if (!Directory.Exists(strSharedDir))
            {
                Directory.CreateDirectory(strSharedDir);
            }

            // remove attributes so that it can be overwritten
            string dstDir = strSharedDir + @"\" + strCopyDir;
            if (!Directory.Exists(dstDir))
            {
                Directory.CreateDirectory(dstDir);
            }
            else
            {
                string[] files = Directory.GetFiles(dstDir);
                foreach (string file in files)
                {
                    FileInfo info = new FileInfo(file);
                    info.Attributes = FileAttributes.Normal;
                }
            }

            // now copy
            string telbelorDir = strDestPath + @"\" + strCopyDir;
            dstDir = strSharedDir + @"\" + strCopyDir;
            // Directory.GetFiles throws if the source subfolder is missing under the install path,
            // so the product files must already be in place before this runs.
            string[] listFiles = Directory.GetFiles(telbelorDir);
            foreach (string file in listFiles)
            {
                string dst = dstDir + @"\" + Path.GetFileName(file);
                File.Copy(file, dst, true);
            }
            return strSharedDir;
        }

        /// <summary>
        /// Reads the stored counter, taking "0" when it is absent, adds one and writes it back as a
        /// string; e.g. "2" becomes "3". Convert.ToInt16 parses the text, so text that is not
        /// numeric or lies outside the 16-bit range throws.
        /// </summary>
        private void IncrementCounter(RegistryKey key, string strRegValue)
        {
            int counter = Convert.ToInt16(key.GetValue(strRegValue, "0"));
            counter++;
            key.SetValue(strRegValue, counter.ToString());
        }
        /// <summary>
        /// Same read, add and write as the registry overload, but the counter is kept in the given
        /// ini section.
        /// </summary>
        private void IncrementCounter(IniFile ini, string strSection, string strRegValue)
        {
            int counter = Convert.ToInt16(ini.Get(strSection, strRegValue, "0"));
            counter++;
            ini.Write(strSection, strRegValue, counter.ToString());
        }
  
        /// <summary>
        /// Registers the product in the machine registry and fills the shared folder. Its undo
        /// entries join fields with '|': the shared folder (or a path under it), the registry key
        /// path, then the value names involved, ending with SharedCountx86 or SharedCountx64.
        /// </summary>
        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            string strRegKeyPath = @"SOFTWARE\TELBELOR\Dalladex\CASS";
            RegistryKey key = Registry.LocalMachine.CreateSubKey(strRegKeyPath);

            // Canada installs use CanadaInstallDir, so both kinds of install can record their
            // paths under the same key without overwriting each other.
            string strInstallDir = this.bIsCanada ? "CanadaInstallDir" : "InstallDir";
            key.SetValue(strInstallDir, strDestPath);
            log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(strRegKeyPath, strInstallDir));

            // Default shared folder is a sibling of the install folder, e.g. "C:\Data\CASS" gives
            // "C:\Data\Shared"; a path with no separator makes Substring throw.
            string defaultSharedDir = strDestPath.Substring(0, strDestPath.LastIndexOf(Path.DirectorySeparatorChar)) + @"\Shared";
            // An existing SharedDir value wins over the default, so later installs reuse the
            // folder chosen first; writing it back stores the default on the first install.
            string strSharedDir = key.GetValue("SharedDir", defaultSharedDir).ToString();
            key.SetValue("SharedDir", strSharedDir);

            IncrementCounter(key, "SharedCountx86");

            string strRet = CheckAndCopyFile(strSharedDir, strDestPath, this.strCopyDir, progress);
            log.m_listUnregisterAndDelFiles.Add(strRet + "|" + strRegKeyPath + "|SharedCountx86");

            if (Is64Machine())
            {
                IntPtr ppv = IntPtr.Zero;
                // Turns off WOW64 file system redirection for this thread, so the 64-bit files are
                // not redirected when the process runs as 32-bit. The finally block restores
                // redirection even when the copy throws.
                Wow64DisableWow64FsRedirection(ref ppv);
                try
                {
                    IncrementCounter(key, "SharedCountx64");
                    strRet = CheckAndCopyFile(strSharedDir, strDestPath, this.strCopyDir64, progress);
                    log.m_listUnregisterAndDelFiles64.Add(strRet + "|" + strRegKeyPath + "|SharedCountx64");
                }
                finally
                {
                    Wow64RevertWow64FsRedirection(ppv);
                }

            }

            // The folder undo entry names the SharedDir value and the x86 counter.
            log.m_listUnregisterAndDelDir.Add(strSharedDir + "|" + strRegKeyPath + "|SharedDir|SharedCountx86");

            key.SetValue("License", strLicense);
            // The License value gets its own undo entry, under a License path in the shared
            // folder, with the same counter.
            log.m_listUnregisterAndDelDir.Add(strSharedDir + @"\License|" + strRegKeyPath + "|License|SharedCountx86");
            key.Close();
        }

        /// <summary>
        /// Mirrors DoRegister with ini entries in place of registry values, and also writes the
        /// vintage. Its undo entries carry the ini path and the Settings section as extra fields
        /// before the value and counter names.
        /// </summary>
        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\CASS");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            string iniFilePath = Path.Combine(folderPath, "CASS.ini");

            IniFile iniFile = new IniFile(iniFilePath, true);

            if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
            {
                iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
            }

            string strInstallDir = bIsCanada ? "CanadaInstallDir" : "InstallDir";
            iniFile.Write("Settings", strInstallDir, strDestPath);
            log.m_listIniFileValues.Add(new UndoLog.IniFileValue(iniFilePath, "Settings", strInstallDir));

            string defaultSharedDir = strDestPath.Substring(0, strDestPath.LastIndexOf(Path.DirectorySeparatorChar)) + @"\Shared";
            // As in DoRegister, a SharedDir already present in the ini file is kept; otherwise the
            // sibling Shared folder of the install path is used and written back.
            string strSharedDir = iniFile.Get("Settings", "SharedDir", defaultSharedDir);
            iniFile.Write("Settings", "SharedDir", strSharedDir);


            IncrementCounter(iniFile, "Settings", "SharedCountx86");

            string strRet = CheckAndCopyFile(strSharedDir, strDestPath, this.strCopyDir, progress);
            log.m_listUnregisterAndDelFiles.Add(strRet + "|" + iniFilePath + "|Settings|SharedCountx86");

            if (Is64Machine())
            {
                IntPtr ppv = IntPtr.Zero;
                Wow64DisableWow64FsRedirection(ref ppv);
                try
                {
                    IncrementCounter(iniFile, "Settings", "SharedCountx64");
                    strRet = CheckAndCopyFile(strSharedDir, strDestPath, this.strCopyDir64, progress);
                    log.m_listUnregisterAndDelFiles64.Add(strRet + "|" + iniFilePath + "|Settings|SharedCountx64");
                }
                finally
                {
                    Wow64RevertWow64FsRedirection(ppv);
                }
            }

            log.m_listUnregisterAndDelDir.Add(strSharedDir + "|" + iniFilePath + "|Settings|SharedDir|SharedCountx86");

            iniFile.Write("Settings", "License", strLicense);
            log.m_listUnregisterAndDelDir.Add(strSharedDir + @"\License|" + iniFilePath + "|Settings|License|SharedCountx86");

            // CASSVintage is written only here; DoRegister stores no vintage in the registry.
            iniFile.Write("Settings", "CASSVintage", strVintage);
            log.m_listUnregisterAndDelDir.Add(strSharedDir + @"\CASSVintage|" + iniFilePath + "|Settings|CASSVintage|SharedCountx86");
        }
    }
}
