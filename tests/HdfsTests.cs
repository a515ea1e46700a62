using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            File.WriteAllText(Path.Combine(strRoot, "alpha", "deep.csv"), "x");
            foreach (string strName in new[] { "zeta.csv", "Mid.CSV", "notes.txt" })
                File.WriteAllText(Path.Combine(strRoot, strName), "x");
            return strRoot;
        }

        private static string Describe(IEnumerable<ITreeEnumerator_Node> nodes)
        {
            return string.Join(" ", nodes.Select(n => n.TreeNodeId + (n.HasChildren ? "+" : "") + (n.IsSelectable ? "*" : "")));
        }

        [Fact]
        public void TreeEnumeratorListsFoldersFirstThenFilesMatchingTheRegex()
        {
            string strRoot = NewHdfsRoot();
            TreeEnumeratorHDFS tree = new TreeEnumeratorHDFS("/", strRoot, "\\.csv$");
            Assert.Equal("/alpha+ /beta+ /Mid.CSV* /zeta.csv*", Describe(tree.GetRootNodes()));
            Assert.Equal("/alpha/deep.csv*", Describe(tree.GetChildren("/alpha")));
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
            Assert.Equal("/missing\\Error", nodes[0].TreeNodeId);
            Assert.False(nodes[0].IsSelectable);
            Assert.Empty(tree.GetChildren("/beta"));
            Assert.Equal("Could not connect to WebHDFS Server", new TreeEnumeratorHDFS("/", strRoot + "_gone").GetRootNodes().Single().Description);
        }
    }
}
