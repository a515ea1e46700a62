// Stand-in for the option groups of the commercial query builder control
// (ActiveDatabaseSoftware.ActiveQueryBuilder), with the settings BuildQuery makes. The right
// tree pane, the expand level and the folder names shape the schema tree; the others are kept
// as set.
using System.Drawing;

namespace ActiveDatabaseSoftware.ActiveQueryBuilder
{
    public class PanesConfigurationOptions
    {
        public bool LeftTreePaneVisible { get; set; } = true;
        public bool RightTreePaneVisible { get; set; } = true;
        public int RightTreePaneWidth { get; set; } = 200;
    }

    public class DatabaseSchemaTreeOptions
    {
        /// <summary>How many levels of the schema tree are expanded after a load.</summary>
        public int DefaultExpandLevel { get; set; } = 1;
    }

    public class MarkColumnOptions
    {
        public Image PrimaryKeyIcon { get; set; }
    }

    public class DataSourceOptions
    {
        public MarkColumnOptions MarkColumnOptions { get; } = new MarkColumnOptions();
    }

    public class MetadataLoadingOptions
    {
        public bool DisableAutomaticMetadataLoading { get; set; }
        public bool LoadDefaultDatabaseOnly { get; set; }
    }

    public class MetadataStructureOptions
    {
        public string ProceduresFolderText { get; set; } = "Procedures";
        public string SynonymsFolderText { get; set; } = "Synonyms";
        public string TablesFolderText { get; set; } = "Tables";
        public string ViewsFolderText { get; set; } = "Views";
    }

    public class QueryStructureTreeOptions
    {
        public int QueriesImageIndex { get; set; }
    }
}
