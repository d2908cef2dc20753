// Part of the SQL Server stand-in: rewrites one T-SQL statement into PostgreSQL text. Identifiers
// are folded to lower case ([x] and x name the same object, as under SQL Server's default
// collation); T-SQL types, TOP, OUTPUT, IDENTITY, computed columns, table hints, index options and
// the functions PostgreSQL spells differently are rewritten; the rest (sys.* views, DATEADD,
// OBJECT_ID, string +, ...) exists on the server side (ServerSetup).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Data.SqlClient.TSql
{
    internal static class Translator
    {
        private static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "UPDLOCK", "HOLDLOCK", "ROWLOCK", "READPAST", "XLOCK", "TABLOCK", "TABLOCKX", "PAGLOCK", "NOWAIT",
            "READCOMMITTED", "READCOMMITTEDLOCK", "READUNCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "FORCESEEK", "FORCESCAN", "SNAPSHOT", "INDEX", "NOEXPAND",
        };

        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["NVARCHAR"] = "varchar", ["NCHAR"] = "char", ["NTEXT"] = "text", ["VARBINARY"] = "bytea", ["BINARY"] = "bytea",
            ["IMAGE"] = "bytea", ["ROWVERSION"] = "bytea", ["UNIQUEIDENTIFIER"] = "uuid", ["BIT"] = "boolean", ["TINYINT"] = "smallint",
            ["DATETIME"] = "timestamp(3)", ["SMALLDATETIME"] = "timestamp(0)", ["DATETIME2"] = "timestamp", ["DATETIMEOFFSET"] = "timestamptz",
            ["MONEY"] = "numeric(19,4)", ["SMALLMONEY"] = "numeric(10,4)", ["SYSNAME"] = "varchar(128)", ["SQL_VARIANT"] = "text",
            ["FLOAT"] = "double precision",
        };

        // ---------------------------------------------------------------- helpers

        public static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsSym("(")) depth++;
                else if (t[i].IsSym(")") && --depth == 0) return i;
            }
            throw new SqlException("Incorrect syntax: missing ')'.", 102);
        }

        public static List<List<Tok>> Split(List<Tok> t, int from, int to, string sep = ",")
        {
            var res = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0, cases = 0;
            for (int i = from; i < to; i++)
            {
                var k = t[i];
                if (k.IsSym("(")) depth++;
                else if (k.IsSym(")")) depth--;
                else if (k.Is("CASE")) cases++;
                else if (k.Is("END") && cases > 0) cases--;
                if (depth == 0 && cases == 0 && k.IsSym(sep)) { res.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(k);
            }
            if (cur.Count > 0 || res.Count > 0) res.Add(cur);
            return res;
        }

        private static Tok Raw(string s) => new Tok(TokKind.Raw, s);
        private static Tok Sym(string s) => new Tok(TokKind.Symbol, s);

        private static List<Tok> Join(List<List<Tok>> parts, string sep)
        {
            var r = new List<Tok>();
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0) r.Add(Raw(sep));
                r.AddRange(parts[i]);
            }
            return r;
        }

        // ---------------------------------------------------------------- statement rewrite

        public static List<Tok> Rewrite(List<Tok> toks)
        {
            var t = RemoveHints(toks);
            var first = t.Count > 0 && t[0].Kind == TokKind.Word ? t[0].Upper : "";
            if (first == "CREATE" || first == "ALTER") t = Ddl(t);
            if (first == "INSERT" && t.Count > 1 && !t[1].Is("INTO")) t.Insert(1, Raw("INTO"));
            if (first == "DELETE" && t.Count > 1 && !t[1].Is("FROM") && !t[1].Is("TOP")) t.Insert(1, Raw("FROM"));
            if (first == "INSERT" || first == "UPDATE" || first == "DELETE") t = Output(t);
            t = Functions(t);
            t = Top(t);
            for (int i = 0; i + 2 < t.Count; i++)
                if ((t[i].Is("INFORMATION_SCHEMA") || t[i].Kind == TokKind.Ident && t[i].Text.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
                    && t[i + 1].IsSym(".") && (t[i + 2].Is("TABLES") || t[i + 2].Is("COLUMNS")))
                {
                    var name = "sys.information_schema_" + t[i + 2].Text.ToLowerInvariant();
                    t.RemoveRange(i, 3);
                    t.Insert(i, Raw(name));
                }
            return t;
        }

        private static List<Tok> RemoveHints(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                bool withParen = t[i].Is("WITH") && i + 1 < t.Count && t[i + 1].IsSym("(");
                int open = withParen ? i + 1 : (t[i].IsSym("(") && i > 0 && (t[i - 1].Kind == TokKind.Word || t[i - 1].Kind == TokKind.Ident) ? i : -1);
                if (open >= 0 && open + 1 < t.Count && t[open + 1].Kind == TokKind.Word && Hints.Contains(t[open + 1].Text))
                {
                    int close = Match(t, open);
                    bool allHints = Split(t, open + 1, close).All(a => a.Count > 0 && a[0].Kind == TokKind.Word && Hints.Contains(a[0].Text));
                    if (allHints && (withParen || !t[open + 1].Is("INDEX")))
                    {
                        i = close;
                        continue;
                    }
                }
                r.Add(t[i]);
            }
            return r;
        }

        private static List<Tok> Ddl(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Is("CLUSTERED") || k.Is("NONCLUSTERED") || k.Is("ROWGUIDCOL") || k.Is("PERSISTED") && i > 0) continue;
                if ((k.Is("ON") || k.Is("TEXTIMAGE_ON")) && i + 1 < t.Count && (t[i + 1].Is("PRIMARY") && !(i + 2 < t.Count && t[i + 2].Is("KEY")) || t[i + 1].Kind == TokKind.Ident && t[i + 1].Text.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)))
                {
                    i++;
                    continue;
                }
                if (k.Is("WITH") && i + 1 < t.Count && (t[i + 1].Is("CHECK") || t[i + 1].Is("NOCHECK"))) { i++; continue; }
                if (k.Is("WITH") && i + 2 < t.Count && t[i + 1].IsSym("(") && i + 3 < t.Count && (t[i + 3].IsSym("=") || t[i + 2].Is("ONLINE")))
                {
                    i = Match(t, i + 1);
                    continue;
                }
                if (k.Is("CONSTRAINT") && i + 2 < t.Count && t[i + 2].Is("DEFAULT")) { i++; continue; }
                if (k.Is("IDENTITY"))
                {
                    string seed = "1", inc = "1";
                    if (i + 1 < t.Count && t[i + 1].IsSym("("))
                    {
                        int close = Match(t, i + 1);
                        var args = Split(t, i + 2, close);
                        if (args.Count == 2) { seed = string.Concat(args[0].Select(a => a.Text)); inc = string.Concat(args[1].Select(a => a.Text)); }
                        i = close;
                    }
                    r.Add(Raw("GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + inc + ")"));
                    continue;
                }
                if ((k.Is("KEY") && i > 0 && t[i - 1].Is("PRIMARY") || k.Is("UNIQUE") && i + 1 < t.Count && t[i + 1].IsSym("(")) && i + 1 < t.Count && t[i + 1].IsSym("("))
                {
                    int close = Match(t, i + 1);
                    r.Add(k);
                    for (int j = i + 1; j <= close; j++) if (!t[j].Is("ASC") && !t[j].Is("DESC")) r.Add(t[j]);
                    i = close;
                    continue;
                }
                r.Add(k);
            }
            // Computed columns and, for ALTER TABLE ... ADD, one ADD per element.
            bool createTable = r.Count > 2 && r[0].Is("CREATE") && r[1].Is("TABLE");
            bool alterTable = r.Count > 2 && r[0].Is("ALTER") && r[1].Is("TABLE");
            if (createTable)
            {
                int open = r.FindIndex(x => x.IsSym("("));
                if (open > 0)
                {
                    int close = Match(r, open);
                    var elems = Split(r, open + 1, close).Select(Computed).ToList();
                    var nr = r.Take(open + 1).ToList();
                    nr.AddRange(Join(elems, ","));
                    nr.AddRange(r.Skip(close));
                    r = nr;
                }
            }
            else if (alterTable)
            {
                int add = r.FindIndex(x => x.Is("ADD"));
                int alterCol = r.FindIndex(2, x => x.Is("ALTER"));
                if (add > 0)
                {
                    var elems = Split(r, add + 1, r.Count).Select(Computed).ToList();
                    var nr = r.Take(add + 1).ToList();
                    nr.AddRange(Join(elems, ", ADD"));
                    r = nr;
                }
                else if (alterCol > 0 && alterCol + 2 < r.Count && r[alterCol + 1].Is("COLUMN"))
                {
                    var col = r[alterCol + 2];
                    var rest = r.Skip(alterCol + 3).ToList();
                    string nullity = null;
                    if (rest.Count >= 2 && rest[rest.Count - 2].Is("NOT") && rest[rest.Count - 1].Is("NULL")) { nullity = "SET NOT NULL"; rest.RemoveRange(rest.Count - 2, 2); }
                    else if (rest.Count >= 1 && rest[rest.Count - 1].Is("NULL")) { nullity = "DROP NOT NULL"; rest.RemoveAt(rest.Count - 1); }
                    var nr = r.Take(alterCol + 3).ToList();
                    nr.Add(Raw("TYPE"));
                    nr.AddRange(rest);
                    if (nullity != null) { nr.Add(Raw(", ALTER COLUMN")); nr.Add(col); nr.Add(Raw(nullity)); }
                    r = nr;
                }
            }
            return r;
        }

        private static List<Tok> Computed(List<Tok> e)
        {
            if (e.Count > 2 && (e[0].Kind == TokKind.Word || e[0].Kind == TokKind.Ident) && e[1].Is("AS"))
            {
                var expr = e.Skip(2).ToList();
                var tail = new List<Tok>();
                if (expr.Count >= 2 && expr[expr.Count - 2].Is("NOT") && expr[expr.Count - 1].Is("NULL")) { tail.AddRange(expr.Skip(expr.Count - 2)); expr.RemoveRange(expr.Count - 2, 2); }
                var r = new List<Tok> { e[0], Raw("text GENERATED ALWAYS AS (") };
                r.AddRange(expr);
                r.Add(Raw(") STORED"));
                r.AddRange(tail);
                return r;
            }
            return e;
        }

        private static List<Tok> Output(List<Tok> t)
        {
            int depth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].IsSym("(")) depth++;
                else if (t[i].IsSym(")")) depth--;
                else if (depth == 0 && t[i].Is("OUTPUT"))
                {
                    int end = i + 1, d = 0;
                    for (; end < t.Count; end++)
                    {
                        var k = t[end];
                        if (k.IsSym("(")) d++;
                        else if (k.IsSym(")")) d--;
                        else if (d == 0 && (k.Is("VALUES") || k.Is("SELECT") || k.Is("WHERE") || k.Is("FROM") || k.Is("DEFAULT") || k.Is("INTO"))) break;
                    }
                    if (end < t.Count && t[end].Is("INTO")) throw new SqlException("OUTPUT ... INTO is not supported by the SQL Server stand-in.", 50000);
                    var cols = new List<Tok>();
                    for (int j = i + 1; j < end; j++)
                    {
                        if ((t[j].Is("INSERTED") || t[j].Is("DELETED")) && j + 1 < end && t[j + 1].IsSym(".")) { j++; continue; }
                        cols.Add(t[j]);
                    }
                    var r = t.Take(i).ToList();
                    r.AddRange(t.Skip(end));
                    r.Add(Raw("RETURNING"));
                    r.AddRange(cols);
                    return r;
                }
            }
            return t;
        }

        private static List<Tok> Functions(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                bool call = k.Kind == TokKind.Word && i + 1 < t.Count && t[i + 1].IsSym("(") && !(i > 0 && t[i - 1].IsSym("."));
                if (!call) { r.Add(k); continue; }
                int close = Match(t, i + 1);
                var args = Split(t, i + 2, close).Select(Functions).ToList();
                switch (k.Upper)
                {
                    case "ISNULL":
                        r.Add(Raw("coalesce(")); r.AddRange(Join(args, ",")); r.Add(Sym(")"));
                        break;
                    case "COUNT":
                        r.Add(Raw("CAST(count(")); r.AddRange(Join(args, ",")); r.Add(Raw(") AS int)"));
                        break;
                    case "COUNT_BIG":
                        r.Add(Raw("count(")); r.AddRange(Join(args, ",")); r.Add(Sym(")"));
                        break;
                    case "CONVERT":
                    case "TRY_CONVERT":
                        r.Add(Raw("CAST(")); r.AddRange(args[1]); r.Add(Raw("AS")); r.AddRange(args[0]); r.Add(Sym(")"));
                        break;
                    case "IIF":
                        r.Add(Raw("(CASE WHEN")); r.AddRange(args[0]); r.Add(Raw("THEN")); r.AddRange(args[1]); r.Add(Raw("ELSE")); r.AddRange(args[2]); r.Add(Raw("END)"));
                        break;
                    case "CHARINDEX":
                        r.Add(Raw("strpos(")); r.AddRange(args[1]); r.Add(Sym(",")); r.AddRange(args[0]); r.Add(Sym(")"));
                        break;
                    case "DATEADD":
                    case "DATEDIFF":
                    case "DATEDIFF_BIG":
                    case "DATEPART":
                    case "DATENAME":
                        if (args.Count > 0 && args[0].Count == 1 && args[0][0].Kind == TokKind.Word) args[0] = new List<Tok> { new Tok(TokKind.String, args[0][0].Text) };
                        r.Add(new Tok(TokKind.Word, k.Upper == "DATEDIFF_BIG" ? "datediff" : k.Text)); r.Add(Sym("(")); r.AddRange(Join(args, ",")); r.Add(Sym(")"));
                        break;
                    default:
                        r.Add(k); r.Add(Sym("(")); r.AddRange(Join(args, ",")); r.Add(Sym(")"));
                        break;
                }
                i = close;
            }
            return r;
        }

        private static List<Tok> Top(List<Tok> t)
        {
            while (true)
            {
                int i = t.FindIndex(x => x.Is("TOP"));
                if (i < 1) return t;
                int pos = i + 1;
                List<Tok> n;
                if (t[pos].IsSym("(")) { int c = Match(t, pos); n = t.GetRange(pos, c - pos + 1); pos = c + 1; }
                else { n = new List<Tok> { t[pos] }; pos++; }
                if (pos < t.Count && t[pos].Is("PERCENT")) pos++;
                if (pos + 1 < t.Count && t[pos].Is("WITH") && t[pos + 1].Is("TIES")) pos += 2;
                int end = pos, depth = 0;
                for (; end < t.Count; end++)
                {
                    if (t[end].IsSym("(")) depth++;
                    else if (t[end].IsSym(")")) { if (depth == 0) break; depth--; }
                }
                var r = t.Take(i).ToList();
                r.AddRange(t.GetRange(pos, end - pos));
                r.Add(Raw("LIMIT"));
                r.AddRange(n);
                r.AddRange(t.Skip(end));
                t = r;
            }
        }

        // ---------------------------------------------------------------- emit

        public static string Emit(List<Tok> t, Func<string, string> variable)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (sb.Length > 0) sb.Append(' ');
                switch (k.Kind)
                {
                    case TokKind.Word:
                        string mapped;
                        bool dotted = i > 0 && t[i - 1].IsSym(".") || i + 1 < t.Count && t[i + 1].IsSym(".");
                        if (!dotted && Types.TryGetValue(k.Text, out mapped))
                        {
                            bool paren = i + 1 < t.Count && t[i + 1].IsSym("(");
                            if (paren && i + 3 < t.Count && t[i + 2].Is("MAX") && t[i + 3].IsSym(")"))
                            {
                                sb.Append(mapped == "bytea" ? "bytea" : "text");
                                i += 3;
                            }
                            else if (paren && (mapped == "bytea" || mapped.Contains("(") || mapped.StartsWith("double")))
                            {
                                var u = k.Upper;
                                if (u == "DATETIME2" || u == "DATETIMEOFFSET") sb.Append(mapped);
                                else { sb.Append(mapped); i = Match(t, i + 1); }
                            }
                            else sb.Append(mapped);
                        }
                        else if (!dotted && (k.Is("VARCHAR") || k.Is("CHAR")) && i + 3 < t.Count && t[i + 1].IsSym("(") && t[i + 2].Is("MAX"))
                        {
                            sb.Append("text");
                            i += 3;
                        }
                        else sb.Append(k.Text.ToLowerInvariant());
                        break;
                    case TokKind.Ident:
                        sb.Append('"').Append(k.Text.ToLowerInvariant().Replace("\"", "\"\"")).Append('"');
                        break;
                    case TokKind.String:
                        sb.Append('\'').Append(k.Text.Replace("'", "''")).Append('\'');
                        break;
                    case TokKind.Binary:
                        sb.Append("'\\x").Append(k.Text).Append("'::bytea");
                        break;
                    case TokKind.Variable:
                        sb.Append(variable(k.Text));
                        break;
                    case TokKind.Symbol:
                        sb.Append(k.Text == "!<" ? ">=" : k.Text == "!>" ? "<=" : k.Text);
                        break;
                    default:
                        sb.Append(k.Text);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
