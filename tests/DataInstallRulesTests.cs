/*
 * These xUnit tests drive the data-install tool through `DataInstallSandbox`, which supplies
 * media, destination, root and ProgramData folders and cleans up on dispose. They cover silent
 * `/Install` argument checks, the undo log's write, read and uninstall round trip, vintages
 * superseding older sets, the selection strings of the install tree, filtering by program version,
 * and trimming of uninstall descriptions. Several tests change process-wide state:
 * `Environment.ExitCode`, the working directory, the static `Constants` and keys under HKLM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using PortfolioDataManager;
using PortfolioDataManager.Products;
using TaldaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another. Without this, tests that share the
    /// working directory, `Constants`, the exit code and the registry could interfere with each
    /// other.
    /// </summary>
    [Collection("DataInstall")]
    public class DataInstallRulesTests
    {
        [Fact]
        public void SilentDataSetMustBeAllOrProductAndSet()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2013.ini"))
            {
                // Each string lacks either the product or the set name, or lacks the colon, and
                // the last one is empty. Each one must be rejected with the usage text and exit
                // code 1.
                foreach (string strSet in new[] { "Calgary:", ":Calgary Streets 2013", "Calgary Streets 2013", "" })
                {
                    string strLog = box.Silent(box.Media, false, "/Install", strSet);
                    Assert.Contains("Invalid use of /Install. Valid parameters are [all | <product>:<dataset name> | <product>:all]", strLog);
                    // The exit code is checked inside the loop, so every rejected form has to set
                    // it, not just the first.
                    Assert.Equal(1, Environment.ExitCode);
                }
                Assert.Contains("Invalid use of /Uninstall.", box.Silent(box.Media, false, "/Uninstall", "Calgary Streets 2013"));
                // Product and set are trimmed; the product must match too.
                Assert.Contains("Install Failed: No Datasets were selected for installation (Calgary:No Such Set)", box.Silent(box.Media, false, "/Path", box.Dest, "/Install", " Calgary : No Such Set "));
                // An unknown product fails with the same message, and the message echoes the
                // requested product and set.
                Assert.Contains("(Guzzler:Calgary Streets 2013)", box.Silent(box.Media, false, "/Path", box.Dest, "/Install", "Guzzler:Calgary Streets 2013"));
                // Neither failed install may leave anything in the destination, which shows the
                // failure happens before any copying.
                Assert.Empty(Directory.GetFileSystemEntries(box.Dest));
            }
        }

        [Fact]
        public void UndoLogReadsBackWhatItWroteAndUndoesIt()
        {
            using (DataInstallSandbox box = new DataInstallSandbox())
            {
                // The GUID in "N" format (32 hex digits, no hyphens) keeps runs from colliding.
                // The `finally` block removes the key even if an assert fails.
                string strKey = DataInstallSandbox.DataProductsKey + @"\DataInstallTests_" + Guid.NewGuid().ToString("N");
                try
                {
                    Directory.CreateDirectory(Path.Combine(box.Dest, "sub"));
                    string strData = Path.Combine(box.Dest, "sub/data.csv");
                    File.WriteAllText(strData, "x");
                    // The data file is read-only, so the assert that the destination is gone also
                    // shows that uninstall can delete read-only files.
                    File.SetAttributes(strData, FileAttributes.ReadOnly);
                    string strSettings = Path.Combine(box.Root, "settings.ini");
                    IniFile settings = new IniFile(strSettings, true);
                    settings.Write("Settings", "InstallDir", box.Dest);
                    // `Keep` is not logged, so it must survive the uninstall, proving that only
                    // logged ini keys are cleared.
                    settings.Write("Settings", "Keep", "1");
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(strKey))
                    {
                        key.SetValue("DataPath", box.Dest);
                        // `Other` is not logged either, and after uninstall it must be the key's
                        // only value.
                        key.SetValue("Other", "1");
                    }

                    // The last argument names the log file: with "Streets2013" it becomes
                    // `TelbelorDataInstall_Streets2013.log` in the destination folder, as read
                    // back below.
                    UndoLog log = new UndoLog("Streets 2013 (Calgary)", "Calgary", box.Dest, "Streets2013");
                    log.m_listFiles.Add(strData);
                    log.m_listRegLocalMachineValues.Add(new UndoLog.RegistryValue(strKey, "DataPath"));
                    log.m_listIniFileValues.Add(new UndoLog.IniFileValue(strSettings, "Settings", "InstallDir"));
                    log.Write();
                    // The log is written a second time so the test can show that rewriting does
                    // not add a second pointer.
                    log.Write();

                    // One pointer per log, however often it is written.
                    Assert.Single(box.UndoPointers());
                    UndoLog read = UndoLog.Read(Path.Combine(box.Dest, "TelbelorDataInstall_Streets2013.log"));
                    Assert.Equal("Streets 2013 (Calgary)", read.m_strDescription);
                    Assert.Equal("Calgary", read.m_strProduct);
                    Assert.Equal(new[] { strData }, read.m_listFiles);
                    Assert.Equal("DataPath", read.m_listRegLocalMachineValues.Single().strValue);
                    UndoLog.IniFileValue iniValue = read.m_listIniFileValues.Single();
                    Assert.Equal(new[] { strSettings, "Settings", "InstallDir" }, new[] { iniValue.strIniFileName, iniValue.strSection, iniValue.strKey });

                    // Uninstall uses only the entries read back from disk, so this also checks
                    // that every list survived the round trip.
                    read.DoUninstall(null);
                    Assert.False(Directory.Exists(box.Dest));
                    Assert.Empty(box.UndoPointers());
                    // The logged ini key now reads back empty, while its neighbour `Keep` keeps
                    // "1".
                    Assert.Equal("", settings.Get("Settings", "InstallDir", false));
                    Assert.Equal("1", settings.Get("Settings", "Keep"));
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey))
                        Assert.Equal(new[] { "Other" }, key.GetValueNames());

                    // A log that can't be read is dropped with its pointer.
                    File.WriteAllText(box.ProgramData + "Uninstall/broken.ini", "[Uninstall]\nLogFilePath=" + box.Root + "/missing.log\n");
                    // The earlier assert left no pointers, so `broken.ini` is the only one. A log
                    // that cannot be read makes `Read` return null and removes that pointer too.
                    Assert.Null(UndoLog.Read(box.Root + "/missing.log"));
                    Assert.Empty(box.UndoPointers());
                }
                finally
                {
                    // With `false`, `DeleteSubKeyTree` does not throw when the key is missing, so
                    // cleanup works however far the test got.
                    Registry.LocalMachine.DeleteSubKeyTree(strKey, false);
                }
            }
        }

        [Fact]
        public void NewerVintageOfTheSameBaseNameSupersedesAndTakesOnlyAddOnData()
        {
            BaseVintage older = new BaseVintage("Calgary", "Calgary Streets 2012", "CalgaryStreets", "2012.4");
            // Product and base name differ here from the older vintage only in letter case, so
            // they are compared ignoring case, and 2013.1 beats 2012.4.
            BaseVintage newer = new BaseVintage("CALGARY", "Calgary Streets 2013", "calgarystreets", "2013.1");
            Assert.True(newer.NewerVintage(older));
            Assert.False(older.NewerVintage(newer));
            // An identical vintage is not newer, and neither is one from another product
            // ("Explorer"), even with a lower version.
            Assert.False(newer.NewerVintage(new BaseVintage("Calgary", "Calgary Streets 2013", "CalgaryStreets", "2013.1")));
            Assert.False(newer.NewerVintage(new BaseVintage("Explorer", "Calgary Streets 2012", "CalgaryStreets", "2012.4")));

            using (DataInstallSandbox box = new DataInstallSandbox("StoreReports2012.ini", "StoreReports2013.ini"))
            {
                // An older vintage of the content set: a newer one names the installed set's
                // description as its base name.
                IniFile older2012 = new IniFile(Path.Combine(box.Media, "StoreReports2012.ini"));
                // The 2012 settings start as a copy of the 2013 ones. Only the set name,
                // description and vintage are changed, so the two differ just in what the rule
                // compares.
                File.Copy(Path.Combine(box.Media, "StoreReports2013.ini"), older2012.m_strIniFile);
                older2012.Write("Install", "DataSet", "StoreReports2012");
                older2012.Write("Install", "Description", "Store Reports 2012");
                older2012.Write("Install", "DbSetVintage", "2012.1");
                // The newer set's base name is the older set's description, and that link is what
                // makes the 2013 set supersede the installed 2012 one.
                new IniFile(Path.Combine(box.Media, "StoreReports2013.ini")).Write("Install", "DbSetBaseName", "Store Reports 2012");
                box.Silent(box.Media, true, "/Install", "Content:Store Reports 2012", "/Path", box.Dest);

                WizardUninstall uninstall = new WizardUninstall(false, true, "all", "");
                WizardInstall install = new WizardInstall(true, "all", "Content", false);
                // Only the 2013 set stays selected, so `AddOnData` compares the installed sets
                // against that one choice alone.
                install.m_ListSelectedNodes.RemoveAll(p => p.ToString() != "Store Reports 2013");
                AddOnData addOnData = new AddOnData(uninstall, install);
                // `Single` requires that exactly one installed set, the 2012 one, is superseded.
                IUninstall superseded = addOnData.m_ListAddOnOnly.Single();
                Assert.Equal("Store Reports 2012", superseded.ToString());

                // Only the add-on files go. The set's undo log and its pointer stay (checked
                // below), so a later full uninstall can still find it.
                superseded.RemoveAddOnDataOnly(null);
                Assert.False(File.Exists(box.ProgramData + "AddOnData/Macros/StoreReports2012.ini"));
                Assert.False(File.Exists(box.ProgramData + "AddOnData/Samples/StoreReports2012.ini"));
                Assert.True(File.Exists(Path.Combine(box.Dest, "TelbelorDataInstall_StoreReports2012.log")));
                Assert.Single(box.UndoPointers());
            }
        }

        [Fact]
        public void InstallTreeSelectionStringsJoinProductsAndSets()
        {
            // The 2012 and ZIP sets carry ",false". The next test shows this makes the file's
            // `Constants.DataSets` entry false and leaves its set unselected.
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2012.ini,false", "CalgaryStreets2013.ini", "ZipCentroids2013.ini,false"))
            {
                List<BaseVintage> vintages = new List<BaseVintage>();
                List<InstallProduct> sets = new List<InstallProduct>();
                foreach (string strIni in new[] { "CalgaryStreets2012.ini", "CalgaryStreets2013.ini", "ZipCentroids2013.ini" })
                {
                    IniFile ini = new IniFile(Path.Combine(box.Media, strIni));
                    // Both product types share one vintages list, which each constructor receives.
                    sets.Add(strIni.StartsWith("Zip") ? (InstallProduct)new CentroidCoder(ini, vintages) : new Calgary(ini, vintages));
                }
                sets[1].m_bSelected = true;
                ListInstallEnumerator tree = new ListInstallEnumerator(sets, new List<string> { "Calgary Datasets", "Geocoders" });

                // `SelectAll` joins the product names with "^".
                Assert.Equal("Calgary Datasets^Geocoders", tree.SelectAll());
                // A product with a selected set names it; one without is named bare.
                Assert.Equal("Calgary Datasets|Calgary Streets 2013^Geocoders", tree.LimitSelection());
                // A child node id is "product|set", the same form that `LimitSelection` uses for a
                // single chosen set.
                Assert.Equal(new[] { "Calgary Datasets|Calgary Streets 2012", "Calgary Datasets|Calgary Streets 2013" }, tree.GetChildren("Calgary Datasets").Select(n => n.TreeNodeId));
                // Translating node ids to the selected value and back returns the ids unchanged.
                Assert.Equal(new[] { "a|b", "c" }, tree.TranslateSelectedValueToTreeNode(tree.TranslateTreeNodeToSelectedValue(new[] { "a|b", "c" })));
                // An empty selection gives one empty node id, not an empty array.
                Assert.Equal(new[] { "" }, tree.TranslateSelectedValueToTreeNode(""));

                // The wizard's own tree: read back, "product|set" picks one set, "product" all of it.
                Directory.SetCurrentDirectory(box.Media);
                // `Constants` is static and is reloaded here once the working directory is the
                // media folder. This is one reason the collection runs serially.
                Constants.ReadIni(new string[0]);
                WizardInstall install = new WizardInstall(false, "all", "", false);
                // A product without a preselected set is named bare, so all of it is selected.
                install.GetSelectedNodes();
                // Calgary has its 2013 set preselected, so only that set is picked. ZIP Centroids
                // has none, so it is named bare and its whole product is selected. The names are
                // sorted so that node order does not matter.
                Assert.Equal(new[] { "Calgary Streets 2013", "ZIP Centroids 2013" }, install.m_ListSelectedNodes.Select(p => p.ToString()).OrderBy(x => x));
                DataInstallSandbox.Find<System.Windows.Forms.Button>(install, "button_InstallAll").PerformClick();
                // After "Install All" both Calgary sets and the ZIP set are selected: 3 in total.
                Assert.Equal(3, install.GetSelectedNodes());
            }
        }

        [Fact]
        public void InstallListsOnlySetsForTheInstalledVersionAndPreselectsAsMarked()
        {
            using (DataInstallSandbox box = new DataInstallSandbox("CalgaryStreets2012.ini,false", "CalgaryStreets2013.ini", "ZipCentroids2013.ini", "OldMaps.ini"))
            {
                // A maximum of 9.5 is below the 9999.99 used when no program is installed, so the
                // ZIP set drops out. The 2012 set's minimum of 8.6 still lets it through.
                new IniFile(Path.Combine(box.Media, "ZipCentroids2013.ini")).Write("AlroVia", "MaximumCompatibleVersion", "9.5");
                // Old-style map settings with a data set that has no description are not listed.
                File.WriteAllText(Path.Combine(box.Media, "OldMaps.ini"), "[AlroVia]\nProduct=DalladexMap\n[Install]\nDataSet=MapA\nDescription=Map A\nDataSet1=MapB\n");
                new IniFile(Path.Combine(box.Media, "CalgaryStreets2012.ini")).Write("AlroVia", "MinimumCompatibleVersion", "8.6");
                Directory.SetCurrentDirectory(box.Media);
                Constants.ReadIni(new string[0]);
                Assert.False(Constants.DataSets["CalgaryStreets2012.ini"]);

                WizardInstall install = new WizardInstall(true, "all", "", false);
                // No program installed counts as the newest version (9999.99).
                Assert.Equal(new[] { "Calgary Streets 2012", "Calgary Streets 2013" }, install.m_ListSelectedNodes.Select(p => p.ToString()));
                // The 2012 set is listed but not preselected, matching its ",false" flag.
                Assert.False(install.m_ListSelectedNodes[0].m_bSelected);
                Assert.True(install.m_ListSelectedNodes[1].CheckUninstall());
            }
        }

        [Fact]
        public void BaseDescriptionDropsOnlyTheOwnProductSuffix()
        {
            // "(Dalladex Maps)" is dropped for product `DalladexMap`, so the suffix need not spell
            // the product name exactly.
            Assert.Equal("Streets 2020", WizardUninstall.GetBaseDescription(new UndoLog("Streets 2020 (Dalladex Maps)", "DalladexMap", "/nonexistent", "x")));
            // "(Canada)" and "(Allocate)" don't name the log's product, so they stay.
            Assert.Equal("Streets 2020 (Canada)", WizardUninstall.GetBaseDescription(new UndoLog("Streets 2020 (Canada)", "DalladexMap", "/nonexistent", "x")));
            Assert.Equal("Demographics (Allocate)", WizardUninstall.GetBaseDescription(new UndoLog("Demographics (Allocate)", "Portfolio", "/nonexistent", "x")));
            // Letter case and spaces are ignored here: "(zip 9 coder)" counts as the suffix of
            // `Zip9Coder`.
            Assert.Equal("ZIP 9", WizardUninstall.GetBaseDescription(new UndoLog("ZIP 9 (zip 9 coder)", "Zip9Coder", "/nonexistent", "x")));
            // Only a trailing parenthesis is dropped. A leading one stays even when it names the
            // product.
            Assert.Equal("(Calgary) Streets", WizardUninstall.GetBaseDescription(new UndoLog("(Calgary) Streets", "Calgary", "/nonexistent", "x")));
        }
    }
}
