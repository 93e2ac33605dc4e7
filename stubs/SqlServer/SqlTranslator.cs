// SQL Server stand-in: turns the T-SQL the clients send into its SQLite equivalent and picks the TDS
// type of each result column.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class SqlTranslator
    {
        /// <summary>
        /// Splits a batch at each ';' outside quotes; empty statements are dropped.
        /// </summary>
        public static List<string> Split(string p_Sql)
        {
            List<string> l_Statements = new List<string>();
            bool l_InQuote = false;
            int l_Start = 0;
            for (int i = 0; i <= p_Sql.Length; i++)
            {
                if (i < p_Sql.Length && p_Sql[i] == '\'')
                    l_InQuote = !l_InQuote;
                else if (i == p_Sql.Length || (p_Sql[i] == ';' && !l_InQuote))
                {
                    string l_Statement = p_Sql.Substring(l_Start, i - l_Start).Trim();
                    if (l_Statement.Length > 0)
                        l_Statements.Add(l_Statement);
                    l_Start = i + 1;
                }
            }
            return l_Statements;
        }

        /// <summary>
        /// Drops lock hints, turns top N into limit N and top N percent into a limit of the first
        /// ceiling(count * N / 100) rows, SCOPE_IDENTITY() into last_insert_rowid(),
        /// "delete T" into "delete from T" and an int identity(1,1) primary key into an SQLite
        /// autoincrement key.
        /// </summary>
        public static string ToSqlite(string p_Sql)
        {
            string l_Sql = Regex.Replace(p_Sql, @"\(\s*(nolock|xlock\s*,\s*rowlock)\s*\)", " ", RegexOptions.IgnoreCase);
            l_Sql = Regex.Replace(l_Sql, @"SCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            l_Sql = Regex.Replace(l_Sql, @"^delete\s+(?!from\b)", "delete from ", RegexOptions.IgnoreCase);
            l_Sql = Regex.Replace(l_Sql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+primary\s+key", "integer primary key autoincrement", RegexOptions.IgnoreCase);
            Match l_Top = Regex.Match(l_Sql, @"\btop\s+(\d+)\s+(percent\s)?", RegexOptions.IgnoreCase);
            if (l_Top.Success)
            {
                l_Sql = l_Sql.Remove(l_Top.Index, l_Top.Length);
                l_Sql += " limit " + (l_Top.Groups[2].Success ? "(select (count(*) * " + l_Top.Groups[1].Value + " + 99) / 100 from (" + l_Sql + "))" : l_Top.Groups[1].Value);
            }
            return l_Sql;
        }

        /// <summary>
        /// The TDS command code of a statement's done token: select, insert, delete, update, or 0.
        /// </summary>
        public static ushort CommandCode(string p_Statement)
        {
            string l_Verb = p_Statement.Split(' ', '\t', '\r', '\n')[0].ToLowerInvariant();
            switch (l_Verb)
            {
                case "select": return 0xC1;
                case "insert": return 0xC3;
                case "delete": return 0xC4;
                case "update": return 0xC5;
                default: return 0;
            }
        }

        /// <summary>
        /// The column's TDS type follows its declared type, else the type of its first value.
        /// </summary>
        public static TdsColumn Describe(string p_Name, string p_DeclaredType, List<object[]> p_Rows, int p_Index)
        {
            TdsColumn l_Column = new TdsColumn();
            l_Column.Name = p_Name;
            string l_Type = p_DeclaredType;
            // SQLite names a storage class in capitals where no type was declared, and for an
            // autoincrement key; integers then go out as int unless one is too large for it.
            if (l_Type == "INTEGER" || l_Type == "REAL" || l_Type == "TEXT" || l_Type == "BLOB")
            {
                l_Type = l_Type == "INTEGER" ? "int" : "nvarchar";
                foreach (object[] l_Row in p_Rows)
                    if (l_Row[p_Index] is long)
                        l_Type = (long)l_Row[p_Index] == (int)(long)l_Row[p_Index] && l_Type != "bigint" ? "int" : "bigint";
                    else if (l_Row[p_Index] is double)
                        l_Type = "float";
            }
            l_Type = l_Type.ToLowerInvariant();
            if (l_Type.Contains("bigint"))
                Set(l_Column, TdsColumn.IntN, 8);
            else if (l_Type.Contains("smallint"))
                Set(l_Column, TdsColumn.IntN, 2);
            else if (l_Type.Contains("tinyint"))
                Set(l_Column, TdsColumn.IntN, 1);
            else if (l_Type.Contains("int"))
                Set(l_Column, TdsColumn.IntN, 4);
            else if (l_Type == "bit")
                Set(l_Column, TdsColumn.BitN, 1);
            else if (l_Type.Contains("date"))
                Set(l_Column, TdsColumn.DateTimN, 8);
            else if (l_Type == "float" || l_Type == "double")
                Set(l_Column, TdsColumn.FltN, 8);
            else if (l_Type == "decimal" || l_Type == "numeric" || l_Type == "money")
            {
                Set(l_Column, TdsColumn.DecimalN, 17);
                foreach (object[] l_Row in p_Rows)
                    if (l_Row[p_Index] != DBNull.Value)
                        l_Column.Scale = Math.Max(l_Column.Scale, (byte)((decimal.GetBits(Convert.ToDecimal(l_Row[p_Index]))[3] >> 16) & 0xFF));
            }
            else
                Set(l_Column, TdsColumn.NVarChar, 0);
            return l_Column;
        }

        private static void Set(TdsColumn p_Column, byte p_Type, byte p_Length)
        {
            p_Column.Type = p_Type;
            p_Column.Length = p_Length;
        }
    }
}
