/*
 * Tests the HDFS tree enumerator and the HDFS browser opened by CallBuildQuery, passing temporary
 * local folders as the connection. Root and child nodes from TreeEnumeratorHDFS are summarised as
 * one string of ids and flags, and unreachable paths are expected to give a single unselectable
 * error node. The browser test runs the blocking CallBuildQuery constructor while a timer finds
 * the open HDFS_BrowserGUI and works its controls. It then reads the connection and path that come
 * back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TaldaRio;
using TaldaRio.Hdfs;
using TaldaRio.TreeEnumerator;
using Xunit;

namespace Tests
{
    public class HdfsTests
    {
        /// <summary>A folder served as the HDFS file system: /beta/, /alpha/deep.csv, and files.</summary>
        private static string NewHdfsRoot()
        {
            string strRoot = Path.Combine(Path.GetTempPath(), "hdfs_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strRoot, "beta"));
            Directory.CreateDirectory(Path.Combine(strRoot, "alpha"));
            // The upper-case Mid.CSV and the .txt file exercise the case handling of the filter
            // regex and the unfiltered listing.
            File.WriteAllText(Path.Combine(strRoot, "alpha", "deep.csv"), "x");
            foreach (string strName in new[] { "zeta.csv", "Mid.CSV", "notes.txt" })
                File.WriteAllText(Path.Combine(strRoot, strName), "x");
            return strRoot;
        }

        private static string Describe(IEnumerable<ITreeEnumerator_Node> nodes)
        {
            // Each node becomes its id, then + when it has children and * when selectable, so a
            // folder reads as /alpha+ and a file as /zeta.csv*.
            return string.Join(" ", nodes.Select(n => n.TreeNodeId + (n.HasChildren ? "+" : "") + (n.IsSelectable ? "*" : "")));
        }

        [Fact]
        public void TreeEnumeratorListsFoldersFirstThenFilesMatchingTheRegex()
        {
            string strRoot = NewHdfsRoot();
            TreeEnumeratorHDFS tree = new TreeEnumeratorHDFS("/", strRoot, "\\.csv$");
            // Folders come first and are listed whatever the regex; \.csv$ keeps Mid.CSV, so
            // matching ignores case, and drops notes.txt.
            Assert.Equal("/alpha+ /beta+ /Mid.CSV* /zeta.csv*", Describe(tree.GetRootNodes()));
            Assert.Equal("/alpha/deep.csv*", Describe(tree.GetChildren("/alpha")));
            // With no regex every file is listed.
            Assert.Equal("/alpha+ /beta+ /Mid.CSV* /notes.txt* /zeta.csv*", Describe(new TreeEnumeratorHDFS("/", strRoot).GetRootNodes()));
        }

        [Fact]
        public void UnreachablePathGivesOneErrorNodeAndEmptyFolderNone()
        {
            string strRoot = NewHdfsRoot();
            TreeEnumeratorHDFS tree = new TreeEnumeratorHDFS("/", strRoot);
            List<ITreeEnumerator_Node> nodes = tree.GetChildren("/missing").ToList();
            Assert.Single(nodes);
            Assert.Equal("Could not connect to WebHDFS Server", nodes[0].Description);
            // The error node's id is the requested path followed by \Error, and it is not
            // selectable.
            Assert.Equal("/missing\\Error", nodes[0].TreeNodeId);
            Assert.False(nodes[0].IsSelectable);
            // An existing empty folder yields no nodes at all, not an error node.
            Assert.Empty(tree.GetChildren("/beta"));
            // A missing root folder gives a single error node from GetRootNodes as well.
            Assert.Equal("Could not connect to WebHDFS Server", new TreeEnumeratorHDFS("/", strRoot + "_gone").GetRootNodes().Single().Description);
        }

        /// <summary>
        /// Shows CallBuildQuery's HDFS browser for nFormat with a timer that hands the open
        /// browser to answer, and returns the call.
        /// </summary>
        private static CallBuildQuery BrowseHdfs(int nFormat, string strConnection, string strPrevPath, Action<HDFS_BrowserGUI, TreeEnumeratorGUI> answer)
        {
            // CallBuildQuery shows the browser modally from its constructor; this WinForms timer
            // ticks inside that modal loop and keeps trying until the browser is open.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                HDFS_BrowserGUI form = Application.OpenForms.OfType<HDFS_BrowserGUI>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                answer(form, form.Controls.OfType<TreeEnumeratorGUI>().Single());
            };
            timer.Start();
            try
            {
                return new CallBuildQuery(nFormat, strConnection, strPrevPath, "", Path.GetTempPath(), null, null, Point.Empty);
            }
            finally
            {
                timer.Dispose();
            }
        }

        [Fact]
        public void CallBuildQueryBrowsesHdfsAndReturnsConnectionAndPath()
        {
            string strRoot = NewHdfsRoot();
            string strOther = NewHdfsRoot();
            File.WriteAllText(Path.Combine(strOther, "beta", "inner.csv"), "x");
            string strPreselected = null;
            // The previous path is expected to be preselected; after connecting to the second
            // folder and choosing /beta/inner.csv, both parts of the connection|path result must
            // change.
            CallBuildQuery call = BrowseHdfs(52, strRoot, "/alpha/deep.csv", (form, picker) =>
            {
                strPreselected = picker.GetSelection();
                form.Controls.Find("textBox_Connection", true)[0].Text = strOther;
                form.Controls.OfType<Button>().Single(b => b.Text == "Connect").PerformClick();
                int nFound, nNotFound;
                picker.SetSelection(new[] { "/beta/inner.csv" }, out nFound, out nNotFound);
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            });
            Assert.Equal("/alpha/deep.csv", strPreselected);
            Assert.Equal(strOther + "|/beta/inner.csv", call.m_strResult);
            // The final connection differs from the one passed in, so this reports true.
            Assert.True(call.BuildQueryChangedConnection());

            // Connect, OK and Cancel lie inside the window.
            bool bButtonsInside = false;
            // With no previous path, Cancel yields an empty result and leaves the connection
            // unchanged.
            call = BrowseHdfs(53, strRoot, "", (form, picker) =>
            {
                bButtonsInside = form.Controls.OfType<Button>().All(b => form.ClientRectangle.Contains(b.Bounds));
                form.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick();
            });
            Assert.True(bButtonsInside);
            Assert.Equal("", call.m_strResult);
            Assert.False(call.BuildQueryChangedConnection());
        }
    }
}
