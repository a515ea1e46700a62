/*
 * Silently installs a street map data set into a DataInstallSandbox, then checks that
 * ReferenceBaseMaps lists it by display name and resolves its value to the installed map file. The
 * Collection attribute groups it with the other DataInstall tests, which xUnit does not run in
 * parallel with each other. Cleanup uninstalls the set and waits until its settings file and log
 * are gone. It then removes only those common data folders that this test created and that are now
 * empty.
 */
using System;
using System.IO;
using System.Linq;
using PortfolioDataManager;
using TaldaRio;
using Xunit;

namespace Tests
{
    [Collection("DataInstall")]
    public class ReferenceBaseMapsTests
    {
        [Fact]
        public void LoadMapsListsTheMapsSetDataInstallInstalled()
        {
            // TelbelorLib_Dll_API reads the common application data folder itself, so the map's
            // settings go there (the rest stays in the sandbox) and the set is uninstalled after.
            string strProgramDataFolder = Constants.ProgramDataFolder;
            string strCommon = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string[] folders = { "Dalladex/DataProducts/DataSets/Maps", "Dalladex/DataProducts/DataSets", "Dalladex/DataProducts/Uninstall", "Dalladex/DataProducts", "Dalladex" };
            // Folders that already existed are excluded, so cleanup never removes them; the list
            // runs deepest first, so children are emptied before their parents are checked.
            string[] newFolders = folders.Select(f => Path.Combine(strCommon, f)).Where(f => !Directory.Exists(f)).ToArray();
            string strMapIni = Path.Combine(strCommon, folders[0], "StreetMapUS2013.ini");
            using (DataInstallSandbox box = new DataInstallSandbox("StreetMap2013.ini"))
            {
                // Reassigns the value read before the sandbox was created, so the map's settings
                // land in the common folder the library reads.
                Constants.ProgramDataFolder = strProgramDataFolder;
                try
                {
                    box.Silent(box.Media, true, "/Install", "all", "/Path", box.Dest);

                    ReferenceBaseMaps maps = new ReferenceBaseMaps();
                    maps.LoadMaps();
                    TNameValuePair<string> map = maps.baseMapConversionList.Single(m => m.m_strName == "Street Map US 2013");
                    Assert.Equal("StreetMapUS2013", map.m_oValue);
                    string strPath = maps.GetPathToMap(map.m_oValue);
                    Assert.Equal(Path.Combine(box.Dest, "StreetMap2013.map"), strPath);
                    Assert.True(File.Exists(strPath));
                }
                finally
                {
                    box.Silent(box.Media, false, "/Uninstall", "DalladexMap:Street Map US 2013");
                    // Waits until uninstall has removed the settings file and the log, so the
                    // folder checks below see their final contents.
                    DataInstallSandbox.Pump(() => !File.Exists(strMapIni) && !File.Exists(box.ProgramLog));
                    foreach (string strFolder in newFolders)
                    {
                        if (Directory.Exists(strFolder) && !Directory.EnumerateFileSystemEntries(strFolder).Any())
                            Directory.Delete(strFolder);
                    }
                }
            }
        }
    }
}
