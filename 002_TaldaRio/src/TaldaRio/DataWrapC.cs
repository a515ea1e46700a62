using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Xml;

namespace TaldaRio
{
    /// <summary>
    /// Record reader over a data source. The native data engine is not available here, so this
    /// reads delimited text files: a header line of field names, then one record a line, values
    /// separated by commas (tabs in a .tab or .tsv file) and optionally quoted with '"'. An empty
    /// value, or one missing from a short line, is null. Database connections go through ODBC
    /// (format 23): "connection|query" runs the query and reads its result.
    /// </summary>
    public partial class DataWrapC : IDisposable
    {
        public const int DWDB_ACCESS = 1;
        public const int DWDB_EXCEL97 = 8;
        public const int DWDB_EXCEL = 33;
        public const int DWDB_XLSX = 50;
        private const int DWDB_ODBC = 23;

        public enum FieldType
        {
            E_FT_Bool,
            E_FT_Int32,
            E_FT_Int64,
            E_FT_FixedDecimal,
            E_FT_Float,
            E_FT_Double,
            E_FT_V_WString,
            E_FT_DateTime,
            E_FT_Blob,
            E_FT_SpatialObj
        }

        public struct FieldInfo
        {
            public string strFieldName;
            public FieldType ft;
            public string strSource;
            public int nSize;
            public int nScale;
            public string strDescription;
        }

        /// <summary>
        /// A run of m_nLen records starting at m_nFirstRec; runs sort by their first record.
        /// </summary>
        public struct SelectionObj : IComparable<SelectionObj>
        {
            public long m_nFirstRec;
            public long m_nLen;

            public SelectionObj(long nFirstRec, long nLen)
            {
                m_nFirstRec = nFirstRec;
                m_nLen = nLen;
            }

            public int CompareTo(SelectionObj other)
            {
                return m_nFirstRec.CompareTo(other.m_nFirstRec);
            }
        }

        private List<FieldInfo> m_listFields = new List<FieldInfo>();
        /// <summary>
        /// One array a record; a null value is a null field.
        /// </summary>
        private List<string[]> m_listRecords = new List<string[]>();
        private long m_nCurrentRecord = -1;

        public DataWrapC(string strFile)
        {
            ReadDelimitedFile(strFile);
        }

        /// <summary>
        /// Opens a file or a database connection. nFormat -1 works the format out from the
        /// connection (see DWC_GetFileFormat2); a path that is not a database is read as delimited
        /// text. For ODBC, strConnection is "connection|query" (the "odbc:" prefix is optional); a
        /// query without a space is a table name. The MetadataOnly option reads no records.
        /// </summary>
        public DataWrapC(string strConnection, string strXmlOptions, int nFormat)
        {
            if (nFormat == -1)
                nFormat = DWC_GetFileFormat2(strConnection, true);
            if (nFormat == DWDB_ODBC)
            {
                // The query follows the first '|', as a query may itself hold "||".
                int nBar = strConnection.IndexOf('|');
                if (nBar <= 0)
                    throw new Exception("There is no query in the connection: " + strConnection);
                bool bMetadataOnly = false;
                if (!string.IsNullOrEmpty(strXmlOptions))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strXmlOptions);
                    XmlElement e = TelbelorNetXmlUtil.GetFirstChildByName(doc.DocumentElement, "MetadataOnly", false);
                    bMetadataOnly = e != null && string.Equals(e.InnerText.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                }
                ReadQuery(OdbcConnectionString(strConnection.Substring(0, nBar)), strConnection.Substring(nBar + 1), bMetadataOnly);
            }
            else if (nFormat == -1)
                ReadDelimitedFile(strConnection);
            else
                throw new NotSupportedException("File format " + nFormat + " can't be read here.");
        }

