// Stand-in for the metadata providers of the commercial query builder control
// (ActiveDatabaseSoftware.ActiveQueryBuilder): each works through the connection it is given,
// opening and closing it, and lists the source's tables and views.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace ActiveDatabaseSoftware.ActiveQueryBuilder
{
    public abstract class BaseMetadataProvider
    {
        public DbConnection Connection { get; set; }

        public bool Connected
        {
            get { return Connection != null && Connection.State == ConnectionState.Open; }
        }

        public void Connect()
        {
            if (!Connected)
            {
                Connection.Open();
            }
        }

        public void Disconnect()
        {
            if (Connection != null)
            {
                Connection.Close();
            }
        }

        /// <summary>
        /// The tables and views of the open connection, from its "Tables" schema collection.
        /// </summary>
        internal virtual IEnumerable<MetadataItem> LoadItems()
        {
            DataTable tables = Connection.GetSchema("Tables");
            string typeColumn = tables.Columns.Contains("TABLE_TYPE") ? "TABLE_TYPE" : (tables.Columns.Contains("TYPE") ? "TYPE" : null);
            string schemaColumn = tables.Columns.Contains("TABLE_SCHEMA") ? "TABLE_SCHEMA" : (tables.Columns.Contains("OWNER") ? "OWNER" : null);
            foreach (DataRow row in tables.Rows)
            {
                string type = typeColumn == null ? "" : Convert.ToString(row[typeColumn]);
                string schema = schemaColumn == null ? "" : Convert.ToString(row[schemaColumn]);
                yield return NewItem(schema, Convert.ToString(row["TABLE_NAME"]), type);
            }
        }

        protected static MetadataItem NewItem(string schema, string name, string type)
        {
            string fullName = string.IsNullOrEmpty(schema) ? name : schema + "." + name;
            bool isView = type.IndexOf("VIEW", StringComparison.OrdinalIgnoreCase) >= 0;
            return new MetadataItem(fullName, isView ? MetadataType.View : MetadataType.Table);
        }
    }

    /// <summary>
    /// ODBC sources are asked through information_schema.tables, without its system schemas
    /// (Mono's ODBC schema collections do not work).
    /// </summary>
    public class ODBCMetadataProvider : BaseMetadataProvider
    {
        /// <summary>
        /// Each item is given as its row is read, so a caller that stops early ends the query.
        /// </summary>
        internal override IEnumerable<MetadataItem> LoadItems()
        {
            using (DbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "SELECT table_schema, table_name, table_type FROM information_schema.tables " +
                                      "WHERE table_schema <> ? AND table_schema <> ? ORDER BY table_schema, table_name";
                // The system schemas are left out.
                foreach (string schema in new string[] { "information_schema", "pg_catalog" })
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.Value = schema;
                    command.Parameters.Add(parameter);
                }
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string schema = reader.IsDBNull(0) ? "" : reader.GetString(0);
                        string type = reader.IsDBNull(2) ? "" : reader.GetString(2);
                        yield return NewItem(schema, reader.GetString(1), type);
                    }
                }
            }
        }
    }

    public class OracleMetadataProvider : BaseMetadataProvider
    {
    }

    public class OLEDBMetadataProvider : BaseMetadataProvider
    {
    }
}
