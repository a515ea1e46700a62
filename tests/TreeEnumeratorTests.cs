/*
 * Builds small directory, XML, CSV and mock trees in fresh temporary folders, drives a
 * TreeEnumeratorGUI picker by ticking nodes, and checks both the value GetSelection saves and what
 * SetSelection restores from it. NewPicker and Node give each test a picker whose levels are
 * loaded on demand by expanding along a path of node texts. Checked reads back which loaded nodes
 * carry a tick. PickSaveRestore is the round trip most tests share: it ticks, compares the saved
 * value, restores it into a second picker over a second enumerator, and requires every ticked path
 * to be found and the value to come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TaldaRio.TreeEnumerator;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tree picker: a user ticks nodes, the selection is saved as the enumerator's value, and
    /// a new picker restores it from that value, as the install and uninstall wizards do.
    /// </summary>
    public class TreeEnumeratorTests
    {
        private static string NewFolder()
        {
            // The "N" format gives the GUID as plain hex with no hyphens, so each call names a
            // distinct folder and tests never see each other's files.
            string strFolder = Path.Combine(Path.GetTempPath(), "tree_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>
        /// Folder with a/x.txt, a/y.dat, a/b/z.txt and c.txt.
        /// </summary>
        private static string NewDirectoryTree()
        {
            string strFolder = NewFolder();
            Directory.CreateDirectory(Path.Combine(strFolder, "a", "b"));
            File.WriteAllText(Path.Combine(strFolder, "a", "x.txt"), "x");
            File.WriteAllText(Path.Combine(strFolder, "a", "y.dat"), "y");
            File.WriteAllText(Path.Combine(strFolder, "a", "b", "z.txt"), "z");
            File.WriteAllText(Path.Combine(strFolder, "c.txt"), "c");
            return strFolder;
        }

        private static TreeEnumeratorGUI NewPicker(ITreeEnumerator treeEnumerator)
        {
            TreeEnumeratorGUI gui = new TreeEnumeratorGUI();
            // Expanding with null comes before any lookup, so that Node can search the root level.
            gui.Init(treeEnumerator, false);
            gui.ExpandTreeNode(null);
            return gui;
        }

        /// <summary>
        /// The node reached by the given texts from the roots, expanding on the way.
        /// </summary>
        private static TreeNode Node(TreeEnumeratorGUI gui, params string[] texts)
        {
            // The cast assumes the picker's first control is its tree view; Checked relies on the
            // same assumption.
            TreeNodeCollection nodes = ((TreeView)gui.Controls[0]).Nodes;
            TreeNode found = null;
            foreach (string strText in texts)
            {
                found = null;
                // There is no break, so if two siblings share a text the last one wins.
                foreach (TreeNode node in nodes)
                {
                    if (node.Text == strText)
                        found = node;
                }
                Assert.True(found != null, "no node " + strText);
                // Each matched node is expanded before its children are searched, so lazily loaded
                // levels exist. The last node is expanded too, which is how Node(restored, "a",
                // "b") alone loads z.txt.
                gui.ExpandTreeNode(found);
                nodes = found.Nodes;
            }
            return found;
        }

        /// <summary>
        /// Texts of the checked nodes that are loaded, parents joined to children with '/'.
        /// </summary>
        private static List<string> Checked(TreeEnumeratorGUI gui)
        {
            List<string> list = new List<string>();
            AddChecked(((TreeView)gui.Controls[0]).Nodes, "", list);
            return list;
        }

        private static void AddChecked(TreeNodeCollection nodes, string strPrefix, List<string> list)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked)
                    list.Add(strPrefix + node.Text);
                // Recursion also descends into unchecked nodes, but only through loaded ones, and
                // it lists a parent before its children in tree order, e.g. "A", "A/A1",
                // "A/A1/A11", "A/A2".
                AddChecked(node.Nodes, strPrefix + node.Text + "/", list);
            }
        }

        /// <summary>
        /// Ticks the nodes, checks the saved value, restores it into a new picker over a new
        /// enumerator and gives that picker.
        /// </summary>
        private static TreeEnumeratorGUI PickSaveRestore(Func<ITreeEnumerator> newEnumerator, string strExpected, params string[][] paths)
        {
            TreeEnumeratorGUI gui = NewPicker(newEnumerator());
            foreach (string[] path in paths)
                Node(gui, path).Checked = true;
            string strSaved = gui.GetSelection();
            Assert.Equal(strExpected, strSaved);

            // A second enumerator is used so that the restore cannot depend on state left behind
            // by the first picker.
            ITreeEnumerator treeEnumerator = newEnumerator();
            TreeEnumeratorGUI restored = NewPicker(treeEnumerator);
            int nFound, nNotFound;
            // nFound must equal the number of ticked paths. For example, in the mock test the two
            // paths "Item 2" and "Item 3/Child Item 1" save as "1\r\n20" and restore as 2 found.
            restored.SetSelection(treeEnumerator.TranslateSelectedValueToTreeNode(strSaved), out nFound, out nNotFound);
            Assert.Equal(paths.Length, nFound);
            Assert.Equal(0, nNotFound);
            Assert.Equal(strSaved, restored.GetSelection());
            return restored;
        }

        [Fact]
        public void DirectoryPicksFilesInSubfolders()
        {
            string strFolder = NewDirectoryTree();
            string strZ = Path.Combine(strFolder, "a", "b", "z.txt");
            // The saved value is the full file paths joined by "\r\n" in tree order, so a/b/z.txt
            // comes before c.txt.
            TreeEnumeratorGUI restored = PickSaveRestore(() => new TreeEnumeratorDirectory(strFolder, "*.txt"),
                strZ + "\r\n" + Path.Combine(strFolder, "c.txt"),
                new[] { "a", "b", "z.txt" }, new[] { "c.txt" });
            Assert.Equal(new[] { "a/b/z.txt", "c.txt" }, Checked(restored));
            // The wildcard keeps y.dat out.
            Assert.Equal(2, Node(restored, "a").Nodes.Count);
        }

        [Fact]
        public void XmlPicksKeyedNodes()
        {
            string strFile = Path.Combine(NewFolder(), "tree.xml");
            File.WriteAllText(strFile,
                "<tree>\n" +
                "  <g n=\"Streets\" k=\"S\">\n" +
                "    <d n=\"Streets 2020\" k=\"S20\"><d n=\"East\" k=\"S20E\"/><d n=\"West\" k=\"S20W\"/></d>\n" +
                "    <d n=\"Streets 2021\" k=\"S21\" l=\"false\"/>\n" +
                "  </g>\n" +
                "  <d n=\"Parcels\" k=\"P\"/>\n" +
                "</tree>\n");
            TreeEnumeratorGUI restored = PickSaveRestore(() => new TreeEnumeratorXml(strFile), "S20E\r\nP",
                new[] { "Streets", "Streets 2020", "East" }, new[] { "Parcels" });
            Assert.Equal(new[] { "Streets/Streets 2020/East", "Parcels" }, Checked(restored));

            // An unlicensed set can't be ticked, by hand, through its parent or from a saved value.
            Node(restored, "Streets", "Streets 2021").Checked = true;
            // Ticking the unlicensed "Streets 2021" changes nothing in the value.
            Assert.Equal("S20E\r\nP", restored.GetSelection());
            Node(restored, "Streets").Checked = true;
            // Ticking Streets ticks Streets 2020, whose key S20 then stands for East and West and
            // replaces S20E. The key S of Streets itself is not saved.
            Assert.Equal("S20\r\nP", restored.GetSelection());
            int nFound, nNotFound;
            restored.SetSelection(new TreeEnumeratorXml(strFile).TranslateSelectedValueToTreeNode("S21\r\nS20"), out nFound, out nNotFound);
            // SetSelection replaces the previous selection, so P is dropped. S21 is counted as not
            // found, and S20 as found.
            Assert.Equal("S20", restored.GetSelection());
            Assert.Equal(1, nFound);
            Assert.Equal(1, nNotFound);
        }

        [Fact]
        public void MockPicksItemsAndChildren()
        {
            TreeEnumeratorGUI restored = PickSaveRestore(() => new TreeEnumeratorMock(), "1\r\n20",
                new[] { "Item 2" }, new[] { "Item 3", "Child Item 1" });
            // Ticking Item 2 also ticks both of its loaded children, while Item 3 itself stays
            // unticked.
            Assert.Equal(new[] { "Item 2", "Item 2/Child Item 1", "Item 2/Child Item 2", "Item 3/Child Item 1" }, Checked(restored));
        }

        [Fact]
        public void DW2BuildsTheTreeFromKeyPrefixes()
        {
            string strFile = Path.Combine(NewFolder(), "areas.csv");
            File.WriteAllText(strFile,
                "Code,Name\r\n" +
                "02013,Aleutians East\r\n" +
                "01,Alabama\r\n" +
                "02,Alaska\r\n" +
                "01003,\"Baldwin, County\"\r\n" +
                "01001,Autauga\r\n" +
                "010010,Prattville\r\n");
            // The column names are given as "code" and "NAME" against the "Code,Name" header, so
            // this case still matches. A node's parent is the row whose code is its prefix: 01003
            // goes under 01, and 010010 goes under 01001.
            TreeEnumeratorGUI restored = PickSaveRestore(() => new TreeEnumeratorDW2(strFile, "code", "NAME"), "01003\r\n02",
                new[] { "Alabama", "Baldwin, County" }, new[] { "Alaska" });
            // Alaska stands for Aleutians East, so the saved value holds only 02 for that branch.
            // The quoted name keeps its comma.
            Assert.Equal(new[] { "Alabama/Baldwin, County", "Alaska", "Alaska/Aleutians East" }, Checked(restored));
            // Baldwin's row comes first in the file, yet Autauga (01001) is the first child, so
            // children are not kept in file order.
            Assert.Equal(new[] { "Autauga", "Baldwin, County" }, new[] { Node(restored, "Alabama").Nodes[0].Text, Node(restored, "Alabama").Nodes[1].Text });
            Assert.Equal("Prattville", Node(restored, "Alabama", "Autauga", "Prattville").Text);

            File.WriteAllText(strFile, "Code,Name\r\n01,Alabama\r\n02,\r\n");
            // A row with an empty name is rejected. Assert.Throws requires the exact Exception
            // type, not a subclass.
            Assert.Throws<Exception>(() => new TreeEnumeratorDW2(strFile, "Code", "Name"));
            // A key column missing from the header is rejected as well.
            Assert.Throws<Exception>(() => new TreeEnumeratorDW2(strFile, "Key", "Name"));
        }

        [Fact]
        public void FilteredShowsOnlyTheFilteredFolder()
        {
            string strFolder = NewDirectoryTree();
            string strA = Path.Combine(strFolder, "a");
            // Without full parentage the tree opens inside the only folder left.
            TreeEnumeratorGUI restored = PickSaveRestore(() => new TreeEnumerator_Filtered(new TreeEnumeratorDirectory(strFolder, "*.txt"), strA, false),
                Path.Combine(strA, "b", "z.txt"), new[] { "b", "z.txt" });
            Assert.Equal(new[] { "b/z.txt" }, Checked(restored));
            // The roots are b and x.txt from inside a. c.txt is gone.
            Assert.Equal(2, ((TreeView)restored.Controls[0]).Nodes.Count);

            // With it, the folder itself is the only root; a filter on a file keeps its parents
            // but not their other children.
            TreeEnumeratorGUI gui = NewPicker(new TreeEnumerator_Filtered(new TreeEnumeratorDirectory(strFolder, "*.txt"),
                strA + "\r\n" + Path.Combine(strFolder, "c.txt"), true));
            Assert.Equal(2, ((TreeView)gui.Controls[0]).Nodes.Count);
            // A filtered folder keeps all of its wildcard-matching children, b and x.txt.
            Assert.Equal(2, Node(gui, "a").Nodes.Count);
            // With a file as the filter, only a stays as a root, holding just x.txt and not b.
            gui = NewPicker(new TreeEnumerator_Filtered(new TreeEnumeratorDirectory(strFolder, "*.txt"), Path.Combine(strA, "x.txt"), true));
            Assert.Equal(1, ((TreeView)gui.Controls[0]).Nodes.Count);
            Assert.Equal("x.txt", Node(gui, "a").Nodes[0].Text);
            Assert.Equal(1, Node(gui, "a").Nodes.Count);

            // Without full parentage, a filter on an empty folder opens the tree at that folder.
            Directory.CreateDirectory(Path.Combine(strFolder, "e"));
            // The folder e has no children, yet it becomes the opened root instead of the tree
            // being empty.
            gui = NewPicker(new TreeEnumerator_Filtered(new TreeEnumeratorDirectory(strFolder, "*.txt"), Path.Combine(strFolder, "e"), false));
            Assert.Equal("e", ((TreeView)gui.Controls[0]).Nodes[0].Text);
        }

        [Fact]
        public void AlwaysSelectableLetsFoldersBePicked()
        {
            string strFolder = NewDirectoryTree();
            TreeEnumeratorGUI restored = PickSaveRestore(() => new TreeEnumeratorAlwaysSelectable(new TreeEnumeratorDirectory(strFolder, "*.txt"), true),
                Path.Combine(strFolder, "a"), new[] { "a" });
            // Expanding a/b after the restore loads z.txt already ticked through its ticked
            // parents.
            Node(restored, "a", "b");
            Assert.Equal(new[] { "a", "a/b", "a/b/z.txt", "a/x.txt" }, Checked(restored));

            TreeEnumeratorGUI gui = NewPicker(new TreeEnumeratorAlwaysSelectable(new TreeEnumeratorDirectory(strFolder, "*.txt"), false));
            Node(gui, "a").Checked = true;
            // With false, folders stay unselectable, so ticking a saves the empty string.
            Assert.Equal("", gui.GetSelection());
        }

        /// <summary>
        /// Folders of a directory tree are not selectable; a checked parent checks its children,
        /// loaded now or later, and stands for them until one of them is unchecked.
        /// </summary>
        [Fact]
        public void CheckingFollowsSelectableAndParents()
        {
            string strFolder = NewDirectoryTree();
            TreeEnumeratorGUI gui = NewPicker(new TreeEnumeratorDirectory(strFolder, "*.txt"));
            Node(gui, "a").Checked = true;
            // Ticking the folder a leaves no loaded node ticked, not even a itself.
            Assert.Empty(Checked(gui));

            string strFile = Path.Combine(NewFolder(), "tree.xml");
            // Group has no k attribute.
            File.WriteAllText(strFile, "<t><d n=\"A\" k=\"a\"><d n=\"A1\" k=\"a1\"><d n=\"A11\" k=\"a11\"/></d><d n=\"A2\" k=\"a2\"/><d n=\"Group\"/></d></t>");
            gui = new TreeEnumeratorGUI();
            gui.Init(new TreeEnumeratorXml(strFile), false);
            Node(gui, "A").Checked = true;
            Assert.Equal("a", gui.GetSelection());
            // Group stays unticked while A1 and A2 are ticked, and the saved value is just A's key
            // a.
            Assert.Equal(new[] { "A", "A/A1", "A/A2" }, Checked(gui));
            Node(gui, "A", "A1");
            // A11 is loaded only now, and it arrives ticked because A1 is ticked.
            Assert.Equal(new[] { "A", "A/A1", "A/A1/A11", "A/A2" }, Checked(gui));

            Node(gui, "A", "A1", "A11").Checked = false;
            // Unticking A11 ends A and A1 standing for their children, so only a2 is left in the
            // value.
            Assert.Equal("a2", gui.GetSelection());
            Node(gui, "A").Checked = true;
            Node(gui, "A").Checked = false;
            // Ticking A again and then unticking it clears every loaded tick.
            Assert.Empty(Checked(gui));
        }

        [Fact]
        public void SetSelectionCountsAndReplaces()
        {
            string strFolder = NewDirectoryTree();
            TreeEnumeratorDirectory treeEnumerator = new TreeEnumeratorDirectory(strFolder, "*.txt");
            TreeEnumeratorGUI gui = NewPicker(treeEnumerator);
            int nFound, nNotFound;
            gui.SetSelection(new[] { Path.Combine(strFolder, "c.txt") }, out nFound, out nNotFound);
            // This call replaces the earlier c.txt selection. The folder a, the missing
            // nothing.txt and y.dat, which is outside the wildcard, each count as not found: 1
            // found and 3 not found.
            gui.SetSelection(new[] { Path.Combine(strFolder, "a", "x.txt"), Path.Combine(strFolder, "a"),
                Path.Combine(strFolder, "a", "nothing.txt"), Path.Combine(strFolder, "a", "y.dat") }, out nFound, out nNotFound);
            Assert.Equal(1, nFound);
            Assert.Equal(3, nNotFound);
            Assert.Equal(new[] { "a/x.txt" }, Checked(gui));

            TreeEnumeratorMock mock = new TreeEnumeratorMock();
            gui = NewPicker(mock);
            // The unknown key is counted in nNotFound rather than throwing.
            gui.SetSelection(mock.TranslateSelectedValueToTreeNode("3\r\nunknown"), out nFound, out nNotFound);
            Assert.Equal(1, nFound);
            Assert.Equal(1, nNotFound);
            Assert.Equal("3", gui.GetSelection());
            // After ClearSelection, both the ticks and the saved value are empty.
            gui.ClearSelection();
            Assert.Empty(Checked(gui));
            Assert.Equal("", gui.GetSelection());
        }
    }
}
