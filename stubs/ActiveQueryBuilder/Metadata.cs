// Stand-in for the metadata types of the commercial query builder control
// (ActiveDatabaseSoftware.ActiveQueryBuilder): the items its schema load reports, the event
// raised for each, and the exception its SQL parser throws.
using System;

namespace ActiveDatabaseSoftware.ActiveQueryBuilder
{
    /// <summary>
    /// Kind of a loaded metadata item: a table or a view.
    /// </summary>
    public enum MetadataType
    {
        Table,
        View
    }

    /// <summary>
    /// One table or view read from the connection; Name is schema-qualified when the source
    /// reports a schema.
    /// </summary>
    public class MetadataItem
    {
        public string Name { get; private set; }

        internal MetadataType Type { get; private set; }

        internal MetadataItem(string name, MetadataType type)
        {
            Name = name;
            Type = type;
        }
    }

    public delegate void ItemMetadataLoadEventHandler(object sender, MetadataItem item, MetadataType type);

    /// <summary>
    /// Raises ItemMetadataLoading before each item is added; an exception thrown by a handler
    /// ends the load.
    /// </summary>
    public class MetadataContainer
    {
        public event ItemMetadataLoadEventHandler ItemMetadataLoading;

        internal void OnItemMetadataLoading(object sender, MetadataItem item)
        {
            ItemMetadataLoadEventHandler handler = ItemMetadataLoading;
            if (handler != null)
            {
                handler(sender, item, item.Type);
            }
        }
    }

    /// <summary>
    /// Thrown when SQL cannot be read as a SELECT statement.
    /// </summary>
    public class AstException : Exception
    {
        public AstException(string message) : base(message)
        {
        }
    }
}
