// Part of the stand-in for the commercial query builder control
// (ActiveDatabaseSoftware.ActiveQueryBuilder): the check its SQL property makes, that the text
// is one SELECT statement it can read. It reads tokens, parentheses and the clause order
// (SELECT, FROM, WHERE, GROUP BY, HAVING, ORDER BY, at the top and in sub-queries) and throws
// AstException naming the first place it cannot read.
using System;
using System.Collections.Generic;
using System.Text;

namespace ActiveDatabaseSoftware.ActiveQueryBuilder
{
    internal static class SelectReader
    {
        private static readonly List<string> s_clauses = new List<string> { "SELECT", "FROM", "WHERE", "GROUP", "HAVING", "ORDER" };

        // Words after which an operand must follow.
        private static readonly HashSet<string> s_needOperand = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "SELECT", "DISTINCT", "ALL", "TOP", "FROM", "WHERE", "BY", "HAVING", "ON", "JOIN", "AND", "OR",
              "UNION", "INTERSECT", "EXCEPT", "AS", "IN", "LIKE", "IS", "BETWEEN", "WHEN", "THEN", "ELSE" };

        // Words that can not stand where an operand is expected.
        private static readonly HashSet<string> s_notOperand = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "FROM", "WHERE", "GROUP", "ORDER", "BY", "HAVING", "ON", "JOIN", "UNION", "INTERSECT", "EXCEPT",
              "AND", "OR", "INNER", "OUTER", "FULL", "CROSS", "AS", "IN", "LIKE", "IS", "BETWEEN", "WHEN", "THEN",
              "ELSE", "END" };

        private struct Token
        {
            public string Text;
            public int Position;
            public bool IsWord;      // a bare word or number, which may be a keyword
            public bool IsOperand;   // a literal or quoted name
        }

        private class Level
        {
            public bool IsQuery;     // a SELECT at the top or in parentheses, not an expression
            public int Clause = -1;  // index in s_clauses of the last clause seen
        }

        public static void Check(string sql)
        {
            List<Token> tokens = Tokenize(sql);
            if (tokens.Count == 0 || !IsWord(tokens[0], "SELECT"))
            {
                throw new AstException("Only a SELECT statement can be read.");
            }

            Stack<Level> levels = new Stack<Level>();
            levels.Push(new Level { IsQuery = true });
            bool expectOperand = true;
            bool needBy = false;
            string previous = "";
            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                string word = token.IsWord ? token.Text.ToUpperInvariant() : "";
                Level level = levels.Peek();

                if (needBy)
                {
                    if (word != "BY")
                    {
                        throw Error(token, "BY expected");
                    }
                    needBy = false;
                }
                else if (word == "SELECT")
                {
                    bool startsQuery = i == 0 || previous == "(" || previous == "UNION" || previous == "INTERSECT" || previous == "EXCEPT" || previous == "ALL";
                    if (!startsQuery)
                    {
                        throw Error(token, "unexpected SELECT");
                    }
                    level.IsQuery = true;
                    level.Clause = 0;
                    expectOperand = true;
                }
                else if (word == "UNION" || word == "INTERSECT" || word == "EXCEPT")
                {
                    if (expectOperand || !level.IsQuery)
                    {
                        throw Error(token, "unexpected " + word);
                    }
                    level.Clause = -1;
                    expectOperand = true;
                }
                else if (level.IsQuery && s_clauses.IndexOf(word) > 0)
                {
                    int clause = s_clauses.IndexOf(word);
                    if (expectOperand || clause <= level.Clause)
                    {
                        throw Error(token, "unexpected " + word);
                    }
                    level.Clause = clause;
                    needBy = word == "GROUP" || word == "ORDER";
                    expectOperand = true;
                }
                else if (token.Text == "(")
                {
                    levels.Push(new Level());
                    expectOperand = true;
                }
                else if (token.Text == ")")
                {
                    if (levels.Count == 1 || (expectOperand && previous != "("))
                    {
                        throw Error(token, "unexpected )");
                    }
                    levels.Pop();
                    expectOperand = false;
                }
                else if (token.Text == ";")
                {
                    if (i != tokens.Count - 1)
                    {
                        throw Error(token, "only one statement can be read");
                    }
                    break;
                }
                else if (expectOperand)
                {
                    if (token.Text == "," || (token.IsWord && s_notOperand.Contains(word)) ||
                        (!token.IsWord && !token.IsOperand && token.Text != "*" && token.Text != "-" && token.Text != "+"))
                    {
                        throw Error(token, "operand expected");
                    }
                    // A sign, a prefix word or the count after TOP keeps the operand expected; '*' is
                    // a column wildcard here.
                    expectOperand = token.Text == "-" || token.Text == "+" || word == "NOT" || word == "EXISTS" ||
                                    s_needOperand.Contains(word) || previous == "TOP";
                }
                else if (token.IsWord || token.IsOperand)
                {
                    // NOT after an operand is NOT IN / NOT LIKE / NOT BETWEEN; other words are
                    // aliases or modifiers (ASC, LEFT OUTER, END ...).
                    expectOperand = s_needOperand.Contains(word);
                }
                else
                {
                    // ',', '.', or an operator: another operand follows.
                    expectOperand = true;
                }
                previous = token.IsWord ? word : token.Text;
            }

            if (needBy)
            {
                throw new AstException("BY expected at the end of the statement.");
            }
            if (levels.Count > 1)
            {
                throw new AstException("Missing ) at the end of the statement.");
            }
            if (expectOperand)
            {
                throw new AstException("Unexpected end of the statement.");
            }
        }

        private static AstException Error(Token token, string what)
        {
            return new AstException("Syntax error at position " + (token.Position + 1) + " near \"" + token.Text + "\": " + what + ".");
        }

        private static bool IsWord(Token token, string word)
        {
            return token.IsWord && string.Equals(token.Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsWordChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '_' || ch == '$' || ch == '#' || ch == '@' || ch == ':' || ch == '?';
        }

        private static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char ch = sql[i];
                int start = i;
                if (char.IsWhiteSpace(ch))
                {
                    i++;
                    continue;
                }
                if (ch == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (ch == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        throw new AstException("Comment not closed at position " + (i + 1) + ".");
                    }
                    i = end + 2;
                    continue;
                }
                Token token = new Token { Position = start };
                if (ch == '\'' || ch == '"' || ch == '`' || ch == '[')
                {
                    char close = ch == '[' ? ']' : ch;
                    i++;
                    while (true)
                    {
                        if (i >= sql.Length)
                        {
                            throw new AstException("Quote " + ch + " not closed at position " + (start + 1) + ".");
                        }
                        if (sql[i] == close)
                        {
                            // A doubled closing quote stands for itself.
                            if (i + 1 < sql.Length && sql[i + 1] == close && close != ']')
                            {
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        i++;
                    }
                    token.IsOperand = true;
                }
                else if (IsWordChar(ch))
                {
                    while (i < sql.Length && IsWordChar(sql[i])) i++;
                    token.IsWord = true;
                }
                else if ("=<>!|+-/%^&~".IndexOf(ch) >= 0)
                {
                    i++;
                    // Two-character operators: <= >= <> != || and the like.
                    if (i < sql.Length && "=<>|".IndexOf(sql[i]) >= 0 && ch != '+' && ch != '-' && ch != '/') i++;
                }
                else
                {
                    // ( ) , . ; * and anything else stand alone.
                    i++;
                }
                token.Text = sql.Substring(start, i - start);
                tokens.Add(token);
            }
            return tokens;
        }
    }
}
