/*
 * Exercises IniFile on files written to fresh temporary folders. The tests cover case-insensitive
 * lookup with trimming and unquoting, and writing or deleting keys while every other line stays as
 * written. They also cover creating the file only on request, and the numbered list and data-set
 * readers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TaldaRio;
using Xunit;

namespace Tests
{
    public class IniFileTests
    {
        private static string NewIni(string strText)
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "ini_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            string strFile = Path.Combine(strFolder, "Test.ini");
            File.WriteAllText(strFile, strText);
            return strFile;
        }

        [Fact]
        public void ReadsAndWritesKeepingTheRestOfTheFile()
        {
            string strFile = NewIni("; comment\n[AlroVia]\nProduct = Guzzler \nName=\"Quoted\"\n[Other]\nKey=1\n");
            IniFile ini = new IniFile(strFile);
            // Section and key match regardless of case; the value is trimmed, and the quotes
            // around Name's value are removed.
            Assert.Equal("Guzzler", ini.Get("alrovia", "PRODUCT"));
            Assert.Equal("Quoted", ini.Get("AlroVia", "Name"));
            // A missing key throws unless the third argument is false, which gives an empty
            // string; a missing section returns the supplied default.
            Assert.Throws<Exception>(() => ini.Get("AlroVia", "Missing"));
            Assert.Equal("", ini.Get("AlroVia", "Missing", false));
            Assert.Equal("dflt", ini.Get("Nowhere", "Key", "dflt"));

            ini.Write("AlroVia", "Vintage", "2013");
            ini.Write("Other", "Key", "2");
            ini.Write("New", "A", "b");
            ini.DeleteKey("AlroVia", "Name");
            string[] lines = File.ReadAllLines(strFile);
            // Key=2 is replaced in place, Vintage is appended at the end of its section, [New] is
            // added at the end of the file, and Name is removed. The untouched Product line keeps
            // its spaces.
            Assert.Equal(new[] { "; comment", "[AlroVia]", "Product = Guzzler ", "Vintage=2013", "[Other]", "Key=2", "[New]", "A=b" }, lines);
        }

        [Fact]
        public void CreatesFileAndFolderOnlyWhenAsked()
        {
            string strFile = Path.Combine(Path.GetTempPath(), "ini_" + Guid.NewGuid().ToString("N"), "sub", "x.ini");
            new IniFile(strFile, false);
            Assert.False(File.Exists(strFile));
            IniFile ini = new IniFile(strFile, true);
            Assert.True(File.Exists(strFile));
            // The stored path is made absolute.
            Assert.Equal(Path.GetFullPath(strFile), ini.m_strIniFile);
        }

        [Fact]
        public void NumberedListsAndDataSets()
        {
            string strFile = NewIni("[DataSets]\nDataSet1=A.ini\nDataSet2=B.ini, false\nDataSet4=D.ini\n");
            IniFile ini = new IniFile(strFile);
            Dictionary<string, bool> dataSets = new Dictionary<string, bool>();
            ini.ReadDataSets(dataSets);
            // DataSet3 is missing, so D.ini under DataSet4 is not read. An entry with no flag
            // counts as true, and ", false" makes it false.
            Assert.Equal(2, dataSets.Count);
            Assert.True(dataSets["A.ini"]);
            Assert.False(dataSets["B.ini"]);

            ini.WriteList("List", "File", new List<string> { "x", "y", "z" });
            ini.WriteList("List", "File", new List<string> { "p" });
            List<string> list = new List<string>();
            ini.ReadList("List", "File", list);
            // Writing the shorter list removes the extra numbered entries left by the longer one,
            // so only p is read back.
            Assert.Equal(new[] { "p" }, list);
        }
    }
}
