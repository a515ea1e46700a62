/*
 * Carries out a whole wizard run on a worker thread. It uninstalls the selected products, removes
 * add-on data, installs new products, optionally prepares a network install folder, then registers
 * or removes the installer program. DoRun builds a Run that holds the inputs and starts DoWork on
 * a new thread. DoWork reports progress through the main window's progress page when a window is
 * given, and runs without one when it is null. At the end it hands the last error message, or
 * null, to RunComplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PortfolioDataManager
{
    class Run
    {
        List<IUninstall> listUninstalls;
        List<InstallProduct> listInstalls;
        List<IUninstall> m_ListAddOnOnly;
        string strDestPath;
        bool bNetwork;
        MainWindow mainWin;
        bool bPrepareNetworkInstall;

        /// <summary>
        /// Holds only the most recent error message, since each failure overwrites the one before;
        /// null means no step failed.
        /// </summary>
        private string strError;
        private Exception m_ResultException;

        private Run(List<IUninstall> listUninstalls, List<InstallProduct> listInstalls, 
            string strDestPath, bool bNetwork, MainWindow mainWin, bool bPrepareNetworkInstall, List<IUninstall> listAddOnOnly)
        {
            this.listUninstalls = listUninstalls;
            this.listInstalls = listInstalls;
            this.strDestPath = strDestPath;
            this.bNetwork = bNetwork;
            this.mainWin = mainWin;
            this.bPrepareNetworkInstall = bPrepareNetworkInstall;
            m_ListAddOnOnly = listAddOnOnly;
        }

        private void DoWork()
        {
            if (mainWin != null)
            {
                // The progress count is set per phase: first to the number of uninstalls, later
                // reset to the number of installs.
                mainWin.m_wizardProgress.SetNumProducts(listUninstalls.Count);
            }
            foreach (IUninstall uni in listUninstalls)
            {
                // A failed removal is reported at the end; the rest still run.
                try
                {
                    if (mainWin != null)
                    {
                        mainWin.m_wizardProgress.SetProduct(uni.ToString());
                        uni.DoUninstall(mainWin.m_wizardProgress);
                    }
                    else
                    {
                        uni.DoUninstall(null);
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.Message + " while uninstalling " + uni.ToString();
                }
            }

            foreach (IUninstall uni in m_ListAddOnOnly)
            {
                try
                {
                    if (mainWin != null)
                    {
                        mainWin.m_wizardProgress.SetProduct(uni.ToString());
                        uni.RemoveAddOnDataOnly(mainWin.m_wizardProgress);
                    }
                    else
                    {
                        uni.RemoveAddOnDataOnly(null);
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.Message + " while removing " + uni.ToString();
                }
            }

            if (m_ResultException == null)
            {
                if (mainWin != null)
                {
                    mainWin.m_wizardProgress.SetNumProducts(listInstalls.Count);
                }
                string strLastDir = null;
                foreach (InstallProduct prod in listInstalls)
                {
                    try
                    {
                        // The first product starts from the folder that holds its own ini file.
                        if (strLastDir == null)
                        {
                            strLastDir = Path.GetDirectoryName(prod.m_iniFile.m_strIniFile);
                        }
                        if (mainWin != null)
                        {
                            mainWin.m_wizardProgress.SetProduct(prod.ToString());
                        }
                        // Install takes strLastDir by reference. When it comes back changed, the
                        // new folder carries over to the next product. When it is unchanged it is
                        // cleared, so the next product starts from its own ini folder; e.g. an ini
                        // in D:\Sets gives "D:\Sets", and if Install leaves that as it is, the
                        // next product recomputes its own.
                        String beforeDir = strLastDir;
                        if (mainWin != null)
                        {
                            prod.Install(ref strLastDir, strDestPath, bNetwork, mainWin.m_wizardProgress, bPrepareNetworkInstall);
                        }
                        else
                        {
                            prod.Install(ref strLastDir, strDestPath, bNetwork, null, bPrepareNetworkInstall);
                        }
                        if (beforeDir == strLastDir)
                        {
                            strLastDir = null;
                        }
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        strError = ex.Message + " while installing " + prod.ToString() + ".  Check you have permission to write to that location";
                        break;
                    }
                    catch (Exception ex)
                    {
                        strError = ex.Message + " while installing " + prod.ToString();
                        break;
                    }
                }
            }
            // Copies the installer files to the destination, then lists each product's ini file
            // name, without its folder, under DataSets in the copied installer ini.
            if (bPrepareNetworkInstall)
            {
                try
                {
                    Constants.CopyInstallerFiles(strDestPath);
                    string strIniPath = Path.Combine(strDestPath, Constants.IniFileName);
                    // Attributes are reset first, so writing to the copied ini does not fail if
                    // the file arrived read-only.
                    File.SetAttributes(strIniPath, FileAttributes.Normal);
                    TaldaRio.IniFile iniFile = new TaldaRio.IniFile(strIniPath, false);
                    List<string> listDS = new List<string>();
                    foreach (InstallProduct prod in listInstalls)
                    {
                        listDS.Add(Path.GetFileName(prod.m_iniFile.m_strIniFile));
                    }
                    iniFile.WriteList("DataSets", "DataSet", listDS);
                }
                catch (Exception ex)
                {
                    strError = ex.Message + " while preparing network install.";
                }
            }

            // The installer program is registered whenever the install list was not empty, even if
            // an install failed.
            if (listInstalls.Count > 0)
            {
                RegisterUninstall.DoRegisterUninstall();
            }
            if (mainWin != null)
            {
                // When every listed product was removed without error and nothing was installed
                // (or uninstall mode is on), the program itself is removed too.
                int nLeft = mainWin.m_wizardUninstall.NumUninstalls - listUninstalls.Count;
                if (nLeft == 0 && strError == null)
                {
                    if (mainWin.bUninstall || listInstalls.Count == 0)
                    {
                        RegisterUninstall.DoProgramUninstall(mainWin.m_wizardProgress);
                    }
                }

                mainWin.RunComplete(strError);
            }
        }

        /// <summary>
        /// Returns as soon as the thread starts. The thread is not marked as background, so the
        /// process stays alive until DoWork finishes.
        /// </summary>
        public static void DoRun(List<IUninstall> listUninstalls, List<InstallProduct> listInstalls, 
            string strDestPath, bool bNetwork, MainWindow mainWin, bool bPrepareNetworkInstall, List<IUninstall> listAddOnOnly)
        {
            Run run = new Run(listUninstalls, listInstalls, strDestPath, bNetwork, mainWin, bPrepareNetworkInstall, listAddOnOnly);

            Thread th = new Thread(run.DoWork);
            th.Start();
        }
    }
}
