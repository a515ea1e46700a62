/*
 * Holds the character tests that tell the XML pull parser where each scan stops. Each test is a
 * static method over one char, and a matching delegate field on CharMethods wraps it, so the
 * parser keeps one instance and passes these fields to its loop helpers. Whitespace here is only
 * space, carriage return, line feed and tab, and the other sets are built from it plus single
 * punctuation marks.
 */
namespace TelbelorXmlParse
{
    /// <summary>
    /// Predicate the parser's loop helpers call with the next unread character to decide whether to
    /// keep going.
    /// </summary>
    public delegate bool CharacterMethod(char data);
    /// <summary>
    /// Callback that receives each character a loop consumes, such as appending it to the token
    /// buffer.
    /// </summary>
    public delegate void ActionMethod(char data);
    public class CharMethods
    {
        /// <summary>
        /// Form feed, vertical tab, non-breaking space and other Unicode spaces return false and so
        /// count as content.
        /// </summary>
        public static bool IsWhitespace(char data)
        {
            if (data == ' ' || data == '\r' || data == '\n' || data == '\t')
                return true;
            return false;
        }
        /// <summary>
        /// Gives the same answer as IsWhitespaceOrGT for every character.
        /// </summary>
        public static bool IsWhiteOrGT(char data)
        {
            if (IsWhitespace(data)) return true;
            if (data == '>') return true;
            return false;
        }
        public static bool IsLT(char data)
        {
            if (data == '<') return true;
            return false;
        }
        /// <summary>
        /// Stop set for text content: a run ends where markup or an entity reference begins.
        /// </summary>
        public static bool IsLTOrAmp(char data)
        {
            if (IsLT(data)) return true;
            if (data == '&') return true;
            return false;
        }
        public static bool IsGT(char data)
        {
            if (data == '>') return true;
            return false;
        }
        public static bool IsSemicolon(char data)
        {
            if (data == ';') return true;
            return false;
        }
        /// <summary>
        /// Stop set inside a single-quoted attribute value, so a double quote there is kept as
        /// content: 'a"b' yields a"b.
        /// </summary>
        public static bool IsQuoteOrAmp(char data)
        {
            if (data == '\'') return true;
            if (data == '&') return true;
            return false;
        }
        /// <summary>
        /// Stop set inside a double-quoted value, so a single quote is kept: "it's" yields it's.
        /// </summary>
        public static bool IsDblQuoteOrAmp(char data)
        {
            if (data == '"') return true;
            if (data == '&') return true;
            return false;
        }

        /// <summary>
        /// Stop set for an entity name: ';' ends a valid reference, while whitespace or '&lt;'
        /// arriving first makes the parser throw.
        /// </summary>
        public static bool IsSemiColonOrLTOrWhitespace(char data)
        {
            if (data == ';') return true;
            if (IsWhitespace(data)) return true;
            if (IsLT(data)) return true;
            return false;
        }
        /// <summary>
        /// Exposed through the field m_IsSemiColumnQuoteDblQuoteOrQuoteOrSlashOrGTOrIsWhitespace;
        /// the punctuation it tests includes ':' and not ';'.
        /// </summary>
        public static bool IsColonOrQuoteOrDblQuoteOrSlashOrGTOrWhitespace(char data)
        {
            if (data == ':') return true;
            if (IsWhitespace(data)) return true;
            if (IsGT(data)) return true;
            if (data == '/') return true;
            if (data == '\'') return true;
            if (data == '"') return true;
            return false;
        }
        /// <summary>
        /// Stop set for an element name after '&lt;': it ends at whitespace, the '/' of a
        /// self-closing tag, or '&gt;'.
        /// </summary>
        public static bool IsWhitespaceOrSlashOrGT(char data)
        {
            if (IsWhitespace(data)) return true;
            if (IsGT(data)) return true;
            if (data == '/') return true;
            return false;
        }
        /// <summary>
        /// Comment scanning stops at every '-' so the parser can check whether a second one
        /// follows.
        /// </summary>
        public static bool IsMinus(char data)
        {
            if (data == '-') return true;
            return false;
        }
        public static bool IsWhitespaceOrGT(char data)
        {
            if (IsWhitespace(data)) return true;
            if (data == '>') return true;
            return false;
        }
        /// <summary>
        /// Stop set for an attribute name, which ends at whitespace or '='.
        /// </summary>
        public static bool IsWhitespaceOrEquals(char data)
        {
            if (IsWhitespace(data)) return true;
            if (data == '=') return true;
            return false;
        }
        public static bool IsEquals(char data)
        {
            if (data == '=') return true;
            return false;
        }
        /// <summary>
        /// These fields are public and not readonly, so assigning a different delegate to one
        /// changes where the parser stops.
        /// </summary>
        public CharacterMethod m_IsWhitespace = new CharacterMethod(IsWhitespace);
        public CharacterMethod m_IsWhiteOrGT = new CharacterMethod(IsWhiteOrGT);
        public CharacterMethod m_IsLT = new CharacterMethod(IsLT);
        public CharacterMethod m_IsLTOrAmp = new CharacterMethod(IsLTOrAmp);
        public CharacterMethod m_IsGT = new CharacterMethod(IsGT);
        public CharacterMethod m_IsSemicolon = new CharacterMethod(IsSemicolon);
        public CharacterMethod m_IsQuoteOrAmp = new CharacterMethod(IsQuoteOrAmp);
        public CharacterMethod m_IsDblQuoteOrAmp = new CharacterMethod(IsDblQuoteOrAmp);
        public CharacterMethod m_IsSemiColonOrLTOrWhitespace = new CharacterMethod(IsSemiColonOrLTOrWhitespace);
        public CharacterMethod m_IsSemiColumnQuoteDblQuoteOrQuoteOrSlashOrGTOrIsWhitespace
            = new CharacterMethod(IsColonOrQuoteOrDblQuoteOrSlashOrGTOrWhitespace);
        public CharacterMethod m_IsWhitespaceOrSlashOrGT = new CharacterMethod(IsWhitespaceOrSlashOrGT);
        public CharacterMethod m_IsMinus = new CharacterMethod(IsMinus);
        public CharacterMethod m_IsWhitespaceOrGT = new CharacterMethod(IsWhitespaceOrGT);
        public CharacterMethod m_IsWhitespaceOrEquals = new CharacterMethod(IsWhitespaceOrEquals);
        public CharacterMethod m_IsEquals = new CharacterMethod(IsEquals);
    }
}
