using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TaldaRio
{
    /// <summary>
    /// Reads and writes a Windows-style ini file: [Section] headers and key=value lines, sections
    /// and keys matched without case, values trimmed (surrounding double quotes removed), lines
    /// starting with ';' are comments. Every call reads the file afresh; Write rewrites only the
    /// line it changes and creates the file when it is missing.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string m_strIniFile;

        public IniFile(string strIniFile) : this(strIniFile, false)
        {
        }

        /// <summary>
        /// bCreate makes the file, and its folder, when they do not exist yet.
        /// </summary>
        public IniFile(string strIniFile, bool bCreate)
        {
            m_strIniFile = Path.GetFullPath(strIniFile);
            if (bCreate && !File.Exists(m_strIniFile))
            {
                string strFolder = Path.GetDirectoryName(m_strIniFile);
                if (!string.IsNullOrEmpty(strFolder))
                    Directory.CreateDirectory(strFolder);
                File.WriteAllText(m_strIniFile, "");
            }
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(m_strIniFile))
                return new List<string>();
            return new List<string>(File.ReadAllLines(m_strIniFile));
        }

        private static string SectionName(string strLine)
        {
            string str = strLine.Trim();
            if (str.StartsWith("[") && str.EndsWith("]"))
                return str.Substring(1, str.Length - 2).Trim();
            return null;
        }

        /// <summary>
        /// Finds the line of a key in a section. Returns the key's line index or -1; nSectionEnd
        /// receives the index after the section's last key line (-1 when there is no section).
        /// </summary>
        private static int FindKey(List<string> lines, string strSection, string strKey, out int nSectionEnd)
        {
            nSectionEnd = -1;
            bool bInSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string strName = SectionName(lines[i]);
                if (strName != null)
                {
                    if (bInSection)
                        return -1;
                    bInSection = string.Equals(strName, strSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                        nSectionEnd = i + 1;
                    continue;
                }
                if (!bInSection)
                    continue;
                string strLine = lines[i].Trim();
                if (strLine.Length == 0 || strLine.StartsWith(";"))
                    continue;
                nSectionEnd = i + 1;
                int nEq = strLine.IndexOf('=');
                if (nEq > 0 && string.Equals(strLine.Substring(0, nEq).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private bool TryGet(string strSection, string strKey, out string strValue)
        {
            strValue = null;
            List<string> lines = ReadLines();
            int nSectionEnd;
            int nLine = FindKey(lines, strSection, strKey, out nSectionEnd);
            if (nLine < 0)
                return false;
            string strLine = lines[nLine];
            strValue = strLine.Substring(strLine.IndexOf('=') + 1).Trim();
            if (strValue.Length >= 2 && strValue[0] == '"' && strValue[strValue.Length - 1] == '"')
                strValue = strValue.Substring(1, strValue.Length - 2);
            return true;
        }

        /// <summary>
        /// The value of a key; throws when the key is missing.
        /// </summary>
        public string Get(string strSection, string strKey)
        {
            return Get(strSection, strKey, true);
        }

        /// <summary>
        /// The value of a key; a missing key throws when bRequired, else gives "".
        /// </summary>
        public string Get(string strSection, string strKey, bool bRequired)
        {
            string strValue;
            if (TryGet(strSection, strKey, out strValue))
                return strValue;
            if (bRequired)
                throw new Exception("Missing [" + strSection + "] " + strKey + " in " + m_strIniFile);
            return "";
        }

        public string Get(string strSection, string strKey, string strDefault)
        {
            string strValue;
            return TryGet(strSection, strKey, out strValue) ? strValue : strDefault;
        }

        public void Write(string strSection, string strKey, string strValue)
        {
            List<string> lines = ReadLines();
            int nSectionEnd;
            int nLine = FindKey(lines, strSection, strKey, out nSectionEnd);
            string strNewLine = strKey + "=" + strValue;
            if (nLine >= 0)
                lines[nLine] = strNewLine;
            else if (nSectionEnd >= 0)
                lines.Insert(nSectionEnd, strNewLine);
            else
            {
                lines.Add("[" + strSection + "]");
                lines.Add(strNewLine);
            }
            WriteLines(lines);
        }

        public void DeleteKey(string strSection, string strKey)
        {
            List<string> lines = ReadLines();
            int nSectionEnd;
            int nLine = FindKey(lines, strSection, strKey, out nSectionEnd);
            if (nLine < 0)
                return;
            lines.RemoveAt(nLine);
            WriteLines(lines);
        }

        private void WriteLines(List<string> lines)
        {
            string strFolder = Path.GetDirectoryName(m_strIniFile);
            if (!string.IsNullOrEmpty(strFolder))
                Directory.CreateDirectory(strFolder);
            File.WriteAllLines(m_strIniFile, lines.ToArray());
        }

        /// <summary>
        /// Adds the values of the numbered keys strRoot1, strRoot2, ... to list, up to the first
        /// number that is missing.
        /// </summary>
        public void ReadList(string strSection, string strRoot, List<string> list)
        {
            string strValue;
            for (int i = 1; TryGet(strSection, strRoot + i.ToString(), out strValue); i++)
                list.Add(strValue);
        }

        /// <summary>
        /// Writes list as the numbered keys strRoot1..strRootN and removes the numbered keys
        /// that followed them before.
        /// </summary>
        public void WriteList(string strSection, string strRoot, List<string> list)
        {
            for (int i = 0; i < list.Count; i++)
                Write(strSection, strRoot + (i + 1).ToString(), list[i]);
            string strValue;
            for (int i = list.Count + 1; TryGet(strSection, strRoot + i.ToString(), out strValue); i++)
                DeleteKey(strSection, strRoot + i.ToString());
        }

        /// <summary>
        /// Reads the [DataSets] list of DataInstall.ini, DataSet1..DataSetN, each the file name
        /// of a product ini. A set is preselected unless its entry ends in ",false", as in
        /// "DataSet2=Maps2013.ini,false".
        /// </summary>
        public void ReadDataSets(Dictionary<string, bool> dataSets)
        {
            List<string> list = new List<string>();
            ReadList("DataSets", "DataSet", list);
            foreach (string strEntry in list)
            {
                string strFile = strEntry;
                bool bSelected = true;
                int nComma = strEntry.LastIndexOf(',');
                if (nComma >= 0 && string.Equals(strEntry.Substring(nComma + 1).Trim(), "false", StringComparison.OrdinalIgnoreCase))
                {
                    strFile = strEntry.Substring(0, nComma).Trim();
                    bSelected = false;
                }
                if (strFile.Length > 0)
                    dataSets[strFile] = bSelected;
            }
        }
    }
}
