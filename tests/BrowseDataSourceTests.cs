/*
 * Exercises BrowseDataSource on a small CSV file written to the temp folder. It checks the column
 * facts, null cells and the notes flagged on odd cells. It also checks record selection and the
 * tab-delimited and XML clipboard texts built from that selection, and that a copy keeps its own
 * selection. The Selection class is tested alone for merging and splitting ranges, its record
 * limit and held-back events. A record count above the truncation limit is forced through
 * reflection to test capping and selection clipping.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using TaldaRio;
using Xunit;

namespace Tests
{
    public class BrowseDataSourceTests
    {
        /// <summary>
        /// Each call writes people.csv into a new GUID-named folder, so tests never read each
        /// other's files.
        /// </summary>
        private static string NewCsv(string strText)
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "browse_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            string strFile = Path.Combine(strFolder, "people.csv");
            File.WriteAllText(strFile, strText);
            return strFile;
        }

        [Fact]
        public void BrowsesCsvWithNullsNotesSelectionAndClipboard()
        {
            string strLong = new string('x', 300);
            // Four records under a three-field header: Ann has an empty City, Bob a quoted name
            // with leading spaces and a City holding a tab, Cy a 300-character Score, and Di's
            // line stops after City.
            string strFile = NewCsv("Name,City,Score\r\nAnn,,1.5\r\n\"  Bob\",\"a\tb\",2\r\nCy,Oslo," + strLong + "\r\nDi,Rome\r\n");
            using (BrowseDataSource source = new BrowseDataSource(strFile))
            {
                Assert.Equal(3, source.NumColumns);
                Assert.Equal(4, source.NumRecords);
                Assert.Equal("City", source.ColumnName(1));
                Assert.Equal("V_WString", source.ColumnType(1));
                // The size of a column is its longest cell, here Cy's 300-character Score.
                Assert.Equal("300", source.ColumnSize(2));
                Assert.True(source.IsStringColumn(0, false));
                Assert.Equal("4 records displayed, 3 fields, " + new FileInfo(strFile).Length + " bytes", source.DescriptiveText);

                // Empty cells and cells missing from a short line are null.
                Assert.True(source.IsNullCell(0, 1));
                // Di's line ends before Score, so record 3, column 2 is null.
                Assert.True(source.IsNullCell(3, 2));
                Assert.False(source.IsNullCell(2, 1));
                bool bNull;
                string strNote;
                Assert.Equal("[Null]", source.FieldValue(0, 1, out bNull, out strNote));
                Assert.True(bNull);
                Assert.Equal("Oslo", source.FieldValue(2, 1, out bNull, out strNote));
                Assert.False(bNull);
                Assert.Equal("", strNote);

                // Cells are addressed as (record, column).
                Assert.Equal("This cell has leading spaces.", source.GetNote(1, 0));
                Assert.Equal("This cell has embedded tabs.", source.GetNote(1, 1));
                Assert.Equal("This cell has >256 characters.", source.GetNote(2, 2));
                Assert.True(source.WarrantsNote(2, 2));
                Assert.False(source.WarrantsNote(0, 0));
                Assert.Equal("This cell has leading spaces, trailing spaces and embedded newlines.", BrowseDataSource.GetNote(" a\nb "));
                // The cell lengths add up without separators: "  Bob" (5) + "a\tb" (3) + "2" (1) =
                // 9.
                Assert.Equal(9, source.RecordLength(1));

                // Records 0, 1 and 3 selected, then 1 toggled off again and on.
                source.selection.ToggleSelected(3);
                source.selection.ToggleSelected(0);
                source.selection.ToggleSelected(1);
                // Records 0 and 1 merge into one range and 3 stands alone: two ranges holding
                // three records.
                Assert.Equal(2, source.selection.m_selection.Count);
                Assert.Equal(3, source.selection.Count());
                // Toggling returns the record's new state: false when it is taken out, true when
                // it is put back.
                Assert.False(source.selection.ToggleSelected(1));
                Assert.False(source.selection.IsSelected(1));
                Assert.True(source.selection.ToggleSelected(1));
                Assert.Equal("3 records selected", source.SelectionText);

                string strTab = source.ConstructTabDelimitedClipboardText(true, true, true, new bool[] { true, true, false });
                // Only the selected records 0, 1 and 3 appear, under a header, and the false entry
                // in the column mask drops Score. Ann's null City comes out empty, Bob's tab is
                // copied unescaped, and no line break follows the last record.
                Assert.Equal("Name\tCity\r\nAnn\t\r\n  Bob\ta\tb\r\nDi\tRome", strTab);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(source.ConstructTextInputClipboardXml(true, true, new bool[] { false, true, false }));
                XmlElement config = (XmlElement)doc.SelectSingleNode("/DalladexDocument/Nodes/Node/Properties/Configuration");
                Assert.Equal("3", ((XmlElement)config.SelectSingleNode("NumRows")).GetAttribute("value"));
                Assert.Equal("City", ((XmlElement)config.SelectSingleNode("Fields/Field")).GetAttribute("name"));
                // One r element per selected record; r[3] is Di, the third selected record (XPath
                // counts from 1), which is record 3 in the file.
                Assert.Equal(3, config.SelectNodes("Data/r").Count);
                Assert.Equal("Rome", config.SelectSingleNode("Data/r[3]/c").InnerText);

                // A text source has no extents to show on a map.
                double left, top, right, bottom;
                Assert.False(source.GetSpatialExtents(out left, out top, out right, out bottom));

                // A copy opens the same file and keeps its own selection.
                using (BrowseDataSource copy = new BrowseDataSource(source))
                {
                    copy.selection.ClearSelection();
                    Assert.Equal(3, source.selection.Count());
                    // The two-argument FieldValue overload reads from the copy's own open file.
                    Assert.Equal("Rome", copy.FieldValue(3, 1));
                }
            }
        }

        [Fact]
        public void SelectionMergesSplitsAndStopsAtItsLimit()
        {
            // A limit of 10 allows records 0 to 9.
            BrowseDataSource.Selection selection = new BrowseDataSource.Selection(10);
            int nChanged = 0;
            selection.SelectionChanged += () => nChanged++;
            foreach (long nRec in new long[] { 2, 4, 3, 6, 5 })
                selection.ToggleSelected(nRec);
            // 2..6 is one range; taking 4 out splits it.
            Assert.Single(selection.m_selection);
            Assert.False(selection.ToggleSelected(4));
            // Each SelectionObj is a start and a count: 2..3 and 5..6.
            Assert.Equal(new[] { new DataWrapC.SelectionObj(2, 2), new DataWrapC.SelectionObj(5, 2) }, selection.m_selection.ToArray());
            selection.SetSelected(5, true);
            // Five toggles plus the toggle of 4 make six events; SetSelected on an already
            // selected record adds none.
            Assert.Equal(6, nChanged);
            // Records at or past the limit are refused without an event.
            Assert.False(selection.ToggleSelected(10));
            Assert.False(selection.ToggleSelected(-1));
            Assert.Equal(6, nChanged);
            selection.SupressEvents = true;
            selection.ToggleSelected(9);
            Assert.Equal(6, nChanged);
            selection.SupressEvents = false;
            // An event held back while SupressEvents was set is raised once when it is cleared.
            Assert.Equal(7, nChanged);
            // The selected records are 2, 3, 5, 6 and 9.
            Assert.Equal(5, selection.Count());
        }

        [Fact]
        public void TruncationCapsTheCountAndClipsTheSelection()
        {
            using (BrowseDataSource source = new BrowseDataSource(NewCsv("A\n1\n")))
            {
                long nLimit = source.TruncationLimit;
                // A source larger than the limit: the count the reader gave is replaced.
                typeof(BrowseDataSource).GetField("numRecords_USE_PROPERTY_VERSION_NOT_THIS_ONE", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, nLimit + 100);
                Assert.True(source.Truncating);
                Assert.Equal(nLimit, source.NumRecords);
                // The full count appears in exponent form after the displayed count.
                Assert.Contains(" of 2.147E+009 records displayed", source.DescriptiveText);

                source.selection.m_selection.Add(new DataWrapC.SelectionObj(0, 1));
                source.selection.m_selection.Add(new DataWrapC.SelectionObj(nLimit - 5, 10));
                source.selection.m_selection.Add(new DataWrapC.SelectionObj(nLimit + 20, 3));
                source.TruncateSelection();
                // A range wholly below the limit is kept. The range from nLimit - 5 with count 10
                // is cut to its five records below the limit. The range starting past the limit is
                // dropped.
                Assert.Equal(new[] { new DataWrapC.SelectionObj(0, 1), new DataWrapC.SelectionObj(nLimit - 5, 5) }, source.selection.m_selection.ToArray());
            }
        }
    }
}
