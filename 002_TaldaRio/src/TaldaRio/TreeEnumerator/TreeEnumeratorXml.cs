/*
 * Builds a node tree from an XML file, keeping each new node's parent on top of a stack.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TaldaRio.TreeEnumerator
{
  public class TreeEnumeratorXml : TreeEnumeratorMemBase
  {
    public TreeEnumeratorXml(string strFile)
    {
      var nodes = new Stack<MemNode>();
      nodes.Push(m_rootNode);
      using (var xtr = new XmlTextReader(strFile))
      {
        xtr.XmlResolver = null;
        xtr.WhitespaceHandling = WhitespaceHandling.Significant;
        // MoveToContent lands on the document element and Read then skips it, so it makes no node
        // and its children attach to m_rootNode.
        xtr.MoveToContent();

        while (xtr.Read())
        {
          switch (xtr.NodeType)
          {
            case XmlNodeType.Element:
              {
                var node = new MemNode();
                node.SetParent(nodes.Peek());
                node.Description = xtr.GetAttribute("n");
                if (string.IsNullOrEmpty(node.Description))
                  throw new Exception("All nodes must have a Name tag (n=\"...\")");
                node.Key = xtr.GetAttribute("k");
                var licensedAttr = xtr.GetAttribute("l");
                // A missing or empty "l" means licensed; otherwise only a leading T or t does, so
                // "true" gives licensed and "no" does not.
                node.IsLicensed = string.IsNullOrEmpty(licensedAttr) || char.ToUpper(licensedAttr[0]) == 'T';
                // Self-closing elements raise no EndElement, so pushing them would unbalance the
                // pops.
                if (!xtr.IsEmptyElement)
                  nodes.Push(node);
                AddNode(node);
              }
              break;
            case XmlNodeType.EndElement:
              nodes.Pop();
              break;
          }
        }
      }
    }
  }
}
