/*
 * Holds values shared by an application: the application's icon, loaded as an embedded resource
 * from m_Assembly, and the folder that assembly was loaded from. Both are loaded on first access
 * and cached. The constructor is protected, so only subclasses create instances, and they must set
 * m_Assembly and m_strAppIconName first.
 */
using System.IO;
using System.Drawing;
using System.Reflection;

namespace TaldaRio
{
    public class ConstantsBase
    {
        protected string m_strRegistryFolder;
        protected string m_strAppIconName;
        protected Assembly m_Assembly;
        protected Icon m_icon;

        public Icon Icon
        {
            get
            {
                // The resource is read only once, and later gets return the same Icon instance.
                if (m_icon == null)
                {
                    Stream iconStream = m_Assembly.GetManifestResourceStream(m_strAppIconName);
                    m_icon = new Icon(iconStream);
                }

                return m_icon;
            }
        }

        private string m_strInstallDir;
        public string InstallDir
        {
            get
            {
                if (m_strInstallDir == null)
                {
                    m_strInstallDir = Path.GetDirectoryName(m_Assembly.Location);
                }

                return m_strInstallDir;
            }
        }

        protected ConstantsBase()
        {

        }

        /// <summary>
        /// Adds a backslash only when pA lacks a trailing slash or backslash. For example, "C:\dir"
        /// and "a.txt" give "C:\dir\a.txt", and a null or empty pA returns pB unchanged.
        /// </summary>
        public static string AddPaths(string pA, string pB)
        {
            string str;
            if (pA != null && pA.Length > 0)
            {
                char ch = pA[pA.Length - 1];
                if (ch == '\\' || ch == '/')
                    str = pA + pB;
                else
                    str = pA + "\\" + pB;
            }
            else
                str = pB;
            return str;
        }
    }
}
