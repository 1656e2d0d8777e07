// Stand-in for SQL Server, not SQL Server itself: the least translation of T-SQL into PostgreSQL
// that this project's SQL needs. String literals and comments are copied as they are.
using System;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// T-SQL's DEFAULT in an argument list passes the parameter's declared default value, but this
    /// stub writes NULL for every such argument, so a parameter whose default is not NULL gets a
    /// different value than on SQL Server.
    /// </summary>
    internal static class Translator
    {
        /// <summary>
        /// [Bracketed] names become quoted names folded to lower case, as PostgreSQL folds plain
        /// names; master..x becomes x; INFORMATION_SCHEMA becomes the catalog shim's schema; a
        /// T-SQL "default" argument becomes NULL; the query text given to
        /// sys.dm_exec_describe_first_result_set is translated too.
        /// </summary>
        public static string Translate(string strSql)
        {
            StringBuilder objOut = new StringBuilder();
            string strPreviousWord = null;
            int i = 0;
            while (i < strSql.Length)
            {
                char chrCurrent = strSql[i];
                int j = i + 1;
                if (chrCurrent == '\'')
                {
                    while (j < strSql.Length && (strSql[j] != '\'' || (j + 1 < strSql.Length && strSql[j + 1] == '\'' && ++j > 0)))
                    {
                        j++;
                    }
                    string strLiteral = strSql.Substring(i, Math.Min(j + 1, strSql.Length) - i);
                    if (strPreviousWord != null && strPreviousWord.EndsWith("dm_exec_describe_first_result_set", StringComparison.OrdinalIgnoreCase))
                    {
                        strLiteral = "'" + Translate(strLiteral.Substring(1, strLiteral.Length - 2).Replace("''", "'")).Replace("'", "''") + "'";
                    }
                    objOut.Append(strLiteral);
                    i = j + 1;
                    continue;
                }
                if (chrCurrent == '-' && j < strSql.Length && strSql[j] == '-')
                {
                    j = strSql.IndexOf('\n', i);
                    j = j < 0 ? strSql.Length : j;
                    objOut.Append(strSql, i, j - i);
                    i = j;
                    continue;
                }
                if (chrCurrent == '[')
                {
                    StringBuilder objName = new StringBuilder();
                    while (j < strSql.Length && (strSql[j] != ']' || (j + 1 < strSql.Length && strSql[j + 1] == ']' && ++j > 0)))
                    {
                        objName.Append(strSql[j++]);
                    }
                    objOut.Append('"').Append(objName.ToString().ToLowerInvariant().Replace("\"", "\"\"")).Append('"');
                    i = j + 1;
                    continue;
                }
                if (char.IsLetter(chrCurrent) || chrCurrent == '_')
                {
                    while (j < strSql.Length && (char.IsLetterOrDigit(strSql[j]) || strSql[j] == '_' || strSql[j] == '$'))
                    {
                        j++;
                    }
                    string strWord = strSql.Substring(i, j - i);
                    if (strWord.Equals("master", StringComparison.OrdinalIgnoreCase) && string.CompareOrdinal(strSql, j, "..", 0, 2) == 0)
                    {
                        // On SQL Server master..x names an object in the master database's default
                        // schema; this stub drops the prefix, so x resolves through PostgreSQL's
                        // schema search path instead.
                        j += 2;
                        strWord = string.Empty;
                    }
                    else if (strWord.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) && j < strSql.Length && strSql[j] == '.')
                    {
                        strWord = "information_schema_tsql";
                    }
                    else if (strWord.Equals("default", StringComparison.OrdinalIgnoreCase) && "(,".IndexOf(LastSignificant(objOut)) >= 0)
                    {
                        strWord = "NULL";
                    }
                    objOut.Append(strWord);
                    strPreviousWord = strWord;
                    i = j;
                    continue;
                }
                if (!char.IsWhiteSpace(chrCurrent) && chrCurrent != '(')
                {
                    strPreviousWord = null;
                }
                objOut.Append(chrCurrent);
                i = j;
            }
            return objOut.ToString();
        }

        private static char LastSignificant(StringBuilder objOut)
        {
            for (int i = objOut.Length - 1; i >= 0; i--)
            {
                if (!char.IsWhiteSpace(objOut[i]))
                {
                    return objOut[i];
                }
            }
            return ' ';
        }
    }
}
