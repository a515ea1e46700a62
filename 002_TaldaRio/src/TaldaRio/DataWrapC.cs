using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TaldaRio
{
    /// <summary>
    /// Record reader over a data source. The native data engine is not available here, so this
    /// reads delimited text files: a header line of field names, then one record a line, values
    /// separated by commas (tabs in a .tab or .tsv file) and optionally quoted with '"'.
    /// </summary>
    public partial class DataWrapC : IDisposable
    {
        public struct FieldInfo
        {
            public string strFieldName;
        }

        private List<string> m_listFields = new List<string>();
        private List<string[]> m_listRecords = new List<string[]>();
        private long m_nCurrentRecord = -1;

        public DataWrapC(string strFile)
        {
            string strExt = Path.GetExtension(strFile).ToLowerInvariant();
            char chDelimiter = (strExt == ".tab" || strExt == ".tsv") ? '\t' : ',';
            List<string[]> rows = ParseDelimited(File.ReadAllText(strFile), chDelimiter);
            if (rows.Count == 0)
                throw new Exception("No header line in " + strFile);
            foreach (string strName in rows[0])
                m_listFields.Add(strName.Trim());
            rows.RemoveAt(0);
            m_listRecords = rows;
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

        public FieldInfo GetFieldInfo(int nField)
        {
            FieldInfo fi = new FieldInfo();
            fi.strFieldName = m_listFields[nField];
            return fi;
        }

        public bool GetNextRecord()
        {
            if (m_nCurrentRecord + 1 >= m_listRecords.Count)
                return false;
            m_nCurrentRecord++;
            return true;
        }

        public string GetFieldAsString(int nField)
        {
            string[] record = m_listRecords[(int)m_nCurrentRecord];
            return nField < record.Length ? record[nField] : "";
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
