using System;
using System.Collections.Generic;

namespace TaldaRio.TreeEnumerator
{
    public interface ITreeEnumerator_Node
    {
        String Id { get; }
        String DisplayName { get; }
    }

    /// <summary>
    /// Lazy browsing of a tree: nodes are fetched by Id, and a selection is saved as one string.
    /// </summary>
    public interface ITreeEnumerator
    {
        IEnumerable<ITreeEnumerator_Node> GetRootNodes();
        IEnumerable<ITreeEnumerator_Node> GetChildren(String TreeNodeId);
        /// <summary>
        /// Turns the chosen node Ids into a single stored value; TranslateSelectedValueToTreeNode
        /// reverses it.
        /// </summary>
        String TranslateTreeNodeToSelectedValue(IEnumerable<String> aTreeNodeIds);
        
        IEnumerable<String> TranslateSelectedValueToTreeNode(String strSavedValue);
        String GetTreeNodeIdDelimiter();
 
    }
}
