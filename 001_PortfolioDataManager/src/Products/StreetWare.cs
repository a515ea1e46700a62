/*
 * Installs a product that registers only its install directory and description under a machine
 * registry key for its dataset. The constructor reads the Install section, fixes the base name,
 * leaves the vintage empty and adds no vintage list entry.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using TaldaRio;

namespace PortfolioDataManager.Products
{
    class StreetWare : InstallProduct
    {
        private string m_strDataSet;
        private string m_strDescription;

        public StreetWare(IniFile iniFile, List<BaseVintage> listInstallVintage)
            : base(iniFile)
        {
            this.m_strDataSet = iniFile.Get("Install", "DataSet");
            this.m_strDescription = iniFile.Get("Install", "Description");
            this.m_strBasename = "STREETWARE";
            this.m_strVintage = "";

            m_strCheckPreviousForUninstall = iniFile.Get("Install", "CheckPreviousForUninstall", "false");
        }

        public override string ToString()
        {
            return m_strDescription;
        }

        protected override void DoRegister(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
            // The key name ends with the DataSet setting, and the whole key is added to the undo
            // log.
            string regPathName = @"SOFTWARE\TELBELOR\SpatialZip\" + m_strDataSet;
            RegistryKey key = Registry.LocalMachine.CreateSubKey(regPathName);
            log.m_listRegLocalMachineKeys.Add(regPathName);

            key.SetValue("InstallDir", strDestPath);
            key.SetValue("Description", m_strDescription);
            key.Close();
        }

        /// <summary>
        /// Writes nothing, so no ini file under the common application data folder is created for
        /// this product.
        /// </summary>
        protected override void DoProgramDataIniFileWrite(string strDestPath, string strLocalDestPath, UndoLog log, WizardProgress progress, bool restrictedUse)
        {
        }
    }
}
