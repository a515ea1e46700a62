/*
 * Runs install, uninstall, replace or full removal from command-line arguments without the wizard.
 * ProcessSilent sets the working directory to the first argument and loads the ini settings. It
 * then parses the switches into one command plus options held in fields and hands the command to
 * processCommands. ValidateDataSet splits the "<product>:<dataset>" parameter into fields that the
 * per-command methods read, so it must run before them. Every failure passes through WriteToLog,
 * which appends to the /Log file when one is set and clears the success flag that sets the process
 * exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using TaldaRio;

namespace PortfolioDataManager
{
    public class RunCmdLine
    {
        enum CmdType {CmdNone, CmdInstall, CmdUninstall, CmdReplace, CmdRemove } ;
        /// <summary>
        /// Read when the object is created; /Path replaces it.
        /// </summary>
        string m_strInstallDir = Constants.DefaultInstallDir;

        // optional parameters for network installs
        bool m_bRegisterNetwork = false;
        bool m_bPrepareNetwork = false;
        /// <summary>
        /// Cleared by any WriteToLog call flagged as an error; sets the exit code to 0 or 1.
        /// </summary>
        bool m_bSuccess = true;
        /// <summary>
        /// While empty, messages are not written anywhere.
        /// </summary>
        string m_strErrorLog = "";

        /// <summary>
        /// Set by ValidateDataSet. The product stays empty for the bare "all" form.
        /// </summary>
        string m_strDataSetName = "";
        string m_strProductName = "";

        private string cmdTypeToString(CmdType t)
        {
            switch (t)
            {
                case CmdType.CmdNone:
                    return "None";
                case CmdType.CmdInstall:
                    return "Install";
                case CmdType.CmdRemove:
                    return "Remove";
                case CmdType.CmdReplace:
                    return "Replace";
                case CmdType.CmdUninstall:
                    return "Uninstall";
            }

            return "";
        }

        /// <summary>
        /// Opens the log in append mode for each message, so lines build up within a run and across
        /// runs. The error flag is applied even when no log is set.
        /// </summary>
        internal void WriteToLog(string strError, bool bErrored)
        {
            if (m_strErrorLog != "")
            {
                using (StreamWriter sw = new StreamWriter(m_strErrorLog, true))
                {
                    sw.WriteLine(strError);
                }
            }

            if (bErrored)
                m_bSuccess = false;
        }

        public void ProcessSilent(string[] args)
        {
            bool bError = false;
            CmdType cmdToDo = CmdType.CmdNone;
            string strCmdTypeParams = "";

            // args[0] must be an existing folder. It becomes the working directory, where ReadIni
            // looks first, and ReadIni may also use it directly. With no arguments, or with a bad
            // path, this line throws.
            Directory.SetCurrentDirectory(args[0]);
            Constants.ReadIni(args);

            // get the command line and validate it first
            for (int i = 0; !bError && i < args.Length; i++)
            {
                CmdType ct = CmdType.CmdNone;
                bool bCommand = false;  // true command for the InstallDataX.exe not the wrapper.exe

                // how to call
                // Wrapper.exe remove=true      OR     Wrapper.exe remove=true force=true
                // Wrapper.exe /Uninstall all   OR     Wrapper.exe /Uninstall all Force
                // Wrapper.exe /Uninstall <dataset name> OR Wrapper.exe /Uninstall <dataset name> Force
                // Wrapper.exe /Uninstall <product>:<dataset name> OR Wrapper.exe /Uninstall <product>:<dataset name> Force

                // Wrapper.exe /Install <product>:<dataset name>  OR Wrapper.exe /Install <product>:<dataset name> InstallDirectory <directory>
                //              OR Wrapper.exe /Install <dataset name> RegisterNetwork PrepareNetwork
                // Wrapper.exe /Install <product>:all    OR     Wrapper.exe /Install <product>:all InstallDirectory <directory>
                //              OR Wrapper.exe /Install <product>:all RegisterNetwork PrepareNetwork
                // Wrapper.exe /Install without any parameter defaults to all:all <install_directory>

                // Wrapper.exe /Replace <dataset name> OR Wrapper.exe /Replace <product>:<dataset name>
                //              OR Wrapper.exe /Replace <dataset name> InstallDirectory <directory>
                //              OR Wrapper.exe /Replace <product>:<dataset name> InstallDirectory <directory>
                // StateKY:Stores RegisterNetwork PrepareNetwork
                //

                string arg = args[i];
                // Both the bare and the quoted "true" forms are accepted. Arguments that match no
                // branch, including the folder in args[0], are ignored.
                if (arg.Equals("remove=true", StringComparison.OrdinalIgnoreCase) || arg.Equals("remove=\"true\"", StringComparison.OrdinalIgnoreCase))
                {
                    ct = CmdType.CmdRemove;
                    bCommand = true;
                }
                else if (arg.Equals("/Uninstall", StringComparison.OrdinalIgnoreCase))
                {
                    bCommand = true;
                    ct = CmdType.CmdUninstall;
                    if (i + 1 >= args.Length)
                    {
                        bError = true;
                        WriteToLog("Missing dataset(s) to Uninstall. Usage /Uninstall [all | <product>:<dataset name> | <product>:all]", true);
                        break;
                    }
                    else
                    {
                        // The parameter is consumed by advancing i, so it is never parsed as a
                        // switch itself.
                        strCmdTypeParams = args[++i];

                        // /Uninstall All, in any case, becomes the full-removal command.
                        if (strCmdTypeParams.Equals("All", StringComparison.OrdinalIgnoreCase))
                            ct = CmdType.CmdRemove;
                    }
                }
                else if (arg.Equals("/Install", StringComparison.OrdinalIgnoreCase))
                {
                    bCommand = true;
                    ct = CmdType.CmdInstall;
                    if (i + 1 >= args.Length)
                    {
                        bError = true;
                        WriteToLog("Missing datasets(s) to install. Invalid use of /Install. Usage /Install [all | <product>:<dataset name> | <product>:all]", true);
                        break;
                    }
                    else
                        strCmdTypeParams = args[++i];
                }
                else if (arg.Equals("/Replace", StringComparison.OrdinalIgnoreCase))
                {
                    bCommand = true;
                    ct = CmdType.CmdReplace;
                    if (i + 1 >= args.Length)
                    {
                        bError = true;
                        WriteToLog("Missing dataset(s) to Replace.  Usage /Replace [all | <product>:<dataset name> | <product>:all]", true);
                        break;
                    }
                    else
                        strCmdTypeParams = args[++i];
                }
                else if (arg.Equals("/Path", StringComparison.OrdinalIgnoreCase))
                {
                    if (i + 1 >= args.Length)
                    {
                        bError = true;
                        WriteToLog("Missing <install_path>. Usage /Path <install_path>", true);
                        break;
                    }
                    else
                    {
                        m_strInstallDir = args[++i];
                        // TrimEnd strips every trailing backslash, so a path ending in two
                        // backslashes loses both.
                        if (m_strInstallDir.EndsWith("\\"))
                        {
                            char[] ch = { '\\' };
                            m_strInstallDir = m_strInstallDir.TrimEnd(ch);
                        }

                        try
                        {
                            if (!Directory.Exists(m_strInstallDir))
                                Directory.CreateDirectory(m_strInstallDir);
                        }
                        catch (Exception e)
                        {
                            bError = true;
                            WriteToLog("CreateDirectory Error: " + e.Message, true);
                            break;
                        }

                    }
                }
                else if (arg.Equals("/Log", StringComparison.OrdinalIgnoreCase))
                {
                    if (i + 1 >= args.Length)
                    {
                        bError = true;
                        WriteToLog("Missing <logFile>. Usage /Log <logFile>", true);
                        break;
                    }
                    else
                    {
                        // Only messages written after this point reach the file; errors from
                        // earlier arguments only affect the exit code.
                        m_strErrorLog = args[++i];

                        string directory = Path.GetDirectoryName(m_strErrorLog);
                        try
                        {
                            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                                Directory.CreateDirectory(directory);
                        }
                        catch (Exception e)
                        {
                            // The log can't be written, so the error only sets the exit code.
                            m_strErrorLog = "";
                            bError = true;
                            WriteToLog("CreateDirectory Error: " + e.Message, true);
                            break;
                        }
                    }
                }
                else if (arg.Equals("/PrepareNetwork", StringComparison.OrdinalIgnoreCase))
                {
                    m_bPrepareNetwork = true;
                }
                else if (arg.Equals("/RegisterNetwork", StringComparison.OrdinalIgnoreCase))
                {
                    m_bRegisterNetwork = true;
                }

                // Only one command is allowed, and a second one is an error naming both. For
                // example, "/Install all /Uninstall all" reports Install and Remove, because
                // Uninstall All has already become Remove.
                if (bCommand)
                {
                    if (cmdToDo == CmdType.CmdNone && ct != CmdType.CmdNone)
                        cmdToDo = ct;
                    else
                    {
                        WriteToLog("Multiple Commands: " + cmdTypeToString(cmdToDo) + " and " + cmdTypeToString(ct) + " specified.  Please select one.", true);
                        bError = true;
                        break;
                    }
                }
            }

            if (!bError)
            {
                // A network flag on its own means install everything: a missing command becomes
                // Install, and an empty parameter becomes "all".
                if (m_bRegisterNetwork || m_bPrepareNetwork)
                {
                    if (cmdToDo == CmdType.CmdNone)
                        cmdToDo = CmdType.CmdInstall;

                    if (strCmdTypeParams == "")
                        strCmdTypeParams = "all";
                }

                if (cmdToDo == CmdType.CmdNone)
                {
                    WriteToLog("No valid command was sent.", true);
                }
                else
                {
                    processCommands(cmdToDo, strCmdTypeParams);
                }
            }

            // The exit code is 0 only when no error was logged.
            Environment.ExitCode = m_bSuccess ? 0 : 1;
        }

        /// <summary>
        /// Splits on the first colon and trims both parts, so " prod : set " gives product "prod"
        /// and dataset "set". Without a colon only "all", in any case, is accepted, and the product
        /// stays empty. A leading colon, an empty part or any other bare name fails and logs the
        /// usage text.
        /// </summary>
        private bool ValidateDataSet(string dataSetName, string strCmdType)
        {
            bool bValidated = true;

            m_strDataSetName = dataSetName;

            int iColon = dataSetName.IndexOf(':');
            if (iColon > 0)
            {
                m_strProductName = dataSetName.Substring(0, iColon);
                m_strProductName = m_strProductName.Trim();
                m_strDataSetName = dataSetName.Substring(iColon + 1);
                m_strDataSetName = m_strDataSetName.Trim();
                bValidated = (m_strProductName.Length > 0 && m_strDataSetName.Length > 0);
            }
            else
            {
                if (dataSetName.Length == 0 || !dataSetName.Equals("All", StringComparison.OrdinalIgnoreCase))
                {
                    bValidated = false;
                }
            }

            if (!bValidated)
            {
                WriteToLog("Invalid use of /" + strCmdType + ". Valid parameters are [all | <product>:<dataset name> | <product>:all]", true);
            }

            return bValidated;
        }

        /// <summary>
        /// Full removal ignores the parameter and uninstalls "all" with no product. The other
        /// commands run only after ValidateDataSet has filled the name fields they read.
        /// </summary>
        private void processCommands(CmdType opType, string dataSetName)
        {
            switch (opType)
            {
                case CmdType.CmdRemove:
                    processCmdUninstall(true, "all", "");
                    break;
                case CmdType.CmdUninstall:
                    if (ValidateDataSet(dataSetName, "Uninstall"))
                        processCmdUninstall(false, m_strDataSetName, m_strProductName);
                    break;
                case CmdType.CmdInstall:
                    if (ValidateDataSet(dataSetName, "Install"))
                        processCmdInstall();
                    break;
                case CmdType.CmdReplace:
                    if (ValidateDataSet(dataSetName, "Replace"))
                        processCmdReplace();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Selects the uninstall entries that match the dataset and product names. When any match,
        /// it runs them with empty install and add-on lists and then logs them grouped under
        /// display product names.
        /// </summary>
        private void processCmdUninstall(bool bRemove, string dataSet, string prodName)
        {
            WizardUninstall uninstall = new WizardUninstall(true, true, dataSet, prodName);
            if (uninstall.m_ListSelectedNodes.Count > 0)
            {
                List<InstallProduct> listInstall = new List<InstallProduct>();
                List<IUninstall> listAddOnOnly = new List<IUninstall>();
                Run.DoRun(uninstall.m_ListSelectedNodes, listInstall, m_strInstallDir, m_bRegisterNetwork, null, m_bPrepareNetwork, listAddOnOnly);

                WriteToLog("Uninstalling the following datasets:", false);
                string strCurProd = "";
                foreach (IUninstall node in uninstall.m_ListSelectedNodes)
                {
                    string strProduct = "";
                    if (node is UndoLog)
                    {
                        UndoLog log = node as UndoLog;
                        strProduct = log.m_strProduct;

                        strProduct = Constants.StandardProductName(strProduct);
                        
                        // A product heading is written only when it differs from the previous one,
                        // so entries of one product are grouped only when they arrive together.
                        if (!strCurProd.Equals(strProduct, StringComparison.OrdinalIgnoreCase))
                        {
                            WriteToLog(strProduct, false);
                            strCurProd = strProduct;
                        }

                        WriteToLog("     " + WizardUninstall.GetBaseDescription(log), false);
                    }
                }
            }

            // Counts as a failure only for a named uninstall that matched nothing while entries
            // exist; with nothing installed at all there is no error.
            if (!bRemove && uninstall.m_ListSelectedNodes.Count == 0 && uninstall.NumUninstalls != 0)
                WriteToLog("Uninstall Failed: No Datasets were selected for Uninstall (" + m_strProductName + ":" + m_strDataSetName + ")", true);

            if (bRemove || uninstall.m_ListSelectedNodes.Count > 0)
            {
                // The program-level uninstall runs only when the selection covers every entry. For
                // example, full removal with nothing installed selects 0 of 0 entries and still
                // runs it.
                if (uninstall.m_ListSelectedNodes.Count == uninstall.NumUninstalls)
                {
                    RegisterUninstall.DoProgramUninstall(null);
                }
            }
        }

        /// <summary>
        /// The install folder must already exist, either the default or one that /Path created.
        /// When datasets are selected, it builds an uninstall selection over "all" and forms
        /// AddOnData from both selections. It passes everything to Run.DoRun, then logs the
        /// installed datasets by product.
        /// </summary>
        private void processCmdInstall()
        {
            string strInstallDir = m_strInstallDir;
            if (Directory.Exists(strInstallDir))
            {
                WizardInstall install = new WizardInstall(true, m_strDataSetName, m_strProductName, false);
                if (install.NumInstalls > 0)
                {
                    WizardUninstall uninstall = new WizardUninstall(false, true, "all", "");

                    AddOnData addOnData = new AddOnData(uninstall, install);
                    Run.DoRun(uninstall.m_ListSelectedNodes, install.m_ListSelectedNodes, strInstallDir, m_bRegisterNetwork, null, m_bPrepareNetwork, addOnData.m_ListAddOnOnly);

                    WriteToLog("Installing the following datasets:", false);
                    string strCurProd = "";
                    foreach (InstallProduct prod in install.m_ListSelectedNodes)
                    {
                        string strProduct = Constants.StandardProductName(prod.m_strProduct);
                        if (!strCurProd.Equals(strProduct, StringComparison.OrdinalIgnoreCase))
                        {
                            WriteToLog(strProduct + ":", false);
                            strCurProd = strProduct;
                        }

                        WriteToLog("     " + prod.ToString(), false);
                    }
                }
                else
                {
                    WriteToLog("Install Failed: No Datasets were selected for installation (" + m_strProductName + ":" + m_strDataSetName + ")", true);
                    return;
                }
            }
            else
            {
                WriteToLog("Install failed: Directory: " + strInstallDir + " does not exist", true);
            }
        }

        /// <summary>
        /// Uses the same checks as install, but the uninstall selection is limited to the named
        /// datasets. That selection is tied to the install with SetInstall and rebuilt with
        /// CreateSelectedNodes before running. No add-on list is passed, and nothing is listed in
        /// the log.
        /// </summary>
        private void processCmdReplace()
        {
            string strInstallDir = m_strInstallDir;
            if (Directory.Exists(strInstallDir))
            {
                WizardInstall install = new WizardInstall(true, m_strDataSetName, m_strProductName, false);
                if (install.NumInstalls > 0)
                {
                    WizardUninstall uninstall = new WizardUninstall(false, true, m_strDataSetName, m_strProductName);
                    uninstall.SetInstall(install, true);
                    uninstall.CreateSelectedNodes(true, true);

                    List<IUninstall> listAddOnOnly = new List<IUninstall>();
                    Run.DoRun(uninstall.m_ListSelectedNodes, install.m_ListSelectedNodes, strInstallDir, m_bRegisterNetwork, null, m_bPrepareNetwork, listAddOnOnly);
                }
                else
                {
                    WriteToLog("Replace Failed: No Datasets were selected for installation (" + m_strProductName + ":" + m_strDataSetName + ")", true);
                    return;
                }
            }
            else
            {
                WriteToLog("Replace failed: Directory: " + strInstallDir + " does not exist", true);
            }
        }
    }
}
