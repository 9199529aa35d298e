// Stand-in for Microsoft SQL Server: turns the T-SQL forms that the service and db/TelvaRio.sql use
// into PostgreSQL (see Program.cs).
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class Translator
{
    /// <summary>Splits a batch, its comments stripped, into statements on the semicolons outside literals and parentheses.</summary>
    public static List<string> SplitStatements(string batch)
    {
        var statements = new List<string>();
        var current = new StringBuilder();
        int depth = 0;
        for (int i = 0; i < batch.Length; i++)
        {
            char c = batch[i];
            if (c == '\'')
            {
                int end = LiteralEnd(batch, i);
                current.Append(batch, i, end - i);
                i = end - 1;
                continue;
            }
            if (c == '(') depth++;
            if (c == ')') depth--;
            if (c == ';' && depth == 0)
            {
                statements.Add(current.ToString());
                current.Clear();
                continue;
            }
            current.Append(c);
        }
        statements.Add(current.ToString());
        return statements.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    public static string StripComments(string sql)
    {
        var result = new StringBuilder();
        for (int i = 0; i < sql.Length; i++)
        {
            if (sql[i] == '\'')
            {
                int end = LiteralEnd(sql, i);
                result.Append(sql, i, end - i);
                i = end - 1;
            }
            else if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                while (i < sql.Length && sql[i] != '\n') i++;
                result.Append('\n');
            }
            else result.Append(sql[i]);
        }
        return result.ToString();
    }

    /// <summary>Splits a script into batches on lines that hold only GO.</summary>
    public static IEnumerable<string> SplitBatches(string script) =>
        Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0);

    static int LiteralEnd(string s, int start)
    {
        int i = start + 1;
        while (i < s.Length)
        {
            if (s[i] == '\'')
            {
                if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                return i + 1;
            }
            i++;
        }
        return s.Length;
    }

    /// <summary>Applies f to the text outside string literals; literals lose a leading N.</summary>
    static string OutsideLiterals(string sql, Func<string, string> f)
    {
        var result = new StringBuilder();
        int last = 0;
        for (int i = 0; i < sql.Length; i++)
        {
            if (sql[i] != '\'') continue;
            int start = i;
            if (i > 0 && (sql[i - 1] == 'N' || sql[i - 1] == 'n') && (i == 1 || !char.IsLetterOrDigit(sql[i - 2]) && sql[i - 2] != '_'))
                start = i - 1;
            result.Append(f(sql.Substring(last, start - last)));
            int end = LiteralEnd(sql, i);
            result.Append(sql, i, end - i);
            last = end;
            i = end - 1;
        }
        result.Append(f(sql.Substring(last)));
        return result.ToString();
    }

    /// <summary>One T-SQL statement as PostgreSQL.</summary>
    public static string Translate(string sql)
    {
        sql = OutsideLiterals(sql, part =>
        {
            part = Regex.Replace(part, @"\[([^\]]+)\]", "$1");
            part = Regex.Replace(part, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            // @@trancount always becomes 0 here, unlike SQL Server, where it gives the number of
            // transactions open on the connection.
            part = Regex.Replace(part, @"@@trancount", "0", RegexOptions.IgnoreCase);
            return part;
        });
        sql = RewriteFunctions(sql);
        sql = OutsideLiterals(sql, part =>
        {
            part = Regex.Replace(part, @"\bN?VARCHAR\s*\(\s*MAX\s*\)", "text", RegexOptions.IgnoreCase);
            part = Regex.Replace(part, @"\bNVARCHAR\b", "varchar", RegexOptions.IgnoreCase);
            part = Regex.Replace(part, @"\bDATETIME\b", "timestamp(3)", RegexOptions.IgnoreCase);
            part = Regex.Replace(part, @"\bNEXT\s+VALUE\s+FOR\s+(\w+)", "nextval('$1')", RegexOptions.IgnoreCase);
            return part;
        });

        var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
        if (top.Success)
            sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;

        // UPDATE alias SET .. FROM table alias INNER JOIN other alias2 ON cond [WHERE cond2]
        var update = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\w+)\s+(?:AS\s+)?(\w+)\s+(?:INNER\s+)?JOIN\s+(\w+)\s+(?:AS\s+)?(\w+)\s+ON\s+(.*?)(?:\s+WHERE\s+(.*))?$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (update.Success && update.Groups[1].Value.Equals(update.Groups[4].Value, StringComparison.OrdinalIgnoreCase))
            sql = $"UPDATE {update.Groups[3].Value} AS {update.Groups[4].Value} SET {update.Groups[2].Value} FROM {update.Groups[5].Value} AS {update.Groups[6].Value} WHERE {update.Groups[7].Value}"
                + (update.Groups[8].Success ? $" AND ({update.Groups[8].Value})" : "");
        return sql;
    }

    static readonly string[] Functions = { "CONVERT", "GETDATE", "ISNULL", "DATEADD", "DATEDIFF", "STRING_AGG" };

    /// <summary>Rewrites the T-SQL functions whose PostgreSQL form differs, arguments first.</summary>
    static string RewriteFunctions(string sql)
    {
        var result = new StringBuilder();
        int i = 0;
        while (i < sql.Length)
        {
            if (sql[i] == '\'')
            {
                int end = LiteralEnd(sql, i);
                result.Append(sql, i, end - i);
                i = end;
                continue;
            }
            var m = Regex.Match(sql.Substring(i), @"^([A-Za-z_]+)\s*\(");
            bool wordStart = i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_' || sql[i - 1] == '@' || sql[i - 1] == '.');
            if (wordStart && m.Success && Functions.Contains(m.Groups[1].Value.ToUpperInvariant()))
            {
                int open = i + m.Length - 1;
                int close = MatchingParen(sql, open);
                var args = SplitArgs(sql.Substring(open + 1, close - open - 1)).Select(RewriteFunctions).ToList();
                i = close + 1;
                string name = m.Groups[1].Value.ToUpperInvariant();
                switch (name)
                {
                    case "CONVERT":
                        // Only style 103 is honoured; any other style is dropped and the value is
                        // simply cast, unlike SQL Server's CONVERT, which formats by the style it
                        // is given.
                        result.Append(args.Count == 3 && args[2].Trim() == "103"
                            ? $"to_char({args[1]}, 'DD/MM/YYYY')"
                            : $"CAST({args[1]} AS {args[0]})");
                        break;
                    case "GETDATE": result.Append("LOCALTIMESTAMP(3)"); break;
                    case "ISNULL": result.Append($"COALESCE({args[0]}, {args[1]})"); break;
                    case "DATEADD": result.Append($"({args[2]} + ({args[1]}) * INTERVAL '1 {args[0].Trim()}')"); break;
                    // The datepart argument is ignored and the result is always a count of days,
                    // unlike SQL Server's DATEDIFF, which counts boundaries of whichever datepart
                    // is given.
                    case "DATEDIFF": result.Append($"(CAST({args[2]} AS date) - CAST({args[1]} AS date))"); break;
                    case "STRING_AGG":
                        var within = Regex.Match(sql.Substring(i), @"^\s*WITHIN\s+GROUP\s*\(\s*(ORDER\s+BY\s+[^)]*)\)", RegexOptions.IgnoreCase);
                        string order = "";
                        if (within.Success) { order = " " + within.Groups[1].Value; i += within.Length; }
                        result.Append($"string_agg({args[0]}, {args[1]}{order})");
                        break;
                }
                continue;
            }
            result.Append(sql[i]);
            i++;
        }
        return result.ToString();
    }

    static int MatchingParen(string s, int open)
    {
        int depth = 0;
        for (int i = open; i < s.Length; i++)
        {
            if (s[i] == '\'') { i = LiteralEnd(s, i) - 1; continue; }
            if (s[i] == '(') depth++;
            if (s[i] == ')' && --depth == 0) return i;
        }
        throw new FormatException("unbalanced parentheses in: " + s);
    }

    /// <summary>Splits on the commas outside literals and parentheses.</summary>
    public static List<string> SplitArgs(string s)
    {
        var args = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\'') { i = LiteralEnd(s, i) - 1; continue; }
            if (s[i] == '(') depth++;
            if (s[i] == ')') depth--;
            if (s[i] == ',' && depth == 0) { args.Add(s.Substring(start, i - start)); start = i + 1; }
        }
        if (s.Trim().Length > 0) args.Add(s.Substring(start));
        return args;
    }
}
