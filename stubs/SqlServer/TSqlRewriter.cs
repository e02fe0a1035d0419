// Stands in for SQL Server's T-SQL dialect: rewrites the T-SQL that WFM sends into MariaDB's dialect
// (WITH (NOLOCK), [names], dbo., TOP n, ISNULL, GETDATE/GETUTCDATE, NEWID, CONVERT/CAST types, DATEDIFF/DATEADD,
// LEN, CHARINDEX, '+' string concatenation, SCOPE_IDENTITY/@@IDENTITY, UPDATE..FROM, DECLARE/SET/IF/WHILE batches,
// DECLARE @t TABLE -> temporary tables, EXEC -> CALL). Works on tokens, so string literals are left alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WFM.Stubs.SqlServer
{
    public static class TSqlRewriter
    {
        sealed class Tok
        {
            public char K; // ' ' space, 'w' word/name, 's' string, 'n' number, 'p' punctuation, 'v' @variable
            public string S;
            public Tok(char k, string s) { K = k; S = s; }
            public bool Is(string w) => (K == 'w' || K == 'p') && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
            public override string ToString() => S;
        }

        static readonly HashSet<string> StringFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "CONCAT", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER", "SUBSTRING", "REPLACE", "LEFT", "RIGHT", "CHAR", "REVERSE", "SPACE", "REPLICATE", "UUID", "DATE_FORMAT" };

        // MariaDB's reserved words that T-SQL code uses as [bracketed] names: they keep their quotes
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "Usage", "Key", "Keys", "Order", "Group", "Read", "Write", "Range", "Condition", "Desc", "Index", "Lock", "Option", "Release", "Schema",
          "Signal", "Use", "Interval", "Match", "Change", "Check", "Column", "Default", "Database", "Leading", "Limit", "Lines", "Out", "Primary",
          "Procedure", "Purge", "References", "Return", "Rows", "Separator", "Show", "Table", "Trigger", "Update", "Using", "With", "Over", "Window" };

        /// <summary>Rewrites a T-SQL batch into MariaDB SQL. Returns the text to hand on to MariaDB.</summary>
        public static string Rewrite(string tsql)
        {
            if (string.IsNullOrWhiteSpace(tsql)) return tsql;
            var toks = Clean(Lex(tsql));
            var stmts = Split(toks);
            var tableVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var s in stmts)
            {
                var w = s.Where(t => t.K != ' ').ToList();
                if (w.Count > 2 && w[0].Is("DECLARE") && w[1].K == 'v' && w[2].Is("TABLE")) tableVars[w[1].S] = "tv_" + w[1].S.TrimStart('@');
            }
            if (tableVars.Count > 0)
                foreach (var s in stmts) foreach (var t in s) if (t.K == 'v' && tableVars.TryGetValue(t.S, out var n)) { t.K = 'w'; t.S = n; }
            bool compound = stmts.Any(s => s[0].Is("IF") || s[0].Is("WHILE") || s[0].Is("BEGIN"));
            int i = 0;
            var outp = new List<string>();
            tableFunctionCalls = new List<string>();
            while (i < stmts.Count)
            {
                var r = Stmt(stmts, ref i);
                outp.AddRange(tableFunctionCalls); tableFunctionCalls.Clear();
                if (r.Length > 0) outp.Add(r);
            }
            if (outp.Count == 0) return "";
            if (compound) return "BEGIN NOT ATOMIC " + string.Join("; ", outp) + "; END";
            return string.Join(";\n", outp);
        }

        /// <summary>Replaces the marks left for INSERTs without a column list by the first n column names of the table.</summary>
        public static string ResolveColumnLists(string sql, Func<string, IList<string>> columnsOf)
        {
            return System.Text.RegularExpressions.Regex.Replace(sql, @"/\*cols:([\w.]+):(\d+)\*/", m =>
            {
                var cols = columnsOf(m.Groups[1].Value);
                int n = int.Parse(m.Groups[2].Value);
                return cols == null || cols.Count < n ? "" : "(" + string.Join(", ", cols.Take(n).Select(c => "`" + c + "`")) + ")";
            });
        }

        // a table-valued function in FROM (fn_X(a, b) t): MariaDB has none, so procedure fn_X(a, b) fills the temporary
        // table tv_fn_X, called before the statement, which then reads the table
        [ThreadStatic] static List<string> tableFunctionCalls;

        // ---------- lexing ----------
        static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { int j = i; while (j < n && char.IsWhiteSpace(s[j])) j++; r.Add(new Tok(' ', " ")); i = j; }
                else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; r.Add(new Tok(' ', " ")); }
                else if (c == '/' && i + 1 < n && s[i + 1] == '*') { int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = j < 0 ? n : j + 2; r.Add(new Tok(' ', " ")); }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    int j = c == '\'' ? i + 1 : i + 2;
                    var sb = new StringBuilder("'");
                    while (j < n) { if (s[j] == '\'') { if (j + 1 < n && s[j + 1] == '\'') { sb.Append("''"); j += 2; continue; } break; } sb.Append(s[j]); j++; }
                    sb.Append('\''); r.Add(new Tok('s', sb.ToString())); i = Math.Min(j + 1, n);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {   // 0x.. hex, 1.5e3; a number runs into no keyword (SQL Server reads "nCnt + 1WHERE" as 1 WHERE)
                    int j = i; bool hex = c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'); if (hex) j += 2;
                    while (j < n && (char.IsDigit(s[j]) || s[j] == '.' || hex && Uri.IsHexDigit(s[j]) || (s[j] == 'e' || s[j] == 'E') && j + 1 < n && (char.IsDigit(s[j + 1]) || s[j + 1] == '-' || s[j + 1] == '+') && j++ > 0)) j++;
                    r.Add(new Tok('n', s.Substring(i, j - i))); i = j;
                }
                else if (c == '@')
                { int j = i + 1; while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++; r.Add(new Tok('v', s.Substring(i, j - i))); i = j; }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '[' || c == '`' || (c == '"' && i + 1 < n))
                {
                    if (r.Count > 0 && (r[r.Count - 1].K == 'w' || r[r.Count - 1].K == 'n')) r.Add(new Tok(' ', " ")); // Distinct[UserID]
                    // a name, possibly dotted and bracketed: [dbo].[AMS_Person], a.b, #tmp
                    var parts = new List<string>();
                    int j = i;
                    while (true)
                    {
                        string part;
                        if (j < n && (s[j] == '[' || s[j] == '`' || s[j] == '"'))
                        {
                            char close = s[j] == '[' ? ']' : s[j];
                            int e = s.IndexOf(close, j + 1); if (e < 0) e = n - 1;
                            part = s.Substring(j + 1, e - j - 1); j = e + 1;
                            if (!part.All(ch => char.IsLetterOrDigit(ch) || ch == '_') || Reserved.Contains(part)) part = "`" + part + "`";
                        }
                        else if (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '#' || s[j] == '*' && parts.Count > 0))
                        { int b = j; while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '#' || s[j] == '$')) j++; if (j == b) j++; part = s.Substring(b, j - b); }
                        else break;
                        // A leading # is dropped, so CREATE TABLE #t creates a plain table t, seen
                        // by other connections and kept after this one closes, where SQL Server's
                        // #t is private to the session and dropped with it.
                        parts.Add(part.TrimStart('#'));
                        if (j < n && s[j] == '.' && j + 1 < n && (char.IsLetter(s[j + 1]) || s[j + 1] == '_' || s[j + 1] == '[' || s[j + 1] == '*' || s[j + 1] == '`' || s[j + 1] == '.')) { j++; if (s[j] == '.') parts.Add("dbo"); continue; }
                        break;
                    }
                    if (parts.Count == 0) { r.Add(new Tok('p', c.ToString())); i++; continue; }
                    // drop the schema dbo (and a database name before it)
                    int d = parts.FindIndex(p => p.Equals("dbo", StringComparison.OrdinalIgnoreCase));
                    if (d >= 0 && d < parts.Count - 1) parts = parts.Skip(d + 1).ToList();
                    r.Add(new Tok('w', string.Join(".", parts))); i = j;
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "+=" || two == "-=") { r.Add(new Tok('p', two)); i += 2; }
                    else { r.Add(new Tok('p', c.ToString())); i++; }
                }
            }
            return r;
        }

        static int Next(List<Tok> t, int i) { i++; while (i < t.Count && t[i].K == ' ') i++; return i; }
        static int Prev(List<Tok> t, int i) { i--; while (i >= 0 && t[i].K == ' ') i--; return i; }
        static int Close(List<Tok> t, int open)
        {
            int d = 0;
            for (int i = open; i < t.Count; i++) { if (t[i].S == "(" && t[i].K == 'p') d++; else if (t[i].S == ")" && t[i].K == 'p' && --d == 0) return i; }
            return t.Count;
        }

        // table hints WITH (NOLOCK) / (NOLOCK), COLLATE x
        static List<Tok> Clean(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                int j = t[i].Is("WITH") ? Next(t, i) : i;
                if (j < t.Count && t[j].S == "(")
                {
                    int k = Next(t, j);
                    // The hint is removed and nothing takes its place, so reads stay MariaDB's
                    // usual ones, which don't see uncommitted rows as NOLOCK may, and UPDLOCK or
                    // HOLDLOCK take no extra locks.
                    if (k < t.Count && (t[k].Is("NOLOCK") || t[k].Is("READUNCOMMITTED") || t[k].Is("ROWLOCK") || t[k].Is("UPDLOCK") || t[k].Is("HOLDLOCK")))
                    { i = Close(t, j); r.Add(new Tok(' ', " ")); continue; }
                }
                // COLLATE and its collation name are dropped, so a comparison uses the collation
                // of its operands rather than the one the T-SQL names.
                if (t[i].Is("COLLATE")) { i = Next(t, i); continue; }
                r.Add(t[i]);
            }
            return r;
        }

        // ---------- splitting a batch into statements ----------
        static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "WHILE", "EXEC", "EXECUTE", "PRINT", "RETURN", "WITH", "TRUNCATE", "DROP", "CREATE", "BREAK", "CONTINUE" };

        static List<List<Tok>> Split(List<Tok> t)
        {
            var res = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0, cases = 0;
            void Flush() { while (cur.Count > 0 && cur[cur.Count - 1].K == ' ') cur.RemoveAt(cur.Count - 1); if (cur.Count > 0) res.Add(cur); cur = new List<Tok>(); }
            bool Has(string w) { int dd = 0; foreach (var x in cur) { if (x.S == "(") dd++; else if (x.S == ")") dd--; else if (dd == 0 && x.Is(w)) return true; } return false; }
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (x.K == ' ' && cur.Count == 0) continue;
                if (x.K == 'p' && x.S == "(") depth++;
                else if (x.K == 'p' && x.S == ")") depth--;
                else if (x.K == 'p' && x.S == ";" && depth == 0) { Flush(); cases = 0; continue; }
                else if (x.K == 'w' && depth == 0)
                {
                    string u = x.S.ToUpperInvariant();
                    if (u == "CASE") cases++;
                    else if (u == "END" && cases > 0) { cases--; cur.Add(x); continue; }
                    else if (u == "ELSE" && cases > 0) { cur.Add(x); continue; }
                    if (cur.Count > 0 && Array.IndexOf(Starters, u) >= 0)
                    {
                        var first = cur[0].S.ToUpperInvariant();
                        int p = Prev(t, i);
                        string prev = p >= 0 ? t[p].S.ToUpperInvariant() : "";
                        bool split = true;
                        if (u == "SELECT" && (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT" || prev == "(" ||
                            (first == "INSERT" && !Has("VALUES") && !Has("SELECT")) || (first == "WITH" && !Has("SELECT")))) split = false;
                        if (u == "SET" && first == "UPDATE") split = false;
                        if ((u == "UPDATE" || u == "DELETE" || u == "INSERT") && (prev == "ON" || first == "WITH" && !Has("SELECT") && !Has("UPDATE") && !Has("DELETE") && !Has("INSERT"))) split = false;
                        if (u == "WITH") { int a = Next(t, i), b = Next(t, a); split = b < t.Count && (t[b].Is("AS") || t[b].S == "("); }
                        if (u == "EXEC" && first == "INSERT") split = false;
                        if (split) { Flush(); cases = 0; }
                    }
                }
                cur.Add(x);
            }
            Flush();
            return res;
        }

        // ---------- statements ----------
        static string Stmt(List<List<Tok>> ss, ref int i)
        {
            var s = ss[i++];
            var head = s[0].S.ToUpperInvariant();
            int a = Next(s, 0);
            switch (head)
            {
                case "IF":
                    {
                        var sb = new StringBuilder("IF " + Expr(s.GetRange(a, s.Count - a)) + " THEN ");
                        sb.Append(Body(ss, ref i));
                        if (i < ss.Count && ss[i][0].Is("ELSE"))
                        {
                            var e = ss[i];
                            if (e.Count > 1) ss[i] = e.GetRange(Next(e, 0), e.Count - Next(e, 0)); else i++;
                            sb.Append(" ELSE ").Append(Body(ss, ref i));
                        }
                        return sb.Append(" END IF").ToString();
                    }
                case "WHILE":
                    return "WHILE " + Expr(s.GetRange(a, s.Count - a)) + " DO " + Body(ss, ref i) + " END WHILE";
                case "BEGIN":
                    {
                        if (a < s.Count && (s[a].Is("TRAN") || s[a].Is("TRANSACTION"))) return "START TRANSACTION";
                        var parts = new List<string>();
                        while (i < ss.Count && !ss[i][0].Is("END")) { var r = Stmt(ss, ref i); if (r.Length > 0) parts.Add(r); }
                        i++;
                        return parts.Count == 0 ? "DO 0" : "BEGIN " + string.Join("; ", parts) + "; END";
                    }
                case "END": return "";
                case "ELSE": return "";
                // PRINT yields nothing, so the message SQL Server would send to the client is not
                // produced.
                case "PRINT": return "";
                case "DECLARE": return Declare(s);
                case "SET":
                    // These SET options are dropped, so SET TRANSACTION ISOLATION LEVEL leaves the
                    // connection's isolation level as it was.
                    if (a < s.Count && (s[a].Is("NOCOUNT") || s[a].Is("ANSI_NULLS") || s[a].Is("QUOTED_IDENTIFIER") || s[a].Is("XACT_ABORT") || s[a].Is("TRANSACTION"))) return "";
                    return Expr(s);
                case "EXEC":
                case "EXECUTE":
                    {
                        int b = Next(s, a);
                        // Named arguments such as @a = 1 lose their names and are passed in the
                        // order written, where SQL Server matches them to the procedure's
                        // parameters by name.
                        var args = b < s.Count ? SplitCommas(s.GetRange(b, s.Count - b)).Select(g => { int eq = g.FindIndex(x => x.S == "="); return Expr(eq >= 0 && g[0].K == 'v' ? g.GetRange(eq + 1, g.Count - eq - 1) : g); }) : Enumerable.Empty<string>();
                        return "CALL " + s[a].S + "(" + string.Join(", ", args) + ")";
                    }
                case "SELECT": return Select(s);
                case "INSERT":
                    {
                        // INSERT [INTO] t VALUES/SELECT without a column list: SQL Server fills the table's leading
                        // (non-identity) columns; mark the count so the command can name them (ResolveColumnLists)
                        int tn = a < s.Count && s[a].Is("INTO") ? Next(s, a) : a, nx = Next(s, tn);
                        if (tn < s.Count && s[tn].K == 'w' && nx < s.Count && (s[nx].Is("VALUES") || s[nx].Is("SELECT")))
                        {
                            int n;
                            if (s[nx].Is("VALUES")) { int o = Next(s, nx); n = SplitCommas(s.GetRange(o + 1, Close(s, o) - o - 1)).Count; }
                            else
                            {
                                var sel = s.GetRange(nx + 1, s.Count - nx - 1);
                                int f = -1, d = 0;
                                for (int k = 0; k < sel.Count && f < 0; k++) { if (sel[k].S == "(") d++; else if (sel[k].S == ")") d--; else if (d == 0 && sel[k].Is("FROM")) f = k; }
                                n = SplitCommas(f < 0 ? sel : sel.GetRange(0, f)).Count;
                            }
                            s.Insert(nx, new Tok('w', "/*cols:" + s[tn].S + ":" + n + "*/ "));
                        }
                        return Expr(s);
                    }
                case "UPDATE": return Update(s);
                case "DELETE":
                    {
                        if (a < s.Count && !s[a].Is("FROM") && !HasTop(s, "FROM")) { s.Insert(a, new Tok('w', "FROM")); s.Insert(a + 1, new Tok(' ', " ")); }
                        else if (a < s.Count && !s[a].Is("FROM"))
                        {
                            // DELETE t FROM t AS x JOIN ... -> DELETE x FROM t AS x JOIN ...
                            for (int k = Next(s, a); k < s.Count; k++)
                                if (s[k].K == 'w' && s[k].S.Equals(s[a].S, StringComparison.OrdinalIgnoreCase) && Prev(s, k) > a)
                                {
                                    int al = Next(s, k); if (al < s.Count && s[al].Is("AS")) al = Next(s, al);
                                    if (al < s.Count && s[al].K == 'w' && !IsKeyword(s[al].S) && !s[al].Is("INNER") && !s[al].Is("LEFT") && !s[al].Is("WHERE")) s[a] = new Tok('w', s[al].S);
                                    break;
                                }
                        }
                        return Expr(s);
                    }
                case "WITH":
                    {
                        int b = Next(s, a);
                        // recursive CTE: the CTE's body names itself
                        if (b < s.Count)
                        {
                            int open = s[b].Is("AS") ? Next(s, b) : b;
                            if (open < s.Count && s[open].S == "(" && s.GetRange(open, Close(s, open) - open).Any(x => x.K == 'w' && x.S.Equals(s[a].S, StringComparison.OrdinalIgnoreCase)))
                                { if (HasTop(s, "UNION")) UnionBlanks(s); return "WITH RECURSIVE " + Expr(s.GetRange(a, s.Count - a)); }
                        }
                        if (HasTop(s, "UNION")) UnionBlanks(s);
                        return Expr(s);
                    }
                default: return Expr(s);
            }
        }

        static string One(List<Tok> s) { int k = 0; return Stmt(new List<List<Tok>> { s }, ref k); }

        static string Body(List<List<Tok>> ss, ref int i) { if (i >= ss.Count) return "DO 0"; var r = Stmt(ss, ref i); return r.Length == 0 ? "DO 0" : r + ";"; }

        static bool HasTop(List<Tok> s, string w)
        {
            int d = 0;
            foreach (var x in s) { if (x.S == "(") d++; else if (x.S == ")") d--; else if (d == 0 && x.Is(w)) return true; }
            return false;
        }

        static List<List<Tok>> SplitCommas(List<Tok> t)
        {
            var r = new List<List<Tok>> { new List<Tok>() };
            int d = 0, c = 0;
            foreach (var x in t)
            {
                if (x.S == "(") d++; else if (x.S == ")") d--;
                else if (x.Is("CASE")) c++; else if (x.Is("END") && c > 0) c--;
                if (d == 0 && c == 0 && x.K == 'p' && x.S == ",") { r.Add(new List<Tok>()); continue; }
                r[r.Count - 1].Add(x);
            }
            foreach (var g in r) { while (g.Count > 0 && g[0].K == ' ') g.RemoveAt(0); while (g.Count > 0 && g[g.Count - 1].K == ' ') g.RemoveAt(g.Count - 1); }
            return r;
        }

        static string Declare(List<Tok> s)
        {
            int a = Next(s, 0);
            var rest = s.GetRange(a, s.Count - a);
            if (rest.Count > 1 && rest[0].K == 'w' && rest[0].S.StartsWith("tv_"))
            {
                // DECLARE @t TABLE (...) -> a temporary table
                int open = rest.FindIndex(x => x.S == "(");
                var cols = SplitCommas(rest.GetRange(open + 1, Close(rest, open) - open - 1)).Select(c => Type(c));
                // The temporary table outlives the batch and stays on the connection until
                // dropped, where a T-SQL table variable ends with its batch; the DROP first clears
                // one left by an earlier batch.
                return "DROP TEMPORARY TABLE IF EXISTS " + rest[0].S + "; CREATE TEMPORARY TABLE " + rest[0].S + " (" + string.Join(", ", cols) + ")";
            }
            var sets = new List<string>();
            foreach (var d in SplitCommas(rest))
            {
                if (d.Count == 0 || d[0].K != 'v') continue;
                int eq = d.FindIndex(x => x.S == "=");
                // The declared type is dropped and the value goes into a MariaDB user variable, so
                // DECLARE @i INT = 2.7 keeps 2.7 where SQL Server stores 2, and the variable keeps
                // its value for later batches on the same connection.
                sets.Add(d[0].S + " = " + (eq > 0 ? Expr(d.GetRange(eq + 1, d.Count - eq - 1)) : "NULL"));
            }
            return sets.Count == 0 ? "" : "SET " + string.Join(", ", sets);
        }

        // SELECT @a = x, @b = y FROM ... -> SELECT x, y INTO @a, @b FROM ... LIMIT 1
        static string Select(List<Tok> s)
        {
            int a = Next(s, 0);
            if (a < s.Count && s[a].K == 'v' && Next(s, a) < s.Count && s[Next(s, a)].S == "=")
            {
                int from = -1, d = 0;
                for (int k = a; k < s.Count; k++) { if (s[k].S == "(") d++; else if (s[k].S == ")") d--; else if (d == 0 && s[k].Is("FROM")) { from = k; break; } }
                var items = SplitCommas(s.GetRange(a, (from < 0 ? s.Count : from) - a));
                var vars = new List<string>(); var exprs = new List<string>();
                foreach (var it in items) { int eq = it.FindIndex(x => x.S == "="); vars.Add(it[0].S); exprs.Add(Expr(it.GetRange(eq + 1, it.Count - eq - 1))); }
                if (from < 0) return "SET " + string.Join(", ", vars.Select((v, k) => v + " = " + exprs[k]));
                // LIMIT 1 makes the variables take the first row returned, where SQL Server, given
                // several rows, leaves them holding the last row's values.
                return "SELECT " + string.Join(", ", exprs) + " INTO " + string.Join(", ", vars) + " " + Expr(s.GetRange(from, s.Count - from)) + (HasTop(s, "LIMIT") ? "" : " LIMIT 1");
            }
            s = AntiJoin(Unwrap(s));
            if (HasTop(s, "UNION")) { UnionOrderBy(s); UnionBlanks(s); }
            return Expr(Aliases(s));
        }

        // MariaDB's derived tables (subqueries in FROM) see no columns of the outer query, SQL Server's do. The two shapes WFM sends so (a
        // request's phase and step lists: may the user's roles edit the step) become subqueries in WHERE, which see them. The first:
        // SELECT .. FROM (SELECT TOP 1 k AS c FROM ..) a -> SELECT .. FROM (SELECT k AS c) a WHERE EXISTS (SELECT TOP 1 k AS c FROM ..)
        static List<Tok> Unwrap(List<Tok> s)
        {
            int o = Next(s, Top(s, "FROM", 0)), c = At(s, o, "(") ? Close(s, o) : -1, a = Next(s, c), top = Next(s, Next(s, o)), k = Next(s, Next(s, top)), col = Next(s, Next(s, k));
            if (c < 0 || a >= s.Count || Next(s, a) < s.Count || !At(s, top, "TOP") || !At(s, Next(s, top), "1") || !At(s, Next(s, k), "AS") || !At(s, Next(s, col), "FROM") || s[k].K != 'n') return s;
            return s.GetRange(0, o).Concat(Seq("(SELECT", s[k].S, "AS", s[col].S, ")", s[a].S, "WHERE EXISTS")).Concat(s.GetRange(o, c - o + 1)).ToList();
        }

        // the second, the rows of w without a row in n: FROM (SELECT .. FROM (SELECT .. FROM t x WHERE p) w LEFT JOIN (SELECT .. FROM t2 y WHERE q) n
        // ON cond WHERE z IS NULL) d WHERE r -> FROM t d WHERE (p) AND NOT EXISTS (SELECT 1 FROM t2 y WHERE (q) AND cond) AND r, cond's w.
        // read as d. and n. as y.; d keeps only t's columns and w's DISTINCT is dropped (the TOP 1 of the queries that send it sees neither)
        static List<Tok> AntiJoin(List<Tok> s)
        {
            int o = Next(s, Top(s, "FROM", 0)), c = At(s, o, "(") ? Close(s, o) : -1, d = Next(s, c), o1 = Next(s, Top(s, "FROM", o + 1));
            int w = At(s, o1, "(") ? Next(s, Close(s, o1)) : -1, o2 = Next(s, Next(s, Next(s, w))), n = At(s, o2, "(") ? Next(s, Close(s, o2)) : -1, on = Next(s, n), z = Top(s, "WHERE", on);
            List<Tok> p = Simple(s, o1, out string t, out string x), q = Simple(s, o2, out string t2, out string y);
            if (c < 0 || p == null || q == null || !At(s, Next(s, w), "LEFT") || !At(s, on, "ON") || z < 0 || z > c || !At(s, Prev(s, c), "NULL") || !At(s, Next(s, d), "WHERE")) return s;
            var cond = Rename(Rename(s.GetRange(on + 1, z - on - 1), s[w].S, s[d].S), s[n].S, y);
            return s.GetRange(0, o).Concat(Seq(t, s[d].S, "WHERE (", Rename(p, x, s[d].S), ") AND NOT EXISTS (SELECT 1 FROM", t2, y, "WHERE (", q, ") AND", cond, ") AND"))
                .Concat(s.Skip(Next(s, d) + 1)).ToList();
        }

        // "(SELECT .. FROM table alias WHERE cond)" at s[o]: cond, else null
        static List<Tok> Simple(List<Tok> s, int o, out string table, out string alias)
        {
            int c = At(s, o, "(") ? Close(s, o) : -1, f = Top(s, "FROM", o + 1), tb = Next(s, f), al = Next(s, tb), w = Next(s, al);
            table = tb < s.Count ? s[tb].S : null; alias = al < s.Count ? s[al].S : null;
            return c < 0 || f < 0 || w > c || !At(s, w, "WHERE") ? null : s.GetRange(w + 1, c - w - 1);
        }

        // index of word w at the top level of t from t[from] on, up to the parenthesis that closes around it; -1 if none
        static int Top(List<Tok> t, string w, int from)
        {
            int d = 0;
            for (int k = Math.Max(from, 0); k < t.Count; k++) { if (t[k].S == "(") d++; else if (t[k].S == ")" && --d < 0) return -1; else if (d == 0 && t[k].Is(w)) return k; }
            return -1;
        }

        static bool At(List<Tok> t, int i, string w) => i >= 0 && i < t.Count && t[i].S.Equals(w, StringComparison.OrdinalIgnoreCase);

        static List<Tok> Rename(List<Tok> t, string from, string to) =>
            t.Select(x => x.K == 'w' && x.S.StartsWith(from + ".", StringComparison.OrdinalIgnoreCase) ? new Tok('w', to + x.S.Substring(from.Length)) : x).ToList();

        static List<Tok> Seq(params object[] parts) => parts.SelectMany(p => new[] { new Tok(' ', " ") }.Concat(p as List<Tok> ?? Lex((string)p))).Concat(new[] { new Tok(' ', " ") }).ToList();

        // SELECT '' AS x ... UNION SELECT <number> ...: SQL Server types the column by precedence (numbers over strings), so
        // '' comes back as 0; MariaDB keeps ''. Such '' becomes 0 where another branch gives a number literal or a CASE of numbers,
        // and a mark where it gives a column t.c (the command makes it 0 when the column is numeric: ResolveBlanks)
        static void UnionBlanks(List<Tok> s)
        {
            var lists = new List<List<List<Tok>>>(); var tables = new List<List<Tok>>();
            int d = 0;
            for (int k = 0; k < s.Count; k++)
            {
                if (s[k].S == "(") d++; else if (s[k].S == ")") d--;
                else if (d == 0 && s[k].Is("SELECT"))
                {
                    int e = k + 1, dd = 0;
                    for (; e < s.Count && !(dd == 0 && (s[e].Is("FROM") || s[e].Is("UNION"))); e++) { if (s[e].S == "(") dd++; else if (s[e].S == ")") dd--; }
                    int f = e; while (f < s.Count && !(s[f].Is("UNION") && dd == 0)) { if (s[f].S == "(") dd++; else if (s[f].S == ")") dd--; f++; }
                    lists.Add(SplitCommas(s.GetRange(k + 1, e - k - 1)).Select(g => g.Where(x => x.K != ' ').ToList()).ToList());
                    tables.Add(s.GetRange(e, f - e).Where(x => x.K != ' ').ToList()); k = f - 1;
                }
            }
            if (lists.Count < 2) return;
            for (int c = 0; c < lists[0].Count; c++)
            {
                string num = null;
                for (int b = 0; b < lists.Count && num == null; b++)
                {
                    if (c >= lists[b].Count) return;
                    var g = lists[b][c]; int n = g.Count;
                    if (n > 1 && (g[n - 2].Is("AS") || g[n - 1].K == 'w' && !IsKeyword(g[n - 1].S) && (g[n - 2].K == 'n' || g[n - 2].K == 's' || g[n - 2].Is("END") || g[n - 2].K == 'w' && n == 2))) n -= g[n - 2].Is("AS") ? 2 : 1;
                    if (n == 1 && g[0].K == 'n') num = "0";
                    else if (n > 2 && g[0].Is("CASE") && g[n - 1].Is("END") && Enumerable.Range(1, n - 2).All(k => !(g[k - 1].Is("THEN") || g[k - 1].Is("ELSE")) || g[k].K == 'n')) num = "0";
                    else if (n == 1 && g[0].K == 'w' && g[0].S.IndexOf('.') > 0)
                    {   // t.c: t's table from the branch's FROM (Table [AS] t)
                        string al = g[0].S.Substring(0, g[0].S.LastIndexOf('.')); var ft = tables[b];
                        int at = ft.FindIndex(x => x.K == 'w' && x.S.Equals(al, StringComparison.OrdinalIgnoreCase));
                        if (at > 1 && ft[at - 1].Is("AS")) at--;
                        string tbl = at > 0 && ft[at - 1].K == 'w' && !IsKeyword(ft[at - 1].S) ? ft[at - 1].S : at > 0 ? al : null;
                        if (tbl != null) num = "/*blank:" + tbl + "." + g[0].S.Substring(al.Length + 1) + "*/''";
                    }
                }
                if (num != null) foreach (var l in lists) if (l[c].Count > 0 && l[c][0].K == 's' && l[c][0].S == "''" && (l[c].Count == 1 || l[c][1].Is("AS") || l[c].Count == 2 && l[c][1].K == 'w')) { l[c][0].K = 'w'; l[c][0].S = num; }
            }
        }

        /// <summary>Makes the marks left by UnionBlanks 0 where the column named is numeric.</summary>
        public static string ResolveBlanks(string sql, Func<string, string, bool> numeric) =>
            System.Text.RegularExpressions.Regex.Replace(sql, @"/\*blank:(\w+)\.(\w+)\*/''", m => numeric(m.Groups[1].Value, m.Groups[2].Value) ? "0" : "''");

        // ... UNION ... ORDER BY t.Col: SQL Server matches t.Col with the first SELECT's column, MariaDB wants the bare name
        static void UnionOrderBy(List<Tok> s)
        {
            int d = 0, order = -1;
            for (int k = 0; k < s.Count; k++)
            {
                if (s[k].S == "(") d++; else if (s[k].S == ")") d--;
                else if (d == 0 && s[k].Is("UNION")) order = -1; else if (d == 0 && order < 0 && s[k].Is("ORDER")) order = k;
            }
            d = 0;
            for (int k = order < 0 ? s.Count : order; k < s.Count; k++)
            {
                if (s[k].S == "(") d++; else if (s[k].S == ")") d--;
                else if (d == 0 && s[k].K == 'w' && s[k].S.IndexOf('.') > 0 && s[k].S.IndexOf('`') < 0) s[k].S = s[k].S.Substring(s[k].S.LastIndexOf('.') + 1);
            }
        }

        // SELECT name = expr, ... -> SELECT expr AS name, ...
        static List<Tok> Aliases(List<Tok> s)
        {
            var r = new List<Tok>();
            int d = 0, c = 0, i = Next(s, 0);
            r.AddRange(s.GetRange(0, i));
            while (i < s.Count && (s[i].Is("DISTINCT") || s[i].Is("ALL") || s[i].K == ' ')) r.Add(s[i++]);
            if (i < s.Count && s[i].Is("TOP"))
            {
                int n = Next(s, i); if (n < s.Count && s[n].S == "(") n = Close(s, n);
                int p = Next(s, n); if (p < s.Count && s[p].Is("PERCENT")) n = p;
                r.AddRange(s.GetRange(i, n + 1 - i)); i = n + 1;
            }
            string alias = null; bool start = true;
            for (; i < s.Count; i++)
            {
                var x = s[i];
                if (start && x.K != ' ')
                {
                    start = false;
                    int e = Next(s, i);
                    if (x.K == 'w' && !IsKeyword(x.S) && !x.Is("CASE") && e < s.Count && s[e].K == 'p' && s[e].S == "=") { alias = x.S; i = e; continue; }
                    if (x.K == 's' && e < s.Count && s[e].K == 'p' && s[e].S == "=") { alias = "`" + x.S.Substring(1, x.S.Length - 2) + "`"; i = e; continue; }   // 'name' = expr
                }
                if (x.S == "(") d++; else if (x.S == ")") d--; else if (x.Is("CASE")) c++; else if (x.Is("END") && c > 0) c--;
                bool end = d == 0 && c == 0 && ((x.K == 'p' && x.S == ",") || x.Is("FROM") || x.Is("INTO") || x.Is("UNION"));
                if (end && alias != null) { r.Add(new Tok('w', " AS " + alias + " ")); alias = null; }
                if (end && x.S == ",") start = true;
                if (end && x.Is("UNION"))   // the next SELECT of the UNION gets its aliases too
                {
                    int j = Next(s, i); if (j < s.Count && s[j].Is("ALL")) j = Next(s, j);
                    if (j < s.Count && s[j].Is("SELECT")) { r.AddRange(s.GetRange(i, j - i)); r.AddRange(Aliases(s.GetRange(j, s.Count - j))); return r; }
                }
                if (end && x.S != ",") { r.AddRange(s.GetRange(i, s.Count - i)); return r; }
                r.Add(x);
            }
            if (alias != null) r.Add(new Tok('w', " AS " + alias));
            return r;
        }

        // UPDATE x SET ... FROM t x JOIN ... WHERE ... -> UPDATE t x JOIN ... SET ... WHERE ...
        static string Update(List<Tok> s)
        {
            int set = -1, from = -1, where = -1, d = 0;
            for (int k = 0; k < s.Count; k++)
            {
                if (s[k].S == "(") d++; else if (s[k].S == ")") d--;
                else if (d == 0 && s[k].K == 'w')
                {
                    if (set < 0 && s[k].Is("SET")) set = k;
                    else if (set >= 0 && from < 0 && s[k].Is("FROM")) from = k;
                    else if (from >= 0 && where < 0 && s[k].Is("WHERE")) where = k;
                }
            }
            if (set < 0 || from < 0) return Expr(s);
            var target = s.GetRange(1, set - 1).Where(x => x.K != ' ').ToList();
            int fe = where < 0 ? s.Count : where;
            var fromToks = s.GetRange(from + 1, fe - from - 1);
            string tname = target.Count > 0 ? target[0].S : "";
            int at = fromToks.FindIndex(x => x.K == 'w' && x.S.Equals(tname, StringComparison.OrdinalIgnoreCase));
            var rest = s.GetRange(set, from - set).Concat(where < 0 ? Enumerable.Empty<Tok>() : s.Skip(where)).ToList();
            if (at >= 0)
            {
                // the target table aliased in FROM: its columns named through the table go through the alias
                int al = Next(fromToks, at); if (al < fromToks.Count && fromToks[al].Is("AS")) al = Next(fromToks, al);
                if (al < fromToks.Count && fromToks[al].K == 'w' && !IsKeyword(fromToks[al].S) && !fromToks[al].Is("LEFT") && !fromToks[al].Is("RIGHT"))
                    foreach (var x in rest)
                        if (x.K == 'w' && x.S.StartsWith(tname + ".", StringComparison.OrdinalIgnoreCase)) x.S = fromToks[al].S + x.S.Substring(tname.Length);
            }
            int w0 = from - set;
            // SET col = ...: SQL Server's col is the target's; MariaDB's multi-table UPDATE wants it qualified
            string q = tname;
            if (at >= 0) { int al = Next(fromToks, at); if (al < fromToks.Count && fromToks[al].Is("AS")) al = Next(fromToks, al); if (al < fromToks.Count && fromToks[al].K == 'w' && !IsKeyword(fromToks[al].S) && !fromToks[al].Is("LEFT") && !fromToks[al].Is("RIGHT")) q = fromToks[al].S; }
            int dd = 0; bool itemStart = true;
            for (int k = 1; k < w0; k++)
            {
                var x = rest[k];
                if (x.K == ' ') continue;
                if (x.S == "(") dd++; else if (x.S == ")") dd--;
                if (itemStart && x.K == 'w' && !x.S.Contains(".") && Next(rest, k) < w0 && rest[Next(rest, k)].S == "=") x.S = q + "." + x.S;
                itemStart = dd == 0 && x.K == 'p' && x.S == ",";
            }
            return "UPDATE " + (at >= 0 ? "" : tname + ", ") + Expr(fromToks).Trim() + " " + Expr(rest.GetRange(0, w0)).Trim() + (where < 0 ? "" : " " + Expr(rest.GetRange(w0, rest.Count - w0)));
        }

        // T-SQL type -> MariaDB column type (for temporary tables)
        static string Type(List<Tok> col)
        {
            var sb = new StringBuilder();
            for (int k = 0; k < col.Count; k++)
            {
                var x = col[k];
                if (k > 0 && x.K == 'w') { var m = ColType(x.S); if (m != null) { sb.Append(m); if (m.Contains("(")) { int n = Next(col, k); if (n < col.Count && col[n].S == "(") k = Close(col, n); } continue; } }
                if (x.Is("IDENTITY")) { sb.Append("AUTO_INCREMENT PRIMARY KEY"); int n = Next(col, k); if (n < col.Count && col[n].S == "(") k = Close(col, n); continue; }
                sb.Append(x.S);
            }
            return sb.ToString();
        }

        static string ColType(string t)
        {
            switch (t.ToUpperInvariant())
            {
                case "UNIQUEIDENTIFIER": return "CHAR(36)";
                case "NVARCHAR": case "NCHAR": return "VARCHAR";
                // A BIT column becomes TINYINT(1), which keeps a stored 5 as 5 where SQL Server's
                // bit stores 1.
                case "BIT": return "TINYINT(1)";
                case "NTEXT": case "TEXT": return "LONGTEXT";
                case "IMAGE": return "LONGBLOB";
                case "MONEY": return "DECIMAL(19,4)";
                // MariaDB's DATETIME without a precision holds whole seconds, so the fractional
                // seconds a DATETIME2 keeps are dropped.
                case "SMALLDATETIME": case "DATETIME2": return "DATETIME";
                default: return null;
            }
        }

        // cast target: T-SQL type tokens -> MariaDB CAST type
        static string CastType(List<Tok> t)
        {
            var w = t.Where(x => x.K != ' ').ToList();
            if (w.Count == 0) return "CHAR";
            string name = w[0].S.ToUpperInvariant();
            string len = w.Count >= 3 && w[1].S == "(" ? w[2].S : null;
            if (len != null && len.Equals("MAX", StringComparison.OrdinalIgnoreCase)) len = null;
            switch (name)
            {
                // Without a length the cast has no limit, where SQL Server's CONVERT or CAST to
                // VARCHAR, NVARCHAR or CHAR without a length cuts the result to 30 characters.
                case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "NTEXT": case "TEXT": case "SYSNAME": return len == null ? "CHAR" : "CHAR(" + len + ")";
                case "UNIQUEIDENTIFIER": return "CHAR(36)";
                // BIT and the integer types all become SIGNED, a 64-bit integer: CAST(5 AS BIT)
                // stays 5 here where SQL Server gives 1, and a value too large for INT is kept
                // rather than rejected.
                case "INT": case "BIGINT": case "SMALLINT": case "TINYINT": case "BIT": return "SIGNED";
                case "DATETIME": case "SMALLDATETIME": case "DATETIME2": return "DATETIME";
                case "DATE": return "DATE";
                case "TIME": return "TIME";
                case "FLOAT": case "REAL": return "DOUBLE";
                case "MONEY": return "DECIMAL(19,4)";
                case "DECIMAL": case "NUMERIC": return string.Concat(w.Select(x => x.S)).ToUpperInvariant();
                case "VARBINARY": case "BINARY": case "IMAGE": return "BINARY";
                default: return name;
            }
        }

        static readonly Dictionary<string, string> Units = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["YEAR"] = "YEAR", ["YY"] = "YEAR", ["YYYY"] = "YEAR", ["QUARTER"] = "QUARTER", ["QQ"] = "QUARTER", ["MONTH"] = "MONTH", ["MM"] = "MONTH", ["M"] = "MONTH",
            ["DAY"] = "DAY", ["DD"] = "DAY", ["D"] = "DAY", ["DAYOFYEAR"] = "DAY", ["DY"] = "DAY", ["WEEK"] = "WEEK", ["WK"] = "WEEK", ["WW"] = "WEEK", ["WEEKDAY"] = "DAY", ["DW"] = "DAY",
            ["HOUR"] = "HOUR", ["HH"] = "HOUR", ["MINUTE"] = "MINUTE", ["MI"] = "MINUTE", ["N"] = "MINUTE", ["SECOND"] = "SECOND", ["SS"] = "SECOND", ["S"] = "SECOND",
            ["MILLISECOND"] = "MICROSECOND", ["MS"] = "MICROSECOND"
        };

        // ---------- expressions ----------
        sealed class Unit { public string S; public bool Str, Plus, Space; }

        static string Expr(List<Tok> t)
        {
            var us = new List<Unit>();
            string limit = null;
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (x.K == ' ') { us.Add(new Unit { S = " ", Space = true }); continue; }
                if (x.Is("TOP") && i > 0 && Prev(t, i) >= 0 && (t[Prev(t, i)].Is("SELECT") || t[Prev(t, i)].Is("DISTINCT")))
                {
                    int n = Next(t, i);
                    string v;
                    if (t[n].S == "(") { int c = Close(t, n); v = Expr(t.GetRange(n + 1, c - n - 1)); n = c; } else v = t[n].S;
                    int p = Next(t, n);
                    // TOP n PERCENT is removed without a LIMIT, so all rows come back instead of
                    // that share of them.
                    if (p < t.Count && t[p].Is("PERCENT")) n = p; else limit = v;
                    i = n; continue;
                }
                if (x.Is("CASE"))
                {
                    int d = 0, e = i;
                    for (; e < t.Count; e++) { if (t[e].Is("CASE")) d++; else if (t[e].Is("END") && --d == 0) break; }
                    if (e >= t.Count) e = t.Count - 1;
                    us.Add(new Unit { S = "CASE " + Expr(t.GetRange(i + 1, e - i - 1)) + " END", Str = false });
                    i = e; continue;
                }
                if (x.K == 'p' && x.S == "(")
                {
                    int c = Close(t, i);
                    var inner = t.GetRange(i + 1, c - i - 1);
                    int f = Next(inner, -1);
                    string body = f < inner.Count && (inner[f].Is("SELECT") || inner[f].Is("WITH")) ? One(inner.GetRange(f, inner.Count - f)) : Expr(inner);
                    int pv = Prev(t, i);
                    // MariaDB takes no LIMIT in an IN (...) subquery: wrap it in a derived table
                    if (body.Contains(" LIMIT ") && pv >= 0 && (t[pv].Is("IN") || t[pv].Is("ANY") || t[pv].Is("ALL") || t[pv].Is("SOME")))
                        body = "SELECT * FROM (" + body + ") AS lim_" + i;
                    us.Add(new Unit { S = "(" + body + ")", Str = IsStrExpr(inner) });
                    i = c; continue;
                }
                if (x.K == 'w' && Next(t, i) < t.Count && t[Next(t, i)].S == "(" && !IsKeyword(x.S))
                {
                    int o = Next(t, i), c = Close(t, o), pf = Prev(t, i);
                    if (x.S.StartsWith("fn_", StringComparison.OrdinalIgnoreCase) && pf >= 0 && (t[pf].Is("FROM") || t[pf].Is("JOIN")) && tableFunctionCalls != null)
                    {
                        tableFunctionCalls.Add("CALL " + Func(x.S, t.GetRange(o + 1, c - o - 1)).S);
                        us.Add(new Unit { S = "tv_" + x.S });
                        i = c; continue;
                    }
                    us.Add(Func(x.S, t.GetRange(o + 1, c - o - 1)));
                    i = c; continue;
                }
                if (x.K == 'v' && (x.S.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))) { us.Add(new Unit { S = "LAST_INSERT_ID()" }); continue; }
                if (x.K == 'v' && (x.S.Equals("@@SPID", StringComparison.OrdinalIgnoreCase))) { us.Add(new Unit { S = "CONNECTION_ID()" }); continue; }
                // Every string literal of this shape is rewritten, including one compared with a
                // text column, where SQL Server would keep the text as written.
                if (x.K == 's' && UsDate(x.S, out var iso)) { us.Add(new Unit { S = iso, Str = true }); continue; }
                if (x.K == 'p' && x.S == "+") { us.Add(new Unit { S = "+", Plus = true }); continue; }
                us.Add(new Unit { S = x.S, Str = x.K == 's' });
            }
            // '+' chains with a string operand -> CONCAT(...)
            var sig = Enumerable.Range(0, us.Count).Where(k => !us[k].Space).ToList();
            var outp = new List<Unit>(us);
            for (int a = 0; a < sig.Count; a++)
            {
                if (us[sig[a]].Plus) continue;
                int b = a;
                while (b + 2 < sig.Count && us[sig[b + 1]].Plus && !us[sig[b + 2]].Plus) b += 2;
                if (b == a) continue;
                bool prevOp = a > 0 && IsOperator(us[sig[a - 1]].S);
                var ops = Enumerable.Range(0, (b - a) / 2 + 1).Select(k => us[sig[a + 2 * k]]).ToList();
                // Only a chain with an operand known as text (a literal, a string function, a cast
                // to CHAR) becomes CONCAT; columns or variables joined by + alone stay +, which
                // MariaDB evaluates as numeric addition while SQL Server concatenates strings.
                if (!prevOp && ops.Any(o => o.Str))
                {
                    for (int k = sig[a]; k <= sig[b]; k++) outp[k] = null;
                    outp[sig[a]] = new Unit { S = "CONCAT(" + string.Join(", ", ops.Select(o => o.S)) + ")", Str = true };
                }
                a = b;
            }
            var r = string.Concat(outp.Where(u => u != null).Select(u => u.S));
            return limit != null ? r.TrimEnd() + " LIMIT " + limit : r;
        }

        // '12/31/2024 5:04:03 PM' (a DateTime formatted into the SQL by the invariant/US culture) -> '2024-12-31 17:04:03'
        static bool UsDate(string lit, out string iso)
        {
            iso = null;
            var m = System.Text.RegularExpressions.Regex.Match(lit, @"^'(\d{1,2})/(\d{1,2})/(\d{4})(?: (\d{1,2}):(\d{2})(?::(\d{2}))?(?: ?([AaPp][Mm]))?)?'$");
            if (!m.Success) return false;
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
            if (m.Groups[7].Success) { bool pm = char.ToUpperInvariant(m.Groups[7].Value[0]) == 'P'; if (pm && h < 12) h += 12; if (!pm && h == 12) h = 0; }
            iso = string.Format("'{0}-{1:00}-{2:00} {3:00}:{4}:{5}'", m.Groups[3].Value, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), h,
                m.Groups[5].Success ? m.Groups[5].Value : "00", m.Groups[6].Success ? m.Groups[6].Value : "00");
            return true;
        }

        static bool IsOperator(string s) => s == "*" || s == "/" || s == "%" || s == "-";

        static bool IsStrExpr(List<Tok> inner)
        {
            // a parenthesised operand counts as a string when it is a string chain itself
            var w = inner.Where(x => x.K != ' ').ToList();
            return w.Count > 0 && !w[0].Is("SELECT") && w.Any(x => x.K == 's') && w.Any(x => x.S == "+");
        }

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "IN", "EXISTS", "VALUES", "AS", "OVER", "JOIN", "ON", "INNER", "OUTER", "CROSS", "FULL", "WHERE", "GROUP", "ORDER", "HAVING", "CASE", "WHEN", "BETWEEN", "NULL", "ASC", "DESC", "AND", "OR", "NOT", "FROM", "WHERE", "SELECT", "INTO", "TABLE", "THEN", "ELSE", "WHEN", "UNION", "ALL", "ANY", "SOME", "BY", "IS", "LIKE", "SET", "DISTINCT", "RECURSIVE", "USING", "TOP", "WITH", "OUTPUT", "LIMIT" };
        static bool IsKeyword(string s) => Keywords.Contains(s);

        static Unit Func(string name, List<Tok> argToks)
        {
            var args = SplitCommas(argToks);
            if (args.Count == 1 && args[0].Count == 0) args.Clear();
            string U = name.ToUpperInvariant();
            List<string> A() => args.Select(a => Expr(a)).ToList();
            switch (U)
            {
                case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return new Unit { S = "NOW()" };
                case "GETUTCDATE": case "SYSUTCDATETIME": return new Unit { S = "UTC_TIMESTAMP()" };
                case "NEWID": return new Unit { S = "UUID()", Str = true };
                // Any argument, such as IDENT_CURRENT's table name, is ignored: LAST_INSERT_ID()
                // gives this connection's last generated id, and after a multi-row INSERT the
                // first of them, where SCOPE_IDENTITY gives the last.
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return new Unit { S = "LAST_INSERT_ID()" };
                // SQL Server's ISNULL gives its result the first argument's type, so a longer
                // replacement is cut to that column's length; IFNULL keeps the replacement whole.
                case "ISNULL": { var a = A(); return new Unit { S = "IFNULL(" + string.Join(", ", a) + ")", Str = args.Any(g => g.Any(x => x.K == 's')) }; }
                case "LEN": return new Unit { S = "CHAR_LENGTH(RTRIM(" + string.Join(", ", A()) + "))" };
                case "DATALENGTH": return new Unit { S = "LENGTH(" + string.Join(", ", A()) + ")" };
                case "CHARINDEX": return new Unit { S = "LOCATE(" + string.Join(", ", A()) + ")" };
                case "IIF": return new Unit { S = "IF(" + string.Join(", ", A()) + ")" };
                case "DATEDIFF":
                    if (args.Count == 3)
                    {
                        // An unknown unit falls back to DAY, where SQL Server rejects it; for
                        // other units TIMESTAMPDIFF counts whole units elapsed while SQL Server
                        // counts boundaries crossed, so from the last day of one month to the
                        // first of the next gives 0 months here and 1 there.
                        var unit = Units.TryGetValue(args[0].FirstOrDefault()?.S ?? "", out var u) ? u : "DAY";
                        return new Unit { S = unit == "DAY" ? "DATEDIFF(" + Expr(args[2]) + ", " + Expr(args[1]) + ")" : "TIMESTAMPDIFF(" + unit + ", " + Expr(args[1]) + ", " + Expr(args[2]) + ")" };
                    }
                    break;
                case "DATEADD":
                    if (args.Count == 3)
                    {
                        var unit = Units.TryGetValue(args[0].FirstOrDefault()?.S ?? "", out var u) ? u : "DAY";
                        return new Unit { S = "TIMESTAMPADD(" + unit + ", " + Expr(args[1]) + ", " + Expr(args[2]) + ")" };
                    }
                    break;
                case "DATEPART":
                    if (args.Count == 2)
                    {
                        var unit = Units.TryGetValue(args[0].FirstOrDefault()?.S ?? "", out var u) ? u : "DAY";
                        // DAYOFWEEK always counts Sunday as 1, which matches SQL Server only while
                        // its DATEFIRST setting is the US English default.
                        if (args[0].FirstOrDefault()?.S.Equals("dw", StringComparison.OrdinalIgnoreCase) == true || args[0].FirstOrDefault()?.S.Equals("weekday", StringComparison.OrdinalIgnoreCase) == true)
                            return new Unit { S = "DAYOFWEEK(" + Expr(args[1]) + ")" };
                        return new Unit { S = "EXTRACT(" + unit + " FROM " + Expr(args[1]) + ")" };
                    }
                    break;
                case "CONVERT":
                    if (args.Count >= 2)
                    {
                        var ct = CastType(args[0]);
                        string e = Expr(args[1]);
                        if (args.Count == 3 && ct.StartsWith("CHAR"))
                        {
                            string fmt;
                            switch (args[2].FirstOrDefault()?.S)
                            {
                                case "101": fmt = "%m/%d/%Y"; break;
                                case "103": fmt = "%d/%m/%Y"; break;
                                case "104": fmt = "%d.%m.%Y"; break;
                                case "111": fmt = "%Y/%m/%d"; break;
                                case "112": fmt = "%Y%m%d"; break;
                                case "108": fmt = "%H:%i:%s"; break;
                                case "120": case "20": fmt = "%Y-%m-%d %H:%i:%s"; break;
                                // %f gives six digits of microseconds, where SQL Server's styles
                                // 121 and 21 give three digits of milliseconds.
                                case "121": case "21": fmt = "%Y-%m-%d %H:%i:%s.%f"; break;
                                case "126": case "127": fmt = "%Y-%m-%dT%H:%i:%s"; break;
                                case "23": fmt = "%Y-%m-%d"; break;
                                default: fmt = null; break;
                            }
                            if (fmt != null) return new Unit { S = "DATE_FORMAT(" + e + ", '" + fmt + "')", Str = true };
                        }
                        // For DATETIME any style but 103 is ignored and the text is cast as
                        // MariaDB reads it.
                        if (args.Count == 3 && ct == "DATETIME" && args[2].FirstOrDefault()?.S == "103") return new Unit { S = "STR_TO_DATE(" + e + ", '%d/%m/%Y')" };
                        return new Unit { S = "CAST(" + e + " AS " + ct + ")", Str = ct.StartsWith("CHAR") };
                    }
                    break;
                case "CAST":
                    {
                        int d = 0, asAt = -1;
                        for (int k = 0; k < argToks.Count; k++) { if (argToks[k].S == "(") d++; else if (argToks[k].S == ")") d--; else if (d == 0 && argToks[k].Is("AS")) asAt = k; }
                        if (asAt > 0)
                        {
                            var ct = CastType(argToks.GetRange(asAt + 1, argToks.Count - asAt - 1));
                            return new Unit { S = "CAST(" + Expr(argToks.GetRange(0, asAt)) + " AS " + ct + ")", Str = ct.StartsWith("CHAR") };
                        }
                        break;
                    }
            }
            bool isStr = StringFuncs.Contains(U);
            return new Unit { S = name + "(" + string.Join(", ", A()) + ")", Str = isStr };
        }
    }
}
