/*
 * Installs, registers and removes the installer program itself, as distinct from the data
 * products. DoRegisterUninstall finds an earlier installer location in the shared ini file or the
 * registry, keeps a newer copy in place and uninstalls an older one that lives elsewhere. It then
 * copies the running installer to the default folder and writes an Add/Remove Programs entry. Each
 * change it makes goes into a Program undo log, which DoProgramUninstall later reads back and
 * replays. Errors in DoRegisterUninstall are shown in a message box instead of being thrown.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace PortfolioDataManager
{
    class RegisterUninstall
    {
        private static bool IsFileVersionLess(System.Diagnostics.FileVersionInfo a, System.Diagnostics.FileVersionInfo b)
        {
            if (a.FileMajorPart != b.FileMajorPart)
                return a.FileMajorPart < b.FileMajorPart;
            if (a.FileMinorPart != b.FileMinorPart)
                return a.FileMinorPart < b.FileMinorPart;
            if (a.FileBuildPart != b.FileBuildPart)
                return a.FileBuildPart < b.FileBuildPart;

            return a.FilePrivatePart < b.FilePrivatePart;
        }

        public static void DoRegisterUninstall()
        {
            try
            {
                // first check to see if there is already an uninstall program in place
                //
                string destPath = "";
                // The ini file is tried first, and the registry value is read only when the ini
                // gives nothing. Any failure in either leaves destPath as it was, possibly empty.
                try
                {
                    TaldaRio.IniFile iniFile = new TaldaRio.IniFile(Constants.DataProductsIniPath, false);
                    destPath = iniFile.Get("Settings", "DataInstallerPath");
                    if (string.IsNullOrEmpty(destPath))
                    {
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\DataProducts");
                        if (key != null)
                        {
                            destPath = key.GetValue("DataInstallerPath", "").ToString();
                            key.Close();
                        }
                    }
                }
                catch
                {
                }
                if (!string.IsNullOrEmpty(destPath))
                {
                    // file exists, check version if newer than current version then return

                    try
                    {
                        FileVersionInfo infoTelbelor = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
                        FileVersionInfo infoDst = FileVersionInfo.GetVersionInfo(Path.Combine(destPath, Path.GetFileName(Application.ExecutablePath)));

                        // Equal versions do not return. A failure reading either version, such as
                        // no executable at destPath, is swallowed. Both cases go on to reinstall.
                        bool bNewer = RegisterUninstall.IsFileVersionLess(infoTelbelor, infoDst);
                        if (bNewer)
                            return;
                    }
                    catch
                    {
                    }

                    // An older installer in another folder is removed through its own undo log
                    // first; one already in the default folder is not uninstalled.
                    if (destPath != Constants.DefaultUninstallProgramDir)
                        DoProgramUninstall(null);

                }

                // now install program
                UndoLog log = new UndoLog(Constants.AppName + " Program Uninstall", null, Constants.DefaultUninstallProgramDir, "Program");
                Constants.CopyInstallerFiles(Constants.DefaultUninstallProgramDir, log.m_listFiles);

                // program uninstall
                // write ini file by default in addition
                if (Constants.bIniFilesInstallMethod)
                {
                    TaldaRio.IniFile iniFile = new TaldaRio.IniFile(Constants.DataProductsIniPath, true);
                    iniFile.Write("Settings", "DataInstallerPath", Constants.DefaultUninstallProgramDir);
                    log.m_listFiles.Add(Constants.DataProductsIniPath);
                }
                else
                {
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\DataProducts");
                    key.SetValue("DataInstallerPath", Constants.DefaultUninstallProgramDir);
                    key.Close();
                    log.m_listRegLocalMachineKeys.Add("SOFTWARE\\TELBELOR\\DataProducts");
                }


                RegistryKey keyUninstall;
                // Creating the uninstall entry under the machine hive can fail without elevation;
                // the exception then sends it to the current user's hive, and the undo log records
                // whichever key was made.
                try
                {
                    keyUninstall = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AlroVia");
                    log.m_listRegLocalMachineKeys.Add(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AlroVia");
                }
                catch
                {
                    keyUninstall = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AlroVia");
                    log.m_listRegCurrentUserKeys.Add(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\AlroVia");
                }

                string exeFullPath = Path.Combine(Constants.DefaultUninstallProgramDir, Constants.RootProgram);
                keyUninstall.SetValue("DisplayIcon", exeFullPath);
                keyUninstall.SetValue("DisplayName", Constants.AppName);
                // The uninstall command runs the installed root program with the /Uninstall
                // switch, quoted so that paths with spaces work.
                keyUninstall.SetValue("UninstallString", "\"" + exeFullPath + "\" /Uninstall");
                keyUninstall.SetValue("Publisher", Constants.CompanyName);
                keyUninstall.SetValue("Contact", Constants.CompanyName);
                keyUninstall.SetValue("HelpLink", Constants.CompanyURL);
                keyUninstall.SetValue("URLUpdateInfo", Constants.CompanyURL);
                keyUninstall.SetValue("Comments", Constants.Copyright);
                keyUninstall.SetValue("InstallLocation", Constants.DefaultUninstallProgramDir);
                keyUninstall.Close();

                RegistryKey keycompat = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Persisted");
                keycompat.SetValue(exeFullPath, 32);
                keycompat.Close();

                // The log is written only after every step has succeeded; an exception before this
                // point leaves it unwritten and shows a message box.
                log.Write();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Replays the saved Program undo log to remove the installer. The location in the ini file
        /// is tried first, and the method returns after that replay. If the ini holds no path or
        /// anything throws, the registry location is tried. Failures on both paths are swallowed,
        /// so the caller gets no sign of them.
        /// </summary>
        public static void DoProgramUninstall(WizardProgress progress)
        {
            try
            {
                TaldaRio.IniFile iniFile = new TaldaRio.IniFile(Constants.DataProductsIniPath, false);
                string destPath = iniFile.Get("Settings", "DataInstallerPath");
                if (!string.IsNullOrEmpty(destPath))
                {
                    // The program undo log sits beside the installer, named
                    // TelbelorDataInstall_Program.log.
                    string strLogPath = destPath + @"\TelbelorDataInstall_Program.log";
                    UndoLog prevLog = UndoLog.Read(strLogPath);
                    prevLog.DoUninstall(progress);

                    return;
                }
            }
            catch
            {
            }
            
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\DataProducts", false);
                if (key != null)
                {
                    // A missing DataInstallerPath value makes GetValue return null and ToString
                    // throw, and the catch below absorbs that.
                    string destPath = key.GetValue("DataInstallerPath").ToString();
                    destPath += @"\TelbelorDataInstall_Program.log";
                    key.Close();
                    UndoLog prevLog = UndoLog.Read(destPath);
                    prevLog.DoUninstall(progress);
                }
            }
            catch
            {
            }
        }        
    }
}