        private void ReadDelimitedFile(string strFile)
        {
            string strExt = Path.GetExtension(strFile).ToLowerInvariant();
            char chDelimiter = (strExt == ".tab" || strExt == ".tsv") ? '\t' : ',';
            List<string[]> rows = ParseDelimited(File.ReadAllText(strFile), chDelimiter);
            if (rows.Count == 0)
                throw new Exception("No header line in " + strFile);
            foreach (string strName in rows[0])
            {
                FieldInfo fi = new FieldInfo();
                fi.strFieldName = strName.Trim();
                fi.ft = FieldType.E_FT_V_WString;
                fi.strSource = "File: " + strFile;
                fi.strDescription = "";
                m_listFields.Add(fi);
            }
            rows.RemoveAt(0);
            foreach (string[] row in rows)
            {
                for (int i = 0; i < row.Length; i++)
                {
                    if (row[i].Length == 0)
                        row[i] = null;
                    else if (i < m_listFields.Count && row[i].Length > m_listFields[i].nSize)
                    {
                        FieldInfo fi = m_listFields[i];
                        fi.nSize = row[i].Length;
                        m_listFields[i] = fi;
                    }
                }
            }
            m_listRecords = rows;
        }

        /// <summary>
        /// Runs a query (or reads a whole table) and keeps its fields and, unless bMetadataOnly,
        /// its records as text.
        /// </summary>
        private void ReadQuery(string strConnection, string strQuery, bool bMetadataOnly)
        {
            strQuery = strQuery.Trim();
            // The query builder's "EXEC name args" is sent as the standard "CALL name(args)".
            if (strQuery.StartsWith("EXEC ", StringComparison.OrdinalIgnoreCase))
            {
                string strCall = strQuery.Substring(5).Trim();
                int nSpace = strCall.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
                strQuery = nSpace < 0 ? "CALL " + strCall + "()" : "CALL " + strCall.Substring(0, nSpace) + "(" + strCall.Substring(nSpace + 1).Trim() + ")";
            }
            if (strQuery.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' }) < 0)
                strQuery = "SELECT * FROM " + strQuery;
            using (OdbcConnection conn = new OdbcConnection(strConnection))
            {
                conn.Open();
                // Metadata only: the statement is described, not run.
                using (OdbcCommand cmd = new OdbcCommand(strQuery, conn))
                using (OdbcDataReader reader = cmd.ExecuteReader(bMetadataOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default))
                {
                    DataTable schema = reader.GetSchemaTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        FieldInfo fi = new FieldInfo();
                        fi.strFieldName = reader.GetName(i);
                        fi.ft = FieldTypeOf(reader.GetFieldType(i));
                        fi.strSource = "ODBC: " + reader.GetDataTypeName(i);
                        fi.strDescription = "";
                        if (schema != null && schema.Rows.Count > i)
                        {
                            fi.nSize = SchemaInt(schema.Rows[i], fi.ft == FieldType.E_FT_FixedDecimal ? "NumericPrecision" : "ColumnSize");
                            fi.nScale = SchemaInt(schema.Rows[i], "NumericScale");
                        }
                        m_listFields.Add(fi);
                    }
                    while (!bMetadataOnly && reader.Read())
                    {
                        string[] record = new string[reader.FieldCount];
                        for (int i = 0; i < record.Length; i++)
                        {
                            if (reader.IsDBNull(i))
                                continue;
                            object o = reader.GetValue(i);
                            byte[] bytes = o as byte[];
                            record[i] = bytes != null ? BitConverter.ToString(bytes).Replace("-", "") : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        m_listRecords.Add(record);
                    }
                }
            }
        }

        private static int SchemaInt(DataRow row, string strColumn)
        {
            if (!row.Table.Columns.Contains(strColumn) || row[strColumn] == DBNull.Value)
                return 0;
            return Convert.ToInt32(row[strColumn]);
        }

        private static FieldType FieldTypeOf(Type t)
        {
            if (t == typeof(bool))
                return FieldType.E_FT_Bool;
            if (t == typeof(byte) || t == typeof(short) || t == typeof(int))
                return FieldType.E_FT_Int32;
            if (t == typeof(long))
                return FieldType.E_FT_Int64;
            if (t == typeof(decimal))
                return FieldType.E_FT_FixedDecimal;
            if (t == typeof(float))
                return FieldType.E_FT_Float;
            if (t == typeof(double))
                return FieldType.E_FT_Double;
            if (t == typeof(DateTime))
                return FieldType.E_FT_DateTime;
            if (t == typeof(byte[]))
                return FieldType.E_FT_Blob;
            return FieldType.E_FT_V_WString;
        }

        /// <summary>
        /// Splits text into rows of values; a quoted value may hold the delimiter, line breaks
        /// and doubled quotes.
        /// </summary>
        private static List<string[]> ParseDelimited(string strText, char chDelimiter)
        {
            List<string[]> rows = new List<string[]>();
            List<string> row = new List<string>();
            StringBuilder value = new StringBuilder();
            bool bQuoted = false;
            bool bLineHasData = false;
            for (int i = 0; i < strText.Length; i++)
            {
                char ch = strText[i];
                if (bQuoted)
                {
                    if (ch == '"' && i + 1 < strText.Length && strText[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else if (ch == '"')
                        bQuoted = false;
                    else
                        value.Append(ch);
                    continue;
                }
                if (ch == '"')
                {
                    bQuoted = true;
                    bLineHasData = true;
                }
                else if (ch == chDelimiter)
                {
                    row.Add(value.ToString());
                    value.Length = 0;
                    bLineHasData = true;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < strText.Length && strText[i + 1] == '\n')
                        i++;
                    if (bLineHasData || value.Length > 0)
                    {
                        row.Add(value.ToString());
                        rows.Add(row.ToArray());
                    }
                    row.Clear();
                    value.Length = 0;
                    bLineHasData = false;
                }
                else
                {
                    value.Append(ch);
                    bLineHasData = true;
                }
            }
            if (bLineHasData || value.Length > 0)
            {
                row.Add(value.ToString());
                rows.Add(row.ToArray());
            }
            return rows;
        }

        public int GetNumFields()
        {
            return m_listFields.Count;
        }

        public long GetNumRecords()
        {
            return m_listRecords.Count;
        }

        public FieldInfo GetFieldInfo(int nField)
        {
            return m_listFields[nField];
        }

        /// <summary>
        /// Positions the reader so that the next GetNextRecord reads record nRecord (0 based).
        /// </summary>
        public void GoRecord(long nRecord)
        {
            m_nCurrentRecord = nRecord - 1;
        }

        public bool GetNextRecord()
        {
            if (m_nCurrentRecord + 1 >= m_listRecords.Count)
                return false;
            m_nCurrentRecord++;
            return true;
        }

        public bool IsFieldNull(int nField)
        {
            string[] record = m_listRecords[(int)m_nCurrentRecord];
            return nField >= record.Length || record[nField] == null;
        }

        /// <summary>
        /// The bytes the current record's values take as UTF-8 text.
        /// </summary>
        public int GetRecordLength()
        {
            int nLength = 0;
            foreach (string strValue in m_listRecords[(int)m_nCurrentRecord])
            {
                if (strValue != null)
                    nLength += Encoding.UTF8.GetByteCount(strValue);
            }
            return nLength;
        }

        public string GetFieldAsString(int nField)
        {
            string[] record = m_listRecords[(int)m_nCurrentRecord];
            return nField < record.Length && record[nField] != null ? record[nField] : "";
        }

        /// <summary>
        /// Values are decoded when read, so this is the same text as GetFieldAsString.
        /// </summary>
        public string GetFieldAsStringFromUtf8(int nField)
        {
            return GetFieldAsString(nField);
        }

        /// <summary>
        /// No source here holds spatial objects, so every value is given as its text.
        /// </summary>
        public string GetFieldAsGeoJson(int nField)
        {
            return GetFieldAsString(nField);
        }

        /// <summary>
        /// No source here holds spatial objects: there is no description.
        /// </summary>
        public string GetFieldSpatialDesc(int nField)
        {
            return "";
        }

        /// <summary>
        /// A blob (binary database field) is kept as hex text; other fields give their text.
        /// </summary>
        public string GetFieldBlobText(int nField)
        {
            return GetFieldAsString(nField);
        }

        /// <summary>
        /// The field list as XML: RecordInfo with a Field element per field (name, type, size,
        /// scale, source, description). There is no MBR element, as no source here is spatial.
        /// </summary>
        public string GetRecordXmlMetaData()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("RecordInfo"));
            foreach (FieldInfo fi in m_listFields)
            {
                XmlElement e = TelbelorNetXmlUtil.CreateElement("Field", doc.DocumentElement);
                e.SetAttribute("name", fi.strFieldName);
                e.SetAttribute("type", GetFieldTypeAsString(fi.ft));
                e.SetAttribute("size", fi.nSize.ToString());
                e.SetAttribute("scale", fi.nScale.ToString());
                e.SetAttribute("source", fi.strSource);
                e.SetAttribute("description", fi.strDescription);
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// The type's name without the E_FT_ prefix, e.g. "V_WString" or "FixedDecimal".
        /// </summary>
        public static string GetFieldTypeAsString(FieldType ft)
        {
            return ft.ToString().Substring(5);
        }

        /// <summary>
        /// The format number of a connection: its prefix ("odbc:" 23, "oci:" 17, ...), else 23 for
        /// an ODBC connection string without one (Driver= or DSN=), else a file's extension (.mdb 1,
        /// .accdb 24, .xls 8, .xlsx 50); -1 for anything else, such as delimited text. bRead: every
        /// format here is only read, so it changes nothing.
        /// </summary>
        public static int DWC_GetFileFormat2(string strConnection, bool bRead)
        {
            string[] prefixes = { "oci:", "odb:", "gdb:", "odbc:", "sdbc:", "sdb:", "vlmn:", "tdbl:", "ocib:", "ssvb:" };
            int[] formats = { 17, 18, 20, DWDB_ODBC, 26, 28, 29, 41, 43, 44 };
            for (int i = 0; i < prefixes.Length; i++)
            {
                if (strConnection.StartsWith(prefixes[i], StringComparison.OrdinalIgnoreCase))
                    return formats[i];
            }
            int nBar = strConnection.IndexOf('|');
            string strFile = nBar > 0 ? strConnection.Substring(0, nBar) : strConnection;
            if (strFile.IndexOf("Driver=", StringComparison.OrdinalIgnoreCase) >= 0 || strFile.IndexOf("DSN=", StringComparison.OrdinalIgnoreCase) >= 0)
                return DWDB_ODBC;
            string[] extensions = { ".mdb", ".accdb", ".xls", ".xlsx" };
            int[] fileFormats = { DWDB_ACCESS, 24, DWDB_EXCEL97, DWDB_XLSX };
            for (int i = 0; i < extensions.Length; i++)
            {
                if (strFile.EndsWith(extensions[i], StringComparison.OrdinalIgnoreCase))
                    return fileFormats[i];
            }
            return -1;
        }

        /// <summary>
        /// The connection named by an "aka:name" alias, from the [Aliases] section of the user's
        /// Dalladex\Aliases.ini (name=connection); "" when the name is unknown.
        /// </summary>
        public static string TELBELOR_TranslateAlias(string strAlias)
        {
            string strName = strAlias.StartsWith("aka:", StringComparison.OrdinalIgnoreCase) ? strAlias.Substring(4) : strAlias;
            string strIni = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dalladex"), "Aliases.ini");
            return new IniFile(strIni).Get("Aliases", strName, "");
        }

        /// <summary>
        /// The ODBC connection string without its optional "odbc:" prefix; an "aka:" alias is
        /// translated first.
        /// </summary>
        private static string OdbcConnectionString(string strConnection)
        {
            string strTranslated = strConnection.StartsWith("aka:", StringComparison.OrdinalIgnoreCase) ? TELBELOR_TranslateAlias(strConnection) : "";
            if (strTranslated != "")
                strConnection = strTranslated;
            return strConnection.StartsWith("odbc:", StringComparison.OrdinalIgnoreCase) ? strConnection.Substring(5) : strConnection;
        }

        private static void CheckOdbc(int nFormat)
        {
            if (nFormat != DWDB_ODBC)
                throw new NotSupportedException("File format " + nFormat + " can't be listed here.");
        }

        /// <summary>
        /// The tables and views of an ODBC source as "schema.name", from information_schema,
        /// leaving out the system schemas.
        /// </summary>
        public static List<string> DWC_GetTableList2(string strConnection, int nFormat)
        {
            CheckOdbc(nFormat);
            List<string> list = new List<string>();
            using (OdbcConnection conn = new OdbcConnection(OdbcConnectionString(strConnection)))
            {
                conn.Open();
                using (OdbcCommand cmd = new OdbcCommand("SELECT table_schema, table_name FROM information_schema.tables WHERE table_schema <> ? AND table_schema <> ? ORDER BY table_schema, table_name", conn))
                {
                    cmd.Parameters.AddWithValue("schema1", "information_schema");
                    cmd.Parameters.AddWithValue("schema2", "pg_catalog");
                    using (OdbcDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            list.Add(reader.GetString(0) + "." + reader.GetString(1));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The stored procedures of an ODBC source as XML: Procedures with a Procedure element
        /// (Name = "schema.name") per procedure, holding a Param element (Name, type) per input
        /// parameter in order. A single Procedure named "Not Supported" when the source has none
        /// or is not ODBC.
        /// </summary>
        public static string DWC_GetSprocList2(string strConnection, int nFormat)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Procedures"));
            if (nFormat == DWDB_ODBC)
            {
                using (OdbcConnection conn = new OdbcConnection(OdbcConnectionString(strConnection)))
                {
                    conn.Open();
                    string strSql = "SELECT r.specific_name, r.routine_schema, r.routine_name, p.parameter_name, p.data_type " +
                        "FROM information_schema.routines r LEFT JOIN information_schema.parameters p " +
                        "ON p.specific_schema = r.specific_schema AND p.specific_name = r.specific_name AND p.parameter_mode <> ? " +
                        "WHERE r.routine_type = ? AND r.routine_schema <> ? AND r.routine_schema <> ? " +
                        "ORDER BY r.routine_schema, r.routine_name, r.specific_name, p.ordinal_position";
                    using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
                    {
                        cmd.Parameters.AddWithValue("mode", "OUT");
                        cmd.Parameters.AddWithValue("type", "PROCEDURE");
                        cmd.Parameters.AddWithValue("schema1", "information_schema");
                        cmd.Parameters.AddWithValue("schema2", "pg_catalog");
                        using (OdbcDataReader reader = cmd.ExecuteReader())
                        {
                            string strLast = null;
                            XmlElement eProc = null;
                            while (reader.Read())
                            {
                                if (reader.GetString(0) != strLast)
                                {
                                    strLast = reader.GetString(0);
                                    eProc = TelbelorNetXmlUtil.CreateElement("Procedure", doc.DocumentElement);
                                    eProc.SetAttribute("Name", reader.GetString(1) + "." + reader.GetString(2));
                                }
                                if (reader.IsDBNull(4))
                                    continue;
                                XmlElement eParam = TelbelorNetXmlUtil.CreateElement("Param", eProc);
                                eParam.SetAttribute("Name", reader.IsDBNull(3) ? "" : reader.GetString(3));
                                eParam.SetAttribute("type", reader.GetString(4));
                            }
                        }
                    }
                }
            }
            if (!doc.DocumentElement.HasChildNodes)
                TelbelorNetXmlUtil.CreateElement("Procedure", doc.DocumentElement).SetAttribute("Name", "Not Supported");
            return doc.OuterXml;
        }

        public void Close()
        {
            m_listRecords.Clear();
            m_nCurrentRecord = -1;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
