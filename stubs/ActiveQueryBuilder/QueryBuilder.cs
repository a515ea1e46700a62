// Stand-in for the QueryBuilder control of the commercial query builder component
// (ActiveDatabaseSoftware.ActiveQueryBuilder): an editable SQL text on the left and the schema
// tree of the connected source on the right. Setting SQL accepts only a SELECT statement the
// stand-in can read; InitializeDatabaseSchemaTree reads the tables through the metadata
// provider's connection.
using System.Collections.Generic;
using System.Windows.Forms;
using ActiveDatabaseSoftware.ActiveQueryBuilder.View;

namespace ActiveDatabaseSoftware.ActiveQueryBuilder
{
    public class QueryBuilder : Control
    {
        private TextBox m_sqlText;
        private DatabaseSchemaView m_schemaTree;
        private Splitter m_splitter;

        public QueryBuilder()
        {
            m_sqlText = new TextBox();
            m_sqlText.Multiline = true;
            m_sqlText.ScrollBars = ScrollBars.Both;
            m_sqlText.Dock = DockStyle.Fill;
            m_schemaTree = new DatabaseSchemaView();
            m_schemaTree.Dock = DockStyle.Right;
            m_splitter = new Splitter();
            m_splitter.Dock = DockStyle.Right;
            Controls.Add(m_sqlText);
            Controls.Add(m_splitter);
            Controls.Add(m_schemaTree);
            ApplyPanes();
        }

        public BaseMetadataProvider MetadataProvider { get; set; }
        public BaseSyntaxProvider SyntaxProvider { get; set; }
        public bool OfflineMode { get; set; }
        public MetadataContainer MetadataContainer { get; } = new MetadataContainer();

        public PanesConfigurationOptions PanesConfigurationOptions { get; } = new PanesConfigurationOptions();
        public DatabaseSchemaTreeOptions DatabaseSchemaTreeOptions { get; } = new DatabaseSchemaTreeOptions();
        public DataSourceOptions DataSourceOptions { get; } = new DataSourceOptions();
        public MetadataLoadingOptions MetadataLoadingOptions { get; } = new MetadataLoadingOptions();
        public MetadataStructureOptions MetadataStructureOptions { get; } = new MetadataStructureOptions();
        public QueryStructureTreeOptions QueryStructureTreeOptions { get; } = new QueryStructureTreeOptions();

        /// <summary>
        /// The query as shown. Empty text clears it; any other text must be a SELECT statement
        /// the builder can read, or AstException is thrown and the shown query stays.
        /// </summary>
        public string SQL
        {
            get { return m_sqlText.Text; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    SelectReader.Check(value);
                }
                m_sqlText.Text = value ?? "";
            }
        }

        /// <summary>
        /// Reads the tables and views of the provider's connection, raising ItemMetadataLoading
        /// before each is taken; a handler that throws ends the load and the tree stays as it
        /// was. Can run on a worker thread: the tree is filled on the control's thread.
        /// </summary>
        public void InitializeDatabaseSchemaTree()
        {
            List<MetadataItem> loaded = new List<MetadataItem>();
            foreach (MetadataItem item in MetadataProvider.LoadItems())
            {
                MetadataContainer.OnItemMetadataLoading(this, item);
                loaded.Add(item);
            }

            MethodInvoker show = delegate
            {
                m_schemaTree.ShowItems(loaded, MetadataStructureOptions, DatabaseSchemaTreeOptions.DefaultExpandLevel);
                ApplyPanes();
            };
            if (IsHandleCreated && InvokeRequired)
            {
                Invoke(show);
            }
            else
            {
                show();
            }
        }

        private void ApplyPanes()
        {
            m_schemaTree.Width = PanesConfigurationOptions.RightTreePaneWidth;
            m_schemaTree.Visible = PanesConfigurationOptions.RightTreePaneVisible;
            m_splitter.Visible = PanesConfigurationOptions.RightTreePaneVisible;
        }
    }
}
