using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace TaldaRio
{
    /// <summary>
    /// Helpers for building and reading XmlElement trees. A value saved under a name is a child
    /// element of that name with a "value" attribute; a Font's child holds name, size and style.
    /// </summary>
    public static class TelbelorNetXmlUtil
    {
        public static XmlElement CreateElement(string strName, XmlElement eParent)
        {
            XmlElement e = eParent.OwnerDocument.CreateElement(strName);
            eParent.AppendChild(e);
            return e;
        }

        public static void SetValue(XmlElement e, string strValue)
        {
            e.InnerText = strValue;
        }

        public static void SaveAsXml(XmlElement eParent, string strName, long nValue)
        {
            CreateElement(strName, eParent).SetAttribute("value", nValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void SaveAsXml(XmlElement eParent, string strName, Font font)
        {
            XmlElement e = CreateElement(strName, eParent);
            e.SetAttribute("name", font.FontFamily.Name);
            e.SetAttribute("size", font.SizeInPoints.ToString(CultureInfo.InvariantCulture));
            e.SetAttribute("style", ((int)font.Style).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The font saved under strName, or cDefault when there is none or it can't be read.
        /// </summary>
        public static Font GetFromXml(XmlElement eParent, string strName, Font cDefault)
        {
            XmlElement e = GetFirstChildByName(eParent, strName, false);
            if (e == null)
                return cDefault;
            try
            {
                float fSize = float.Parse(e.GetAttribute("size"), CultureInfo.InvariantCulture);
                FontStyle style = (FontStyle)int.Parse(e.GetAttribute("style"), CultureInfo.InvariantCulture);
                return new Font(e.GetAttribute("name"), fSize, style, GraphicsUnit.Point);
            }
            catch (Exception)
            {
                return cDefault;
            }
        }

        /// <summary>
        /// The first child element named strName; when there is none, null, or an exception when
        /// bRequired.
        /// </summary>
        public static XmlElement GetFirstChildByName(XmlElement eParent, string strName, bool bRequired)
        {
            foreach (XmlElement e in GetChildren(eParent, strName))
                return e;
            if (bRequired)
                throw new Exception("Missing element " + strName + " in " + eParent.Name);
            return null;
        }

        public static IEnumerable<XmlElement> GetChildren(XmlElement eParent, string strName)
        {
            foreach (XmlNode node in eParent.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.Name == strName)
                    yield return e;
            }
        }
    }
}
