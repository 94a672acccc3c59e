// Stand-in for SQL Server: the T-SQL rewriter. Turns the T-SQL that the back end sends (and the
// schema files) into SQLite SQL: db..table, WITH (NOLOCK), TOP n, LEFT, CONVERT, DATEDIFF(day),
// GETDATE, MONTH, IDENTITY(1,1), N'..' literals, and "AS col" for select-list items t.col (so that
// ORDER BY col finds them). String literals and comments are set aside first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

static class TSql
{
    const RegexOptions IC = RegexOptions.IgnoreCase;
    static readonly Regex fonksiyon = new Regex(@"\b(left|convert|datediff|month)\s*\(", IC);
    static readonly Regex top = new Regex(@"\bselect\s+(distinct\s+)?(top\s*\(?\s*(\d+)\s*\)?\s)", IC);

    public static string Cevir(string sql, string katalog)
    {
        var lit = new List<string>();
        string s = Maskele(sql, lit);
        s = Regex.Replace(s, @"\bwith\s*\(\s*nolock\s*\)", "", IC);
        s = Regex.Replace(s, @"\[?(\w+)\]?\.\.(?=[\w\[])",
            m => m.Groups[1].Value.Equals(katalog, StringComparison.OrdinalIgnoreCase) ? "main." : m.Groups[1].Value + ".");
        s = Regex.Replace(s, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", IC);
        s = Regex.Replace(s, @"\b(big)?int\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+not\s+null)?(\s+primary\s+key)?",
            "INTEGER PRIMARY KEY AUTOINCREMENT", IC);
        s = Fonksiyonlar(s, lit);
        s = Takma(Top(s));
        return Regex.Replace(s, "\u0001(\\d+)\u0002", m => lit[int.Parse(m.Groups[1].Value)]);
    }

    // Replaces each string literal by a mark (\u0001n\u0002) and drops -- and /* */ comments.
    static string Maskele(string s, List<string> lit)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\'')
            {
                int j = i + 1;
                while (j < s.Length && !(s[j] == '\'' && (j + 1 >= s.Length || s[j + 1] != '\'')))
                    j += s[j] == '\'' ? 2 : 1;
                if (sb.Length > 0 && (sb[^1] == 'N' || sb[^1] == 'n') && (sb.Length == 1 || !char.IsLetterOrDigit(sb[^2]) && sb[^2] != '_'))
                    sb.Length--;
                sb.Append('\u0001').Append(lit.Count).Append('\u0002');
                lit.Add(s.Substring(i, Math.Min(j + 1, s.Length) - i));
                i = j;
            }
            else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                while (i < s.Length && s[i] != '\n')
                    i++;
                sb.Append('\n');
            }
            else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = j < 0 ? s.Length : j + 1;
                sb.Append(' ');
            }
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    // Index where the (sub)statement that goes on at i ends: its closing ")", a ";", the end, or
    // with from: a FROM of the same level.
    static int Son(string s, int i, bool from = false)
    {
        for (int derin = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '(')
                derin++;
            else if (c == ')' && derin-- == 0 || c == ';' && derin == 0)
                break;
            else if (from && derin == 0 && string.Compare(s, i, "from", 0, 4, true) == 0 && !Harf(s, i - 1) && !Harf(s, i + 4))
                break;
        }
        return i;
    }

    static bool Harf(string s, int i) => i >= 0 && i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_');

    // Splits on the commas that are not inside parentheses.
    static List<string> Bol(string s)
    {
        var parcalar = new List<string>();
        int derin = 0, bas = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '(')
                derin++;
            else if (s[i] == ')')
                derin--;
            else if (s[i] == ',' && derin == 0)
            {
                parcalar.Add(s.Substring(bas, i - bas));
                bas = i + 1;
            }
        }
        parcalar.Add(s.Substring(bas));
        return parcalar;
    }

    // From the last call to the first, so that calls nested in arguments are already rewritten.
    static string Fonksiyonlar(string s, List<string> lit)
    {
        var ms = fonksiyon.Matches(s);
        for (int k = ms.Count - 1; k >= 0; k--)
        {
            var m = ms[k];
            int ac = m.Index + m.Length - 1, kapa = Son(s, ac + 1);
            if (kapa >= s.Length || s[kapa] != ')')
                continue;
            var a = Bol(s.Substring(ac + 1, kapa - ac - 1));
            string ad = m.Groups[1].Value.ToLowerInvariant(), yeni = null;
            if (ad == "left" && a.Count == 2)
                yeni = $"substr({a[0]}, 1, {a[1]})";
            else if (ad == "month" && a.Count == 1)
                yeni = $"CAST(strftime('%m', {a[0]}) AS INTEGER)";
            else if (ad == "datediff" && a.Count == 3 && Regex.IsMatch(a[0].Trim(), "^(day|dd|d)$", IC))
                yeni = $"CAST(julianday(date({a[2]})) - julianday(date({a[1]})) AS INTEGER)";
            else if (ad == "convert" && a.Count >= 2)
                yeni = Convert(a, lit);
            if (yeni != null)
                s = s.Substring(0, m.Index) + yeni + s.Substring(kapa + 1);
        }
        return s;
    }

    static string Convert(List<string> a, List<string> lit)
    {
        string tip = Regex.Replace(a[0].Trim().ToLowerInvariant(), @"\(.*\)", ""), x = a[1].Trim();
        if (tip.Contains("char") && a.Count > 2 && a[2].Trim() == "3")
            return $"(strftime('%d/%m/', {x}) || substr(strftime('%Y', {x}), 3))";
        if (tip.Contains("date"))
        {
            // A date literal is written the way datetimes are stored; other values pass as they are.
            var m = Regex.Match(x, "^\u0001(\\d+)\u0002$");
            if (m.Success && DateTime.TryParse(lit[int.Parse(m.Groups[1].Value)].Trim('\''), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            return "(" + x + ")";
        }
        return $"CAST({x} AS {tip})";
    }

    // SELECT [DISTINCT] TOP n ... -> SELECT ... LIMIT n, at the end of that (sub)statement.
    static string Top(string s)
    {
        for (var m = top.Match(s); m.Success; m = top.Match(s, m.Index + 6))
        {
            var g = m.Groups[2];
            s = s.Remove(g.Index, g.Length);
            int i = Son(s, g.Index);
            while (i > g.Index && char.IsWhiteSpace(s[i - 1]))
                i--;
            s = s.Insert(i, " LIMIT " + m.Groups[3].Value);
        }
        return s;
    }

    // A select-list item t.col gets "AS col", so that ORDER BY col finds it as SQL Server does.
    static string Takma(string s)
    {
        var ms = Regex.Matches(s, @"\bselect\b", IC);
        for (int k = ms.Count - 1; k >= 0; k--)
        {
            int bas = ms[k].Index + 6, son = Son(s, bas, true);
            var liste = Bol(s.Substring(bas, son - bas)).Select(p => Regex.Replace(p, @"^(\s*\w+\.(\w+))(\s*)$", "$1 AS $2$3"));
            s = s.Substring(0, bas) + string.Join(",", liste) + s.Substring(son);
        }
        return s;
    }
}
