/*
 * Reads SQL Server catalog metadata: databases, tables, synonyms, columns, MS_Description extended
 * properties, primary keys, approximate row counts and columns with a given COLUMNPROPERTY flag.
 * Methods built on ADO.NET schema collections open a fresh connection through GetConnection,
 * switch database if one is given, and call GetSchema; the matching *Name helpers flatten one
 * column of that DataTable into a string array. The remaining methods build T-SQL text on a
 * SqlCommand, passing each name spliced into the text through EscapeLiteral or EscapeIdentifier.
 * They switch the command's connection to the requested database when one is named and shape the
 * result with the command's Execute helpers. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Privovik.Data.SqlClient
{
    public static class SqlInformation
    {
        /// <summary>
        /// Members are turned into SQL with ToString() and passed as the COLUMNPROPERTY property
        /// name, so renaming a member changes the query text sent to the server.
        /// </summary>
        public enum ColumnProperty
        {
            AllowsNull,
            ColumnId,
            FullTextTypeColumn,
            IsComputed,
            IsCursorType,
            IsDeterministic,
            IsFulltextIndexed,
            IsIdentity,
            IsIdNotForRepl,
            IsIndexable,
            IsOutParam,
            IsPrecise,
            IsRowGuidCol,
            IsSystemVerified,
            IsXmlIndexable,
            StatisticalSemantics,
            SystemDataAccess,
            UserDataAccess,
            UsesAnsiTrim,
            IsSparse,
            IsColumnSet
        }

        /// <summary>
        /// The connection is disposed on return, but GetSchema has already filled the DataTable, so
        /// the caller gets a detached table it must dispose itself.
        /// </summary>
        public static DataTable GetDatabases()
        {
            using (SqlConnection sqlConnection = GetConnection())
            {
                return sqlConnection.GetSchema("Databases");
            }
        }

        /// <summary>
        /// The array is sized from Rows.Count and filled in reader order, so a table of 5 database
        /// rows yields exactly 5 names at indexes 0 to 4.
        /// </summary>
        public static string[] GetDatabasesName()
        {
            using (DataTable dataTable = GetDatabases())
            {
                using (DataTableReader dataTableReader = dataTable.CreateDataReader())
                {
                    string[] result = new string[dataTable.Rows.Count];
                    // Looking up the ordinal once before the loop avoids resolving the column name
                    // on every row.
                    int ordinal = dataTableReader.GetOrdinal("DATABASE_NAME");
                    int index = 0;

                    while (dataTableReader.Read())
                    {
                        result[index++] = dataTableReader.GetString(ordinal);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Obtains the list of all the tables in the database by name.
        /// </summary>
        public static DataTable GetTables(string Database = null, string Schema = null)
        {
            using (SqlConnection sqlConnection = GetConnection())
            {
                // Without a database name the connection stays on the default database from the
                // connection string.
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlConnection.ChangeDatabase(Database);
                }
                // The array is the Tables restriction list in catalog, schema order; a null entry
                // leaves that level unfiltered.
                return sqlConnection.GetSchema("Tables", new[] { Database, Schema });
            }
        }

        /// <summary>
        /// Returns the arrangement of table names of the current database.
        /// </summary>
        public static string[] GetTablesName(string Database = null, string Schema = null)
        {
            using (DataTable dataTable = GetTables(Database, Schema))
            {
                using (DataTableReader dataTableReader = dataTable.CreateDataReader())
                {
                    string[] result = new string[dataTable.Rows.Count];
                    int ordinal = dataTableReader.GetOrdinal("TABLE_NAME");
                    int index = 0;

                    while (dataTableReader.Read())
                    {
                        result[index++] = dataTableReader.GetString(ordinal);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Returns synonym names in the target database, sorted by name, or the default database
        /// when Database is null or empty.
        /// </summary>
        public static string[] GetSynonymsName(string Database = null)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                sqlCommand.CommandText = "SELECT [Name] FROM sys.synonyms ORDER BY [Name]";
                return sqlCommand.ExecuteArrayString();
            }
        }

        /// <summary>
        /// Returns the column names of the query on the table.
        /// </summary>
        public static string[] GetColumnsNameBySql(string Database, string Table)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                // The table name is bracketed with EscapeIdentifier first, and only then is the
                // whole inner query escaped as a literal. For table O'x]y this gives SELECT * FROM
                // [O'x]]y], then SELECT * FROM [O''x]]y]. The entire Table value becomes one
                // bracketed name, so dbo.T would be read as a single name, not as schema and
                // table.
                sqlCommand.CommandText = "SELECT [name] FROM sys.dm_exec_describe_first_result_set('" + EscapeLiteral("SELECT * FROM [" + EscapeIdentifier(Table) + "]") + "', NULL, 0) ORDER BY column_ordinal ";
                return sqlCommand.ExecuteArrayString();
            }
        }

        public static Dictionary<string, string> GetTablesComment(string Database, string Schema)
        {
            // Extended properties are looked up per schema, so a missing schema falls back to dbo
            // instead of matching all schemas.
            if (string.IsNullOrEmpty(Schema))
            {
                Schema = "dbo";
            }
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // Passing default for the table name lists the MS_Description of every table in
                // the schema, with objname as the key and the description as the value.
                sqlCommand.CommandText = "SELECT objname, value FROM fn_listextendedproperty('MS_Description', 'schema', '" + EscapeLiteral(Schema) + "', 'table', default, default, default)";
                if (!string.IsNullOrEmpty(Database))
                {
                    // The connection is checked before ChangeDatabase, since switching needs a
                    // usable connection on the command.
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                return sqlCommand.ExecuteDictionary<string, string>();
            }
        }

        public static string GetTableComment(string Database, string Schema, string Table)
        {
            if (string.IsNullOrEmpty(Schema))
            {
                Schema = "dbo";
            }
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // Naming the table narrows fn_listextendedproperty to that one table's
                // description; ExecuteString reads the single value.
                sqlCommand.CommandText = "SELECT value FROM fn_listextendedproperty('MS_Description', 'schema', '" + EscapeLiteral(Schema) + "', 'table', '" + EscapeLiteral(Table) + "', default, default)";
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                return sqlCommand.ExecuteString();
            }
        }

        /// <summary>
        /// Obtains the list of all the columns in the database.
        /// </summary>
        public static DataTable GetColumns(string Database = null, string Schema = null, string Table = null)
        {
            using (SqlConnection sqlConnection = GetConnection())
            {
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlConnection.ChangeDatabase(Database);
                }
                // Database, Schema and Table map to the catalog, schema and table restrictions of
                // the Columns collection; nulls leave those levels open.
                return sqlConnection.GetSchema("Columns", new[] { Database, Schema, Table });
            }
        }

        public static DataTable GetColumnsBySql(string Database, string Table)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                // Same metadata query as GetColumnsNameBySql, but selects every column of the
                // describe result, one row per result-set column.
                sqlCommand.CommandText = "SELECT * FROM sys.dm_exec_describe_first_result_set('" + EscapeLiteral("SELECT * FROM [" + EscapeIdentifier(Table) + "]") + "', NULL, 0) ORDER BY column_ordinal ";
                return sqlCommand.ExecuteDataTable();
            }
        }

        /// <summary>
        /// Returns the columns arrangement of the table.
        /// </summary>
        public static string[] GetColumnsName(string Database = null, string Schema = null, string Table = null)
        {
            using (DataTable dataTable = GetColumns(Database, Schema, Table))
            {
                using (DataTableReader dataTableReader = dataTable.CreateDataReader())
                {
                    // As with table names, the result keeps the row order of the schema table and
                    // has one entry per column row.
                    string[] result = new string[dataTable.Rows.Count];
                    int ordinal = dataTableReader.GetOrdinal("COLUMN_NAME");
                    int index = 0;

                    while (dataTableReader.Read())
                    {
                        result[index++] = dataTableReader.GetString(ordinal);
                    }

                    return result;
                }
            }
        }

        public static Dictionary<string, string> GetColumnsComment(string Database, string Schema, string Table)
        {
            if (string.IsNullOrEmpty(Schema))
            {
                Schema = "dbo";
            }
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // The level-2 type 'column' with default name returns the description of each
                // column of the table, keyed by column name.
                sqlCommand.CommandText = "SELECT objname, value FROM fn_listextendedproperty('MS_Description', 'schema', '" + EscapeLiteral(Schema) + "', 'table', '" + EscapeLiteral(Table) + "', 'column', default)";
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                return sqlCommand.ExecuteDictionary<string, string>();
            }
        }

        public static string GetColumnComment(string Database, string Schema, string Table, string Column)
        {
            if (string.IsNullOrEmpty(Schema))
            {
                Schema = "dbo";
            }
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // All three levels are named, so at most the one column's description is selected.
                sqlCommand.CommandText = "SELECT value FROM fn_listextendedproperty('MS_Description', 'schema', '" + EscapeLiteral(Schema) + "', 'table', '" + EscapeLiteral(Table) + "', 'column', '" + EscapeLiteral(Column) + "')";
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                return sqlCommand.ExecuteString();
            }
        }

        /// <summary>
        /// Opens a connection only to read the version string the server reports at login, then
        /// closes it.
        /// </summary>
        public static string ServerVersion()
        {
            using (SqlConnection sqlConnection = GetConnection())
            {
                return sqlConnection.ServerVersion;
            }
        }

        /// <summary>
        /// Returns the size(count of rows) of the current table. The size will be calculated by SqlServer, so it retains a little bit of error.
        /// </summary>
        public static int GetTableSize(string Table)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // sysindexes rows with indid 0 (heap) or 1 (clustered index) hold the table's row
                // count, so indid < 2 picks one row per table. The name is resolved in the
                // connection's default database, since this method has no Database parameter.
                sqlCommand.CommandText = @"SELECT rows FROM sysindexes WHERE id = OBJECT_ID('" + EscapeLiteral(Table) + "') AND indid < 2;";
                return sqlCommand.ExecuteInt32();
            }
        }

        public static string[] GetPrimaryKey(string Database, string Schema, string Table)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // Keeps only key columns whose constraint OBJECTPROPERTY reports as a primary key.
                // With no Schema, same-named tables in several schemas all contribute columns.
                // There is no ORDER BY, so column order is whatever the server returns.
                sqlCommand.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE OBJECTPROPERTY(OBJECT_ID(QUOTENAME(CONSTRAINT_SCHEMA) + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1 AND TABLE_NAME = '" + EscapeLiteral(Table) + "'" + (string.IsNullOrEmpty(Schema) ? "" : " AND TABLE_SCHEMA = '" + EscapeLiteral(Schema) + "'");
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                return sqlCommand.ExecuteArrayString();
            }
        }

        public static Dictionary<string, string> GetSpecificColumns(string Database, string Schema, ColumnProperty Property)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // The enum name is inserted unquoted as the COLUMNPROPERTY property name. This
                // relies on each ColumnProperty member being spelled exactly like a SQL Server
                // property. Each row gives a table name and one of its matching column names, and
                // the table's entry lists all of them, separated by commas.
                sqlCommand.CommandText = "SELECT TABLE_NAME, COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMNPROPERTY(OBJECT_ID(QUOTENAME(TABLE_SCHEMA) + '.' + QUOTENAME(TABLE_NAME)), COLUMN_NAME, '" + Property.ToString() + "') = 1 ";
                // The schema filter is appended after the COLUMNPROPERTY test; with no schema,
                // tables of every schema are included.
                if (!string.IsNullOrEmpty(Schema))
                {
                    sqlCommand.CommandText += " AND TABLE_SCHEMA = '" + EscapeLiteral(Schema) + "'";
                }
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (DataRow row in sqlCommand.ExecuteDataTable().Rows)
                {
                    string table = (string)row[0];
                    // Repeated rows for a table append to its entry, so rows (Orders, Id) then
                    // (Orders, Code) give Orders => "Id, Code".
                    result[table] = result.ContainsKey(table) ? result[table] + ", " + row[1] : (string)row[1];
                }
                return result;
            }
        }

        public static string[] GetSpecificColumns(string Database, string Schema, string Table, ColumnProperty Property)
        {
            using (SqlCommand sqlCommand = new SqlCommand())
            {
                // A null Table is concatenated as empty text, giving TABLE_NAME = '' and so no
                // rows.
                sqlCommand.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMNPROPERTY(OBJECT_ID(QUOTENAME(TABLE_SCHEMA) + '.' + QUOTENAME(TABLE_NAME)), COLUMN_NAME, '" + Property.ToString() + "') = 1 AND TABLE_NAME = '" + EscapeLiteral(Table) + "'";
                if (!string.IsNullOrEmpty(Schema))
                {
                    sqlCommand.CommandText += " AND TABLE_SCHEMA = '" + EscapeLiteral(Schema) + "'";
                }
                if (!string.IsNullOrEmpty(Database))
                {
                    sqlCommand.VerifyConnection();
                    sqlCommand.Connection.ChangeDatabase(Database);
                }
                return sqlCommand.ExecuteArrayString();
            }
        }

        public static string GetIdentityColumn(string Database, string Schema, string Table)
        {
            // SQL Server allows at most one identity column per table, so the first match is the
            // answer.
            string[] column = GetSpecificColumns(Database, Schema, Table, ColumnProperty.IsIdentity);
            // Both null and an empty array mean the table has no identity column, and both return
            // null.
            if (column == null || column.Length == 0)
            {
                return null;
            }
            return column[0];
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and must dispose it.
        /// </summary>
        static SqlConnection GetConnection()
        {
            SqlConnection sqlConnection = new SqlConnection(SqlCommand.GetConnectionString(null));
            sqlConnection.Open();
            return sqlConnection;
        }

        static string EscapeLiteral(string value)
        {
            // Doubles single quotes for use inside a '...' literal: O'Brien becomes O''Brien. Null
            // passes through and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        static string EscapeIdentifier(string value)
        {
            // Doubles closing brackets for use inside [...]: a]b becomes a]]b, so the name cannot
            // end the bracket early.
            return value == null ? null : value.Replace("]", "]]");
        }
    }
}
