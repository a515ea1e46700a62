/*
 * Records what a data install put on the machine in a plain-text undo log of Key:Value lines, and
 * later reverses it. Install code fills the public lists and calls Write. Write rewrites the log
 * and registers its path, either as a value under HKLM\SOFTWARE\TELBELOR\DataProducts\Uninstall or
 * in an INI file in the ProgramData uninstall folder, depending on
 * Constants.bIniFilesInstallMethod. The public constructor or the static Read loads an existing
 * log back into the same lists through the private Read. DoUninstall then walks the lists: it
 * lowers shared use counts, removes directories whose count is zero, deletes logged files,
 * registry values, INI keys and registry keys, and finally drops the registration.
 * RemoveAddOnDataOnly deletes only the add-on files found through the lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TaldaRio;

namespace PortfolioDataManager
{
    class UndoLog : IUninstall
    {
        /// <summary>
        /// Folder that holds the log; DoUninstall passes it to DeleteFileList.Delete together with
        /// m_listFiles.
        /// </summary>
        string m_strRootDir;
        /// <summary>
        /// Full log path, which also identifies the install: it names the registry value under the
        /// uninstall key and is matched against LogFilePath in the ProgramData INI files, so
        /// changing it leaves an existing registration pointing at the old path.
        /// </summary>
        public string m_strLogFilePath;
        /// <summary>
        /// Entries split on '|'. Three fields give a registry key and value name of a use count in
        /// fields 1 and 2; four fields give INI file, section and key in fields 1 to 3.
        /// removeProduct lowers that count and does not read field 0.
        /// </summary>
        public List<string> m_listUnregisterAndDelFiles = new List<string>();
        /// <summary>
        /// Same layout as the list above, but DoUninstall handles it only on a 64-bit machine, with
        /// WOW64 file system redirection turned off.
        /// </summary>
        public List<string> m_listUnregisterAndDelFiles64 = new List<string>();
        /// <summary>
        /// Four fields: directory, HKLM key, value to delete, value holding the count. Five fields:
        /// directory, INI file, section, key to delete, key holding the count. The directory is
        /// removed only when the count reads zero.
        /// </summary>
        public List<string> m_listUnregisterAndDelDir = new List<string>();

        /// <summary>
        /// Paths handed, with m_strRootDir, to DeleteFileList.Delete; Read may also add DataSets
        /// .ini files found on disk.
        /// </summary>
        public List<string> m_listFiles = new List<string>();
        /// <summary>
        /// HKLM subkey paths; DoUninstall deletes whole trees except keys containing DataProducts,
        /// which have their own rule there.
        /// </summary>
        public List<string> m_listRegLocalMachineKeys = new List<string>();
        /// <summary>
        /// HKCU subkey paths, each deleted with its whole tree.
        /// </summary>
        public List<string> m_listRegCurrentUserKeys = new List<string>();
        /// <summary>
        /// Pairs of HKLM key path and value name; only the value is deleted, never the key.
        /// </summary>
        public List<RegistryValue> m_listRegLocalMachineValues = new List<RegistryValue>();
        public List<IniFileValue> m_listIniFileValues = new List<IniFileValue>();
        
        /// <summary>
        /// Read fills the description and product only when they are empty, so values passed to the
        /// public constructor win over those in an existing log.
        /// </summary>
        public string m_strDescription;
        public string m_strProduct;

        /// <summary>
        /// One HKLM value to delete: strKey is the subkey path, strValue the value name. It is
        /// logged as key|value.
        /// </summary>
        internal class RegistryValue
        {
            public string strKey;
            public string strValue;

            public RegistryValue(string strKey, string strValue)
            {
                this.strKey = strKey;
                this.strValue = strValue;
            }
        }
        /// <summary>
        /// One INI key to delete, logged as file|section|key.
        /// </summary>
        internal class IniFileValue
        {
            public string strIniFileName;
            public string strSection;
            public string strKey;

            public IniFileValue(string strIniFileName, string strSection, string strKey)
            {
                this.strIniFileName = strIniFileName;
                this.strSection = strSection;
                this.strKey = strKey;
            }
        }
        /// <summary>
        /// When a log already exists at the computed path, Read appends its entries to the lists,
        /// so a following Write keeps the old entries plus any added now. Example: root C:\Data and
        /// root name Geo give C:\Data\TelbelorDataInstall_Geo.log.
        /// </summary>
        public UndoLog(string strDescription, string strProduct, string strRootDir, string strIniFileRootName)
        {
            m_strDescription = strDescription;
            m_strProduct = strProduct;
            m_strRootDir = strRootDir;
            m_strLogFilePath = Path.Combine(m_strRootDir, "TelbelorDataInstall_" + strIniFileRootName + ".log");

            if (File.Exists(m_strLogFilePath))
                Read();
        }
        /// <summary>
        /// The root folder is taken from the log's own folder. Read throws when the file cannot be
        /// opened, and the static Read relies on that to detect a missing or unreadable log.
        /// </summary>
        UndoLog(string strLogFilePath)
        {
            m_strRootDir = Path.GetDirectoryName(strLogFilePath);
            m_strLogFilePath = strLogFilePath;

            Read();
        }
        /// <summary>
        /// Returns the loaded log, or null when it cannot be read. On failure it also removes that
        /// log's registration from both the registry and the ProgramData INI folder, so no
        /// uninstall entry keeps pointing at it. Each cleanup step swallows its own errors.
        /// </summary>
        public static UndoLog Read(string strLogFilePath)
        {
            try
            {
                return new UndoLog(strLogFilePath);
            }
            catch (Exception)
            {
                try
                {
                    // CreateSubKey opens the key and creates it if missing; DeleteValue throws
                    // when the value is absent, which the empty catch absorbs.
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\TELBELOR\\DataProducts\\Uninstall");
                    rk.DeleteValue(strLogFilePath);
                    rk.Close();
                }
                catch (Exception)
                {

                }
                try
                {
                    string strDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "Uninstall");
                    if (Directory.Exists(strDir))
                    {
                        foreach (string strFilePath in Directory.GetFiles(strDir))
                        {
                            IniFile ini = new IniFile(strFilePath, false);
                            // Stops at the first INI file naming this log. Write reuses a matching
                            // file instead of adding a new one, so only one match is expected.
                            if (ini.Get("Uninstall", "LogFilePath") == strLogFilePath)
                            {
                                File.Delete(strFilePath);
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        /// <summary>
        /// Parses one record per line, splitting at the first colon, so values may hold colons:
        /// File:C:\x gives key File and value C:\x. Lines without a colon, keys starting with ';'
        /// and empty values are skipped, and unknown keys are ignored. Entries are appended to the
        /// lists and never replace what they already hold.
        /// </summary>
        void Read()
        {
            using (StreamReader rdr = File.OpenText(m_strLogFilePath))
            {
                string sRec = null;
                while ((sRec = rdr.ReadLine()) != null)
                {
                    int iIndex = sRec.IndexOf(':');
                    if (iIndex >= 0)
                    {
                        string strKey = sRec.Substring(0, iIndex);
                        // A leading ';' marks a comment line, such as the header line that Write
                        // puts first.
                        if (strKey[0] != ';')
                        {
                            string strValue = sRec.Substring(iIndex + 1);
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                switch (strKey)
                                {
                                    case "Description":
                                        if (string.IsNullOrEmpty(m_strDescription))
                                            m_strDescription = strValue;
                                        break;
                                    case "Product":
                                        if (string.IsNullOrEmpty(m_strProduct))
                                            m_strProduct = strValue;
                                        break;
                                    case "File":
                                        m_listFiles.Add(strValue);

                                        break;
                                    case "RegLocalMachineKey":
                                        m_listRegLocalMachineKeys.Add(strValue);
                                        break;

                                    case "RegCurrentUserKey":
                                        m_listRegCurrentUserKeys.Add(strValue);
                                        break;

                                    case "RegLocalMachineValue":
                                        {
                                            int iIndex1 = strValue.IndexOf("|");
                                            // The key part must not be empty; the value name is
                                            // everything after the first '|'.
                                            if (iIndex1 > 0)
                                            {
                                                RegistryValue rv = new RegistryValue(strValue.Substring(0, iIndex1), strValue.Substring(iIndex1 + 1));
                                                m_listRegLocalMachineValues.Add(rv);

                                                // A registered data set can also have a matching
                                                // settings file under
                                                // DataSets\<product>\<value>.ini. That file is added
                                                // to the file list only if it exists now and is not
                                                // listed yet, so it is deleted with the rest. The
                                                // path uses m_strProduct, so a Product line has to
                                                // come before any RegLocalMachineValue line. Write
                                                // keeps that order.
                                                string strPublicDataSetPath = Path.Combine(Constants.DataProductsIniFolder, @"DataSets\" + m_strProduct + "\\" + strValue.Substring(iIndex1 + 1) + ".ini");
                                                if (File.Exists(strPublicDataSetPath) && !m_listFiles.Contains(strPublicDataSetPath))
                                                    m_listFiles.Add(strPublicDataSetPath);
                                            }
                                        }
                                        break;
                                    case "IniFileValue":
                                        {
                                            int iIndex1 = strValue.IndexOf("|");
                                            if (iIndex1 > 0)
                                            {
                                                // With two bars the value splits into INI file,
                                                // section and key: a.ini|Main|Path gives bars at 5
                                                // and 10, so the section is Substring(6, 4) = Main
                                                // and the key is Substring(11) = Path.
                                                int iIndex2 = strValue.IndexOf("|", iIndex1 + 1);
                                                IniFileValue iv = iIndex2 > iIndex1
                                                    ? new IniFileValue(strValue.Substring(0, iIndex1), strValue.Substring(iIndex1 + 1, iIndex2 - iIndex1 - 1), strValue.Substring(iIndex2 + 1))
                                                    : new IniFileValue(strValue.Substring(0, iIndex1), strValue.Substring(iIndex1 + 1), strValue.Substring(iIndex1 + 2));
                                                m_listIniFileValues.Add(iv);
                                            }
                                        }
                                        break;
                                    case "UnregisterAndDelFiles":
                                        m_listUnregisterAndDelFiles.Add(strValue);
                                        break;
                                    case "UnregisterAndDelFiles64":
                                        m_listUnregisterAndDelFiles64.Add(strValue);
                                        break;
                                    case "UnregisterAndDelDir":
                                        m_listUnregisterAndDelDir.Add(strValue);
                                        break;
                                }
                            }
                        }
                    }
                }
                rdr.Close();
            }
        }

        /// <summary>
        /// Overwrites the log with the current lists, then registers it. Description is always
        /// written, even when empty, and Read later skips an empty one. Product is written before
        /// any RegLocalMachineValue line because Read needs it to build DataSets paths.
        /// </summary>
        public void Write()
        {
            using (StreamWriter wrt = File.CreateText(m_strLogFilePath))
            {
                wrt.WriteLine(";TelbelorData Uninstall Log File");
                wrt.WriteLine("Description:" + m_strDescription);
                if (!string.IsNullOrEmpty(m_strProduct))
                {
                    wrt.WriteLine("Product:" + m_strProduct);
                }

                foreach (string s in m_listFiles)
                {
                    wrt.WriteLine("File:" + s);
                }
                foreach (RegistryValue v in m_listRegLocalMachineValues)
                {
                    wrt.WriteLine("RegLocalMachineValue:" + v.strKey + "|" + v.strValue);
                }
                foreach (IniFileValue v in m_listIniFileValues)
                {
                    wrt.WriteLine("IniFileValue:" + v.strIniFileName + "|" + v.strSection + "|" + v.strKey);
                }

                foreach (string s in m_listRegLocalMachineKeys)
                {
                    wrt.WriteLine("RegLocalMachineKey:" + s);
                }
                foreach (string s in m_listRegCurrentUserKeys)
                {
                    wrt.WriteLine("RegCurrentUserKey:" + s);
                }
                foreach (string s in m_listUnregisterAndDelFiles)
                {
                    wrt.WriteLine("UnregisterAndDelFiles:" + s);
                }
				foreach (string s in m_listUnregisterAndDelFiles64)
                {
                    wrt.WriteLine("UnregisterAndDelFiles64:" + s);
                }
                foreach (string s in m_listUnregisterAndDelDir)
                {
                    wrt.WriteLine("UnregisterAndDelDir:" + s);
                }
            }
            // Without a product the log is still written, but no uninstall registration is made.
            if(!string.IsNullOrEmpty(m_strProduct))
            {
                if(Constants.bIniFilesInstallMethod)
                {
                    string strDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "Uninstall");
                    if (!Directory.Exists(strDir))
                        Directory.CreateDirectory(strDir);

                    // The default is a new GUID-named file. It is replaced by an existing file
                    // whose LogFilePath matches, so writing again updates one entry instead of
                    // adding another.
                    string iniFilePath = Path.Combine(strDir, Guid.NewGuid().ToString() + ".ini");
                    foreach (string strFilePath in Directory.GetFiles(strDir))
                    {
                        IniFile ini1 = new IniFile(strFilePath, false);
                        if (ini1.Get("Uninstall", "LogFilePath") == m_strLogFilePath)
                        {
                            iniFilePath = strFilePath;
                            break;
                        }
                    }

                    IniFile ini = new IniFile(iniFilePath, false);
                    ini.Write("Uninstall", "LogFilePath", m_strLogFilePath);
                    ini.Write("Uninstall", "Description", m_strDescription);
                    // Records the Windows account the process runs under, as returned by
                    // WindowsIdentity.Name.
                    ini.Write("Uninstall", "InstalledBy", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                }
                else
                {
                    // The value name is the full log path and its data is the description, which
                    // is the pair the static Read and DoUninstall delete again.
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\TELBELOR\\DataProducts\\Uninstall");
                    rk.SetValue(m_strLogFilePath, m_strDescription);
                    rk.Close();
                }
            }
        }

        /// <summary>
        /// Returns the description, so an instance turned into text shows it.
        /// </summary>
        public override string ToString()
        {
            return m_strDescription;
        }
        /// <summary>
        /// Lowers one shared use count by one, and deletes it once it reaches zero or below.
        /// Example: a stored "2" becomes "1"; a stored "1", or a missing value read as "0", leads
        /// to deleting the entry. Any error, such as a missing key, a non-number or a count beyond
        /// Int16, is swallowed and the entry stays as it was.
        /// </summary>
        void removeProduct(string s)
        {
            try
            {
                string[] astr = s.Split(new char[] { '|' });
                if (astr.Length == 3)
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(astr[1], true);
                    int iUseCount = Convert.ToInt16(rk.GetValue(astr[2], "0"));

                    iUseCount--;
                    if (iUseCount <= 0)
                    {
                        rk.DeleteValue(astr[2]);
                    }
                    else
                    {
                        rk.SetValue(astr[2], iUseCount.ToString());
                    }
                    rk.Close();
                }
                else if (astr.Length == 4)
                {
                    // The INI form: file in field 1, section in field 2, count key in field 3,
                    // with the same decrement-or-delete rule as the registry form.
                    IniFile ini = new IniFile(astr[1], false);
                    int iUseCount = Convert.ToInt16(ini.Get(astr[2], astr[3], "0"));

                    iUseCount--;
                    if (iUseCount <= 0)
                    {
                        ini.DeleteKey(astr[2], astr[3]);
                    }
                    else
                    {
                        ini.Write(astr[2], astr[3], iUseCount.ToString());
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Reads a use count without changing it and, only when it is zero, deletes the directory
        /// with all its contents and then the marker value or key. A missing count reads as "0", so
        /// the directory is removed in that case too. Errors are swallowed.
        /// </summary>
        void removeRegistryAndDir(string s)
        {
            try
            {
                string[] astr = s.Split(new char[] { '|' });
                if (astr.Length == 4)
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(astr[1], true);
                    int iUseCount = Convert.ToInt16(rk.GetValue(astr[3], "0"));

                    // The count is read from the fourth field, but the value deleted is the one
                    // named in the third field.
                    if (iUseCount == 0)
                    {
                        if (Directory.Exists(astr[0]))
                        {
                            Directory.Delete(astr[0], true);
                        }

                        rk.DeleteValue(astr[2]);
                    }
                    rk.Close();
                }
                else if (astr.Length == 5)
                {
                    IniFile ini = new IniFile(astr[1], false);
                    // The count comes from the fifth field, and the key deleted is the one named
                    // in the fourth field, both in the section from field 2.
                    int iUseCount = Convert.ToInt16(ini.Get(astr[2], astr[4], "0"));

                    if (iUseCount == 0)
                    {
                        if (Directory.Exists(astr[0]))
                        {
                            Directory.Delete(astr[0], true);
                        }

                        ini.DeleteKey(astr[2], astr[3]);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs its steps in a fixed order, each catching its own errors, so one failure does not
        /// stop the rest. Use counts in the file lists are lowered before the directory entries
        /// read theirs. Progress may be null; the text updates are skipped then.
        /// </summary>
        public void DoUninstall(WizardProgress progress)
        {
            foreach (string s in m_listUnregisterAndDelFiles)
            {
                removeProduct(s);
            }
            bool bIs64Machine = InstallProduct.Is64Machine();
            if (bIs64Machine)
            {
                IntPtr oldValue = IntPtr.Zero;
                // Redirection is off only around the 64-bit list, so paths in those entries reach
                // the native system folders instead of the 32-bit ones. The saved value restores
                // it right after.
                InstallProduct.Wow64DisableWow64FsRedirection(ref oldValue);

                foreach (string s in m_listUnregisterAndDelFiles64)
                {
                    removeProduct(s);
                }
                InstallProduct.Wow64RevertWow64FsRedirection(oldValue);
            }
            foreach (string s in m_listUnregisterAndDelDir)
            {
                removeRegistryAndDir(s);
            }
            // The log itself goes first in the file list so it is deleted with the other files;
            // this changes m_listFiles.
            m_listFiles.Insert(0, m_strLogFilePath);
            TaldaRio.DirectoryCopy.DeleteFileList.Delete(m_strRootDir, m_listFiles, (TaldaRio._7ZipClient.IProgress)progress);

            if (progress != null) progress.SetText("Cleaning Registry", true);
            foreach (RegistryValue v in m_listRegLocalMachineValues)
            {
                try
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(v.strKey, true);
                    // A missing key is skipped. A missing value makes DeleteValue throw, and the
                    // catch absorbs it.
                    if (rk != null)
                    {
                        rk.DeleteValue(v.strValue);
                        rk.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            if (progress != null) progress.SetText("Cleaning Ini Files", true);
            foreach (IniFileValue v in m_listIniFileValues)
            {
                try
                {
                    IniFile ini = new IniFile(v.strIniFileName, false);
                    if (ini != null)
                    {
                        ini.DeleteKey(v.strSection, v.strKey);
                    }
                }
                catch (Exception)
                {
                }
            }
            foreach (string s in m_listRegLocalMachineKeys)
            {
                try
                {
                    // Keys outside DataProducts are deleted with all subkeys. Under DataProducts,
                    // only a key containing PublicDataSets is removed, and only when it has
                    // neither subkeys nor values; other DataProducts keys are left in place.
                    if (!s.Contains("DataProducts"))
                        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(s);
                    else
                    {
                        if (s.Contains("PublicDataSets"))
                        {
                            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(s);
                            string[] astrSubKey = rk.GetSubKeyNames();
                            if (astrSubKey.Length == 0)
                            {
                                string[] astrValueName = rk.GetValueNames();
                                if (astrValueName.Length == 0)
                                {
                                    rk.Close();
                                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(s);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            foreach (string s in m_listRegCurrentUserKeys)
            {
                try
                {
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(s);
                }
                catch (Exception)
                {
                }
            }

            // The registration is removed from both the registry and the ProgramData INI folder,
            // whichever Constants.bIniFilesInstallMethod chose at Write.
            try
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\TELBELOR\\DataProducts\\Uninstall", true);
                rk.DeleteValue(m_strLogFilePath);               
                rk.Close();
            }
            catch (Exception)
            {
            }
            try
            {
                string strDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + "Uninstall");
                if (Directory.Exists(strDir))
                {
                    foreach (string strFilePath in Directory.GetFiles(strDir))
                    {
                        IniFile ini = new IniFile(strFilePath, false);
                        if (ini.Get("Uninstall", "LogFilePath") == m_strLogFilePath)
                        {
                            File.Delete(strFilePath);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resets attributes first so that a read-only file can be deleted. A missing file or any
        /// error is ignored.
        /// </summary>
        static void removeFileWithoutError(string strFile)
        {
            try
            {
                if (File.Exists(strFile))
                {
                    File.SetAttributes(strFile, FileAttributes.Normal);
                    File.Delete(strFile);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Deletes each logged file whose path begins with the given prefix.
        /// </summary>
        void removeFilesStartingWith(string strStart)
        {
            foreach (string s in m_listFiles)
            {
                if (s.StartsWith(strStart))
                    removeFileWithoutError(s);
            }
        }
        /// <summary>
        /// Deletes only files belonging to the four AddOnData categories. The lists, the log and
        /// the registry entries stay as they are, so a later DoUninstall still sees them.
        /// </summary>
        public void RemoveAddOnDataOnly(WizardProgress progress)
        {
            foreach (RegistryValue v in m_listRegLocalMachineValues)
            {
                if (v.strKey == "SOFTWARE\\TELBELOR\\Dalladex\\AddOnData\\Macros" ||
                    v.strKey == "SOFTWARE\\TELBELOR\\Dalladex\\AddOnData\\Samples" ||
					v.strKey == "SOFTWARE\\TELBELOR\\Dalladex\\AddOnData\\Apps" ||
					v.strKey == "SOFTWARE\\TELBELOR\\Dalladex\\AddOnData\\Wizards")
                {
                    // Here the logged value name is used as a path prefix: every logged file
                    // starting with it is deleted.
                    removeFilesStartingWith(v.strValue);
                }
            }
            foreach (string s in m_listFiles)
            {
                // Also deletes logged .ini files whose path contains one of the four AddOnData
                // folder names anywhere.
                if (s.Contains("AddOnData\\Macros") || s.Contains("AddOnData\\Samples") || s.Contains("AddOnData\\Apps") || s.Contains("AddOnData\\Wizards"))
                {
                    if (s.EndsWith(".ini"))
                    {
                        removeFileWithoutError(s);
                    }
                }
            }
        }
    }
}
