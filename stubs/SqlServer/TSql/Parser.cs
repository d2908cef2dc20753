// Part of the SQL Server stand-in: groups T-SQL tokens into statements and control flow
// (BEGIN...END blocks, IF/ELSE, WHILE, BEGIN TRY/CATCH); statements may end with ';' or simply where
// the next one starts, as T-SQL allows.
using System;
using System.Collections.Generic;

namespace Microsoft.Data.SqlClient.TSql
{
    internal abstract class Stmt { }
    internal sealed class SimpleStmt : Stmt { public List<Tok> Toks; }
    internal sealed class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    internal sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then; public Stmt Else; }
    internal sealed class WhileStmt : Stmt { public List<Tok> Cond; public Stmt Body; }
    internal sealed class TryStmt : Stmt { public List<Stmt> Try = new List<Stmt>(); public List<Stmt> Catch = new List<Stmt>(); }

    internal sealed class Parser
    {
        /// <summary>
        /// WITH is not a start word, so a WITH that follows a statement lacking ';' is joined to
        /// that statement instead of being rejected, as SQL Server rejects it when the statement
        /// before a common table expression is not ended by a semicolon.
        /// </summary>
        private static readonly HashSet<string> StartWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "IF", "WHILE", "BEGIN", "DECLARE", "PRINT", "RETURN", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE",
            "INSERT", "UPDATE", "DELETE", "SELECT", "SET", "MERGE", "TRUNCATE", "RAISERROR", "THROW", "COMMIT",
            "ROLLBACK", "GRANT", "USE", "SAVE", "BREAK", "CONTINUE", "WAITFOR",
        };

        private static readonly HashSet<string> ObjectWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TABLE", "INDEX", "VIEW", "PROCEDURE", "PROC", "FUNCTION", "SCHEMA", "DATABASE", "COLUMN", "CONSTRAINT", "TRIGGER", "TYPE", "SEQUENCE",
        };

        private readonly List<Tok> _t;
        private int _p;

        private Parser(List<Tok> toks) { _t = toks; }

        public static List<Stmt> Parse(List<Tok> toks)
        {
            var p = new Parser(toks);
            var list = p.ParseList(false);
            if (p._p < p._t.Count) throw new SqlException("Incorrect syntax near '" + p._t[p._p].Text + "'.", 102);
            return list;
        }

        private Tok Peek(int k = 0) => _p + k < _t.Count ? _t[_p + k] : null;

        private List<Stmt> ParseList(bool inBlock)
        {
            var list = new List<Stmt>();
            while (_p < _t.Count)
            {
                var t = _t[_p];
                if (t.IsSym(";")) { _p++; continue; }
                if (inBlock && t.Is("END")) break;
                list.Add(ParseStatement());
            }
            return list;
        }

        private Stmt ParseStatement()
        {
            while (Peek() != null && Peek().IsSym(";")) _p++;
            var t = Peek();
            if (t == null) throw new SqlException("Incorrect syntax near the end of the batch.", 102);
            if (t.Is("BEGIN"))
            {
                var n = Peek(1);
                if (n != null && n.Is("TRY"))
                {
                    _p += 2;
                    var ts = new TryStmt();
                    ts.Try = ParseList(true);
                    Expect("END"); Expect("TRY");
                    Expect("BEGIN"); Expect("CATCH");
                    ts.Catch = ParseList(true);
                    Expect("END"); Expect("CATCH");
                    return ts;
                }
                if (n == null || !(n.Is("TRAN") || n.Is("TRANSACTION") || n.Is("DISTRIBUTED")))
                {
                    _p++;
                    var b = new BlockStmt { Body = ParseList(true) };
                    Expect("END");
                    return b;
                }
            }
            if (t.Is("IF"))
            {
                _p++;
                var s = new IfStmt { Cond = Condition() };
                s.Then = ParseStatement();
                int save = _p;
                while (Peek() != null && Peek().IsSym(";")) _p++;
                if (Peek() != null && Peek().Is("ELSE"))
                {
                    _p++;
                    s.Else = ParseStatement();
                }
                else _p = save;
                return s;
            }
            if (t.Is("WHILE"))
            {
                _p++;
                var w = new WhileStmt { Cond = Condition() };
                w.Body = ParseStatement();
                return w;
            }
            return Simple();
        }

        private void Expect(string word)
        {
            if (Peek() == null || !Peek().Is(word)) throw new SqlException("Incorrect syntax: expected " + word + ".", 102);
            _p++;
        }

        private List<Tok> Condition()
        {
            var cond = new List<Tok>();
            int depth = 0, cases = 0;
            while (_p < _t.Count)
            {
                var t = _t[_p];
                if (t.IsSym("(")) depth++;
                else if (t.IsSym(")")) depth--;
                else if (t.Is("CASE")) cases++;
                else if (t.Is("END") && cases > 0) cases--;
                else if (depth == 0 && cases == 0 && t.Kind == TokKind.Word && StartWords.Contains(t.Text) && cond.Count > 0) break;
                cond.Add(t);
                _p++;
            }
            return cond;
        }

        private SimpleStmt Simple()
        {
            var toks = new List<Tok>();
            int depth = 0, cases = 0;
            string first = _t[_p].Upper;
            bool sawMain = false;      // INSERT ... VALUES/SELECT seen, or the main statement of a WITH
            while (_p < _t.Count)
            {
                var t = _t[_p];
                if (depth == 0 && cases == 0 && toks.Count > 0)
                {
                    if (t.IsSym(";")) { _p++; break; }
                    if (t.Kind == TokKind.Word)
                    {
                        var u = t.Upper;
                        if (u == "END" || u == "ELSE") break;
                        var next = _p + 1 < _t.Count ? _t[_p + 1] : null;
                        bool alterColumn = first == "ALTER" && u == "ALTER" && next != null && next.Is("COLUMN");
                        if (StartWords.Contains(u) && !alterColumn && IsBoundary(u, first, toks, ref sawMain)) break;
                        if (u == "VALUES" && first == "INSERT") sawMain = true;
                    }
                }
                else if (t.IsSym(";") && depth == 0 && cases == 0) { _p++; break; }
                if (t.IsSym("(")) depth++;
                else if (t.IsSym(")")) depth--;
                else if (t.Is("CASE")) cases++;
                else if (t.Is("END") && cases > 0) cases--;
                toks.Add(t);
                _p++;
            }
            return new SimpleStmt { Toks = toks };
        }

        private static bool IsBoundary(string u, string first, List<Tok> toks, ref bool sawMain)
        {
            var prev = toks[toks.Count - 1];
            var pu = prev.Kind == TokKind.Word ? prev.Upper : prev.Text;
            // A MERGE here never ends at a following statement word, only at ';', END or ELSE, so
            // a MERGE without ';' takes in the statements after it, where SQL Server rejects a
            // MERGE that is not ended by a semicolon.
            if (first == "MERGE") return false;
            if (first == "CREATE" && toks.Count > 1 && (toks[1].Is("PROCEDURE") || toks[1].Is("PROC") || toks[1].Is("FUNCTION") || toks[1].Is("TRIGGER"))) return false;
            if (first == "ALTER" && (u == "SET" || u == "DROP" || u == "ROLLBACK")) return false;
            switch (u)
            {
                case "SELECT":
                    if (pu == "UNION" || pu == "ALL" || pu == "EXCEPT" || pu == "INTERSECT") return false;
                    if ((first == "INSERT" || first == "WITH" || first == "DECLARE" && HasWord(toks, "CURSOR")) && !sawMain) { sawMain = true; return false; }
                    return true;
                case "INSERT":
                case "UPDATE":
                case "DELETE":
                    if (pu == "ON" || pu == "FOR" || pu == "OF") return false;
                    if (first == "WITH" && !sawMain) { sawMain = true; return false; }
                    return true;
                case "SET":
                    return !(first == "UPDATE" || first == "ALTER");
                case "IF":
                    return !ObjectWords.Contains(pu);
                case "EXEC":
                case "EXECUTE":
                    return !(first == "INSERT" && !sawMain);
                default:
                    return true;
            }
        }

        private static bool HasWord(List<Tok> toks, string w)
        {
            foreach (var t in toks) if (t.Is(w)) return true;
            return false;
        }
    }
}
