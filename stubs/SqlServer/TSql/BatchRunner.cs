// Part of the SQL Server stand-in: runs a T-SQL batch statement by statement on the PostgreSQL
// session. Control flow (IF/ELSE, BEGIN...END, WHILE, TRY/CATCH), DECLARE/SET/SELECT of @variables,
// EXEC of the system procedures the project calls (sp_getapplock, sp_releaseapplock,
// sp_executesql), ALTER DATABASE options and CREATE DATABASE are handled here; every other
// statement is rewritten by the Translator and sent with its values as real parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace Microsoft.Data.SqlClient.TSql
{
    internal sealed class ResultSet
    {
        public string[] Columns;
        public Type[] Types;
        public string[] TypeNames;
        public List<object[]> Rows = new List<object[]>();
    }

    internal sealed class BatchResult
    {
        public List<ResultSet> Results = new List<ResultSet>();
        public int RowsAffected = -1;
    }

    internal sealed class Var
    {
        public object Value = DBNull.Value;
        public NpgsqlDbType? Type;
    }

    internal sealed class BatchRunner
    {
        private readonly SqlConnection _conn;
        private readonly SqlTransaction _tx;
        private readonly int _timeout;
        private readonly Dictionary<string, Var> _vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        private readonly BatchResult _res = new BatchResult();
        private bool _return, _break;
        private SqlException _lastError;

        public BatchRunner(SqlConnection conn, SqlTransaction tx, int timeout)
        {
            _conn = conn;
            _tx = tx;
            _timeout = timeout;
        }

        public BatchResult Run(string sql, IEnumerable<SqlParameter> parameters)
        {
            foreach (var p in parameters)
            {
                if (p.Direction == ParameterDirection.ReturnValue) continue;
                var v = new Var { Value = ParamValue(p) };
                if (p.HasExplicitType) v.Type = PgType(p.SqlDbType);
                _vars["@" + p.BareName] = v;
            }
            _vars["@@ROWCOUNT"] = new Var { Value = 0, Type = NpgsqlDbType.Integer };
            // @@ERROR changes only when a CATCH block runs, and it keeps that number afterwards.
            // In SQL Server it is reset by every statement and is 0 after one that succeeds.
            _vars["@@ERROR"] = new Var { Value = 0, Type = NpgsqlDbType.Integer };
            // @@TRANCOUNT stays at 1 or 0 for the whole batch. BEGIN TRAN, COMMIT or ROLLBACK
            // inside the batch do not change it, whereas SQL Server counts each nested BEGIN TRAN.
            _vars["@@TRANCOUNT"] = new Var { Value = _tx != null ? 1 : 0, Type = NpgsqlDbType.Integer };
            _vars["@@SPID"] = new Var { Value = _conn.Pg.ProcessID, Type = NpgsqlDbType.Integer };
            _vars["@@VERSION"] = new Var { Value = "Microsoft SQL Server (stand-in on " + _conn.Pg.PostgreSqlVersion + ")", Type = NpgsqlDbType.Text };

            ExecList(Parser.Parse(Lexer.Lex(sql)));

            foreach (var p in parameters)
            {
                Var v;
                if ((p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput) && _vars.TryGetValue("@" + p.BareName, out v))
                    p.Value = v.Value;
            }
            return _res;
        }

        // ------------------------------------------------------------ control flow

        private void ExecList(List<Stmt> list)
        {
            foreach (var s in list)
            {
                if (_return || _break) return;
                Exec(s);
            }
        }

        private void Exec(Stmt s)
        {
            switch (s)
            {
                case BlockStmt b:
                    ExecList(b.Body);
                    break;
                case IfStmt i:
                    if (Condition(i.Cond)) Exec(i.Then);
                    else if (i.Else != null) Exec(i.Else);
                    break;
                case WhileStmt w:
                    while (!_return && Condition(w.Cond))
                    {
                        Exec(w.Body);
                        if (_break) { _break = false; break; }
                    }
                    break;
                case TryStmt t:
                    try { ExecList(t.Try); }
                    catch (SqlException ex)
                    {
                        _lastError = ex;
                        _vars["@@ERROR"].Value = ex.Number;
                        ExecList(t.Catch);
                    }
                    break;
                case SimpleStmt ss:
                    if (ss.Toks.Count > 0) Simple(ss.Toks);
                    break;
            }
        }

        private bool Condition(List<Tok> cond)
        {
            var t = new List<Tok> { new Tok(TokKind.Word, "SELECT"), new Tok(TokKind.Word, "CASE"), new Tok(TokKind.Word, "WHEN") };
            t.AddRange(cond);
            t.Add(new Tok(TokKind.Raw, "THEN 1 ELSE 0 END"));
            return Convert.ToInt32(Scalar(t)) == 1;
        }

        private object Scalar(List<Tok> selectToks)
        {
            var r = Query(selectToks, false);
            return r != null && r.Rows.Count > 0 ? r.Rows[0][0] : DBNull.Value;
        }

        private object Eval(List<Tok> expr)
        {
            if (expr.Count == 1)
            {
                var k = expr[0];
                if (k.Kind == TokKind.String) return k.Text;
                if (k.Kind == TokKind.Variable) return Lookup(k.Text).Value;
                if (k.Kind == TokKind.Number)
                {
                    int iv; decimal dv;
                    if (int.TryParse(k.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out iv)) return iv;
                    if (decimal.TryParse(k.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out dv)) return dv;
                }
                if (k.Is("NULL")) return DBNull.Value;
            }
            var t = new List<Tok> { new Tok(TokKind.Word, "SELECT") };
            t.AddRange(expr);
            return Scalar(t);
        }

        private Var Lookup(string name)
        {
            Var v;
            if (!_vars.TryGetValue(name, out v)) throw new SqlException("Must declare the scalar variable \"" + name + "\".", 137, 15);
            return v;
        }

        // ------------------------------------------------------------ statements

        private void Simple(List<Tok> t)
        {
            var u = t[0].Kind == TokKind.Word ? t[0].Upper : "";
            var u1 = t.Count > 1 && t[1].Kind == TokKind.Word ? t[1].Upper : "";
            switch (u)
            {
                case "DECLARE": Declare(t); return;
                case "SET":
                    if (t.Count > 1 && t[1].Kind == TokKind.Variable) Assign(t);
                    return; // SET NOCOUNT/XACT_ABORT/ANSI_*/TRANSACTION ISOLATION LEVEL ...: session options without a PostgreSQL counterpart
                case "SELECT":
                    if (IsAssignment(t)) { SelectAssign(t); return; }
                    break;
                case "EXEC":
                case "EXECUTE": ExecProc(t); return;
                // PRINT text is dropped here. SQL Server sends it to the client as an
                // informational message.
                case "PRINT": return;
                case "RETURN": _return = true; return;
                case "BREAK": _break = true; return;
                // CONTINUE does nothing here, so the statements after it in the loop body still
                // run. In SQL Server it jumps back to the WHILE condition.
                case "CONTINUE": return;
                case "WAITFOR":
                    // Only WAITFOR DELAY waits. WAITFOR TIME returns at once here, whereas SQL
                    // Server waits until that time of day.
                    if (u1 == "DELAY") Thread.Sleep(TimeSpan.Parse(Convert.ToString(Eval(t.Skip(2).ToList()), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                    return;
                case "RAISERROR":
                    {
                        int close = Translator.Match(t, 1);
                        var args = Translator.Split(t, 2, close);
                        var msg = Convert.ToString(Eval(args[0]), CultureInfo.InvariantCulture);
                        var sev = args.Count > 1 ? Convert.ToInt32(Eval(args[1])) : 16;
                        // A message with severity 10 or lower is dropped here, whereas SQL Server
                        // passes it to the client as an informational message. Format arguments
                        // after the state are not substituted into the message text.
                        if (sev > 10) throw new SqlException(msg, 50000, (byte)Math.Min(sev, 25));
                        return;
                    }
                case "THROW":
                    {
                        if (t.Count == 1 && _lastError != null) throw _lastError;
                        var args = Translator.Split(t, 1, t.Count);
                        throw new SqlException(Convert.ToString(Eval(args[1]), CultureInfo.InvariantCulture), Convert.ToInt32(Eval(args[0])));
                    }
                // BEGIN TRAN, COMMIT and ROLLBACK reach PostgreSQL as plain BEGIN, COMMIT and
                // ROLLBACK, with no nesting, and any transaction or savepoint name is ignored. So
                // ROLLBACK TRAN with a name undoes the whole transaction, where SQL Server rolls
                // back only to that savepoint, and an inner COMMIT ends everything, where SQL
                // Server only decrements the count.
                case "BEGIN":   // BEGIN TRAN
                    PgExec("BEGIN", null); return;
                case "COMMIT":
                    PgExec("COMMIT", null); return;
                case "ROLLBACK":
                    PgExec("ROLLBACK", null); return;
                case "USE":
                    throw new SqlException("USE is not supported by the SQL Server stand-in; open a connection to the database instead.", 50000);
                case "CREATE":
                case "ALTER":
                case "DROP":
                    if (u1 == "FULLTEXT") return;   // full-text catalogs/indexes: no PostgreSQL counterpart, accepted
                    if (u1 == "DATABASE")
                    {
                        if (u == "CREATE") CreateDatabase(t);
                        else if (u == "ALTER") AlterDatabase(t);
                        else DropDatabase(t);
                        return;
                    }
                    break;
            }
            Query(t, true);
        }

        private static bool IsAssignment(List<Tok> t)
        {
            int i = 1;
            if (i < t.Count && t[i].Is("TOP")) i += t[i + 1].IsSym("(") ? 4 : 2;
            return i + 1 < t.Count && t[i].Kind == TokKind.Variable && t[i + 1].IsSym("=");
        }

        private void Declare(List<Tok> t)
        {
            foreach (var d in Translator.Split(t, 1, t.Count))
            {
                if (d.Count == 0) continue;
                var name = d[0].Text;
                int eq = d.FindIndex(x => x.IsSym("="));
                var typeToks = d.Skip(1).Take((eq < 0 ? d.Count : eq) - 1).Where(x => !x.Is("AS")).ToList();
                if (typeToks.Count > 0 && (typeToks[0].Is("TABLE") || typeToks[0].Is("CURSOR")))
                    throw new SqlException("DECLARE " + typeToks[0].Text + " is not supported by the SQL Server stand-in.", 50000);
                var v = new Var { Type = typeToks.Count > 0 ? PgType(typeToks[0].Text) : null };
                if (eq > 0) v.Value = Coerce(Eval(d.Skip(eq + 1).ToList()), v.Type);
                _vars[name] = v;
            }
        }

        private void Assign(List<Tok> t)
        {
            var v = Lookup(t[1].Text);
            var op = t[2].Text;
            var expr = t.Skip(3).ToList();
            if (op == "+=" || op == "-=")
            {
                var e = new List<Tok> { t[1], new Tok(TokKind.Symbol, op.Substring(0, 1)), new Tok(TokKind.Symbol, "(") };
                e.AddRange(expr);
                e.Add(new Tok(TokKind.Symbol, ")"));
                expr = e;
            }
            v.Value = Coerce(Eval(expr), v.Type);
        }

        private void SelectAssign(List<Tok> t)
        {
            int start = 1;
            var prefix = new List<Tok> { t[0] };
            if (t[1].Is("TOP")) { int n = t[2].IsSym("(") ? 4 : 2; prefix.AddRange(t.GetRange(1, n)); start += n; }
            int end = start, depth = 0;
            for (; end < t.Count; end++)
            {
                if (t[end].IsSym("(")) depth++;
                else if (t[end].IsSym(")")) depth--;
                else if (depth == 0 && (t[end].Is("FROM") || t[end].Is("WHERE") || t[end].Is("ORDER") || t[end].Is("GROUP") || t[end].Is("HAVING"))) break;
            }
            var names = new List<string>();
            var q = new List<Tok>(prefix);
            var items = Translator.Split(t, start, end);
            for (int i = 0; i < items.Count; i++)
            {
                var it = items[i];
                if (i > 0) q.Add(new Tok(TokKind.Symbol, ","));
                names.Add(it[0].Text);
                q.AddRange(it.Skip(2));
            }
            q.AddRange(t.Skip(end));
            var rs = Query(q, false);
            if (rs != null && rs.Rows.Count > 0)
            {
                var row = rs.Rows[rs.Rows.Count - 1];
                for (int i = 0; i < names.Count; i++)
                {
                    var v = Lookup(names[i]);
                    v.Value = Coerce(row[i], v.Type);
                }
            }
            _vars["@@ROWCOUNT"].Value = rs?.Rows.Count ?? 0;
        }

        private void ExecProc(List<Tok> t)
        {
            int i = 1;
            string retVar = null;
            if (i + 1 < t.Count && t[i].Kind == TokKind.Variable && t[i + 1].IsSym("=")) { retVar = t[i].Text; i += 2; }
            int ret = 0;
            if (t[i].IsSym("("))
            {
                int close = Translator.Match(t, i);
                var sql = Convert.ToString(Eval(t.GetRange(i + 1, close - i - 1)), CultureInfo.InvariantCulture);
                Nested(sql, new Dictionary<string, Var>());
                return;
            }
            var nameParts = new List<string>();
            while (i < t.Count && (t[i].Kind == TokKind.Word || t[i].Kind == TokKind.Ident))
            {
                nameParts.Add(t[i].Text);
                i++;
                if (i < t.Count && t[i].IsSym(".")) { while (i < t.Count && t[i].IsSym(".")) i++; continue; }
                break;
            }
            var proc = nameParts.Count > 0 ? nameParts[nameParts.Count - 1].ToLowerInvariant() : "";
            var named = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
            var positional = new List<List<Tok>>();
            foreach (var a in Translator.Split(t, i, t.Count))
            {
                var arg = a.Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList();
                if (arg.Count == 0) continue;
                if (arg.Count > 2 && arg[0].Kind == TokKind.Variable && arg[1].IsSym("=")) named[arg[0].Text] = arg.Skip(2).ToList();
                else positional.Add(arg);
            }
            Func<string, int, object> arg0 = (n, pos) =>
            {
                List<Tok> e;
                if (named.TryGetValue(n, out e)) return Eval(e);
                return pos < positional.Count ? Eval(positional[pos]) : null;
            };
            switch (proc)
            {
                case "sp_getapplock":
                    ret = AppLock(Convert.ToString(arg0("@Resource", 0)), Convert.ToString(arg0("@LockMode", 1)),
                        Convert.ToString(arg0("@LockOwner", 2) ?? "Transaction"), arg0("@LockTimeout", 3) is object to && !(to is DBNull) ? Convert.ToInt32(to) : -1);
                    break;
                case "sp_releaseapplock":
                    {
                        var owner = Convert.ToString(arg0("@LockOwner", 1) ?? "Transaction");
                        // Only a Session-owned lock is released here. For a Transaction owner
                        // nothing is unlocked, 0 is returned, and the lock lasts until the
                        // transaction ends, whereas SQL Server releases it at once.
                        if (owner.Equals("Session", StringComparison.OrdinalIgnoreCase))
                        {
                            var ok = PgScalar("SELECT pg_advisory_unlock($1)", new object[] { LockKey(Convert.ToString(arg0("@Resource", 0))) });
                            ret = ok is bool b && b ? 0 : -999;
                        }
                        break;
                    }
                case "sp_executesql":
                    {
                        var sql = Convert.ToString(arg0("@stmt", 0));
                        var defs = Convert.ToString(arg0("@params", 1) ?? "");
                        var scope = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                        int pos = 2;
                        foreach (var d in Translator.Split(Lexer.Lex(defs), 0, Lexer.Lex(defs).Count))
                        {
                            if (d.Count == 0) continue;
                            var v = new Var { Type = d.Count > 1 ? PgType(d[1].Text) : null };
                            var val = arg0(d[0].Text, pos++);
                            v.Value = Coerce(val ?? DBNull.Value, v.Type);
                            scope[d[0].Text] = v;
                        }
                        Nested(sql, scope);
                        break;
                    }
                case "sp_fulltext_database":
                case "sp_configure":
                case "sp_addextendedproperty":
                case "sp_updateextendedproperty":
                    break;   // accepted; no PostgreSQL counterpart
                // Any procedure not named in this switch raises error 2812, whereas SQL Server
                // runs whatever procedure the database defines under that name.
                default:
                    throw new SqlException("Could not find stored procedure '" + string.Join(".", nameParts) + "'.", 2812);
            }
            if (retVar != null) Lookup(retVar).Value = ret;
        }

        private void Nested(string sql, Dictionary<string, Var> scope)
        {
            var inner = new BatchRunner(_conn, _tx, _timeout);
            foreach (var kv in scope) inner._vars[kv.Key] = kv.Value;
            foreach (var kv in _vars) if (kv.Key.StartsWith("@@")) inner._vars[kv.Key] = kv.Value;
            inner.ExecList(Parser.Parse(Lexer.Lex(sql)));
            _res.Results.AddRange(inner._res.Results);
            if (inner._res.RowsAffected >= 0) _res.RowsAffected = Math.Max(0, _res.RowsAffected) + inner._res.RowsAffected;
        }

        // sp_getapplock: a PostgreSQL advisory lock on a 64-bit key of the resource name (advisory
        // locks are per database, as application locks are). Session locks last until the
        // connection closes (SqlConnection.Close releases them), transaction locks until it ends.
        private int AppLock(string resource, string mode, string owner, int timeoutMs)
        {
            bool session = string.Equals(owner, "Session", StringComparison.OrdinalIgnoreCase);
            if (!session && _tx == null) return -999;
            // Only Shared and IntentShared take a shared lock; Update, IntentExclusive and
            // Exclusive all take an exclusive one. So an Update lock here also blocks Shared
            // holders, which SQL Server allows alongside an Update lock.
            bool shared = string.Equals(mode, "Shared", StringComparison.OrdinalIgnoreCase) || string.Equals(mode, "IntentShared", StringComparison.OrdinalIgnoreCase);
            var fn = session ? (shared ? "pg_try_advisory_lock_shared" : "pg_try_advisory_lock") : (shared ? "pg_try_advisory_xact_lock_shared" : "pg_try_advisory_xact_lock");
            var key = LockKey(resource);
            var sw = Stopwatch.StartNew();
            bool waited = false;
            while (true)
            {
                if (PgScalar("SELECT " + fn + "($1)", new object[] { key }) is bool b && b)
                {
                    if (session) _conn.HoldsSessionLocks = true;
                    return waited ? 1 : 0;
                }
                if (timeoutMs == 0 || timeoutMs > 0 && sw.ElapsedMilliseconds >= timeoutMs) return -1;
                waited = true;
                Thread.Sleep(50);
            }
        }

        private static long LockKey(string resource)
        {
            ulong h = 14695981039346656037UL;
            foreach (var b in Encoding.UTF8.GetBytes(resource ?? string.Empty)) { h ^= b; h *= 1099511628211UL; }
            return unchecked((long)h);
        }

        // ------------------------------------------------------------ databases

        private static string DbName(Tok t) => t.Kind == TokKind.Ident || t.Kind == TokKind.Word || t.Kind == TokKind.String ? t.Text : throw new SqlException("Incorrect syntax near '" + t.Text + "'.", 102);
        private static string Q(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";

        private void CreateDatabase(List<Tok> t)
        {
            // ON (NAME, FILENAME, SIZE ...) LOG ON (...), FOR ATTACH, COLLATE: file placement is
            // PostgreSQL's own; the database is created empty.
            var name = DbName(t[2]);
            PgExec("CREATE DATABASE " + Q(SqlConnection.PgDatabaseName(name)), null);
            SetDatabaseOptions(name, new Dictionary<string, string> { ["is_broker_enabled"] = "1" });
        }

        private void DropDatabase(List<Tok> t)
        {
            int i = 2;
            bool ifExists = t.Count > 4 && t[2].Is("IF") && t[3].Is("EXISTS");
            if (ifExists) i = 4;
            NpgsqlConnection.ClearAllPools();   // idle pooled sessions of this process would keep the database in use
            foreach (var part in Translator.Split(t, i, t.Count))
            {
                PgExec("DROP DATABASE " + (ifExists ? "IF EXISTS " : "") + Q(SqlConnection.PgDatabaseName(DbName(part[0]))), null);
                ServerSetup.Forget(SqlConnection.PgDatabaseName(DbName(part[0])));
            }
        }

        private void AlterDatabase(List<Tok> t)
        {
            var name = t[2].Is("CURRENT") ? _conn.Database : DbName(t[2]);
            int set = t.FindIndex(x => x.Is("SET"));
            if (set < 0) return;   // MODIFY FILE / COLLATE / ...: nothing to keep
            int end = t.FindIndex(set, x => x.Is("WITH"));
            if (end < 0) end = t.Count;
            var changes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var opt in Translator.Split(t, set + 1, end))
            {
                var words = opt.Where(x => !x.IsSym("=")).Select(x => x.Text.ToUpperInvariant()).ToList();
                if (words.Count == 0) continue;
                switch (words[0])
                {
                    case "ENABLE_BROKER":
                    case "ERROR_BROKER_CONVERSATIONS": changes["is_broker_enabled"] = "1"; break;
                    case "DISABLE_BROKER": changes["is_broker_enabled"] = "0"; break;
                    case "NEW_BROKER": changes["is_broker_enabled"] = "1"; changes["service_broker_guid"] = Guid.NewGuid().ToString(); break;
                    case "SINGLE_USER": case "RESTRICTED_USER": case "MULTI_USER": changes["USER_ACCESS"] = words[0]; break;
                    case "READ_ONLY": case "READ_WRITE": changes["UPDATEABILITY"] = words[0]; break;
                    case "ONLINE": case "OFFLINE": case "EMERGENCY": changes["STATE"] = words[0]; break;
                    default: changes[words[0]] = string.Join(" ", words.Skip(1)); break;
                }
            }
            SetDatabaseOptions(name, changes);
        }

        // Options without a PostgreSQL meaning are kept as "key=value;..." in the database's comment,
        // where the sys.databases view (ServerSetup) reads them back.
        private void SetDatabaseOptions(string name, Dictionary<string, string> changes)
        {
            var pgName = SqlConnection.PgDatabaseName(name);
            var rs = PgQuery("SELECT coalesce(shobj_description(oid, 'pg_database'), '') FROM pg_database WHERE datname = $1", new object[] { pgName });
            if (rs.Rows.Count == 0)
                throw new SqlException("User does not have permission to alter database '" + name + "', the database does not exist, or the database is not in a state that allows access checks.", 5011, 14);
            var opts = new List<KeyValuePair<string, string>>();
            foreach (var kv in ((string)rs.Rows[0][0]).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = kv.IndexOf('=');
                if (eq > 0) opts.Add(new KeyValuePair<string, string>(kv.Substring(0, eq), kv.Substring(eq + 1)));
            }
            foreach (var c in changes)
            {
                opts.RemoveAll(o => string.Equals(o.Key, c.Key, StringComparison.OrdinalIgnoreCase));
                opts.Add(new KeyValuePair<string, string>(c.Key, c.Value.Replace(";", ",")));
            }
            var text = string.Join(";", opts.Select(o => o.Key + "=" + o.Value));
            PgExec("COMMENT ON DATABASE " + Q(pgName) + " IS '" + text.Replace("'", "''") + "'", null);
        }

        // ------------------------------------------------------------ PostgreSQL

        private ResultSet Query(List<Tok> t, bool record)
        {
            var rewritten = Translator.Rewrite(t);
            var args = new List<object>();
            var types = new List<NpgsqlDbType?>();
            var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var sql = Translator.Emit(rewritten, name =>
            {
                int k;
                var v = Lookup(name);
                // A null without a declared type goes in as the NULL literal: PostgreSQL then types
                // it from its use, as SQL Server does ("CASE WHEN @x IS NULL ... DATEDIFF(.., @x)").
                if (v.Value is DBNull && !v.Type.HasValue) return "NULL";
                if (!index.TryGetValue(name, out k))
                {
                    args.Add(v.Value);
                    types.Add(v.Type);
                    k = args.Count;
                    index[name] = k;
                }
                return "$" + k.ToString(CultureInfo.InvariantCulture);
            });
            int affected;
            var rs = Run(sql, args, types, out affected);
            var first = t[0].Upper;
            if (first == "WITH") first = t.Any(x => x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE")) ? "INSERT" : "SELECT";
            bool dml = first == "INSERT" || first == "UPDATE" || first == "DELETE" || first == "MERGE";
            _vars["@@ROWCOUNT"].Value = dml ? Math.Max(affected, 0) : rs?.Rows.Count ?? 0;
            if (record)
            {
                if (rs != null) _res.Results.Add(rs);
                if (dml) _res.RowsAffected = Math.Max(0, _res.RowsAffected) + Math.Max(affected, 0);
            }
            return rs;
        }

        private void PgExec(string sql, object[] args) { int a; Run(sql, args, null, out a); }
        private object PgScalar(string sql, object[] args) { var r = PgQuery(sql, args); return r.Rows.Count > 0 ? r.Rows[0][0] : null; }
        private ResultSet PgQuery(string sql, object[] args) { int a; return Run(sql, args, null, out a) ?? new ResultSet { Columns = new string[0], Types = new Type[0], TypeNames = new string[0] }; }

        private ResultSet Run(string sql, IList<object> args, IList<NpgsqlDbType?> types, out int affected)
        {
            try
            {
                using (var cmd = new NpgsqlCommand(sql, _conn.Pg, _tx?.Pg))
                {
                    cmd.CommandTimeout = _timeout;
                    if (args != null)
                        for (int i = 0; i < args.Count; i++)
                        {
                            var p = new NpgsqlParameter { Value = args[i] ?? DBNull.Value };
                            if (types != null && types[i].HasValue) p.NpgsqlDbType = types[i].Value;
                            cmd.Parameters.Add(p);
                        }
                    ResultSet rs = null;
                    using (var r = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (r.FieldCount > 0 && rs == null)
                            {
                                rs = new ResultSet
                                {
                                    Columns = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray(),
                                    Types = Enumerable.Range(0, r.FieldCount).Select(r.GetFieldType).ToArray(),
                                    TypeNames = Enumerable.Range(0, r.FieldCount).Select(r.GetDataTypeName).ToArray(),
                                };
                                while (r.Read())
                                {
                                    var row = new object[r.FieldCount];
                                    r.GetValues(row);
                                    rs.Rows.Add(row);
                                }
                            }
                        } while (r.NextResult());
                        affected = r.RecordsAffected;
                    }
                    return rs;
                }
            }
            catch (Exception ex) when (!(ex is SqlException))
            {
                throw ErrorMap.ToSqlException(ex, _conn.Database, sql);
            }
        }

        // ------------------------------------------------------------ values

        private static object ParamValue(SqlParameter p)
        {
            var v = p.Value;
            if (v == null || v is DBNull) return DBNull.Value;
            if (p.HasExplicitType) return Coerce(v, PgType(p.SqlDbType));
            return Plain(v);
        }

        private static object Plain(object v)
        {
            switch (v)
            {
                case Enum e: return Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), CultureInfo.InvariantCulture);
                case char c: return c.ToString();
                case byte b: return (short)b;
                case sbyte sb: return (short)sb;
                case ushort us: return (int)us;
                case uint ui: return (long)ui;
                case ulong ul: return (decimal)ul;
                case System.Data.SqlTypes.INullable n when n.IsNull: return DBNull.Value;
                default: return v;
            }
        }

        private static object Coerce(object v, NpgsqlDbType? type)
        {
            if (v == null || v is DBNull || !type.HasValue) return v == null ? DBNull.Value : Plain(v);
            v = Plain(v);
            try
            {
                switch (type.Value)
                {
                    case NpgsqlDbType.Integer: return Convert.ToInt32(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Bigint: return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Smallint: return Convert.ToInt16(v, CultureInfo.InvariantCulture);
                    // A string gives true only for "1" or "true" in any case, and false for
                    // anything else. SQL Server also accepts "0" and "false" but raises a
                    // conversion error for other strings.
                    case NpgsqlDbType.Boolean: return v is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToBoolean(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Numeric: return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Double: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Real: return Convert.ToSingle(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Uuid: return v is Guid ? v : Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture));
                    case NpgsqlDbType.Timestamp:
                    case NpgsqlDbType.Date: return v is DateTime ? v : v is DateTimeOffset dto ? dto.DateTime : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Text: return v is string ? v : Convert.ToString(v, CultureInfo.InvariantCulture);
                    default: return v;
                }
            }
            catch (FormatException ex)
            {
                throw new SqlException("Conversion failed when converting the value '" + v + "'. " + ex.Message, 245);
            }
        }

        private static NpgsqlDbType? PgType(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.Int: return NpgsqlDbType.Integer;
                case SqlDbType.BigInt: return NpgsqlDbType.Bigint;
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt: return NpgsqlDbType.Smallint;
                case SqlDbType.Bit: return NpgsqlDbType.Boolean;
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: return NpgsqlDbType.Numeric;
                case SqlDbType.Float: return NpgsqlDbType.Double;
                case SqlDbType.Real: return NpgsqlDbType.Real;
                case SqlDbType.UniqueIdentifier: return NpgsqlDbType.Uuid;
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.SmallDateTime: return NpgsqlDbType.Timestamp;
                case SqlDbType.Date: return NpgsqlDbType.Date;
                case SqlDbType.Time: return NpgsqlDbType.Time;
                case SqlDbType.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }

        private static NpgsqlDbType? PgType(string tsqlType)
        {
            switch (tsqlType.ToUpperInvariant())
            {
                case "INT": case "INTEGER": return NpgsqlDbType.Integer;
                case "BIGINT": return NpgsqlDbType.Bigint;
                case "SMALLINT": case "TINYINT": return NpgsqlDbType.Smallint;
                case "BIT": return NpgsqlDbType.Boolean;
                case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY": return NpgsqlDbType.Numeric;
                case "FLOAT": return NpgsqlDbType.Double;
                case "REAL": return NpgsqlDbType.Real;
                case "UNIQUEIDENTIFIER": return NpgsqlDbType.Uuid;
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": return NpgsqlDbType.Timestamp;
                case "DATE": return NpgsqlDbType.Date;
                case "DATETIMEOFFSET": return NpgsqlDbType.TimestampTz;
                case "VARBINARY": case "BINARY": case "IMAGE": return NpgsqlDbType.Bytea;
                case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "NTEXT": case "TEXT": case "SYSNAME": return NpgsqlDbType.Text;
                default: return null;
            }
        }
    }
}
