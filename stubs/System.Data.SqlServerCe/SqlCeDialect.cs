// Part of the SQL Server Compact stand-in (System.Data.SqlServerCe): turns the SQL CE forms the
// program's SQL uses into SQLite's: "SELECT TOP n" / "TOP (n)" -> "... LIMIT n", and N'...' -> '...'.
// Text inside '...' literals is never changed.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe {
    internal static class SqlCeDialect {
        private static readonly Regex Top = new Regex(@"\bSELECT\s+(?:DISTINCT\s+)?(TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))\s*)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static string ToSqlite(string sql) {
            var result = new StringBuilder();
            var text = new StringBuilder();
            var masked = new StringBuilder();
            int i = 0;
            while (i < sql.Length) {
                char c = sql[i];
                if (c == '\'') {
                    int end = i + 1;
                    while (end < sql.Length) {
                        if (sql[end] == '\'') {
                            if (end + 1 < sql.Length && sql[end + 1] == '\'') {
                                end += 2;
                                continue;
                            }
                            break;
                        }
                        end++;
                    }
                    end = Math.Min(end, sql.Length - 1);
                    text.Append(sql, i, end - i + 1);
                    masked.Append('\'').Append(' ', Math.Max(0, end - i - 1)).Append(end > i ? "'" : string.Empty);
                    i = end + 1;
                } else if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''
                    && (i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_'))) {
                    i++;
                } else if (c == ';') {
                    result.Append(Statement(text, masked)).Append(';');
                    text.Clear();
                    masked.Clear();
                    i++;
                } else {
                    text.Append(c);
                    masked.Append(c);
                    i++;
                }
            }
            result.Append(Statement(text, masked));
            return result.ToString();
        }

        private static string Statement(StringBuilder text, StringBuilder masked) {
            Match m = Top.Match(masked.ToString());
            if (!m.Success) {
                return text.ToString();
            }
            string limit = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            string body = text.ToString().Remove(m.Groups[1].Index, m.Groups[1].Length);
            string trimmed = body.TrimEnd();
            return trimmed + " LIMIT " + limit + body.Substring(trimmed.Length);
        }
    }
}
