// Stand-in for the view part of the commercial query builder control
// (ActiveDatabaseSoftware.ActiveQueryBuilder.View): the schema tree its QueryBuilder shows.
using System.Collections.Generic;
using System.Windows.Forms;

namespace ActiveDatabaseSoftware.ActiveQueryBuilder.View
{
    /// <summary>
    /// Tree of the loaded tables and views, each kind under its folder.
    /// </summary>
    public class DatabaseSchemaView : TreeView
    {
        internal void ShowItems(IList<MetadataItem> items, MetadataStructureOptions structure, int expandLevel)
        {
            BeginUpdate();
            Nodes.Clear();
            TreeNode tables = Nodes.Add(structure.TablesFolderText);
            TreeNode views = new TreeNode(structure.ViewsFolderText);
            foreach (MetadataItem item in items)
            {
                (item.Type == MetadataType.View ? views : tables).Nodes.Add(item.Name);
            }
            if (views.Nodes.Count > 0)
            {
                Nodes.Add(views);
            }
            if (expandLevel > 0)
            {
                foreach (TreeNode folder in Nodes)
                {
                    folder.Expand();
                }
            }
            EndUpdate();
        }
    }
}
