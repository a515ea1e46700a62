/*
 * Turns characters from a Reader into XML tokens, one token per NextTag call. The token kind is
 * returned and kept in m_tag, and its text is gathered in m_buffer, which each call clears first,
 * so callers must read it before calling again. Inside a start tag, m_elementBegin, m_attValue and
 * m_quoteType carry state across calls. Each attribute then comes out as separate tokens: its
 * name, the opening quote, text or entity pieces, and the closing quote. Reading past the end
 * makes GetNext throw EOFException, which NextTag catches to report EOF or the token cut short.
 */
using System;
using System.Linq;

namespace TelbelorXmlParse
{
    /// <summary>
    /// None is an internal "nothing produced yet" result; NextTag keeps scanning when a step leaves
    /// it.
    /// </summary>
    public enum EXMLTag
    {
        None,
        BeginElement,
        EndElement,
        AttName,
        AttValueBegin,
        AttValueEnd,
        Declaration,
        Comment,
        Text,
        EOF,
        Error,
        Entity
    };
    public enum EQuoteType
    {
        Single,
        Double,
        None
    }
    /// <summary>
    /// Every loop tests Peek and advances only through Get, so Peek must leave the character unread
    /// and Get must consume it.
    /// </summary>
    public interface Reader
    {
        char Peek();
        char Get();
        int GetLine();
        int GetColumn();
        bool EOF();
    }

    public class XMLPullParse
    {
        private Reader m_input;
        public Buffer m_buffer = new Buffer();
        private CharMethods m_charMethods = new CharMethods();
        public EQuoteType m_quoteType = EQuoteType.Single;
        /// <summary>
        /// True from BeginElement until the tag's '&gt;' or '/&gt;' is consumed, which makes the
        /// next NextTag read attributes instead of text.
        /// </summary>
        public bool m_elementBegin = false;
        public bool m_attValue = false;
        public EXMLTag m_tag = EXMLTag.None;
        private char m_lastChar = '\0';
        /// <summary>
        /// Holds the character GetNext consumed last; the one before it moves to m_lastChar.
        /// </summary>
        private char m_nextChar;
        /// <summary>
        /// Only the first "&lt;?" is read as a declaration; a later one takes the begin-element
        /// path and yields a name starting with '?'.
        /// </summary>
        private bool m_foundDeclaration = false;
        private ActionMethod m_writeAction;

        public XMLPullParse(Reader reader)
        {
            m_input = reader;
            m_writeAction = WriteNext;
        }

        public EXMLTag NextTag()
        {
            try
            {
                // At end of input EOF is returned before the reset, so m_buffer still holds the
                // previous token's text.
                if (m_input.EOF())
                {
                    m_tag = EXMLTag.EOF;
                    return m_tag;
                }
                m_buffer.Reset();
                m_lastChar = '\0';

                // A None result here means the tag's '>' was consumed, so parsing falls through to
                // the content after it.
                if (m_elementBegin)
                {
                    NextAttribute();
                    if (m_tag != EXMLTag.None)
                        return m_tag;
                }
                m_elementBegin = false;
                // Text or Entity is returned when content precedes the next '<'; None means the
                // next character is '<'.
                ReadText();
                if (m_tag != EXMLTag.None)
                    return m_tag;
                // Consumes the '<' so the checks below look at the character after it.
                GetNext();
                if (m_input.Peek() == '!')
                {
                    DoComment();
                    return m_tag;
                }
                // End tag: leading spaces are skipped, the name is taken up to whitespace or '>',
                // and the rest through '>' is dropped, so "</ a >" yields "a".
                if (m_input.Peek() == '/')
                {
                    GetNext();
                    WhileTrue(m_charMethods.m_IsWhitespace);
                    WhileFalseDo(m_charMethods.m_IsWhitespaceOrGT, m_writeAction);
                    WhileFalse(m_charMethods.m_IsGT);
                    GetNext();
                    m_tag = EXMLTag.EndElement;
                    return m_tag;
                }
                if (!m_foundDeclaration && m_input.Peek() == '?')
                {
                    // The '<' was already consumed, so it is added back; the copy runs to the next
                    // '<'. "<?xml version='1.0'?>\n<a>" yields "<?xml version='1.0'?>\n".
                    m_buffer.Add('<');
                    WhileFalseDo(m_charMethods.m_IsLT, m_writeAction);
                    m_foundDeclaration = true;
                    m_tag = EXMLTag.Declaration;
                    return m_tag;
                }
                WhileTrue(m_charMethods.m_IsWhitespace);
                WhileFalseDo(m_charMethods.m_IsWhitespaceOrSlashOrGT, m_writeAction);
                m_tag = EXMLTag.BeginElement;
                m_elementBegin = true;
            }
            catch (EOFException)
            {
                if (m_tag == EXMLTag.Text && !m_buffer.HasData())
                    m_tag = EXMLTag.None;
                if (m_tag == EXMLTag.None) m_tag = EXMLTag.EOF;
            }
            return m_tag;
        }

