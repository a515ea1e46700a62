/*
 * Builds a two-level selection tree: each product string passed in becomes a root node, and each
 * InstallProduct whose standardized product name equals a root becomes a leaf under it. A leaf's
 * id is the product, the node delimiter, then the item's ToString(). A selection is stored as one
 * string joining node ids with the entry delimiter, and it is split back on that delimiter.
 * SelectAll and LimitSelection build such stored strings directly. Both lists are kept as the
 * references passed in, so they are shared with the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TaldaRio.TreeEnumerator;

namespace PortfolioDataManager
{
    /// <summary>
    /// internal class for PM Product DB trees.
    /// Implements generic ITreeEnumerator interface to populate List of string's
    /// </summary>
    internal class ListInstallEnumerator : ITreeEnumerator
    {
        private List<InstallProduct> m_TreeList;
        private List<string> m_Products = new List<string>();

        public ListInstallEnumerator(List<InstallProduct> list, List<string> products)
        {
            m_TreeList = list;
            m_Products = products;
        }

        public string SelectAll()
        {
            StringBuilder _outString = new StringBuilder();
            foreach (string _prod in m_Products)
            {
                // The delimiter goes only between entries, so products A and B give "A", the
                // delimiter, then "B"; an empty list gives an empty string.
                if (_outString.Length != 0) 
                {
                    _outString.Append(Constants.entrydelimiter);
                }
                _outString.Append(_prod);
            }

            return _outString.ToString();
        }

        /// <summary>
        /// Builds a stored value from the selected items: each product becomes either its selected
        /// leaves or, if none are selected, its bare root id.
        /// </summary>
        public string LimitSelection()
        {
            StringBuilder _outString = new StringBuilder();
            bool _bFound;
            foreach (string _prod in m_Products)
            {
                _bFound = false;
                // Every selected item whose standardized name matches adds its own entry, so one
                // product can yield several leaf ids.
                foreach (InstallProduct _curprod in m_TreeList)
                {
                    if ((_prod == Constants.StandardProductName(_curprod.m_strProduct)) && _curprod.m_bSelected)
                    {
                        if (_outString.Length != 0)
                        {
                            _outString.Append(Constants.entrydelimiter);
                        }
                        _outString.Append(_prod + Constants.nodedelimiter + _curprod.ToString());
                        _bFound = true;
                    }
                }
                // With no selected match, the product is emitted as a bare root id, the same form
                // SelectAll produces.
                if (!_bFound)
                {
                    if (_outString.Length != 0)
                    {
                        _outString.Append(Constants.entrydelimiter);
                    }
                    _outString.Append(_prod);
                }
            }
            return _outString.ToString();
        }

        #region ITreeEnumerator Members

        /// <summary>
        /// return root nodes, products only
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ITreeEnumerator_Node> GetRootNodes()
        {
            List<ITreeEnumerator_Node> _nodeList = new List<ITreeEnumerator_Node>();

            foreach (string _prod in m_Products)
            {
                ITreeEnumerator_Node _newnode = new ITreeEnumerator_Node();
                _newnode.Description = _prod;
                _newnode.TreeNodeId = _prod;
                _newnode.IsSelectable = true;
                // This is set even when no InstallProduct matches the product; GetChildren then
                // returns an empty list.
                _newnode.HasChildren = true;
                _nodeList.Add(_newnode);
            }
            return _nodeList;
        }

        /// <summary>
        /// return children nodes, products|versions only
        /// </summary>
        /// <param name="TreeNodeId"></param>
        /// <returns></returns>
        public IEnumerable<ITreeEnumerator_Node> GetChildren(string TreeNodeId)
        {

            List<ITreeEnumerator_Node> _nodeList = new List<ITreeEnumerator_Node>();

            foreach (InstallProduct _curprod in m_TreeList)
            {
                // The product name is standardized before it is compared with the root id. A leaf
                // id never equals a standardized name unless it lacks the node delimiter, so
                // leaves get no children.
                if (Constants.StandardProductName(_curprod.m_strProduct) == TreeNodeId)
                {
                    ITreeEnumerator_Node _newnode = new ITreeEnumerator_Node();
                    _newnode.Description = _curprod.ToString();
                    // This id has the same form as the entries LimitSelection writes, so stored
                    // selections map back onto these leaves.
                    _newnode.TreeNodeId = Constants.StandardProductName(_curprod.m_strProduct) + 
                                            Constants.nodedelimiter + _curprod.ToString();
                    _newnode.IsSelectable = true;
                    _newnode.HasChildren = false;
                    _nodeList.Add(_newnode);
                }
            }
            return _nodeList;
        }

        /// <summary>
        /// translate treenodeid to stored formatted value
        /// </summary>
        /// <param name="aTreeNodeIds">list of treenodeids</param>
        /// <returns>string value</returns>
        public string TranslateTreeNodeToSelectedValue(IEnumerable<string> aTreeNodeIds)
        {
            StringBuilder _outString = new StringBuilder();
            foreach (string n in aTreeNodeIds)
            {
                if (_outString.Length != 0)
                {
                    _outString.Append(Constants.entrydelimiter);
                }
                _outString.Append(n);
            }
            return _outString.ToString();
        }


        /// <summary>
        /// translate stored treenodeid value back into tree
        /// </summary>
        /// <param name="strSavedValue"></param>
        /// <returns>list of treenodeids to be checked</returns>
        public IEnumerable<string> TranslateSelectedValueToTreeNode(string strSavedValue)
        {
            // Passing a char array splits on each character of the delimiter separately, and an
            // empty saved value yields one empty id.
            string[] _termlist = strSavedValue.Split(Constants.entrydelimiter.ToCharArray());
            foreach (string s in _termlist)
                yield return s;
        }

        /// <summary>
        /// returns delimiter string
        /// </summary>
        /// <returns></returns>
        public string GetTreeNodeIdDelimiter()
        {
            // This delimiter separates the product part from the item part inside leaf ids.
            return Constants.nodedelimiter;
        }

        #endregion //ITreeEnumerator Members
    }
}
