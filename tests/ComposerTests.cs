/*
 * These tests drive ComposerWrapper, which holds one XML document at a time and hands out IntPtr
 * handles for its nodes. They cover opening from a file or a string, walking elements by name,
 * reading and writing typed properties, adding and removing children, rendering to text or XML,
 * and closing. They also check the static helpers that map file extensions to format names and
 * browse filter strings, and the base64 encode and decode pair. The instance tests keep the order
 * Open or OpenFromMemory, then calls on handles, then Close. Every failure, including a call after
 * Close, comes back as ComposerError.
 */
using System;
using System.IO;
using TaldaRio;
using Xunit;

namespace Tests
{
    public class ComposerTests
    {
        /// <summary>
        /// Two item elements with a note between them, so GetNext by name has to skip the note, and
        /// the rendered text shows that the note keeps its place.
        /// </summary>
        private const string Report =
            "<report title=\"Sales\"><item name=\"a\" count=\"3\"/><note/><item name=\"b\" count=\"7\"/></report>";

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets its own folder;
            // the folder is left behind after the test.
            string strFolder = Path.Combine(Path.GetTempPath(), "composer_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        [Fact]
        public void OpensWalksEditsAndRendersADocument()
        {
            string strFolder = NewFolder();
            string strFile = Path.Combine(strFolder, "report.xml");
            File.WriteAllText(strFile, Report);

            ComposerWrapper composer = new ComposerWrapper();
            composer.Open(strFile, strFolder, "");
            // GetDocument gives the handle of the document itself, and GetFirst with a name
            // returns its first child element of that name, here the root element.
            IntPtr root = composer.GetFirst(composer.GetDocument(), "report");
            IntPtr first = composer.GetFirst(root, "item");
            IntPtr second = composer.GetNext(first, "item");
            Assert.Equal("a", composer.GetPropertyString(first, "name"));
            Assert.Equal(7, composer.GetPropertyInt(second, "count"));
            // The end of the siblings comes back as IntPtr.Zero, and a property that is not there
            // reads as null rather than throwing.
            Assert.Equal(IntPtr.Zero, composer.GetNext(second, "item"));
            Assert.Null(composer.GetPropertyString(second, "missing"));

            // SetProperty has bool, double and int overloads; the render below shows new
            // properties after the existing ones, and count is changed in place.
            composer.SetProperty(second, "shown", true);
            composer.SetProperty(second, "ratio", 2.5);
            composer.SetProperty(second, "count", 8);
            Assert.True(composer.GetPropertyBool(second, "shown"));
            Assert.Equal(2.5, composer.GetPropertyDouble(second, "ratio"));
            Assert.Equal(8, composer.GetPropertyInt(second, "count"));

            IntPtr added = composer.CreateElement("item");
            composer.SetProperty(added, "name", "new");
            // Index 1 inserts between the first item and the note, so after the removal the order
            // is new, note, b, which is what the render expects.
            composer.AddChild(root, added, 1);
            // RemoveChild returns 1 when it takes the child out of that parent.
            Assert.Equal(1, composer.RemoveChild(root, first));
            Assert.Equal("new", composer.GetPropertyString(composer.GetFirst(root, "item"), "name"));

            string strText = Path.Combine(strFolder, "report.txt");
            // GetFormat maps .txt to "text"; that format writes each element on its own line, with
            // two spaces of indent per level and attributes as name="value".
            composer.RenderDocument(strText, ComposerWrapper.GetFormat(strText), strFolder, 0, "");
            composer.Close();
            // 2.5 is joined to the string with the current culture's formatting, so the expected
            // text follows the test host's decimal separator.
            Assert.Equal("report title=\"Sales\"\n  item name=\"new\"\n  note\n  item name=\"b\" count=\"8\" shown=\"true\" ratio=\"" + 2.5 + "\"\n",
                File.ReadAllText(strText));

            // Nothing was saved back to report.xml, so the string read here is the original
            // Report.
            composer.OpenFromMemory(File.ReadAllText(strFile), strFolder, "");
            // An empty name makes GetFirst return the first child whatever its element name.
            root = composer.GetFirst(composer.GetDocument(), "");
            Assert.Equal("Sales", composer.GetPropertyString(root, "title"));
            composer.Close();
            // A handle taken before Close is no longer usable after it.
            Assert.Throws<ComposerError>(() => composer.GetFirst(root, "item"));
        }

        [Fact]
        public void FormatListGivesBrowseStringsAndFileFormats()
        {
            // true gives only the XML entry and false only the text entry, and each entry ends in
            // "|"; the total string joins both, XML first.
            Assert.Equal("XML Document (*.xml)|*.xml|", ComposerWrapper.BuildBrowseFormatString(true));
            Assert.Equal("Text Rendering (*.txt, *.text)|*.txt;*.text|", ComposerWrapper.BuildBrowseFormatString(false));
            Assert.Equal("XML Document (*.xml)|*.xml|Text Rendering (*.txt, *.text)|*.txt;*.text|", ComposerWrapper.BuildTotalBrowseFormatString());

            // Extensions match without regard to case, so .TEXT gives index 1; xml is 0, and an
            // unknown extension gives -1.
            Assert.Equal(1, ComposerWrapper.GetFormatIndex("/tmp/out.TEXT"));
            Assert.Equal(0, ComposerWrapper.GetFormatIndex("/tmp/out.xml"));
            Assert.Equal(-1, ComposerWrapper.GetFormatIndex("/tmp/out.pdf"));
            Assert.Equal("text", ComposerWrapper.GetFormat("/tmp/out.txt"));
            // A path with no extension falls back to "xml".
            Assert.Equal("xml", ComposerWrapper.GetFormat("/tmp/out"));

            string strFormat;
            // Braced names such as "{Temporary Text}" count as default formats and hand back their
            // format name through the out parameter.
            Assert.True(ComposerWrapper.IsDefaultFormat("{Temporary Text}", out strFormat));
            Assert.Equal("text", strFormat);
            Assert.False(ComposerWrapper.IsDefaultFormat("{Temporary PDF}", out strFormat));
        }

        [Fact]
        public void OpenRenderCloseWritesTheFileAndFailuresBecomeComposerErrors()
        {
            string strFolder = NewFolder();
            string strOut = Path.Combine(strFolder, "out.xml");
            // OpenRenderClose parses the string, renders it to the file in the given format and
            // closes, all in one call.
            ComposerWrapper.OpenRenderClose(Report, strFolder, "", strOut, "xml", strFolder, 0, "");
            // Comparing the document elements after a load with PreserveWhitespace off ignores any
            // XML declaration or indentation in the written file.
            Assert.Equal(new System.Xml.XmlDocument { InnerXml = Report }.OuterXml,
                new System.Xml.XmlDocument { InnerXml = File.ReadAllText(strOut) }.DocumentElement.OuterXml);

            ComposerError err = Assert.Throws<ComposerError>(() =>
                ComposerWrapper.OpenRenderClose(Report, strFolder, "", strOut, "pdf", strFolder, 0, ""));
            // An unknown format fails, and its message names the format; the unclosed item below
            // fails in parsing.
            Assert.Contains("pdf", err.Message);
            Assert.Throws<ComposerError>(() =>
                ComposerWrapper.OpenRenderClose("<report><item></report>", strFolder, "", strOut, "xml", strFolder, 0, ""));

            string strNotXml = Path.Combine(strFolder, "notes.xml");
            File.WriteAllText(strNotXml, "plain words, no markup");
            ComposerWrapper composer = new ComposerWrapper();
            err = Assert.Throws<ComposerError>(() => composer.Open(strNotXml, strFolder, ""));
            // A file that is not XML fails on Open, and the message names the file.
            Assert.Contains("notes.xml", err.Message);
            Assert.Throws<ComposerError>(() => composer.OpenFromMemory("<a><b></a>", strFolder, ""));

            composer.OpenFromMemory(Report, strFolder, "");
            IntPtr root = composer.GetFirst(composer.GetDocument(), "report");
            // The arguments are swapped, so the root is not a child of the item, and the call
            // throws.
            Assert.Throws<ComposerError>(() => composer.RemoveChild(composer.GetFirst(root, "item"), root));
            // The failure is over once reported: the next call goes through.
            Assert.Equal("Sales", composer.GetPropertyString(root, "title"));
            composer.Close();
            // After Close every call fails with the same "No document" message.
            Assert.Equal("No document", Assert.Throws<ComposerError>(() => composer.ClearExpansions()).Message);
        }

        [Fact]
        public void EncodesAndDecodesAFile()
        {
            byte[] data = new byte[1000];
            // Seed 5 gives the same bytes on every run.
            new Random(5).NextBytes(data);
            string strEncoded;
            // The result is plain base64, and the return value is its length in characters.
            int nLen = ComposerWrapper.EncodeFileForXMLOutput(data, out strEncoded);
            Assert.Equal(Convert.ToBase64String(data), strEncoded);
            Assert.Equal(strEncoded.Length, nLen);

            byte[] decoded = new byte[data.Length];
            // Decode takes the text, its length and the expected byte count, and fills the buffer
            // the caller supplies.
            ComposerWrapper.DecodeFileFromXMLInput(strEncoded, nLen, data.Length, decoded);
            Assert.Equal(data, decoded);
        }
    }
}
