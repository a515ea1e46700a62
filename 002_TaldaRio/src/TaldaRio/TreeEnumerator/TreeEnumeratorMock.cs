namespace TaldaRio.TreeEnumerator
{
  public class TreeEnumeratorMock : TreeEnumeratorMemBase
  {
    public TreeEnumeratorMock()
    {
      m_rootNode.TreeNodeId = "0";
      // Builds four top-level items keyed "0" to "3", each with two children keyed by the item's
      // key plus "0" and "1", so that every key names one node.
      for (var i = 0; i <= 3; ++i)
      {
        var item = CreateMemNode(i.ToString(), "Item " + (i + 1), m_rootNode);
        AddNode(item);

        AddNode(CreateMemNode(i + "0", "Child Item 1", item));
        AddNode(CreateMemNode(i + "1", "Child Item 2", item));
      }
    }

    private MemNode CreateMemNode(string Key, string Description, MemNode parent)
    {
      var item = new MemNode();
      item.Key = Key;
      item.Description = Description;
      item.SetParent(parent);
      // Every sample item is licensed.
      item.IsLicensed = true;
      return item;
    }
  }
}
