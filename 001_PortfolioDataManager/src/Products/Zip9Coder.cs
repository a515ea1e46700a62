/*
 * Installs a product recorded under a fixed, versioned machine registry key that holds its install
 * directory, with a matching ini file under the common application data folder. The constructor
 * reads the description and vintage from the Install section and adds a vintage entry with the
 * base name ZIP9CODER.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using TaldaRio;

namespace PortfolioDataManager.Products
{
    class Zip9Coder : InstallProduct
    {
        private string m_strDescription;
        private string m_Vintage;

        public Zip9Coder(IniFile iniFile, List<BaseVintage> listInstallVintage)
          : base(iniFile)
        {


            this.m_strDescription = iniFile.Get("Install", "Description");
            // A missing vintage falls back to "0000.0", which then feeds both the vintage list
            // entry and the inherited vintage.
            this.m_Vintage = iniFile.Get("Install", "DbSetVintage", "0000.0");
            listInstallVintage.Add(new BaseVintage("Zip9Coder", this.m_strDescription, "ZIP9CODER", this.m_Vintage));
            this.m_strBasename = "ZIP9CODER";
            this.m_strVintage = this.m_Vintage;

            m_strCheckPreviousForUninstall = iniFile.Get("Install", "CheckPreviousForUninstall", "false");
        }

        public override string ToString()
        {
            return this.m_strDescription;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // Only the InstallDir value is logged for undo, not the key that holds it.
            log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(@"SOFTWARE\TELBELOR\ZIP9Coder\3.0", "InstallDir"));
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\ZIP9Coder\3.0");
            key.SetValue("InstallDir", strDestPath);
            key.Close();
        }

        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProgramDataFolder + @"DataSets\Zip9Coder");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            string iniFilePath = Path.Combine(folderPath, "Zip9Coder.ini");
            // The whole ini file goes into the undo file list.
            log.m_listFiles.Add(iniFilePath);

            IniFile iniFile = new IniFile(iniFilePath, true);

            if (!string.IsNullOrEmpty(m_strMinimumDalladexVersion))
            {
                iniFile.Write("Settings", "MinimumDalladexVersion", m_strMinimumDalladexVersion);
            }

            // The version written here matches the "3.0" subkey used in DoRegister.
            iniFile.Write("Settings", "Version", "3.0");
            iniFile.Write("Settings", "InstallDir", strDestPath);
            iniFile.Write("Settings", "DbSetDesc", this.m_strDescription);
            iniFile.Write("Settings", "DbSetBaseName", "ZIP9CODER");
        }
    }
}
