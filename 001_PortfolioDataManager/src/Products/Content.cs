using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using TaldaRio;

namespace PortfolioDataManager.Products
{
    /// <summary>
    /// Additional content (macros, samples, apps, wizards). [Install] names the set; [AddOnData]
    /// gives, for each kind it holds, its folder below the install folder. Each folder is
    /// registered under Dalladex\AddOnData\&lt;kind&gt;, so a newer vintage can remove just the
    /// add-on files of an older one.
    /// </summary>
    class Content : InstallProduct
    {
        private static string[] AddOnKinds = { "Macros", "Samples", "Apps", "Wizards" };

        private string m_strDataSet;
        private string m_strDescription;
        private Dictionary<string, string> m_dictFolders = new Dictionary<string, string>();

        public Content(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            this.m_strDataSet = iniFile.Get("Install", "DataSet");
            this.m_strDescription = iniFile.Get("Install", "Description");
            // An installed set is known by its description alone, so that is the default base
            // name; "0000.0" is the vintage the uninstall page gives installed content.
            this.m_strBasename = iniFile.Get("Install", "DbSetBaseName", this.m_strDescription);
            this.m_strVintage = iniFile.Get("Install", "DbSetVintage", "0000.0");
            foreach (string strKind in AddOnKinds)
            {
                string strFolder = iniFile.Get("AddOnData", strKind, "");
                if (strFolder.Length > 0)
                    m_dictFolders.Add(strKind, strFolder);
            }
            listInstallVintage.Add(new BaseVintage("CONTENT", this.m_strDescription, this.m_strBasename, this.m_strVintage));

            m_strCheckPreviousForUninstall = iniFile.Get("Install", "CheckPreviousForUninstall", "false");
        }

        public override string ToString()
        {
            return m_strDescription;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // Values, not keys, are logged: the kind keys are shared, and a value name is the
            // folder whose files RemoveAddOnDataOnly deletes.
            foreach (KeyValuePair<string, string> kvp in m_dictFolders)
            {
                string strKey = @"SOFTWARE\TELBELOR\Dalladex\AddOnData\" + kvp.Key;
                string strFolder = Path.Combine(strDestPath, kvp.Value);
                RegistryKey key = Registry.LocalMachine.CreateSubKey(strKey);
                key.SetValue(strFolder, m_strDescription);
                log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(strKey, strFolder));
            }
        }

        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            foreach (KeyValuePair<string, string> kvp in m_dictFolders)
            {
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"AddOnData\" + kvp.Key);
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                string iniFilePath = Path.Combine(folderPath, m_strDataSet + ".ini");
                log.m_listFiles.Add(iniFilePath);

                IniFile iniFile = new IniFile(iniFilePath, true);
                if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
                {
                    iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
                }

                iniFile.Write("Settings", "Path", Path.Combine(strDestPath, kvp.Value));
                iniFile.Write("Settings", "DbSetDesc", m_strDescription);
                iniFile.Write("Settings", "DbSetBaseName", m_strBasename);
                iniFile.Write("Settings", "DbSetVintage", m_strVintage);
                iniFile.Write("Settings", "PublicDataset", (!restrictedUse).ToString());
            }
        }
    }
}
