/*
 * Supplies trees for a picker. Each node carries an id, display text and flags, and an
 * ITreeEnumerator returns root nodes, returns children by id, and converts chosen ids to and from
 * a saved string of CRLF-separated lines. TreeEnumeratorDirectory reads the file system on each
 * call. TreeEnumeratorMemBase keeps a fixed in-memory tree, which TreeEnumeratorDW2 fills from a
 * data file whose keys nest by prefix. TreeEnumeratorAlwaysSelectable and TreeEnumerator_Filtered
 * wrap another enumerator: they change node flags or drop nodes, split ids with the wrapped tree's
 * delimiter, and pass translation calls straight through.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
namespace TaldaRio.TreeEnumerator
{
    /// <summary>
    /// Each node has one of these
    /// </summary>
    public class ITreeEnumerator_Node
    {
        /// <summary>
        /// DisplayText
        /// </summary>
        public string Description;
        /// <summary>
        /// ID for looking up nodes by ID
        /// </summary>
        public string TreeNodeId;
        /// <summary>
        /// If true, the node has children
        /// </summary>
        public bool HasChildren;
        /// <summary>
        /// Defaults to true. The directory and in-memory sources overwrite it, and both wrappers
        /// may change it on the nodes they pass on.
        /// </summary>
        public bool IsSelectable = true;
        public bool IsLicensed = true;
        public string HoverText = "";
        public String Id { get { return TreeNodeId; } }
        public String DisplayName { get { return Description; } }
    };

    /// <summary>
    /// In every implementation here, a saved value has one line per selection, and a TreeNodeId is
    /// made of segments separated by GetTreeNodeIdDelimiter.
    /// </summary>
    public interface ITreeEnumerator
    {
        IEnumerable<ITreeEnumerator_Node> GetRootNodes();
        IEnumerable<ITreeEnumerator_Node> GetChildren(String TreeNodeId);
        String TranslateTreeNodeToSelectedValue(IEnumerable<String> aTreeNodeIds);
        
        IEnumerable<String> TranslateSelectedValueToTreeNode(String strSavedValue);
        String GetTreeNodeIdDelimiter();
 
    }
    /// <summary>
    /// When bIsDirectory is true, sets IsSelectable on each node before passing it on. The nodes
    /// are the wrapped tree's own objects, so for an in-memory source the change stays on its
    /// stored nodes. When false, nodes pass through untouched.
    /// </summary>
    public class TreeEnumeratorAlwaysSelectable : ITreeEnumerator
    {
        private ITreeEnumerator m_theTree;
        private bool m_bIsDirectory;
        public TreeEnumeratorAlwaysSelectable(ITreeEnumerator theTree, bool bIsDirectory)
        {
            m_theTree = theTree;
            m_bIsDirectory = bIsDirectory;
        }
        public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
        {
            foreach( ITreeEnumerator_Node n in m_theTree.GetRootNodes())
            {
                if (m_bIsDirectory)
                {
                    n.IsSelectable = true;
                }
                yield return n;
            }
        }
        public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
        {
            foreach (ITreeEnumerator_Node n in m_theTree.GetChildren(TreeNodeId))
            {
                if (m_bIsDirectory)
                {
                    n.IsSelectable = true;
                }
                yield return n;
            }
        }

        public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
        {
            return m_theTree.TranslateTreeNodeToSelectedValue(aTreeNodeIds);
        }
        public IEnumerable<string> TranslateSelectedValueToTreeNode(string strSavedValue)
        {
            return m_theTree.TranslateSelectedValueToTreeNode(strSavedValue);
        }
        public string GetTreeNodeIdDelimiter()
        {
            return m_theTree.GetTreeNodeIdDelimiter();
        }
    }
    /// <summary>
    /// A node's TreeNodeId is its full path, so any path can be passed back to GetChildren.
    /// </summary>
    public class TreeEnumeratorDirectory : ITreeEnumerator
    {
        private string m_strDirectory;
        private string m_strWildcard;
        public TreeEnumeratorDirectory(string strDirectory, string strWildcard)
        {
            m_strDirectory = strDirectory;
            m_strWildcard = strWildcard;
        }

        /// <summary>
        /// The configured directory is not itself a node; its contents form the top level.
        /// </summary>
        public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
        {
            return GetChildren(m_strDirectory);
        }
        /// <summary>
        /// Returns folders first, then files matching the wildcard, each group sorted by name; the
        /// disk is read only when the caller enumerates. Example: subfolders b and a plus file
        /// x.csv, with wildcard *.csv, yield a, b, x.csv.
        /// </summary>
        public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
        {
            List<ITreeEnumerator_Node> nodes = new List<ITreeEnumerator_Node>();

            DirectoryInfo di = new DirectoryInfo(TreeNodeId);
            // An error while listing subfolders, such as a missing directory, is swallowed, so
            // that case yields no folder nodes. Folder nodes are never selectable and always
            // report children, even when empty.
            try
            {
                foreach (DirectoryInfo folder in di.GetDirectories())
                {
                    ITreeEnumerator_Node subnode = new ITreeEnumerator_Node();
                    subnode.Description = folder.Name;
                    subnode.TreeNodeId = folder.FullName; 
                    subnode.IsSelectable = false;
                    subnode.HasChildren = true;
                    nodes.Add(subnode);
                }
            }
            catch { }
            nodes.Sort((a, b) => string.Compare(a.Description, b.Description));
            foreach (ITreeEnumerator_Node n in nodes)
            {
                yield return n;
            }
            nodes.Clear();
            try
            {
                foreach (FileInfo fi in di.GetFiles(m_strWildcard))
                {
                    ITreeEnumerator_Node subnode = new ITreeEnumerator_Node();
                    subnode.Description = fi.Name;
                    subnode.TreeNodeId = fi.FullName;
                    subnode.IsSelectable = true;
                    subnode.HasChildren = false;
                    nodes.Add(subnode);
                }
            }
            catch (Exception e)
            {
                // A failure while listing files becomes one unselectable leaf whose text is the
                // exception message, so the error appears in the tree. Its id is the folder path
                // plus \Error.
                ITreeEnumerator_Node subnode = new ITreeEnumerator_Node();
                subnode.Description = e.Message;
                subnode.TreeNodeId = TreeNodeId + "\\Error";
                subnode.IsSelectable = false;
                subnode.HasChildren = false;
                nodes.Add(subnode);
            }

            nodes.Sort((a, b) => string.Compare(a.Description, b.Description));
            foreach (ITreeEnumerator_Node n in nodes)
            {
                yield return n;
            }
        }
        /// <summary>
        /// The saved value is the full paths joined with CRLF; an empty sequence gives an empty
        /// string.
        /// </summary>
        public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string strTreeNodeId in aTreeNodeIds)
            {
                if (sb.Length != 0)
                {
                    sb.Append("\r\n");
                }
                sb.Append(strTreeNodeId);
            }
            return sb.ToString();
        }

        /// <summary>
        /// StringReader.ReadLine splits on \r, \n or \r\n, so this reverses the join above; an
        /// empty string yields no ids.
        /// </summary>
        public IEnumerable<string> TranslateSelectedValueToTreeNode(string Values)
        {
            using (StringReader sr = new StringReader(Values))
            {
                for (string strLine = sr.ReadLine(); strLine != null; strLine = sr.ReadLine())
                {
                    yield return strLine;
                }
            }
        }
        /// <summary>
        /// Returning the platform path separator lets the filter split full paths into folder
        /// levels.
        /// </summary>
        public string GetTreeNodeIdDelimiter()
        {
            return Path.DirectorySeparatorChar.ToString();
        }
    }
    /// <summary>
    /// Holds the whole tree in memory below a hidden root whose id is the empty string and which is
    /// never registered. Subclasses attach each node with MemNode.SetParent and then register it
    /// with AddNode.
    /// </summary>
    public class TreeEnumeratorMemBase : ITreeEnumerator
    {
        protected class MemNode : ITreeEnumerator_Node
        {
            public MemNode Parent;
            public List<MemNode> Children;
            /// <summary>
            /// Call this before AddNode, because it fixes the id: the parent's id, a pipe, then
            /// this node's index among the parent's children. Under the root, the first two
            /// children get |0 and |1, and the second child of |0 gets |0|1. The first child also
            /// sets HasChildren on the parent.
            /// </summary>
            public void SetParent(MemNode parent)
            {
                Parent = parent;
                if (Parent.Children == null)
                {
                    Parent.Children = new List<MemNode>();
                    Parent.HasChildren = true;
                }
                TreeNodeId = Parent.TreeNodeId + "|" + Parent.Children.Count.ToString();
                Parent.Children.Add(this);
            }
            public MemNode()
            {
                TreeNodeId = "";
                IsSelectable = false;
            }
            private string m_Key;
            public string Key
            {
                get
                {
                    return m_Key;
                }
                // Any non-empty key makes the node selectable; null or empty makes it
                // unselectable.
                set
                {
                    m_Key = value;
                    IsSelectable = !string.IsNullOrEmpty(m_Key);
                }
            }
        }
        protected MemNode m_rootNode = new MemNode();
        protected Dictionary<string, MemNode> m_TreeNodeIdToNodes = new Dictionary<string, MemNode>();
        protected Dictionary<string, MemNode> m_KeyToNodes = new Dictionary<string, MemNode>();
        /// <summary>
        /// Registering an id twice throws from Dictionary.Add. For a repeated key the first node is
        /// kept, so that saved key always maps back to it.
        /// </summary>
        protected void AddNode(MemNode newNode)
        {
            this.m_TreeNodeIdToNodes.Add(newNode.TreeNodeId, newNode);
            if (!string.IsNullOrEmpty(newNode.Key) && !m_KeyToNodes.ContainsKey(newNode.Key))
            {
                m_KeyToNodes[newNode.Key] = newNode;
            }
        }
        protected TreeEnumeratorMemBase()
        {
        }
        public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
        {
            if (m_rootNode != null && m_rootNode.Children != null)
            {
                foreach (MemNode n in m_rootNode.Children)
                {
                    yield return n;
                }
            }
        }
        /// <summary>
        /// The id must be registered and its node must have children: an unknown id throws
        /// KeyNotFoundException, and a leaf's Children list is null.
        /// </summary>
        public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
        {
            foreach (MemNode n in m_TreeNodeIdToNodes[TreeNodeId].Children)
            {
                yield return n;
            }
        }
        /// <summary>
        /// Writes each selected node's key, not its id, so the saved value does not depend on where
        /// the node sits in the tree.
        /// </summary>
        public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string strTreeNodeId in aTreeNodeIds)
            {
                if (sb.Length != 0)
                {
                    sb.Append("\r\n");
                }
                sb.Append(m_TreeNodeIdToNodes[strTreeNodeId].Key);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each line becomes the id of the node registered for that key. An unknown key yields the
        /// placeholder ____Missing Key, so there is still one id per line.
        /// </summary>
        public IEnumerable<string> TranslateSelectedValueToTreeNode(string Values)
        {
            using (StringReader sr = new StringReader(Values))
            {
                for (string strLine = sr.ReadLine(); strLine != null; strLine = sr.ReadLine())
                {
                    if (m_KeyToNodes.ContainsKey(strLine))
                    {
                        yield return m_KeyToNodes[strLine].TreeNodeId;
                    }
                    else
                    {
                        yield return "____Missing Key";
                    }
                }
            }
        }

        /// <summary>
        /// Matches the separator that SetParent puts into ids, so |0|1 splits into an empty first
        /// segment, 0 and 1.
        /// </summary>
        public string GetTreeNodeIdDelimiter()
        {
            return "|";
        }
    }
    /// <summary>
    /// Builds the in-memory tree from a data file in which a record whose key starts with another
    /// record's key sits below that record.
    /// </summary>
    public class TreeEnumeratorDW2 : TreeEnumeratorMemBase
    {
        /// <summary>
        /// Field names are matched case-insensitively. A missing field, or any record with an empty
        /// name or key, throws, and no tree is built.
        /// </summary>
        private List<MemNode> ReadFile(string strFile, string strKeyField, string strNameField)
        {
            List<MemNode> nodes = new List<MemNode>();
            using (DataWrapC dw = new DataWrapC(strFile))
            {
                int nKeyField = -1;
                int nNameField = -1;
                for (int n = 0, np = dw.GetNumFields(); n < np; n++)
                {
                    DataWrapC.FieldInfo fi = dw.GetFieldInfo(n);
                    if (string.Compare(fi.strFieldName, strKeyField, true) == 0)
                    {
                        nKeyField = n;
                    }
                    if (string.Compare(fi.strFieldName, strNameField, true) == 0)
                    {
                        nNameField = n;
                    }
                }
                if (nKeyField < 0 || nNameField < 0)
                {
                    throw new Exception("Could not find the name or key field");
                }
                while (dw.GetNextRecord())
                {
                    MemNode fn = new MemNode();
                    fn.Description = dw.GetFieldAsString(nNameField);
                    if (string.IsNullOrEmpty(fn.Description))
                    {
                        throw new Exception("All name fields must have a value");
                    }
                    fn.Key = dw.GetFieldAsString(nKeyField);
                    if (string.IsNullOrEmpty(fn.Key))
                    {
                        throw new Exception("All key fields must have a value");
                    }
                    nodes.Add(fn);
                }
                dw.Close();
            }
            return nodes;
        }
        private int ProcessNode(List<MemNode> nodes, MemNode parent, int nPos)
        {
            MemNode fn = nodes[nPos];
            fn.SetParent(parent);
            this.AddNode(fn);
            int nNextPos = nPos + 1;
            // After sorting, keys that extend fn.Key follow it. This loop takes each following
            // record whose key begins with fn.Key and builds it, with its own descendants, under
            // fn; the recursive call returns the index of the last record it consumed.
            while (nNextPos < nodes.Count && 0 == string.Compare(fn.Key, 0, nodes[nNextPos].Key, 0, fn.Key.Length))
            {
                nPos = ProcessNode(nodes, fn, nNextPos);
                nNextPos = nPos + 1;
            }
            // Example with sorted keys 1, 11, 12, 2: record 1 becomes |0, 11 and 12 become |0|0
            // and |0|1, and the loop stops at 2 and returns 2. A repeated key, such as 1 twice,
            // makes the second record a child of the first.
            return nPos;
        }
        public TreeEnumeratorDW2(string strFile, string strKeyField, string strNameField)
        {
            List<MemNode> nodes = ReadFile(strFile, strKeyField, strNameField);
            // ProcessNode relies on this order to find a record's descendants directly after it.
            nodes.Sort(((a, b) => (string.Compare(a.Key, b.Key))));
            // The loop body is empty. Each step handles one top-level record and its whole
            // subtree, then resumes after the last record consumed; for keys 1, 11, 12, 2 the
            // index goes 0, 3, 4.
            for (int nPos = 0; nPos < nodes.Count; nPos = ProcessNode(nodes, m_rootNode, nPos) + 1)
            {
            }
        }

    }
    /// <summary>
    /// TreeEnumerator_Filtered
    /// </summary>
    public class TreeEnumerator_Filtered : ITreeEnumerator
    {
        ITreeEnumerator m_theTree;
        IEnumerable<string> m_listFilters;
        private bool m_bReturnFullParentage;
        /// <summary>
        /// listFilters holds one TreeNodeId per line, in the wrapped tree's delimiter format.
        /// bReturnFullParentage chooses whether the top level is the wrapped tree's real roots or
        /// the first level where the filtered tree branches.
        /// </summary>
        public TreeEnumerator_Filtered(ITreeEnumerator theTree, string listFilters, bool bReturnFullParentage)
        {
            m_theTree = theTree;
            // The stored sequence is a lazy iterator, so the string is read again each time
            // FilterList loops over the filters.
            m_listFilters = StringFiltersToIEnum(listFilters);
            m_bReturnFullParentage = bReturnFullParentage;
        }

        public static IEnumerable<string> StringFiltersToIEnum(string Values)
        {
            using (StringReader sr = new StringReader(Values))
            {
                for (string strLine = sr.ReadLine(); strLine != null; strLine = sr.ReadLine())
                {
                    yield return strLine;
                }
            }
        }
        /// <summary>
        /// Keeps a node when a filter equals its id, is an ancestor of it, or lies below it; in the
        /// last case the node is marked unselectable. Example with filter C:\d\a: C:\d is kept but
        /// unselectable, C:\d\a and C:\d\a\x.csv are kept, and C:\d\b is dropped.
        /// </summary>
        private IEnumerable<ITreeEnumerator_Node> FilterList(IEnumerable<ITreeEnumerator_Node> list)
        {
            // Can have specified filters of the form
            //          AAA\d\g (which only returns results from directory AAA)
            //          AAA     (which returns directory AAA and all its children)
            //          AA(which returns nothing)

            bool bHasDelimiter = m_theTree.GetTreeNodeIdDelimiter() != "";



            foreach (ITreeEnumerator_Node node in list)
            {
                bool bGood = false;
                string[] arrTreeNode = node.TreeNodeId.Split(m_theTree.GetTreeNodeIdDelimiter().ToArray());
                foreach (string strFilter in m_listFilters)
                {
                    string[] arrTreeFilter = strFilter.Split(m_theTree.GetTreeNodeIdDelimiter().ToArray());

                    if (bHasDelimiter && arrTreeFilter.Length == arrTreeNode.Length)
                    {
                        if (strFilter == node.TreeNodeId)
                        {
                            bGood = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (!bHasDelimiter && strFilter == node.TreeNodeId)
                    {
                        bGood = true;
                        break;
                    }
                    else if(  (bHasDelimiter && arrTreeFilter.Length < arrTreeNode.Length) || 
                                (!bHasDelimiter && strFilter.Length < node.TreeNodeId.Length))
                    {
                        // Appending the delimiter makes the match end at a segment boundary; with
                        // no delimiter it is a plain prefix test.
                        string strDirectoryPrefix = strFilter + m_theTree.GetTreeNodeIdDelimiter();
                        int n = string.Compare(strDirectoryPrefix, 0, node.TreeNodeId, 0, strDirectoryPrefix.Length);
                        if (n != 0)
                        {
                            continue;
                        }
                        else
                        {
                            bGood = true;
                            break;
                        }
                    }
                    else
                    {
                        // The filter is deeper than the node here, so a match means the node is an
                        // ancestor of a filtered entry and is kept only as a path to it. The flag
                        // is set on the node object itself, which for an in-memory source is the
                        // stored node.
                        string strTreeNodePrefix = node.TreeNodeId + m_theTree.GetTreeNodeIdDelimiter();
                        if(0 == string.Compare(strFilter, 0, strTreeNodePrefix, 0, strTreeNodePrefix.Length))
                        {
                            node.IsSelectable =false;
                            bGood = true;
                            break;
                        }
                    }
                }
                if (bGood)
                {
                    yield return node;
                }
            }
        }

        public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
        {
            if (m_bReturnFullParentage)
            {
                return FilterList(m_theTree.GetRootNodes());
            }
            else
            {
                return GetRootNodes("");
            }
        }

        /// <summary>
        /// Descends while the filtered level holds exactly one node that is unselectable and has
        /// filtered children; an empty id stands for the wrapped roots, and an empty level throws.
        /// Example with filter |0|1: the roots filter to |0 alone, and its filtered children are
        /// just |0|1, which is selectable, so that one node is returned.
        /// </summary>
        private IEnumerable<ITreeEnumerator_Node> GetRootNodes(string TreeNodeId)
        {
            List<ITreeEnumerator_Node> list = new List<ITreeEnumerator_Node>();
            if (TreeNodeId == "")
            {
                list.AddRange(FilterList(m_theTree.GetRootNodes()));
            }
            else
            {
                list.AddRange(FilterList(m_theTree.GetChildren(TreeNodeId)));
            }
            if (list.Count == 0)
            {
                throw new Exception("Internal Error in TreeEnumerator_Filtered::GetRootNodes: Can't get root nodes");
            }
            if (list.Count != 1)
            {
                return list;
            }
            ITreeEnumerator_Node ten = list[0];
            // A node with nothing below it after filtering (an empty folder, an error node) is
            // where the walk stops.
            if (ten.IsSelectable || !ten.HasChildren || !FilterList(m_theTree.GetChildren(ten.TreeNodeId)).Any())
            {
                return list;
            }
            return GetRootNodes(ten.TreeNodeId);
        }

        /// <summary>
        /// Expanding an ancestor shows only entries on a path to, or below, a filter.
        /// </summary>
        public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
        {
            return FilterList(m_theTree.GetChildren(TreeNodeId));
        }

        public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
        {
            return m_theTree.TranslateTreeNodeToSelectedValue(aTreeNodeIds);
        }

        public IEnumerable<string> TranslateSelectedValueToTreeNode(string strSavedValue)
        {
            return m_theTree.TranslateSelectedValueToTreeNode(strSavedValue);
        }

        public string GetTreeNodeIdDelimiter()
        {
            return m_theTree.GetTreeNodeIdDelimiter();
        }
    }
}
