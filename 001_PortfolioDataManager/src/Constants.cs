/*
 * Holds the installer's shared settings as static fields. Static initializers set the display
 * strings and paths, and ReadIni may then overwrite the display strings from the first
 * DataInstall.ini it finds and record that file's path. CopyInstallerFiles reads that recorded
 * path, so the ini is copied only after ReadIni has found one. The registry helpers feed the
 * installed-version lookup, which finds the lowest installed GUI version across machine and user
 * keys and caches it; bIniFilesInstallMethod compares the cached value with 9.0.
 * StandardProductName turns internal product codes into display group names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using Microsoft.Win32;

using TaldaRio;

namespace PortfolioDataManager
{
    class Constants
    {
        /// <summary>
        /// Asks whether the current Windows identity is in the built-in Administrators role. Any
        /// exception leaves the result false, so a failed check counts as a non-admin user. Several
        /// path fields below call this during static initialization, and each call repeats the
        /// check.
        /// </summary>
        static public bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin = false;
            try
            {
                //get the currently logged in user
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception)
            {
            }
            return isAdmin;
        }

        /// <summary>
        /// True when the lowest installed version is above 9.0; exactly 9.0 gives false. With
        /// nothing installed the cached value is 9999.99, so this is true.
        /// </summary>
        static public bool bIniFilesInstallMethod
        {
            get
            {
                return MinimumVersionOfDalladexInstalled() > 9.0;
            }
        }

        // hard values first, ini will override them if needed.
        public static string AppName = "Dalladex Data Manager";
        public static string CompanyName = "Dalladex, Inc.";
        public static string CompanyURL = "http://www.dalladex.com/";
        public static string Copyright = "© Dalladex, Inc. – All Rights Reserved.";
        public static string ProductName = "Dalladex Data Manager";    // not the actual downloadable product name but a general name for many data products
        public static string WelcomeMessage = "Welcome to the Dalladex Data Manager";
        public static string WelcomeUninstallMessage = "Welcome to the Dalladex Data Manager Uninstall";
        public static string FinishMessage = "The Dalladex Data Manager Install is complete";
        public static string FinishUninstallMessage = "The Dalladex Data Manager Uninstall is complete";
        /// <summary>
        /// Stays empty unless the ini supplies a HelpLink value.
        /// </summary>
        public static string HelpLink = "";
        public static string ProgramDataFolder = "Dalladex\\DataProducts\\";   //   Program Data\\Dalladex\\DataProducts\\Vintage2012Q4\\DataSets
        /// <summary>
        /// Admins use the shared DataProducts.ini under common application data and other users a
        /// per-user copy under roaming application data. C# runs static initializers in textual
        /// order, so this field must stay below ProgramDataFolder, which it reads; otherwise
        /// Path.Combine would get null and the type initializer would throw.
        /// </summary>
        public static string DataProductsIniFolder = Path.Combine(Environment.GetFolderPath(IsUserAdministrator() ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData), ProgramDataFolder);
        /// <summary>
        /// ReadIni uses the Settings DataInstallerPath value in this file as one of its fallback
        /// locations.
        /// </summary>
        public static string DataProductsIniPath = Path.Combine(DataProductsIniFolder, "DataProducts.ini");

        /// <summary>
        /// Cache for the installed-version lookup. -1 means it has not been computed yet. After the
        /// first call it always holds a positive value (a found version or 9999.99), so the
        /// registry is read only once.
        /// </summary>
        static private double dMinimumInstalledVersion = -1;

        /// <summary>
        /// Admins install under Program Files, others under the common application data folder
        /// (admins too where there is no Program Files folder, as under Mono, where the empty
        /// path would make the folder relative to the working directory).
        /// DefaultUninstallProgramDir follows the same split.
        /// </summary>
        public static string DefaultInstallDir = Path.Combine(Environment.GetFolderPath(IsUserAdministrator() && Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Length > 0 ? Environment.SpecialFolder.ProgramFiles : Environment.SpecialFolder.CommonApplicationData), ProgramDataFolder);
        /// <summary>
        /// Admins keep the installer under the install folder, and others under roaming application
        /// data. This field must stay declared after DefaultInstallDir, which it reads.
        /// </summary>
        public static string DefaultUninstallProgramDir = (IsUserAdministrator() ? DefaultInstallDir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProgramDataFolder)) + "\\Installer";
        /// <summary>
        /// Unlike the folders above, this ignores admin rights and always points under common
        /// application data.
        /// </summary>
        public static string ProgramDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalladex\\TELBELORDataManager");

        /// <summary>
        /// ReadIni looks for this name in each candidate folder, and CopyInstallerFiles gives its
        /// copy of the ini this name.
        /// </summary>
        public static string IniFileName = "DataInstall.ini";

        /// <summary>
        /// CopyInstallerFiles copies every name here from the executable's folder. If one file is
        /// missing, File.Copy throws and the remaining files are not copied.
        /// </summary>
        public static string[] InstallerFiles = { "TelvoDor.exe", "TELBELORDataManager_Elevate.exe",
                                                 "DataInstall.exe", "DataInstallCmd.exe", 
                                                 "7z.dll", "TaldaRio.dll", @"TELBELOR_7ZipClient.dll",
                                                 // what this build loads beside them: the resource reader and its
                                                 // dependencies, the configs and the kernel32 stand-in they map
                                                 "System.Resources.Extensions.dll", "System.Memory.dll", "System.Runtime.CompilerServices.Unsafe.dll",
                                                 "DataInstall.exe.config", "DataInstallCmd.exe.config", "TaldaRio.dll.config", "libWow64FsRedirection.so" };
        public static string RootProgram = "DataInstall.exe";
        // Install tree selections: entries joined by entrydelimiter, each "product" or
        // "product" + nodedelimiter + "set".
        public static string entrydelimiter = "^";
        public static string nodedelimiter = "|";
        /// <summary>
        /// Full path of the ini that ReadIni loaded. It stays null when no ini was found or ReadIni
        /// returned early, and CopyInstallerFiles copies the ini only when it is set.
        /// </summary>
        static public string DataInstallIniPath = null;

        /// <summary>
        /// Filled by ReadIni from the loaded ini; stays empty when no ini is found.
        /// </summary>
        static public Dictionary<string, bool> DataSets = new Dictionary<string,bool>();

        /// <summary>
        /// Looks for the ini in this order: current directory, executable folder, the first
        /// argument when it is a folder path not starting with '/', the DataInstallerPath setting
        /// in DataProducts.ini, then the DataInstallerPath registry value. The first existing file
        /// wins. Every exception, whether raised while searching or while reading values, is
        /// swallowed, so the static defaults stand.
        /// </summary>
        static public void ReadIni(string[] args)
        {
            // sent over folder on 2nd param #2
            // skip the ini if all is all we are doing...

            try
            {
                bool bUninstall = false;
                // An /Uninstall argument in any position and any case skips the ini, so uninstall
                // runs with the built-in strings.
                for (int i = 0; !bUninstall && i < args.Length; i++)
                {
                    string arg = args[i];
                    if (arg.Equals("/Uninstall", StringComparison.OrdinalIgnoreCase))
                        bUninstall = true;
                }

                if (bUninstall)
                    return;

                string assemblyFolder = Path.GetDirectoryName(Application.ExecutablePath);
                string strFile = Path.Combine(Directory.GetCurrentDirectory(), IniFileName);
                if (!File.Exists(strFile))
                {
                    strFile = Path.Combine(assemblyFolder, IniFileName);
                    if (!File.Exists(strFile))
                    {
                        // An argument starting with '/' is a switch, not a folder, so it is not
                        // tried as a location. An invalid path makes Path.Combine throw, and the
                        // empty catch skips this candidate.
                        if (args.Length > 0 && args[0].Length > 0 && args[0][0] != '/')
                        {
                            try
                            {
                                string strFile2 = Path.Combine(args[0], IniFileName);
                                if (File.Exists(strFile2))
                                    strFile = strFile2;
                            }
                            catch { }
                        }

                        if (!File.Exists(strFile))
                        {
                            try
                            {
                                IniFile iniFile2 = new IniFile(DataProductsIniPath);
                                // With no setting the value is empty, so the combined path is just
                                // the bare file name, relative to the current directory that was
                                // already tried.
                                string strINI = iniFile2.Get("Settings", "DataInstallerPath", "");
                                strFile = Path.Combine(strINI, IniFileName);
                            }
                            catch { }

                            if (!File.Exists(strFile))
                            {
                                try
                                {
                                    // Opened for reading, so no admin rights are needed; a
                                    // missing key throws and the catch leaves the defaults untouched.
                                    string strValue;
                                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\DataProducts"))
                                        strValue = key.GetValue("DataInstallerPath", "").ToString();

                                    strFile = Path.Combine(strValue, IniFileName);
                                    if (!File.Exists(strFile))
                                    {
                                        return;
                                    }
                                }
                                catch
                                {
                                    return;
                                }
                            }
                        }
                    }
                }

                IniFile iniFile = new IniFile(strFile);
                // Records the ini object's own path rather than strFile; CopyInstallerFiles later
                // copies from this path.
                DataInstallIniPath = iniFile.m_strIniFile;
                AppName = iniFile.Get("DataInstall", "AppName", AppName);
                CompanyName = iniFile.Get("DataInstall", "CompanyName", CompanyName);
                CompanyURL = iniFile.Get("DataInstall", "CompanyURL", CompanyURL);
                ProductName = iniFile.Get("DataInstall", "ProductName", ProductName);
                // The ini stores newlines as the two characters backslash and n, and these become
                // CRLF so messages show on several lines. For example, "Line1\nLine2" becomes two
                // lines.
                WelcomeUninstallMessage = iniFile.Get("DataInstall", "WelcomeUninstallMessage", WelcomeUninstallMessage).Replace(@"\n", "\r\n");
                WelcomeMessage = iniFile.Get("DataInstall", "WelcomeMessage", WelcomeMessage).Replace(@"\n", "\r\n");
                FinishMessage = iniFile.Get("DataInstall", "FinishMessage", FinishMessage).Replace(@"\n", "\r\n");
                FinishUninstallMessage = iniFile.Get("DataInstall", "FinishUninstallMessage", FinishUninstallMessage).Replace(@"\n", "\r\n");
                HelpLink = iniFile.Get("DataInstall", "HelpLink", HelpLink);

                iniFile.ReadDataSets(Constants.DataSets);
            }
            catch { }
        }

        public static void CopyInstallerFiles(string strDestDir)
        {
            CopyInstallerFiles(strDestDir, null);
        }

        /// <summary>
        /// Copies the installer files into strDestDir, overwriting existing copies. When ReadIni
        /// found an ini, that file is copied too, renamed to DataInstall.ini. When listFiles is
        /// given, each destination path is added before its copy, so after a throw the failing path
        /// is already listed.
        /// </summary>
        public static void CopyInstallerFiles(string strDestDir, List<string> listFiles)
        {
            Directory.CreateDirectory(strDestDir);
            string assemblyFolder = Path.GetDirectoryName(Application.ExecutablePath);
            foreach (string file in Constants.InstallerFiles)
            {
                string dest = Path.Combine(strDestDir, file);
                if (listFiles != null)
                    listFiles.Add(dest);

                // File.Copy refuses to overwrite a read-only destination, so the attributes are
                // reset to Normal first.
                if (File.Exists(dest))
                    File.SetAttributes(dest, FileAttributes.Normal);

                File.Copy(Path.Combine(assemblyFolder, file), dest, true);
            }

            if (!string.IsNullOrEmpty(DataInstallIniPath))
            {
                string dest = Path.Combine(strDestDir, IniFileName);
                if (listFiles != null)
                    listFiles.Add(dest);

                if (File.Exists(dest))
                    File.SetAttributes(dest, FileAttributes.Normal);

                File.Copy(DataInstallIniPath, dest, true);
            }
        }

        /// <summary>
        /// Matches case-insensitively through ToUpperInvariant and returns the input unchanged for
        /// unknown codes. For example, "content" gives "Additional Content" and "xyz" gives "xyz";
        /// the two geocoder codes share one group name. A null argument throws.
        /// </summary>
        public static string StandardProductName(string strProduct )
        {
            string strProd = "";
            switch (strProduct.ToUpperInvariant())
            {
                case @"GUZZLER":
                    strProd = "Drivetime Datasets";
                    break;
                case @"PORTFOLIO":
                    strProd = "Demographic & Behavioral Datasets";
                    break;
                case @"EXPLORER":
                case "CENTROIDCODER":
                    strProd = "Geocoders";
                    break;
                case @"DALLADEXMAP":
                    strProd = "Dalladex Maps";
                    break;
                case "ZIP9CODER":
                    strProd = "ZIP 9 Geocoders";
                    break;
                case @"CASS":
                    strProd = "CASS Datasets";
                    break;
                case @"STREETWARE":
                    strProd = "StreetWare Datasets";
                    break;
                case @"CALGARY":
                    strProd = "Calgary Datasets";
                    break;
                case @"CONTENT":
                    strProd = "Additional Content";
                    break;
                default:
                    strProd = strProduct;
                    break;
            }

            return strProd;
        }

        /// <summary>
        /// Reads an install folder from the registry and returns the major.minor part of the
        /// assembly version of the GUI executable in that folder. Returns 0.0 when the value, the
        /// folder or the file is missing.
        /// </summary>
        static private double getProductVersion(bool bIsLocal, string strLocation, string strKey)
        {
            double dblVersion = 0.0;
            string strPath = getRegKey(bIsLocal, strLocation, strKey);
            if (strPath.Length > 0)
            {
                string strFile = strPath + "\\" + "DalladexGUI.exe";
                if (System.IO.File.Exists(strFile))
                {
                    string ver = System.Reflection.AssemblyName.GetAssemblyName(strFile).Version.ToString();
                    int iDot = 0;
                    for (int i = 0; i < ver.Length; i++)
                    {
                        if (ver[i] == '.')
                            if (++iDot == 2)
                            {
                                dblVersion = Convert.ToDouble(ver.Substring(0, i), CultureInfo.InvariantCulture);
                                break;
                            }
                    }
                }
            }

            return dblVersion;
        }

        /// <summary>
        /// bIsLocal selects HKEY_LOCAL_MACHINE, otherwise HKEY_CURRENT_USER. A missing subkey opens
        /// as null, which getRegKeyValue turns into an empty string.
        /// </summary>
        static private string getRegKey(bool bIsLocal, string strLocation, string strKey)
        {
            string strPath = "";
            if (bIsLocal)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strLocation))
                {
                    strPath = getRegKeyValue(strKey, key);
                }
            }
            else
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(strLocation))
                {
                    strPath = getRegKeyValue(strKey, key);
                }
            }

            return strPath;
        }

        /// <summary>
        /// Returns "" when the key is null or the value is absent, and otherwise the value's string
        /// form.
        /// </summary>
        static private string getRegKeyValue(string strKey, RegistryKey key)
        {
            string strPath = "";

            if (key != null)
            {
                object o = key.GetValue(strKey);
                if (o != null)
                {
                    strPath = o.ToString();
                }
            }

            return strPath;
        }
        
        /// <summary>
        /// Returns the lowest version among all GUI installs found. It checks the 64-bit and plain
        /// install-folder values in both machine and user keys, then the per-version machine keys.
        /// For example, installs reading 9.1 and 8.5 give 8.5.
        /// </summary>
        static public double MinimumVersionOfDalladexInstalled()
        {
            if (dMinimumInstalledVersion > 0)
                return dMinimumInstalledVersion;

            double dblMinVer = 0.0;

            double dblVer = Constants.getProductVersion(true, "Software\\TELBELOR\\Dalladex", "InstallDir64");
            if (dblVer > 0.0)
                dblMinVer = dblVer;

            dblVer = Constants.getProductVersion(true, "Software\\TELBELOR\\Dalladex", "InstallDir");
            if (dblVer > 0.0)
            {
                // 0.0 means nothing has been found yet. The first positive version is taken as is,
                // and a later one replaces it only when lower.
                if (dblMinVer == 0.0 || dblVer < dblMinVer)
                    dblMinVer = dblVer;
            }

            dblVer = Constants.getProductVersion(false, "Software\\TELBELOR\\Dalladex", "InstallDir64");
            if (dblVer > 0.0)
            {
                if (dblMinVer == 0.0 || dblVer < dblMinVer)
                    dblMinVer = dblVer;
            }

            dblVer = Constants.getProductVersion(false, "Software\\TELBELOR\\Dalladex", "InstallDir");
            if (dblVer > 0.0)
            {
                if (dblMinVer == 0.0 || dblVer < dblMinVer)
                    dblMinVer = dblVer;
            }

            string[] saProductVersions = { "8.6", "8.5", "8.1", "8.0", "7.1" };
            foreach (string strVersion in saProductVersions)
            {
                dblVer = Constants.getProductVersion(true, "Software\\TELBELOR\\Dalladex\\" + strVersion, "InstallDir64");
                if (dblVer > 0.0)
                {
                    if (dblMinVer == 0.0 || dblVer < dblMinVer)
                        dblMinVer = dblVer;
                }

                dblVer = Constants.getProductVersion(true, "Software\\TELBELOR\\Dalladex\\" + strVersion, "InstallDir");
                if (dblVer > 0.0)
                {
                    if (dblMinVer == 0.0 || dblVer < dblMinVer)
                        dblMinVer = dblVer;
                }
            }

            // Older installs are recognised only by their folder value, so their version comes
            // from the key name. The list runs from newest to oldest and each hit overwrites the
            // last, so the oldest one found wins: if 8.6 and 7.1 are both present, the result is
            // 7.1.
            if (dblMinVer == 0.0)
            {// then check for old Portfolio versions
                foreach (string strVersion in saProductVersions)
                {
                    string strPath = Constants.getRegKey(true, "Software\\TELBELOR\\Portfolio\\" + strVersion, "PortfolioDir");
                    if (strPath.Length > 0)
                        dblMinVer = Convert.ToDouble(strVersion, CultureInfo.InvariantCulture);
                }
            }

            if (dblMinVer == 0.0)
                dMinimumInstalledVersion = 9999.99;     // >= 9.0 install method, data must be installed in local user, or elevate program in ProgramData
            else
                dMinimumInstalledVersion = dblMinVer;

            return dMinimumInstalledVersion;
        }
    }
}
