using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace TaldaRio
{
    /// <summary>
    /// Reads the data sets that the data installer's products installed: one ini file a data set
    /// (its key) in the common application data folder's Dalladex\DataProducts\DataSets\&lt;product&gt;,
    /// values in [Settings]; where there are none, the registry keys
    /// HKLM\SOFTWARE\TELBELOR\Dalladex\&lt;product&gt;\&lt;key&gt; with the same values.
    /// </summary>
    public static class TelbelorLib_Dll_API
    {
        private static string DataSetsFolder(string strProduct)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                Path.Combine("Dalladex", Path.Combine("DataProducts", Path.Combine("DataSets", strProduct))));
        }

        private static string[] DataSetIniFiles(string strProduct)
        {
            string strFolder = DataSetsFolder(strProduct);
            return Directory.Exists(strFolder) ? Directory.GetFiles(strFolder, "*.ini") : new string[0];
        }

        /// <summary>
        /// Each installed data set of the product: key -> its description (DbSetDesc).
        /// </summary>
        public static Dictionary<string, string> getDatasetsKeyDescriptions(string strProduct)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string[] iniFiles = DataSetIniFiles(strProduct);
            if (iniFiles.Length > 0)
            {
                foreach (string strIni in iniFiles)
                    result[Path.GetFileNameWithoutExtension(strIni)] = new IniFile(strIni).Get("Settings", "DbSetDesc", "");
                return result;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\Dalladex\" + strProduct))
            {
                if (key != null)
                {
                    foreach (string strName in key.GetSubKeyNames())
                    {
                        using (RegistryKey keyDataSet = key.OpenSubKey(strName))
                            result[strName] = keyDataSet.GetValue("DbSetDesc", "").ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A setting of an installed data set. A data set that is not installed throws; a missing
        /// setting gives "", or throws when bRequired.
        /// </summary>
        public static string getDatasetSetting(string strProduct, string strKey, string strSetting, bool bRequired)
        {
            string strIni = Path.Combine(DataSetsFolder(strProduct), strKey + ".ini");
            if (File.Exists(strIni))
                return new IniFile(strIni).Get("Settings", strSetting, bRequired);
            object value = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\Dalladex\" + strProduct + @"\" + strKey))
            {
                if (key == null)
                    throw new Exception("There is no " + strProduct + " data set " + strKey + ".");
                value = key.GetValue(strSetting);
            }
            if (value != null)
                return value.ToString();
            if (bRequired)
                throw new Exception("The " + strProduct + " data set " + strKey + " has no " + strSetting + ".");
            return "";
        }
    }
}
