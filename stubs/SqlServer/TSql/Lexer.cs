// Part of the SQL Server stand-in: splits T-SQL text into tokens (comments dropped).
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Data.SqlClient.TSql
{
    internal enum TokKind { Word, Ident, String, Number, Binary, Variable, Symbol, Raw }

    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;   // word as written, identifier/string content, symbol, or raw PostgreSQL text

        public Tok(TokKind kind, string text) { Kind = kind; Text = text; }

        public string Upper => Text.ToUpperInvariant();
        public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsSym(string s) => Kind == TokKind.Symbol && Text == s;
        public override string ToString() => Kind + ":" + Text;
    }

    internal static class Lexer
    {
        public static List<Tok> Lex(string sql)
        {
            var toks = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int depth = 0;
                    // A block comment that is never closed here runs silently to the end of the
                    // text, whereas SQL Server reports a missing end comment mark.
                    while (i < n)
                    {
                        if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    // A string with no closing quote ends at the end of the text without an error
                    // here, and so does an unclosed bracketed or double-quoted identifier below,
                    // whereas SQL Server reports an unclosed quotation mark.
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    toks.Add(new Tok(TokKind.String, sb.ToString()));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    toks.Add(new Tok(TokKind.Ident, sb.ToString()));
                    continue;
                }
                if (c == '@')
                {
                    int s = i;
                    i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    toks.Add(new Tok(TokKind.Variable, sql.Substring(s, i - s)));
                    continue;
                }
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    int s = i + 2;
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    toks.Add(new Tok(TokKind.Binary, sql.Substring(s, i - s)));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int s = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(sql[i])) i++;
                    }
                    toks.Add(new Tok(TokKind.Number, sql.Substring(s, i - s)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int s = i;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#')) i++;
                    toks.Add(new Tok(TokKind.Word, sql.Substring(s, i - s)));
                    continue;
                }
                if (i + 1 < n)
                {
                    var two = sql.Substring(i, 2);
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "::" || two == "||" || two == "+=" || two == "-=")
                    {
                        toks.Add(new Tok(TokKind.Symbol, two));
                        i += 2;
                        continue;
                    }
                }
                toks.Add(new Tok(TokKind.Symbol, c.ToString()));
                i++;
            }
            return toks;
        }
    }
}
