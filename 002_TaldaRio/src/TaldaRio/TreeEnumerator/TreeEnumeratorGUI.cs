using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TaldaRio.TreeEnumerator
{
    /// <summary>
    /// Check-box tree over any ITreeEnumerator. Children are fetched from the enumerator the first
    /// time a node expands. Only selectable, licensed nodes can be checked; checking a node checks
    /// its children, and a checked node stands for all of them in the selection (for its checked
    /// descendants when an unlicensed node lies below it).
    /// </summary>
    public class TreeEnumeratorGUI : UserControl
    {
        private TreeView m_treeView;
        private ITreeEnumerator m_treeEnumerator;
        private bool m_bSingleSelect;
        private bool m_bUpdating;

        public TreeEnumeratorGUI()
        {
            m_treeView = new TreeView();
            m_treeView.Dock = DockStyle.Fill;
            m_treeView.CheckBoxes = true;
            m_treeView.ShowNodeToolTips = true;
            m_treeView.BeforeExpand += new TreeViewCancelEventHandler(m_treeView_BeforeExpand);
            m_treeView.BeforeCheck += new TreeViewCancelEventHandler(m_treeView_BeforeCheck);
            m_treeView.AfterCheck += new TreeViewEventHandler(m_treeView_AfterCheck);
            Controls.Add(m_treeView);
        }

        /// <summary>
        /// Shows the root nodes of the tree. With bSingleSelect false any number of nodes can be
        /// checked; with true, checking a node unchecks every other one.
        /// </summary>
        public void Init(ITreeEnumerator treeEnumerator, bool bSingleSelect)
        {
            m_treeEnumerator = treeEnumerator;
            m_bSingleSelect = bSingleSelect;
            m_treeView.BeginUpdate();
            m_treeView.Nodes.Clear();
            AddNodes(m_treeView.Nodes, m_treeEnumerator.GetRootNodes(), false);
            m_treeView.EndUpdate();
        }

        /// <summary>
        /// Expands the node, or every root node when it is null.
        /// </summary>
        public void ExpandTreeNode(TreeNode node)
        {
            if (node != null)
            {
                LoadChildren(node);
                node.Expand();
                return;
            }
            foreach (TreeNode root in m_treeView.Nodes)
            {
                LoadChildren(root);
                root.Expand();
            }
        }

        public void ClearSelection()
        {
            m_bUpdating = true;
            try
            {
                UncheckAll(m_treeView.Nodes, null);
            }
            finally
            {
                m_bUpdating = false;
            }
        }

        /// <summary>
        /// Replaces the selection with the nodes of the given ids, loading the parents each id
        /// needs. nFound counts the ids whose node was found and checked; nNotFound the others
        /// (unknown ids and nodes that cannot be checked).
        /// </summary>
        public void SetSelection(IEnumerable<string> aTreeNodeIds, out int nFound, out int nNotFound)
        {
            nFound = 0;
            nNotFound = 0;
            ClearSelection();
            foreach (string strTreeNodeId in aTreeNodeIds)
            {
                TreeNode node = FindTreeNode(strTreeNodeId);
                if (node != null && CanCheck(node))
                {
                    node.Checked = true;
                    nFound++;
                }
                else
                {
                    nNotFound++;
                }
            }
        }

        /// <summary>
        /// The enumerator's saved value for the top-most checked nodes.
        /// </summary>
        public string GetSelection()
        {
            List<string> aTreeNodeIds = new List<string>();
            GetCheckedIds(m_treeView.Nodes, aTreeNodeIds);
            return m_treeEnumerator.TranslateTreeNodeToSelectedValue(aTreeNodeIds);
        }

        private void GetCheckedIds(TreeNodeCollection nodes, List<string> aTreeNodeIds)
        {
            foreach (TreeNode node in nodes)
            {
                ITreeEnumerator_Node ten = node.Tag as ITreeEnumerator_Node;
                if (ten == null)
                {
                    continue;
                }
                if (node.Checked && !HasUnlicensedBelow(ten))
                {
                    aTreeNodeIds.Add(ten.TreeNodeId);
                }
                else
                {
                    if (node.Checked)
                    {
                        LoadChildren(node);
                    }
                    GetCheckedIds(node.Nodes, aTreeNodeIds);
                }
            }
        }

        /// <summary>
        /// Whether a node below this one is unlicensed; a checked node then stands for its checked
        /// descendants only.
        /// </summary>
        private bool HasUnlicensedBelow(ITreeEnumerator_Node parent)
        {
            if (parent.HasChildren)
            {
                foreach (ITreeEnumerator_Node ten in m_treeEnumerator.GetChildren(parent.TreeNodeId))
                {
                    if (!ten.IsLicensed || HasUnlicensedBelow(ten))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks down from the roots: at each level it takes the node with the id itself, or the
        /// node whose id plus the delimiter begins the id, and loads that node's children.
        /// </summary>
        private TreeNode FindTreeNode(string strTreeNodeId)
        {
            string strDelimiter = m_treeEnumerator.GetTreeNodeIdDelimiter();
            TreeNodeCollection nodes = m_treeView.Nodes;
            while (true)
            {
                TreeNode parent = null;
                foreach (TreeNode node in nodes)
                {
                    ITreeEnumerator_Node ten = node.Tag as ITreeEnumerator_Node;
                    if (ten == null)
                    {
                        continue;
                    }
                    if (ten.TreeNodeId == strTreeNodeId)
                    {
                        return node;
                    }
                    if (parent == null && ten.HasChildren && strDelimiter != "" &&
                        strTreeNodeId.StartsWith(ten.TreeNodeId + strDelimiter, StringComparison.Ordinal))
                    {
                        parent = node;
                    }
                }
                if (parent == null)
                {
                    return null;
                }
                LoadChildren(parent);
                nodes = parent.Nodes;
            }
        }

        private static bool CanCheck(TreeNode node)
        {
            ITreeEnumerator_Node ten = node.Tag as ITreeEnumerator_Node;
            return ten != null && ten.IsSelectable && ten.IsLicensed;
        }

        /// <summary>
        /// A node with children gets one empty child, so that it shows an expander until its real
        /// children are loaded. New nodes take the check of a checked parent.
        /// </summary>
        private void AddNodes(TreeNodeCollection nodes, IEnumerable<ITreeEnumerator_Node> list, bool bChecked)
        {
            foreach (ITreeEnumerator_Node ten in list)
            {
                TreeNode node = new TreeNode(ten.Description);
                node.Tag = ten;
                node.ToolTipText = ten.HoverText;
                if (!ten.IsLicensed)
                {
                    node.ForeColor = SystemColors.GrayText;
                }
                node.Checked = bChecked && CanCheck(node);
                if (ten.HasChildren)
                {
                    node.Nodes.Add(new TreeNode());
                }
                nodes.Add(node);
            }
        }

        private void LoadChildren(TreeNode node)
        {
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
            {
                return;
            }
            ITreeEnumerator_Node ten = (ITreeEnumerator_Node)node.Tag;
            m_treeView.BeginUpdate();
            node.Nodes.Clear();
            AddNodes(node.Nodes, m_treeEnumerator.GetChildren(ten.TreeNodeId), node.Checked);
            m_treeView.EndUpdate();
        }

        private void UncheckAll(TreeNodeCollection nodes, TreeNode except)
        {
            foreach (TreeNode node in nodes)
            {
                if (node != except)
                {
                    node.Checked = false;
                    UncheckAll(node.Nodes, except);
                }
            }
        }

        private void SetChildrenChecked(TreeNode parent, bool bChecked)
        {
            foreach (TreeNode node in parent.Nodes)
            {
                if (node.Tag != null)
                {
                    node.Checked = bChecked && CanCheck(node);
                    SetChildrenChecked(node, bChecked);
                }
            }
        }

        private void m_treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            LoadChildren(e.Node);
        }

        private void m_treeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (!e.Node.Checked && !CanCheck(e.Node))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Passes the check down to the children; unchecking a node also unchecks the parents
        /// that stood for it.
        /// </summary>
        private void m_treeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (m_bUpdating)
            {
                return;
            }
            m_bUpdating = true;
            try
            {
                if (e.Node.Checked && m_bSingleSelect)
                {
                    UncheckAll(m_treeView.Nodes, e.Node);
                }
                SetChildrenChecked(e.Node, e.Node.Checked);
                if (!e.Node.Checked)
                {
                    for (TreeNode parent = e.Node.Parent; parent != null && parent.Checked; parent = parent.Parent)
                    {
                        parent.Checked = false;
                    }
                }
            }
            finally
            {
                m_bUpdating = false;
            }
        }
    }
}
