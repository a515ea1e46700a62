/*
 * Feeds strings to XMLPullParse through a small in-memory Reader, records each token as its tag
 * name and buffer text, and compares the sequences. The second test also checks what happens at
 * end of input and which error messages malformed markup produces.
 */
using System;
using System.Collections.Generic;
using TelbelorXmlParse;
using Xunit;

namespace Tests
{
    public class XmlParseTests
    {
        /// <summary>A Reader over a string, as a caller would give the parser.</summary>
        private class StringSource : Reader
        {
            private readonly string m_strText;
            private int m_nPos;
            public StringSource(string strText) { m_strText = strText; }
            public char Peek() { return m_nPos < m_strText.Length ? m_strText[m_nPos] : '\0'; }
            public char Get() { return m_strText[m_nPos++]; }
            public int GetLine() { return 1; }
            public int GetColumn() { return m_nPos + 1; }
            public bool EOF() { return m_nPos >= m_strText.Length; }
        }

        /// <summary>Tokens as "Tag:text" until EOF.</summary>
        private static List<string> Tokens(string strXml)
        {
            XMLPullParse parser = new XMLPullParse(new StringSource(strXml));
            List<string> list = new List<string>();
            for (EXMLTag tag = parser.NextTag(); tag != EXMLTag.EOF; tag = parser.NextTag())
                list.Add(tag + ":" + parser.m_buffer.m_buffer);
            return list;
        }

        [Fact]
        public void PullsTheTokensOfADocument()
        {
            List<string> list = Tokens("<?xml version=\"1.0\"?><root a=\"x &amp; y\" b = 'two'>text &lt; more<!-- c - d --><child/></root >");
            // Attribute values arrive as Begin, then Text and Entity pieces, then End, and
            // entities appear without '&' and ';'. Spaces around '=' and before '>' are accepted.
            // The self-closing child ends with an empty EndElement.
            Assert.Equal(new[] {
                "Declaration:<?xml version=\"1.0\"?>",
                "BeginElement:root",
                "AttName:a", "AttValueBegin:", "Text:x ", "Entity:amp", "Text: y", "AttValueEnd:",
                "AttName:b", "AttValueBegin:", "Text:two", "AttValueEnd:",
                "Text:text ", "Entity:lt", "Text: more",
                "Comment: c - d ",
                "BeginElement:child", "EndElement:",
                "EndElement:root" }, list);
        }

        [Fact]
        public void EndOfInputAndMalformedInput()
        {
            // Text cut off by the end of input is still returned; only the first "<?" is a declaration.
            Assert.Equal(new[] { "BeginElement:a", "Text:tail" }, Tokens("<a>tail"));
            // The second "<?" is read as an element named "?y?".
            Assert.Equal(new[] { "Declaration:<?x?>", "BeginElement:?y?" }, Tokens("<?x?><?y?>"));

            // Each error is matched by a word in its message: an entity without ';', an unquoted
            // attribute value, and "<!" not opening a comment.
            Assert.Contains("entity", Assert.Throws<Exception>(() => Tokens("<a>x &lt y</a>")).Message);
            Assert.Contains("attribute", Assert.Throws<Exception>(() => Tokens("<a b=c/>")).Message);
            Assert.Contains("comment", Assert.Throws<Exception>(() => Tokens("<!x>")).Message);
        }
    }
}