        /// <summary>
        /// Runs one step of a start tag, choosing the step from m_tag and m_attValue. For
        /// a="x&amp;amp;y" it yields AttName "a", AttValueBegin, Text "x", Entity "amp", Text "y",
        /// then AttValueEnd.
        /// </summary>
        public void NextAttribute()
        {
            if (m_tag == EXMLTag.AttName)
            {
                m_attValue = true;
                WhileTrue(m_charMethods.m_IsWhitespace);
				char c = m_input.Peek();
                // Only quoted values are accepted; any other first character throws.
                if (c == '\'')
                {
                    m_quoteType = EQuoteType.Single;
                }
                else if (c == '"')
                {
                    m_quoteType = EQuoteType.Double;
                }
                else
                    throw new Exception("Unknown attribute beginning type");
                GetNext();
                m_tag = EXMLTag.AttValueBegin;
                return;
            }
            else if (m_attValue)
            {
                if (m_quoteType != EQuoteType.Single && m_quoteType != EQuoteType.Double)
                    throw new Exception("Unknown quote type");
                m_tag = EXMLTag.Text;
                if (m_quoteType == EQuoteType.Single) WhileFalseDo(m_charMethods.m_IsQuoteOrAmp, m_writeAction);
                else WhileFalseDo(m_charMethods.m_IsDblQuoteOrAmp, m_writeAction);
                // Text before the quote or '&' is returned first, and the stopping character stays
                // unread for the next call.
                if (m_buffer.HasData()) return;
                if (m_input.Peek() == '&')
                {
                    GetNext();
                    ReadEntity();
                    return;
                }
                char c = m_input.Peek();
                if (m_quoteType == EQuoteType.Single && c == '\'' || m_quoteType == EQuoteType.Double && c == '"')
                {
                    GetNext();
                    m_tag = EXMLTag.AttValueEnd;
                    m_attValue = false;
                    return;
                }
                throw new Exception("Logic error");
            }
            // Between attributes: next comes another name, "/>" or '>'.
            m_attValue = false;
            WhileTrue(m_charMethods.m_IsWhitespace);
            if (m_input.Peek() == '/')
            {
                GetNext();
                // A self-closing "/>" is reported as EndElement with an empty buffer, and anything
                // between '/' and '>' is skipped.
                WhileFalse(m_charMethods.m_IsGT);
                GetNext();
                m_elementBegin = false;
                m_tag = EXMLTag.EndElement;
                return;
            }
            if (m_input.Peek() == '>')
            {
                GetNext();
                m_tag = EXMLTag.None;
                return;
            }
            WhileFalseDo(m_charMethods.m_IsWhitespaceOrEquals, m_writeAction);
            if (!m_buffer.HasData())
                throw new Exception("Invalid attribute name at line " + m_input.GetLine() + " and column "
                    + m_input.GetColumn());
            WhileFalse(m_charMethods.m_IsEquals);
            m_tag = EXMLTag.AttName;
            GetNext();
            return;
        }

        /// <summary>
        /// Entered with '!' next. Text is copied up to each '-', and a '-' not followed by another
        /// is put back into the buffer, so "&lt;!-- a-b --&gt;" yields " a-b ". A "--" not followed
        /// by '&gt;' throws.
        /// </summary>
        public void DoComment()
        {
            GetNext();
            // Through short-circuiting, the second '-' is read only when the first one matched.
            if (GetNext() != '-' || GetNext() != '-')
                throw new Exception("Invalid comment structure");
            while (true)
            {
                m_tag = EXMLTag.Comment;
                WhileFalseDo(m_charMethods.m_IsMinus, m_writeAction);
                GetNext();
                if (m_input.Peek() == '-')
                    break;
                m_buffer.Add('-');
            }
            GetNext();
            if (m_input.Peek() != '>')
                throw new Exception("Invalid comment syntax");
            GetNext();
            m_tag = EXMLTag.Comment;
        }


        /// <summary>
        /// Every scan ends at end of input by this throw, which NextTag catches.
        /// </summary>
        public char GetNext()
        {
            if (m_input.EOF())
                throw new EOFException();
            m_lastChar = m_nextChar;
            m_nextChar = m_input.Get();
            return m_nextChar;
        }

        public void FindNext(char target)
        {
            while (m_input.Peek() != target)
                GetNext();
        }
        public void WriteNext(char target)
        {
            m_buffer.Add(target);
        }
        public void WhileTrue(CharacterMethod method)
        {
            while (method(m_input.Peek()))
                GetNext();
        }
        public void WhileFalse(CharacterMethod method)
        {
            while (!method(m_input.Peek()))
                GetNext();
        }
        /// <summary>
        /// The stopping character is neither consumed nor passed to act; it stays under Peek.
        /// </summary>
        public void WhileFalseDo(CharacterMethod method, ActionMethod act)
        {
            while (!method(m_input.Peek()))
            {
                act(GetNext());
            }
        }
        public void WhileTrueDo(CharacterMethod method, ActionMethod act)
        {
            while (method(m_input.Peek()))
                act(GetNext());
        }

        /// <summary>
        /// Entities split text into separate tokens, so "a&amp;lt;b" yields Text "a", Entity "lt",
        /// then Text "b". Whitespace between tags also comes back as Text.
        /// </summary>
        public EXMLTag ReadText()
        {
            m_tag = EXMLTag.Text;
            WhileFalseDo(m_charMethods.m_IsLTOrAmp, m_writeAction);
            if (m_buffer.HasData())
            {
                m_tag = EXMLTag.Text;
                return m_tag;
            }
            m_tag = EXMLTag.None;
            if (m_input.Peek() == '&')
            {
                GetNext();
                return ReadEntity();
            }
            return m_tag;
        }
        /// <summary>
        /// The caller has already consumed '&amp;', so the buffer holds only the name, e.g. "amp",
        /// with the ';' consumed but not stored.
        /// </summary>
        public EXMLTag ReadEntity()
        {
            WhileFalseDo(m_charMethods.m_IsSemiColonOrLTOrWhitespace, m_writeAction);
            if (m_input.Peek() == ';')
            {
                m_tag = EXMLTag.Entity;
                GetNext();
                return m_tag;
            }
            throw new Exception("Expected an entity followed by a ';' at line " + m_input.GetLine() + " and column " +
                m_input.GetColumn());
        }
    }
}
