/*
 * These are end-to-end tests of the data installer: the install and uninstall wizards driven
 * through their buttons, silent command-line runs, network prepare and register runs, and the help
 * and licence-manager links. DataInstallSandbox copies the sample media into a temp folder and
 * points the static Constants settings there. Those settings are shared by the whole process and
 * the runs write registry keys, so every test sits in one collection that never runs in parallel.
 * Modal dialogs are answered by a timer that polls the open forms, and background runs are awaited
 * by pumping messages until a condition holds. Dispose puts back the settings and removes the keys
 * and folders the runs left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PortfolioDataManager;
using TaldaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, since all of them change the static Constants
    /// and the same registry keys.
    /// </summary>
    [CollectionDefinition("DataInstall", DisableParallelization = true)]
    public class DataInstallCollection
    {
    }

    /// <summary>
    /// A temp copy of the sample media, with every folder the program writes settings to
    /// (Constants) pointed into the same temp folder. Dispose restores the settings, the working
    /// directory and the exit code, and removes what the runs left: the folder, the uninstaller's
    /// registry keys and compatibility value, and the Portfolio workspace folder.
    /// </summary>
    internal sealed class DataInstallSandbox : IDisposable
    {
        /// <summary>
        /// The uninstaller's registration key; if the sandbox notes it as new, Dispose deletes it
        /// together with all its subkeys.
        /// </summary>
        public const string AlroViaKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\AlroVia";
        const string CompatKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Persisted";

        /// <summary>
        /// Every path lies under Root; ProgramData ends in "/" because file names are joined to it
        /// by plain concatenation, as in ProgramData + "Uninstall".
        /// </summary>
        public readonly string Root, Media, ProgramData, Dest, Installer;
        /// <summary>
        /// Taken at construction, since tests move the working directory into the media or prepared
        /// folders and Dispose moves it back.
        /// </summary>
        readonly string m_strCwd = Directory.GetCurrentDirectory();
        /// <summary>
        /// Holds seven settings in a fixed order; Dispose restores them by index 0 to 6.
        /// </summary>
        readonly string[] m_saved;
        /// <summary>
        /// Read before the constructor blanks InstallerFiles, so both RunInstallerCopy and Dispose
        /// see the program's real list.
        /// </summary>
        readonly string[] m_savedInstallerFiles = Constants.InstallerFiles;
        /// <summary>
        /// Keys that did not exist when the sandbox was built, deepest first within each path, each
        /// with its hive.
        /// </summary>
        readonly List<KeyValuePair<RegistryKey, string>> m_listNewKeys = new List<KeyValuePair<RegistryKey, string>>();
        readonly bool m_bWorkspaceExisted;
        /// <summary>
        /// The workspace is deleted on Dispose only if it did not already exist at construction.
        /// </summary>
        readonly string m_strWorkspace = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TelbelorDataProducts");

        /// <summary>
        /// dataSets, when given, replaces the media's [DataSets] list.
        /// </summary>
        public DataInstallSandbox(params string[] dataSets)
        {
            Root = Path.Combine(Path.GetTempPath(), "di_" + Guid.NewGuid().ToString("N"));
            Media = Path.Combine(Root, "media");
            ProgramData = Path.Combine(Root, "ProgramData") + "/";
            Dest = Path.Combine(Root, "dest");
            Installer = Path.Combine(Root, "Installer");
            CopyFolder(SampleMedia(), Media);
            // When sets are given, the copy's DataInstall.ini gets exactly that [DataSets] list in
            // that order.
            if (dataSets.Length > 0)
                new IniFile(Path.Combine(Media, "DataInstall.ini")).WriteList("DataSets", "DataSet", dataSets.ToList());

            // The order here is the order the indexes follow in Dispose.
            m_saved = new[] { Constants.ProgramDataFolder, Constants.DataProductsIniFolder, Constants.DataProductsIniPath, Constants.DefaultInstallDir, Constants.DefaultUninstallProgramDir, Constants.ProgramDataDir, Constants.HelpLink };
            Constants.ProgramDataFolder = ProgramData;
            Constants.DataProductsIniFolder = ProgramData;
            Constants.DataProductsIniPath = ProgramData + "DataProducts.ini";
            Constants.DefaultInstallDir = Dest;
            Constants.DefaultUninstallProgramDir = Installer;
            Constants.ProgramDataDir = Path.Combine(Root, "local");
            // The test host's folder holds none of the installer files; DataInstall.ini is still
            // copied with the uninstaller.
            Constants.InstallerFiles = new string[0];
            // Emptying the list and the ini path here and again in Dispose keeps one sandbox's
            // sets out of the next one's shared state.
            Constants.DataSets.Clear();
            Constants.DataInstallIniPath = null;
            Constants.HelpLink = "";

            // These keys are noted before any run can create them, so Dispose removes only what
            // the runs added.
            NoteNewKeys(Registry.LocalMachine, AlroViaKey);
            NoteNewKeys(Registry.LocalMachine, DataProductsKey);
            NoteNewKeys(Registry.CurrentUser, CompatKey);
            m_bWorkspaceExisted = Directory.Exists(m_strWorkspace);
        }

        public const string DataProductsKey = @"SOFTWARE\TELBELOR\DataProducts";

        /// <summary>
        /// Notes the keys on the path to strKey that do not exist yet, deepest first.
        /// </summary>
        void NoteNewKeys(RegistryKey root, string strKey)
        {
            // Each pass cuts the path at its last backslash; with none left, Math.Max turns -1
            // into 0 and the empty path ends the loop. For "SOFTWARE\TELBELOR\DataProducts" it
            // checks the full path, then "SOFTWARE\TELBELOR", then "SOFTWARE", and it stops at the
            // first one that exists.
            for (string strPath = strKey; strPath.Length > 0; strPath = strPath.Substring(0, Math.Max(strPath.LastIndexOf('\\'), 0)))
            {
                using (RegistryKey key = root.OpenSubKey(strPath))
                {
                    if (key != null)
                        return;
                }
                // Children come before their parents in the list, so in Dispose a parent is
                // checked for emptiness after its child is gone.
                m_listNewKeys.Add(new KeyValuePair<RegistryKey, string>(root, strPath));
            }
        }

        public string ProgramLog
        {
            get { return Path.Combine(Installer, "TelbelorDataInstall_Program.log"); }
        }

        /// <summary>
        /// The files in ProgramData's Uninstall folder; the tests count them to see how many sets
        /// are still installed, and none exist before the first install.
        /// </summary>
        public string[] UndoPointers()
        {
            string strDir = ProgramData + "Uninstall";
            return Directory.Exists(strDir) ? Directory.GetFiles(strDir) : new string[0];
        }

        /// <summary>
        /// Copies Constants.InstallerFiles from the program's folder into Installer, as
        /// CopyInstallerFiles does, and runs the copy in an application domain based in that folder
        /// (the test assembly beside it in test/), so the program loads only what lies there: it
        /// opens the uninstall wizard, then runs its silent mode with args, with the settings
        /// pointed into this sandbox.
        /// </summary>
        public void RunInstallerCopy(params string[] args)
        {
            // The program's own folder, taken from the assembly that holds Constants.
            string strProgramDir = Path.GetDirectoryName(typeof(Constants).Assembly.Location);
            foreach (string strFile in m_savedInstallerFiles)
                File.Copy(Path.Combine(strProgramDir, strFile), Path.Combine(Installer, strFile), true);
            Directory.CreateDirectory(Path.Combine(Installer, "test"));
            // This copy does not overwrite, so it works once per sandbox; the test folder is what
            // PrivateBinPath probes.
            File.Copy(typeof(InstallerCopy).Assembly.Location, Path.Combine(Installer, "test/Tests.dll"));
            // The new domain resolves assemblies from Installer and Installer/test, and it starts
            // with its own fresh statics, which is why Run sets the sandbox settings again inside
            // it.
            AppDomain domain = AppDomain.CreateDomain("Installer", null, new AppDomainSetup { ApplicationBase = Installer, PrivateBinPath = "test" });
            // InstallerCopy derives from MarshalByRefObject, so this is a proxy and Run executes
            // in the new domain.
            InstallerCopy copy = (InstallerCopy)domain.CreateInstanceAndUnwrap("Tests", typeof(InstallerCopy).FullName);
            copy.Run(new[] { ProgramData, Dest, Installer, Constants.ProgramDataDir }, args);
        }

        public static string SampleMedia()
        {
            // Walks up from the test's base folder through each parent until one holds the sample
            // folder.
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string strMedia = Path.Combine(dir.FullName, "001_PortfolioDataManager/sample");
                if (Directory.Exists(strMedia))
                    return strMedia;
            }
            // Reached only when no ancestor holds the sample.
            throw new DirectoryNotFoundException("sample media");
        }

        static void CopyFolder(string strSource, string strDest)
        {
            // Files are copied without overwrite, so the destination must be a new folder, and
            // subfolders are copied by recursion.
            Directory.CreateDirectory(strDest);
            foreach (string strFile in Directory.GetFiles(strSource))
                File.Copy(strFile, Path.Combine(strDest, Path.GetFileName(strFile)));
            foreach (string strDir in Directory.GetDirectories(strSource))
                CopyFolder(strDir, Path.Combine(strDest, Path.GetFileName(strDir)));
        }

        /// <summary>
        /// Runs DataInstall.exe's silent mode on strMedia with /Log; when bInstalls, waits for the
        /// background run to end (it registers the uninstaller last). Returns the log.
        /// </summary>
        public string Silent(string strMedia, bool bInstalls, params string[] args)
        {
            // Each run writes its own log under Root, so earlier runs' text never shows up in the
            // result.
            string strLog = Path.Combine(Root, Guid.NewGuid().ToString("N") + ".log");
            // Moving start back one second lets the freshness check accept a write time up to a
            // second before the call.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            List<string> listArgs = new List<string> { strMedia, "/s", "/Log", strLog };
            listArgs.AddRange(args);
            new RunCmdLine().ProcessSilent(listArgs.ToArray());
            if (bInstalls)
                Pump(() => File.Exists(ProgramLog) && File.GetLastWriteTimeUtc(ProgramLog) >= start && File.ReadAllText(ProgramLog).Contains("DataProducts.ini"));
            // Gives an empty string when the run wrote no log.
            return File.Exists(strLog) ? File.ReadAllText(strLog) : "";
        }

        /// <summary>
        /// Pumps window messages until bDone holds (the runs report to the window from their own
        /// thread).
        /// </summary>
        public static void Pump(Func<bool> bDone)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!bDone())
            {
                // After 60 seconds the wait fails with a TimeoutException rather than hanging the
                // test.
                if (sw.Elapsed.TotalSeconds > 60)
                    throw new TimeoutException("The run did not finish");
                // DoEvents handles the messages queued for this thread, which is how the
                // background run's reports reach the window.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Thread.Sleep(200);
        }

        /// <summary>
        /// While the returned timer lives, answers each dialog that opens over the test's window:
        /// the handler gets the dialog and the texts it shows, and closes it.
        /// </summary>
        public static IDisposable OnDialog(Form owner, Action<Form, string> handler)
        {
            // A dialog goes to the handler once, even if it is still open on later ticks.
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            // A Forms timer ticks through the UI thread's message loop, so it fires while a modal
            // dialog's own loop or Pump is running.
            timer.Tick += (s, e) =>
            {
                // Taking a snapshot with ToList lets the handler close forms without changing the
                // collection being walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Only visible modal forms other than the owner count as dialogs.
                    if (f != owner && f.Visible && f.Modal && answered.Add(f))
                        handler(f, DialogTexts(f));
                }
            };
            timer.Start();
            // Disposing the returned timer stops it, which ends the answering.
            return timer;
        }

        /// <summary>
        /// Collects every string field declared by the dialog's own classes, public or not, and
        /// then the text of each top-level control, one per line.
        /// </summary>
        static string DialogTexts(Form f)
        {
            List<string> texts = new List<string>();
            // The walk stops at Form, so only the fields of the classes derived from Form are
            // read.
            for (Type t = f.GetType(); t != typeof(Form); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType == typeof(string))
                        texts.Add((string)field.GetValue(f));
                }
            }
            foreach (Control c in f.Controls)
                texts.Add(c.Text);
            return string.Join("\n", texts);
        }

        public static T Find<T>(Control parent, string strName) where T : Control
        {
            // Searches all descendants; with no match, the [0] index throws.
            return (T)parent.Controls.Find(strName, true)[0];
        }

        public void Dispose()
        {
            // Restored first, because tests left the working directory inside the media or
            // prepared folders under Root.
            Directory.SetCurrentDirectory(m_strCwd);
            Constants.ProgramDataFolder = m_saved[0];
            Constants.DataProductsIniFolder = m_saved[1];
            Constants.DataProductsIniPath = m_saved[2];
            Constants.DefaultInstallDir = m_saved[3];
            Constants.DefaultUninstallProgramDir = m_saved[4];
            Constants.ProgramDataDir = m_saved[5];
            Constants.HelpLink = m_saved[6];
            Constants.InstallerFiles = m_savedInstallerFiles;
            Constants.DataSets.Clear();
            Constants.DataInstallIniPath = null;
            // Silent runs set the exit code, and the tests expect 1 after a bad command, so it
            // goes back to 0 for the test host.
            Environment.ExitCode = 0;

            // The compatibility value is named by the path of the installer copy's program, so
            // only that one value is deleted.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CompatKey, true))
            {
                if (key != null)
                    key.DeleteValue(Path.Combine(Installer, Constants.RootProgram), false);
            }
            // The keys the runs made: the uninstaller's and DataProducts go whole, their new
            // parents when nothing else has come into them.
            foreach (KeyValuePair<RegistryKey, string> kvp in m_listNewKeys)
            {
                // The uninstaller's key and DataProducts are deleted with all their subkeys; any
                // other new key is deleted only if it has no subkeys and no values left.
                if (kvp.Value == AlroViaKey || kvp.Value == DataProductsKey)
                    kvp.Key.DeleteSubKeyTree(kvp.Value, false);
                bool bEmpty;
                using (RegistryKey key = kvp.Key.OpenSubKey(kvp.Value))
                    bEmpty = key != null && key.SubKeyCount == 0 && key.ValueCount == 0;
                if (bEmpty)
                    kvp.Key.DeleteSubKey(kvp.Value, false);
            }
            // The workspace is left alone if it was already there at construction.
            if (!m_bWorkspaceExisted && Directory.Exists(m_strWorkspace))
                Directory.Delete(m_strWorkspace, true);
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The program copied into the sandbox's Installer, in its own domain
    /// (DataInstallSandbox.RunInstallerCopy).
    /// </summary>
    public sealed class InstallerCopy : MarshalByRefObject
    {
        /// <summary>
        /// Runs inside the other domain: saSettings holds ProgramData, Dest, Installer and the
        /// local folder, in that order.
        /// </summary>
        public void Run(string[] saSettings, string[] args)
        {
            // ProgramData ends in "/", so the ini file name is joined to it without a separator.
            Constants.ProgramDataFolder = Constants.DataProductsIniFolder = saSettings[0];
            Constants.DataProductsIniPath = saSettings[0] + "DataProducts.ini";
            Constants.DefaultInstallDir = saSettings[1];
            Constants.DefaultUninstallProgramDir = saSettings[2];
            Constants.ProgramDataDir = saSettings[3];
            // The window is shown and then disposed before the silent run starts.
            using (MainWindow main = new MainWindow(new[] { "/Uninstall" }))
                main.Show();
            new RunCmdLine().ProcessSilent(args);
        }
    }

    [Collection("DataInstall")]
    public class DataInstallJobsTests
    {
        [Fact]
        public void InstallWizardInstallsTheCheckedSetsOnceTheLicenceIsAccepted()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2012.ini,false", "CalgaryStreets2013.ini", "StoreReports2013.ini", "CASS2020.ini"))
            {
                Directory.SetCurrentDirectory(box.Media);
                using (MainWindow main = new MainWindow(new string[0]))
                {
                    main.Show();
                    Button next = DataInstallSandbox.Find<Button>(main, "button_Next");
                    // The first Next opens the licence page, where Next stays disabled until the
                    // licence box is checked.
                    next.PerformClick();
                    Assert.False(next.Enabled);
                    DataInstallSandbox.Find<CheckBox>(main, "checkBoxAcceptLicense").Checked = true;
                    Assert.True(next.Enabled);
                    // Two more pages lead to the install folder, the last page, where Next reads
                    // Finish.
                    next.PerformClick();
                    next.PerformClick();
                    DataInstallSandbox.Find<TextBox>(main, "textBox_InstallDir").Text = box.Dest;
                    Assert.Equal("&Finish", next.Text);
                    // Cancel Install (pressed before the run reaches a file) stops it and goes
                    // back; Finish then installs.
                    string strError = null;
                    using (DataInstallSandbox.OnDialog(main, (dialog, texts) => { strError = texts; dialog.Close(); }))
                    {
                        // Finish starts the install, and Cancel is pressed at once; the "User
                        // Canceled" dialog is answered, and no set has been recorded.
                        next.PerformClick();
                        DataInstallSandbox.Find<Button>(main.m_wizardProgress, "button_Cancel").PerformClick();
                        DataInstallSandbox.Pump(() => strError != null);
                        Assert.Contains("User Canceled", strError);
                        Assert.Empty(box.UndoPointers());
                        // A second Finish runs the install to the end, and the button then reads
                        // Close.
                        next.PerformClick();
                        DataInstallSandbox.Pump(() => next.Text == "&Close");
                    }

                    string strFinish = DataInstallSandbox.Find<TextBox>(main, "textBox_FinishMessage").Text;
                    Assert.Contains("Calgary Streets 2013", strFinish);
                    Assert.Contains("Store Reports 2013", strFinish);
                    // The 2012 set is neither in the finish message nor in Dest.
                    Assert.DoesNotContain("2012", strFinish);
                }
                Assert.True(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2013.cydb")));
                Assert.True(File.Exists(Path.Combine(box.Dest, "Macros/StoreReport.mac")));
                Assert.False(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2012.cydb")));
                // The CASS set's files go to Shared under Root, not to Dest.
                Assert.True(File.Exists(Path.Combine(box.Root, "Shared/CASS64/ZIP4.dat")));
                IniFile settings = new IniFile(box.ProgramData + "DataSets/Calgary/CalgaryStreets2013.ini");
                // Each set's ini in ProgramData is written with the full path of its installed
                // file.
                Assert.Equal(Path.Combine(box.Dest, "CalgaryStreets2013.cydb"), settings.Get("Settings", "CydbFileName"));
                Assert.Equal("False", settings.Get("Settings", "PublicDataset"));
                Assert.Equal(Path.Combine(box.Dest, "Macros"), new IniFile(box.ProgramData + "AddOnData/Macros/StoreReports2013.ini").Get("Settings", "Path"));
                // One undo pointer for each installed set: Calgary 2013, Store Reports and CASS.
                Assert.Equal(3, box.UndoPointers().Length);
                Assert.True(File.Exists(box.ProgramLog));
                // DataProducts.ini records the Installer folder as the place the uninstaller
                // lives.
                Assert.Equal(box.Installer, new IniFile(Constants.DataProductsIniPath).Get("Settings", "DataInstallerPath"));
            }
        }

        [Fact]
        public void UninstallWizardRemovesTheConfirmedSetsAndThenTheProgram()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2013.ini", "ZipCentroids2013.ini"))
            {
                // Installs both sets silently, then waits for the background run to register the
                // uninstaller.
                box.Silent(box.Media, true, "/Install", "all", "/Path", box.Dest);
                Assert.Equal(2, box.UndoPointers().Length);
                // The copy the uninstall key starts removes a set with only its own files.
                box.RunInstallerCopy(box.Media, "/s", "/Uninstall", "Calgary:Calgary Streets 2013");
                // The copy's silent run removes one set in the background, so the test waits until
                // one pointer is left.
                DataInstallSandbox.Pump(() => box.UndoPointers().Length == 1);
                Assert.False(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2013.cydb")));

                using (MainWindow main = new MainWindow(new[] { "/Uninstall" }))
                {
                    main.Show();
                    Button next = DataInstallSandbox.Find<Button>(main, "button_Next");
                    next.PerformClick();
                    // All selects every set still installed, which here is only ZIP Centroids.
                    DataInstallSandbox.Find<Button>(main, "button_All").PerformClick();
                    string strConfirm = null, strError = null;
                    DialogResult answer = DialogResult.No;
                    // Confirm boxes get the current answer, and setting DialogResult on a modal
                    // form closes it; every other dialog is recorded and closed.
                    Action<Form, string> handler = (dialog, texts) =>
                    {
                        if (dialog is ConfirmMessageBox)
                        {
                            strConfirm = texts;
                            dialog.DialogResult = answer;
                        }
                        else
                        {
                            strError = texts;
                            dialog.Close();
                        }
                    };
                    using (DataInstallSandbox.OnDialog(main, handler))
                    {
                        // Answering No cancels the removal, and a "User Canceled" message follows.
                        next.PerformClick();
                        DataInstallSandbox.Pump(() => strError != null);
                    }
                    Assert.Contains("Are you sure you want to uninstall the following datasets?", strConfirm);
                    Assert.Contains("Geocoders:", strConfirm);
                    Assert.Contains("ZIP Centroids 2013", strConfirm);
                    Assert.Contains("User Canceled", strError);
                    // No keeps everything and goes back to the Uninstall page, which shows its
                    // preselection again (none without sets to install).
                    Assert.Single(box.UndoPointers());
                    Assert.Equal("&Finish", next.Text);
                    DataInstallSandbox.Find<Button>(main, "button_All").PerformClick();

                    // A removal that fails (its folder gone) is reported; the set and the program stay.
                    Directory.Move(box.Dest, box.Dest + ".moved");
                    strError = null;
                    answer = DialogResult.Yes;
                    using (DataInstallSandbox.OnDialog(main, handler))
                    {
                        // This time the confirm box gets Yes, so the removal runs and reports its
                        // error for the set.
                        next.PerformClick();
                        DataInstallSandbox.Pump(() => strError != null);
                    }
                    Assert.Contains("while uninstalling ZIP Centroids 2013", strError);
                    Assert.Single(box.UndoPointers());
                    Assert.True(File.Exists(box.ProgramLog));
                    Directory.Move(box.Dest + ".moved", box.Dest);
                    // All is pressed again before Next, since the page shows its preselection
                    // again after a failed run.
                    DataInstallSandbox.Find<Button>(main, "button_All").PerformClick();

                    using (DataInstallSandbox.OnDialog(main, (dialog, texts) => dialog.DialogResult = DialogResult.Yes))
                        next.PerformClick();
                    DataInstallSandbox.Pump(() => next.Text == "&Close");
                }
                // Removing the last set also removes the program: its log, Dest and the
                // uninstaller's key are all gone.
                Assert.Empty(box.UndoPointers());
                Assert.False(Directory.Exists(box.Dest));
                Assert.False(File.Exists(box.ProgramData + "DataSets/CentroidCoders/ZipCentroids2013.ini"));
                Assert.False(File.Exists(box.ProgramLog));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DataInstallSandbox.AlroViaKey))
                    Assert.Null(key);
            }
        }

        [Fact]
        public void NewerVintagePreselectsTheOlderOneForRemovalAndReplacesIt()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2012.ini,false", "CalgaryStreets2013.ini"))
            {
                // Only the 2012 set is installed first, so the wizard can offer it for removal
                // when 2013 is offered.
                box.Silent(box.Media, true, "/Install", "Calgary:Calgary Streets 2012", "/Path", box.Dest);
                Assert.True(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2012.cydb")));

                Directory.SetCurrentDirectory(box.Media);
                using (MainWindow main = new MainWindow(new string[0]))
                {
                    main.Show();
                    Button next = DataInstallSandbox.Find<Button>(main, "button_Next");
                    next.PerformClick();
                    DataInstallSandbox.Find<CheckBox>(main, "checkBoxAcceptLicense").Checked = true;
                    next.PerformClick();
                    next.PerformClick();
                    TaldaRio.TreeEnumerator.TreeEnumeratorGUI tree = DataInstallSandbox.Find<TaldaRio.TreeEnumerator.TreeEnumeratorGUI>(main, "treeUninstalls");
                    // With a newer vintage on the media, the older one already installed is
                    // preselected for removal.
                    Assert.Equal("Calgary Datasets|Calgary Streets 2012", tree.GetSelection());
                    DataInstallSandbox.Find<Button>(main, "button_None").PerformClick();
                    Assert.Equal("", tree.GetSelection());
                    // None clears the selection, and Replace selects the older vintage again.
                    DataInstallSandbox.Find<Button>(main, "button_Replace").PerformClick();
                    Assert.Equal("Calgary Datasets|Calgary Streets 2012", tree.GetSelection());

                    // One Next moves past the removal page; the second starts the run, and its
                    // confirm box is answered Yes.
                    next.PerformClick();
                    using (DataInstallSandbox.OnDialog(main, (dialog, texts) => dialog.DialogResult = DialogResult.Yes))
                        next.PerformClick();
                    DataInstallSandbox.Pump(() => next.Text == "&Close");
                }
                // The 2012 set's file and ini are gone, 2013 is installed, and only its pointer is
                // left.
                Assert.False(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2012.cydb")));
                Assert.False(File.Exists(box.ProgramData + "DataSets/Calgary/CalgaryStreets2012.ini"));
                Assert.True(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2013.cydb")));
                Assert.Single(box.UndoPointers());
            }
        }

        [Fact]
        public void PreparedNetworkFolderIsMediaThatRegistersInPlace()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("Drivetime2013.ini", "CalgaryStreets2013.ini"))
            {
                string strPrepared = Path.Combine(box.Root, "prepared");
                // A prepare run copies the sets' data files into the folder and writes its own
                // DataInstall.ini, but installs nothing.
                box.Silent(box.Media, true, "/PrepareNetwork", "/Path", strPrepared);
                Assert.True(File.Exists(Path.Combine(strPrepared, "DrivetimeUS2013.dts")));
                Assert.True(File.Exists(Path.Combine(strPrepared, "CalgaryStreets2013.cydb")));
                List<string> listSets = new List<string>();
                new IniFile(Path.Combine(strPrepared, "DataInstall.ini")).ReadList("DataSets", "DataSet", listSets);
                // The prepared ini lists the sets in the order the sandbox gave them.
                Assert.Equal(new[] { "Drivetime2013.ini", "CalgaryStreets2013.ini" }, listSets);
                Assert.Empty(box.UndoPointers());

                // The sample media hold a .7z, so only the prepared folder can be registered in place.
                Directory.SetCurrentDirectory(box.Media);
                Assert.False(new WizardInstall(false, "all", "", false).m_bIsValidNetworkInstall);
                // ReadIni loads Constants from the folder given, so each WizardInstall below sees
                // the current folder's ini.
                Constants.ReadIni(new[] { "." });
                Directory.SetCurrentDirectory(strPrepared);
                Constants.ReadIni(new[] { "." });
                // The prepared folder passes the check that the media folder failed.
                Assert.True(new WizardInstall(false, "all", "", false).m_bIsValidNetworkInstall);

                string strLocal = Path.Combine(box.Root, "local");
                // Registering in place points each set's DataPath at the prepared folder and
                // writes its logs to the local folder without copying the data.
                box.Silent(strPrepared, true, "/RegisterNetwork", "/Path", strLocal);
                Assert.Equal(strPrepared, new IniFile(box.ProgramData + "DataSets/Guzzler/DrivetimeUS2013.ini").Get("Settings", "DataPath"));
                Assert.True(File.Exists(Path.Combine(strLocal, "TelbelorDataInstall_Drivetime2013.log")));
                Assert.False(File.Exists(Path.Combine(strLocal, "DrivetimeUS2013.dts")));
                // Each registered set gets an undo pointer, as an installed one does.
                Assert.Equal(2, box.UndoPointers().Length);
            }
        }

        [Fact]
        public void SilentRunsInstallUninstallAndRejectBadCommands()
        {
            using (DataInstallSandbox box = new DataInstallSandbox())
            {
                // A trailing backslash on /Path is accepted.
                string strLog = box.Silent(box.Media, true, "/Install", "all", "/Path", box.Dest + "\\");
                Assert.Equal(0, Environment.ExitCode);
                Assert.Contains("Installing the following datasets:", strLog);
                Assert.Contains("Drivetime Datasets:\n     Drivetime US 2013", strLog.Replace("\r", ""));
                Assert.True(File.Exists(Path.Combine(box.Dest, "DrivetimeUS2013.dts")));
                Assert.True(File.Exists(Path.Combine(box.Dest, "Demographics2013.csv")));
                // Installing "all" gives one pointer for each of the eight sets on the media.
                Assert.Equal(8, box.UndoPointers().Length);

                // bInstalls is false, so Silent does not wait; Pump waits for the pointer count to
                // drop to 7.
                strLog = box.Silent(box.Media, false, "/Uninstall", "Calgary:Calgary Streets 2012");
                DataInstallSandbox.Pump(() => box.UndoPointers().Length == 7);
                Assert.Contains("Calgary Datasets\n     Calgary Streets 2012", strLog.Replace("\r", ""));
                Assert.False(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2012.cydb")));
                Assert.True(File.Exists(Path.Combine(box.Dest, "CalgaryStreets2013.cydb")));

                // "remove=true" takes out every set and then the program, so the test waits for
                // both the pointers and the program log to be gone.
                box.Silent(box.Media, false, "remove=true");
                DataInstallSandbox.Pump(() => box.UndoPointers().Length == 0 && !File.Exists(box.ProgramLog));
                Assert.Equal(0, Environment.ExitCode);
                Assert.False(Directory.Exists(box.Dest));
                Assert.False(Directory.Exists(Path.Combine(box.Root, "Shared")));

                // Each bad command sets the exit code to 1 and logs the reason.
                strLog = box.Silent(box.Media, false, "/Install");
                Assert.Equal(1, Environment.ExitCode);
                Assert.Contains("Missing datasets(s) to install.", strLog);
                strLog = box.Silent(box.Media, false, "/Install", "all", "/Uninstall", "all");
                Assert.Equal(1, Environment.ExitCode);
                Assert.Contains("Multiple Commands: Install and Remove specified.", strLog);
                // With no command at all the run also fails, and it creates no Dest.
                box.Silent(box.Media, false);
                Assert.Equal(1, Environment.ExitCode);
                Assert.False(Directory.Exists(box.Dest));
            }
        }

        [Fact]
        public void HelpOpensTheHelpLinkAndTheLicenceManagerStartsOnlyWhenRegistered()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2013.ini"))
            {
                // Stand-ins that leave a marker when started: the help document and the manager.
                string strHelp = Script(box.Media, "help.sh");
                string strManagerDir = Path.Combine(box.Root, "Dalladex");
                string strManager = Script(strManagerDir, "TelbelorLicenseManager.exe");
                // HelpLink is set in the media's ini, and the Help button opens it from the
                // current folder.
                new IniFile(Path.Combine(box.Media, "DataInstall.ini")).Write("DataInstall", "HelpLink", "help.sh");

                Directory.SetCurrentDirectory(box.Media);
                using (MainWindow main = new MainWindow(new string[0]))
                {
                    main.Show();
                    Button help = DataInstallSandbox.Find<Button>(main, "button_Help");
                    Assert.True(help.Enabled);
                    help.PerformClick();
                    DataInstallSandbox.Pump(() => File.Exists(strHelp + ".started"));

                    WizardFinish finish = main.Controls.Find("WizardFinish", true).OfType<WizardFinish>().Single();
                    // The link handler is private, so it is called by reflection with a null
                    // sender and null args.
                    MethodInfo linkClicked = typeof(WizardFinish).GetMethod("linkLabel_ManagerLicenses_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic);
                    string strMessage = null;
                    using (DataInstallSandbox.OnDialog(main, (dialog, texts) => { strMessage = texts; dialog.Close(); }))
                        linkClicked.Invoke(finish, new object[] { null, null });
                    DataInstallSandbox.Pump(() => strMessage != null);
                    // Without the licence manager's registry key, clicking the link only shows a
                    // message that it may not be installed.
                    Assert.Contains("It may not be installed.", strMessage);

                    // Records whether the key existed before, so the finally block can choose
                    // between removing just the value and removing the whole key.
                    bool bDalladexExisted;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\Dalladex"))
                        bDalladexExisted = key != null;
                    try
                    {
                        // With InstallDir pointing at the script's folder, the same click starts
                        // the manager there.
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TELBELOR\Dalladex"))
                            key.SetValue("InstallDir", strManagerDir);
                        linkClicked.Invoke(finish, new object[] { null, null });
                        DataInstallSandbox.Pump(() => File.Exists(strManager + ".started"));
                    }
                    finally
                    {
                        if (bDalladexExisted)
                        {
                            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELBELOR\Dalladex", true))
                                key.DeleteValue("InstallDir", false);
                        }
                        else
                            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TELBELOR\Dalladex", false);
                    }
                }
            }
        }

        static string Script(string strDir, string strName)
        {
            Directory.CreateDirectory(strDir);
            string strPath = Path.Combine(strDir, strName);
            // The script only creates a marker file beside itself.
            File.WriteAllText(strPath, "#!/bin/sh\ntouch \"$0.started\"\n");
            // chmod +x makes the script runnable so it can be started as a program.
            Process.Start("chmod", "+x \"" + strPath + "\"").WaitForExit();
            return strPath;
        }
    }
}
