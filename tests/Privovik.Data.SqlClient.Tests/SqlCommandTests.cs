/*
 * Exercises the SqlCommand wrapper against the database named by the "Privovik" configuration
 * entry, plus a second database reached through the "Other" entry. OrdersFixture runs once for the
 * test class and builds Orders with two filled rows and an all-NULL third row. It also creates
 * Marker in the other database and defines dbo.add_one for the stored-procedure tests. The
 * Collection attribute places this class in a named xUnit collection, so it does not run in
 * parallel with other classes in that collection. Tests mix instance calls on one reused command,
 * static one-call helpers, async and Begin/End variants, and reader extensions, each checking
 * values the fixture wrote.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;
using SqlCommand = Privovik.Data.SqlClient.SqlCommand;

namespace Privovik.Data.SqlClient.Tests
{
    /// <summary>
    /// Makes the tables these tests read, on the SQL Server stand-in (stubs/start starts it).
    /// </summary>
    public class OrdersFixture
    {
        /// <summary>
        /// Fixed GUIDs written into rows 1 and 2, so Guid reads can be compared with known values.
        /// </summary>
        public static readonly Guid objFirstCode = new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        public static readonly Guid objSecondCode = new Guid("6b29fc40-ca47-1067-b31d-00dd010662da");

        /// <summary>
        /// Order matters here: Orders must exist before AddRow inserts into it. Marker is created
        /// through the ConfigurationFile source with the "Other" entry, so it exists only in the
        /// other database.
        /// </summary>
        public OrdersFixture()
        {
            SqlCommand.ExecuteNonQuery("DROP TABLE IF EXISTS [Orders]; CREATE TABLE [Orders] ([Id] int PRIMARY KEY, [Name] varchar(50), [Price] decimal(10,2), [Qty] smallint, [Big] bigint, [Ratio] float, [Flag] boolean, [Day] timestamp, [Code] uuid, [Small] tinyint, [Data] bytea)", CommandType.Text);
            // One parameterized command is reused for all three inserts; AddRow resets its
            // parameters before each row.
            using (SqlCommand objCommand = new SqlCommand())
            {
                objCommand.CommandText = "INSERT INTO [Orders] VALUES (@Id, @Name, @Price, @Qty, @Big, @Ratio, @Flag, @Day, @Code, @Small, @Data)";
                AddRow(objCommand, 1, "one", 2.5m, (short)3, 3000000000L, 0.5, true, new DateTime(2024, 1, 2, 3, 4, 5), objFirstCode, (byte)7, new byte[] { 1, 2 });
                AddRow(objCommand, 2, "two", 4m, (short)5, 5L, 1.5, false, new DateTime(2024, 2, 3), objSecondCode, (byte)9, DBNull.Value);
                // Row 3 stores DBNull in every column but Id for the null-rule tests.
                AddRow(objCommand, 3, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            }
            using (SqlCommand objCommand = new SqlCommand(SqlCommand.ConnectionStringSource.ConfigurationFile, "Other"))
            {
                objCommand.CommandText = "DROP TABLE IF EXISTS [Marker]; CREATE TABLE [Marker] ([Value] varchar(20)); INSERT INTO [Marker] VALUES ('other')";
                objCommand.ExecuteNonQuery();
            }
            // add_one returns its argument plus one, so passing 41 gives 42 in
            // ReadsStoredProcedureReturnValues.
            SqlCommand.ExecuteNonQuery("CREATE OR REPLACE FUNCTION dbo.add_one(a int) RETURNS int AS 'SELECT a + 1' LANGUAGE sql", CommandType.Text);
        }

        /// <summary>
        /// objValues is positional: entry i goes to parameter objNames[i] with type objTypes[i], so
        /// callers pass eleven values in column order, and fewer makes the indexing throw.
        /// Parameters.Clear runs first because the command is reused; without it each row would add
        /// another set of eleven parameters.
        /// </summary>
        private static void AddRow(SqlCommand objCommand, params object[] objValues)
        {
            string[] objNames = { "@Id", "@Name", "@Price", "@Qty", "@Big", "@Ratio", "@Flag", "@Day", "@Code", "@Small", "@Data" };
            SqlDbType[] objTypes = { SqlDbType.Int, SqlDbType.NVarChar, SqlDbType.Decimal, SqlDbType.SmallInt, SqlDbType.BigInt, SqlDbType.Float, SqlDbType.Bit, SqlDbType.DateTime, SqlDbType.UniqueIdentifier, SqlDbType.TinyInt, SqlDbType.VarBinary };
            objCommand.Parameters.Clear();
            for (int i = 0; i < objNames.Length; i++)
            {
                objCommand.Parameters.Add(objNames[i], objTypes[i]).Value = objValues[i];
            }
            objCommand.ExecuteNonQuery();
        }
    }

    [Collection("Stand-in databases")]
    public class SqlCommandTests : IClassFixture<OrdersFixture>
    {
        #region Helpers

        /// <summary>
        /// Builds a command with no connection argument, so it uses the default configured
        /// connection; the caller disposes it.
        /// </summary>
        private static SqlCommand Command(string strCommandText)
        {
            SqlCommand objCommand = new SqlCommand();
            objCommand.CommandText = strCommandText;
            return objCommand;
        }

        /// <summary>
        /// Drops and recreates a one-column int table, so the calling test starts from an empty
        /// table on every run.
        /// </summary>
        private static void MakeTable(string strName)
        {
            SqlCommand.ExecuteNonQuery("DROP TABLE IF EXISTS [" + strName + "]; CREATE TABLE [" + strName + "] ([Id] int)", CommandType.Text);
        }

        #endregion

        #region Jobs

        [Fact]
        public void ConnectionStringComesFromConfigParameterOrFormat()
        {
            // With no connection argument, the command reaches the default database privovik.
            using (SqlCommand objCommand = Command("SELECT current_database()"))
            {
                Assert.Equal("privovik", objCommand.ExecuteString());
            }
            using (SqlCommand objCommand = new SqlCommand(SqlCommand.ConnectionStringSource.ConfigurationFile, "Other"))
            {
                objCommand.CommandText = "SELECT current_database()";
                Assert.Equal("privovik_other", objCommand.ExecuteString());
            }
            SqlConnectionStringBuilder objBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Privovik"].ConnectionString);
            // The Parameter source treats the second argument as a format string and fills {0} and
            // {1} from the remaining arguments, here the configured data source and
            // privovik_other.
            using (SqlCommand objCommand = new SqlCommand(SqlCommand.ConnectionStringSource.Parameter, "Data Source={0};Initial Catalog={1};User ID=privovik;Password=privovik", objBuilder.DataSource, "privovik_other"))
            {
                objCommand.CommandText = "SELECT [Value] FROM [Marker]";
                Assert.Equal("other", objCommand.ExecuteString());
            }
            using (SqlCommand objCommand = Command("SELECT [Value] FROM [Marker]"))
            {
                // Setting Database redirects an existing command to privovik_other; running twice
                // checks the switch still holds on the second execution.
                objCommand.Database = "privovik_other";
                Assert.Equal("other", objCommand.ExecuteString());
                Assert.Equal("other", objCommand.ExecuteString());
            }
        }

        [Fact]
        public async Task RunsStatementsAndCountsRows()
        {
            MakeTable("Statements");
            using (SqlCommand objCommand = Command("INSERT INTO [Statements] VALUES (1), (2), (3)"))
            {
                // Worked trace: insert 1, 2, 3 (3 rows); the update adds 10 where Id > 1, giving
                // 12 and 13 (2 rows); the delete removes 1 (1 row). The later batches add 20, 21,
                // 30 and 31, giving the final list 12, 13, 20, 21, 30, 31.
                Assert.Equal(3, objCommand.ExecuteNonQuery());
                objCommand.CommandText = "UPDATE [Statements] SET [Id] = [Id] + 10 WHERE [Id] > 1";
                Assert.Equal(2, await objCommand.ExecuteNonQueryAsync());
                objCommand.CommandText = "DELETE FROM [Statements] WHERE [Id] = 1";
                // Begin is called on the wrapper, but End is called on the inner command exposed
                // by the Command property; the test then calls Close before reusing the wrapper.
                IAsyncResult objResult = objCommand.BeginExecuteNonQuery();
                Assert.Equal(1, objCommand.Command.EndExecuteNonQuery(objResult));
                objCommand.Close();
                // ExecuteNonQueries with no argument splits the text at GO lines and runs each
                // batch; the overload given ";;" splits on that separator instead.
                objCommand.CommandText = "INSERT INTO [Statements] VALUES (20)\nGO\nINSERT INTO [Statements] VALUES (21)\nGO\n";
                objCommand.ExecuteNonQueries();
                objCommand.CommandText = "INSERT INTO [Statements] VALUES (30);;INSERT INTO [Statements] VALUES (31)";
                objCommand.ExecuteNonQueries(";;");
            }
            Assert.Equal(new[] { 12, 13, 20, 21, 30, 31 }, SqlCommand.ExecuteArrayInt32("SELECT [Id] FROM [Statements] ORDER BY [Id]", CommandType.Text));
        }

        [Fact]
        public async Task ReturnsTabularResults()
        {
            using (SqlCommand objCommand = Command("SELECT [Id], [Name] FROM [Orders] ORDER BY [Id]; SELECT count(*) FROM [Orders]"))
            {
                // Names apply to result sets in order, so the first SELECT becomes Orders and the
                // count becomes Total; count(*) comes back as a long, hence 3L.
                DataSet objSet = objCommand.ExecuteDataSet("Orders", "Total");
                Assert.Equal(new[] { "Orders", "Total" }, new[] { objSet.Tables[0].TableName, objSet.Tables[1].TableName });
                Assert.Equal("two", objSet.Tables["Orders"].Rows[1]["Name"]);
                Assert.Equal(3L, objSet.Tables["Total"].Rows[0][0]);

                // With fewer names than result sets, the test expects the second table to keep the
                // default name Table1.
                objSet = await objCommand.ExecuteDataSetAsync("A");
                Assert.Equal(new[] { "A", "Table1" }, new[] { objSet.Tables[0].TableName, objSet.Tables[1].TableName });

                objCommand.CommandText = "SELECT [Id], [Name], [Price] FROM [Orders] ORDER BY [Id]";
                DataTable objTable = objCommand.ExecuteDataTable("Named");
                Assert.Equal("Named", objTable.TableName);
                Assert.Equal(2.5m, objTable.Rows[0]["Price"]);
                // Row 3 has a NULL Name, which a DataTable stores as DBNull.Value rather than
                // null.
                Assert.Equal(DBNull.Value, objTable.Rows[2]["Name"]);
                Assert.Equal(3, (await objCommand.ExecuteDataTableAsync("Async")).Rows.Count);

                // ExecuteDataRow returns the first row of the result, and null when the query
                // returns no rows.
                Assert.Equal(1, objCommand.ExecuteDataRow()["Id"]);
                objCommand.CommandText = "SELECT [Id] FROM [Orders] WHERE [Id] < 0";
                Assert.Null(objCommand.ExecuteDataRow());

                objCommand.CommandText = "SELECT [Name] FROM [Orders] WHERE [Id] = 2";
                // CloseConnection closes the connection when this reader is disposed; the async
                // reader below then runs on the same command.
                using (SqlDataReader objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    Assert.True(objReader.Read());
                    Assert.Equal("two", objReader.GetString(0));
                }
                using (SqlDataReader objReader = await objCommand.ExecuteReaderAsync())
                {
                    Assert.True(objReader.Read());
                }
            }
        }

        [Fact]
        public async Task ReturnsTypedScalars()
        {
            string strRow = " FROM [Orders] WHERE [Id] = 1";
            Assert.Equal(1, SqlCommand.ExecuteScalar("SELECT [Id]" + strRow, CommandType.Text));
            Assert.True(SqlCommand.ExecuteBoolean("SELECT [Flag]" + strRow, CommandType.Text));
            Assert.Equal(3, SqlCommand.ExecuteInt16("SELECT [Qty]" + strRow, CommandType.Text));
            Assert.Equal(3000000000L, SqlCommand.ExecuteInt64("SELECT [Big]" + strRow, CommandType.Text));
            Assert.Equal(2.5m, SqlCommand.ExecuteDecimal("SELECT [Price]" + strRow, CommandType.Text));
            Assert.Equal(0.5, SqlCommand.ExecuteDouble("SELECT [Ratio]" + strRow, CommandType.Text));
            Assert.Equal(7, SqlCommand.ExecuteByte("SELECT [Small]" + strRow, CommandType.Text));
            Assert.Equal(new byte[] { 1, 2 }, SqlCommand.ExecuteBytes("SELECT [Data]" + strRow, CommandType.Text));
            Assert.Equal("one", SqlCommand.ExecuteString("SELECT [Name]" + strRow, CommandType.Text));
            using (SqlCommand objCommand = Command("SELECT [Day]" + strRow))
            {
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), objCommand.ExecuteDateTime());
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), objCommand.ExecuteNDateTime());
                objCommand.CommandText = "SELECT [Code]" + strRow;
                Assert.Equal(OrdersFixture.objFirstCode, objCommand.ExecuteGuid());
                Assert.Equal(OrdersFixture.objFirstCode, objCommand.ExecuteNGuid());
                objCommand.CommandText = "SELECT [Id]" + strRow;
                Assert.Equal(1, objCommand.ExecuteInt32());
                Assert.Equal(1, objCommand.ExecuteNInt32());
                // The int Id comes back as a long from ExecuteNInt64 and ExecuteScalar<long>, so
                // the test compares against 1L.
                Assert.Equal(1L, objCommand.ExecuteNInt64());
                Assert.Equal(1L, objCommand.ExecuteScalar<long>());
                Assert.Equal(1, await objCommand.ExecuteScalarAsync());
                objCommand.CommandText = "SELECT [Price]" + strRow;
                Assert.Equal(2.5m, objCommand.ExecuteNDecimal());
                objCommand.CommandText = "SELECT [Ratio]" + strRow;
                Assert.Equal(0.5, objCommand.ExecuteNDouble());
                objCommand.CommandText = "SELECT [Flag]" + strRow;
                Assert.True(objCommand.ExecuteNBool());
                objCommand.CommandText = "SELECT [Name]" + strRow;
                Assert.Equal("one", await objCommand.ExecuteStringAsync());
            }
        }

        [Fact]
        public void ReturnsColumnLists()
        {
            string strRows = " FROM [Orders] WHERE [Id] < 3 ORDER BY [Id]";
            // The Rows tail selects rows 1 and 2, so every array and list here has two entries in
            // Id order.
            Assert.Equal(new short[] { 3, 5 }, SqlCommand.ExecuteArrayInt16("SELECT [Qty]" + strRows, CommandType.Text));
            Assert.Equal(new[] { 1, 2 }, SqlCommand.ExecuteArrayInt32("SELECT [Id]" + strRows, CommandType.Text));
            Assert.Equal(new[] { 3000000000L, 5L }, SqlCommand.ExecuteArrayInt64("SELECT [Big]" + strRows, CommandType.Text));
            Assert.Equal(new[] { new DateTime(2024, 1, 2, 3, 4, 5), new DateTime(2024, 2, 3) }, SqlCommand.ExecuteArrayDateTime("SELECT [Day]" + strRows, CommandType.Text));
            Assert.Equal(new[] { OrdersFixture.objFirstCode, OrdersFixture.objSecondCode }, SqlCommand.ExecuteArrayGuid("SELECT [Code]" + strRows, CommandType.Text));
            Assert.Equal(new[] { 2.5m, 4m }, SqlCommand.ExecuteArrayDecimal("SELECT [Price]" + strRows, CommandType.Text));
            Assert.Equal(new[] { 0.5, 1.5 }, SqlCommand.ExecuteArrayDouble("SELECT [Ratio]" + strRows, CommandType.Text));
            Assert.Equal(new byte[] { 7, 9 }, SqlCommand.ExecuteArrayByte("SELECT [Small]" + strRows, CommandType.Text));
            Assert.Equal(new[] { "one", "two" }, SqlCommand.ExecuteArrayString("SELECT [Name]" + strRows, CommandType.Text));
            // The first column is the key and the second the value, so key 2 gives two.
            Assert.Equal("two", SqlCommand.ExecuteDictionary<int, string>("SELECT [Id], [Name]" + strRows, CommandType.Text)[2]);
            // Both columns are Name; the test expects the key ONE to return the value one.
            Assert.Equal("one", SqlCommand.ExecuteStringDictionary("SELECT [Name], [Name]" + strRows, CommandType.Text)["ONE"]);
            using (SqlCommand objCommand = Command("SELECT [Id]" + strRows))
            {
                Assert.Equal(new List<int> { 1, 2 }, objCommand.ExecuteList<int>());
                Assert.Equal(new List<int> { 1, 2 }, objCommand.ExecuteListInt32());
                objCommand.CommandText = "SELECT [Qty]" + strRows;
                Assert.Equal(new List<short> { 3, 5 }, objCommand.ExecuListInt16());
                objCommand.CommandText = "SELECT [Big]" + strRows;
                Assert.Equal(new List<long> { 3000000000L, 5L }, objCommand.ExecuteListInt64());
                objCommand.CommandText = "SELECT [Day]" + strRows;
                Assert.Equal(2, objCommand.ExecuteListDateTime().Count);
                objCommand.CommandText = "SELECT [Code]" + strRows;
                Assert.Equal(OrdersFixture.objSecondCode, objCommand.ExecuteListGuid()[1]);
                objCommand.CommandText = "SELECT [Price]" + strRows;
                Assert.Equal(new List<decimal> { 2.5m, 4m }, objCommand.ExecutListDecimal());
                objCommand.CommandText = "SELECT [Ratio]" + strRows;
                Assert.Equal(new List<double> { 0.5, 1.5 }, objCommand.ExecuteListDouble());
                objCommand.CommandText = "SELECT [Small]" + strRows;
                Assert.Equal(new List<byte> { 7, 9 }, objCommand.ExecuteListByte());
                objCommand.CommandText = "SELECT [Name]" + strRows;
                Assert.Equal(new List<string> { "one", "two" }, objCommand.ExecuteListString());
            }
        }

        [Fact]
        public void ReadsStoredProcedureReturnValues()
        {
            using (SqlCommand objCommand = new SqlCommand("dbo.add_one", CommandType.StoredProcedure, new SqlParameter("@a", 41)))
            {
                // A second AddReturnParameter call returns the same parameter instead of adding
                // another. ExecuteReturnValue fills it, so objReturn.Value is 42 afterwards.
                SqlParameter objReturn = objCommand.AddReturnParameter();
                Assert.Same(objReturn, objCommand.AddReturnParameter());
                Assert.Equal(42, objCommand.ExecuteReturnValue());
                Assert.Equal(42, objReturn.Value);
                // Each typed variant runs the procedure again and converts its return value to the
                // named type.
                Assert.Equal(42, objCommand.ExecuteReturnInt32());
                Assert.Equal(42L, objCommand.ExecuteReturnInt64());
                Assert.Equal((short)42, objCommand.ExecuteReturnInt16());
            }
            // The static helpers accept the procedure name with or without schema and brackets; 41
            // + 1 gives 42 each time, and the Int16 result compares equal to 42L after widening.
            Assert.Equal(42, SqlCommand.ExecuteReturnInt32("[dbo].[add_one]", CommandType.StoredProcedure, new SqlParameter("@a", 41)));
            Assert.Equal(42L, SqlCommand.ExecuteReturnInt64("add_one", CommandType.StoredProcedure, new SqlParameter("@a", 41)));
            Assert.Equal(42L, SqlCommand.ExecuteReturnInt16("add_one", CommandType.StoredProcedure, new SqlParameter("@a", 41)));
        }

        [Fact]
        public void TransactionsCommitRollBackAndGuardClose()
        {
            MakeTable("Transactions");
            using (SqlCommand objCommand = Command("INSERT INTO [Transactions] VALUES (1)"))
            {
                objCommand.BeginTransaction();
                Assert.True(objCommand.IsTransactioned);
                objCommand.ExecuteNonQuery();
                // The message is checked exactly; Close throws while the transaction is open and
                // leaves it for Rollback.
                DataException objError = Assert.Throws<DataException>(() => objCommand.Close());
                Assert.Equal("An error was signaled, and the transaction was taken back. Close connection failed, resource can't release.", objError.Message);
                objCommand.Rollback();
                Assert.False(objCommand.IsTransactioned);

                objCommand.BeginTransaction(IsolationLevel.Serializable);
                objCommand.CommandText = "INSERT INTO [Transactions] VALUES (2)";
                objCommand.ExecuteNonQuery();
                // This read runs inside the serializable transaction on the same connection.
                objCommand.CommandText = "SELECT [Flag] FROM [Orders] WHERE [Id] = 1";
                Assert.True(objCommand.ExecuteBoolean());
                objCommand.Commit();
            }
            // Only row 2 survives, because row 1 was rolled back.
            Assert.Equal(new[] { 2 }, SqlCommand.ExecuteArrayInt32("SELECT [Id] FROM [Transactions]", CommandType.Text));

            using (SqlConnection objConnection = new SqlConnection(ConfigurationManager.ConnectionStrings["Privovik"].ConnectionString))
            {
                objConnection.Open();
                SqlTransaction objTransaction = objConnection.BeginTransaction();
                // Given only a transaction, the wrapper reports IsTransactioned, and its Rollback
                // discards row 3.
                using (SqlCommand objCommand = new SqlCommand(objTransaction, "INSERT INTO [Transactions] VALUES (3)", CommandType.Text))
                {
                    Assert.True(objCommand.IsTransactioned);
                    objCommand.ExecuteNonQuery();
                    objCommand.Rollback();
                }

                // The caller's connection and transaction outlive the wrapper.
                objTransaction = objConnection.BeginTransaction();
                using (SqlCommand objCommand = new SqlCommand(objConnection, objTransaction, "INSERT INTO [Transactions] VALUES (4)", CommandType.Text))
                {
                    objCommand.ExecuteNonQuery();
                }
                // The caller commits after the wrapper is disposed, so row 4 is kept.
                objTransaction.Commit();
            }
            // Rows 2 and 4 remain, so the count is 2.
            Assert.Equal(2, SqlCommand.ExecuteInt32("SELECT count(*) FROM [Transactions]", CommandType.Text));
        }

        [Fact]
        public async Task StaticHelpersRunOneCall()
        {
            // Named @ parameters bind by name, so @Id = 2 selects row 2.
            SqlParameter objId = new SqlParameter("@Id", 2);
            Assert.Equal("two", SqlCommand.ExecuteDataTable("SELECT [Name] FROM [Orders] WHERE [Id] = @Id", CommandType.Text, objId).Rows[0][0]);
            Assert.Equal("T", SqlCommand.ExecuteDataTable("T", "SELECT 1", CommandType.Text).TableName);
            Assert.Single(SqlCommand.ExecuteDataSet("SELECT 1", CommandType.Text).Tables);
            Assert.Equal(5, SqlCommand.ExecuteNInt32("SELECT [Qty] FROM [Orders] WHERE [Id] = @Id", CommandType.Text, new SqlParameter("@Id", 2)));
            Assert.False(SqlCommand.ExecuteNBool("SELECT [Flag] FROM [Orders] WHERE [Id] = 2", CommandType.Text));
            Assert.Equal(3, (await SqlCommand.ExecuteDataSetAsync("SELECT [Id] FROM [Orders]", CommandType.Text)).Tables[0].Rows.Count);
            Assert.Equal(3, (await SqlCommand.ExecuteDataTableAsync("SELECT [Id] FROM [Orders]", CommandType.Text)).Rows.Count);
            Assert.Equal("N", (await SqlCommand.ExecuteDataTableAsync("N", "SELECT 1", CommandType.Text)).TableName);
            using (SqlDataReader objReader = SqlCommand.ExecuteReader(CommandBehavior.CloseConnection, "SELECT [Name] FROM [Orders] WHERE [Id] = 1", CommandType.Text))
            {
                Assert.True(objReader.Read());
                Assert.Equal("one", objReader.GetString(0));
            }
            // Without CloseConnection the test still expects closing the reader to close its
            // connection. It reads that connection through the non-public Connection property of
            // SqlDataReader via reflection.
            SqlDataReader objPlain = SqlCommand.ExecuteReader("SELECT [Name] FROM [Orders] WHERE [Id] = 2", CommandType.Text);
            SqlConnection objReaderConnection = (SqlConnection)typeof(SqlDataReader).GetProperty("Connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objPlain);
            Assert.True(objPlain.Read());
            Assert.Equal("two", objPlain.GetString(0));
            objPlain.Close();
            Assert.Equal(ConnectionState.Closed, objReaderConnection.State);
        }

        [Fact]
        public void XmlListParametersCanBeRead()
        {
            // xpath collects the text of every l/i element in the XML parameter and string_agg
            // joins them with commas, so each helper is checked by the element texts it produced.
            string strSql = "SELECT string_agg(x::text, ',') FROM unnest(xpath('/l/i/text()', @List)) x";
            Assert.Equal("1,2,3", SqlCommand.ExecuteString(strSql, CommandType.Text, new SqlParameter("@List", SqlDbType.Xml) { Value = SqlCommand.GetSqlXml(new[] { 1, 2, 3 }) }));
            // The format string applies to each value: {0:D4} pads 7 to 0007 and 12 to 0012.
            Assert.Equal("0007,0012", SqlCommand.ExecuteString(strSql, CommandType.Text, new SqlParameter("@List", SqlDbType.Xml) { Value = SqlCommand.GetSqlXmlFormated(new[] { 7, 12 }, "{0:D4}") }));
            // Each array string is used as a format with the extra argument 5, so id-{0} becomes
            // id-5.
            Assert.Equal("id-5", SqlCommand.ExecuteString(strSql, CommandType.Text, new SqlParameter("@List", SqlDbType.Xml) { Value = SqlCommand.GetSqlXml(new[] { "id-{0}" }, 5) }));
            // A plain string argument is taken as XML text as given.
            Assert.Equal("a", SqlCommand.ExecuteString(strSql, CommandType.Text, new SqlParameter("@List", SqlDbType.Xml) { Value = SqlCommand.GetSqlXml("<l><i>a</i></l>") }));
        }

        [Fact]
        public void BuildsFullTextConditions()
        {
            // Each word is quoted and gets a trailing * when the last argument is true; words are
            // joined by the operator with no spaces.
            Assert.Equal("\"red*\"OR\"car*\"", SqlCommand.MakeContainsSearchCondition("red car", ' ', SqlCommand.FTSOperators.OR, true));
            // The test expects the apostrophe in O'Neil to become a space and the lone - term to
            // be dropped.
            Assert.Equal("\"O Neil\"AND\"x\"", SqlCommand.MakeContainsSearchCondition("O'Neil,-,x", new[] { ',' }, SqlCommand.FTSOperators.AND, false));
            // In the NEAR form the apostrophe is removed instead, and the distance and flag are
            // written as 5 and TRUE.
            Assert.Equal("NEAR ((\"a\",\"ONeil\"), 5, TRUE)", SqlCommand.MakeContainsNearSearchCondition("a O'Neil", ' ', 5, true));
            // Without a distance and flag, the output uses MAX and FALSE.
            Assert.Equal("NEAR ((\"a\",\"b\"), MAX, FALSE)", SqlCommand.MakeContainsNearSearchCondition("a;b", new[] { ';' }));
            // A single term gives just the quoted term, with no NEAR wrapper.
            Assert.Equal("\"solo\"", SqlCommand.MakeContainsNearSearchCondition(new[] { "solo" }));
        }

        [Fact]
        public void ReaderExtensionsReadTypedValues()
        {
            // Rows 1 and 3 are read so Get<T> is checked on both a filled row and an all-NULL row,
            // by name and by ordinal.
            using (SqlCommand objCommand = Command("SELECT [Id], [Name], [Price] FROM [Orders] WHERE [Id] IN (1, 3) ORDER BY [Id]"))
            using (SqlDataReader objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection))
            {
                Assert.True(objReader.Read());
                Assert.Equal("one", objReader.Get<string>("Name"));
                Assert.Equal(2.5m, objReader.Get<decimal>(2));
                Assert.True(objReader.Read());
                // On NULL, Get<string> and Get<decimal?> give null while Get<decimal> gives 0.
                Assert.Null(objReader.Get<string>("Name"));
                Assert.Equal(0m, objReader.Get<decimal>("Price"));
                Assert.Null(objReader.Get<decimal?>(2));
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void NullableMethodsGiveNullOnNullAndOnNoRows()
        {
            // Each check runs twice, once on row 3 where the column is NULL and once on a query
            // with no rows; both give null from the N-prefixed methods and 0 from ExecuteInt32.
            foreach (string strWhere in new[] { " FROM [Orders] WHERE [Id] = 3", " FROM [Orders] WHERE [Id] < 0" })
            {
                using (SqlCommand objCommand = Command("SELECT [Qty]" + strWhere))
                {
                    Assert.Null(objCommand.ExecuteNInt32());
                    Assert.Null(objCommand.ExecuteNInt64());
                    Assert.Equal(0, objCommand.ExecuteInt32());
                    objCommand.CommandText = "SELECT [Day]" + strWhere;
                    Assert.Null(objCommand.ExecuteNDateTime());
                    objCommand.CommandText = "SELECT [Code]" + strWhere;
                    Assert.Null(objCommand.ExecuteNGuid());
                    objCommand.CommandText = "SELECT [Price]" + strWhere;
                    Assert.Null(objCommand.ExecuteNDecimal());
                    objCommand.CommandText = "SELECT [Ratio]" + strWhere;
                    Assert.Null(objCommand.ExecuteNDouble());
                    objCommand.CommandText = "SELECT [Flag]" + strWhere;
                    Assert.Null(objCommand.ExecuteNBool());
                }
            }
            // ExecuteString tells the two cases apart: no rows gives null, but a NULL value gives
            // string.Empty.
            Assert.Null(SqlCommand.ExecuteString("SELECT [Name] FROM [Orders] WHERE [Id] < 0", CommandType.Text));
            Assert.Equal(string.Empty, SqlCommand.ExecuteString("SELECT [Name] FROM [Orders] WHERE [Id] = 3", CommandType.Text));
        }

        [Fact]
        public void StaticReaderOutlivesItsWrapper()
        {
            List<int> objIds = new List<int>();
            using (SqlDataReader objReader = SqlCommand.ExecuteReader(CommandBehavior.CloseConnection, "SELECT [Id] FROM [Orders] ORDER BY [Id]", CommandType.Text))
            {
                // Forces a collection and runs pending finalizers before reading, so any wrapper
                // object no longer referenced is finalized while the reader is open; the test
                // expects all three ids afterward.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                while (objReader.Read())
                {
                    objIds.Add(objReader.GetInt32(0));
                }
            }
            Assert.Equal(new List<int> { 1, 2, 3 }, objIds);
        }

        [Fact]
        public void SqlErrorSurfacesAsSqlException()
        {
            // A server error reaches the caller as SqlException; the test expects the table name
            // in lower case in its message.
            SqlException objError = Assert.Throws<SqlException>(() => SqlCommand.ExecuteNonQuery("SELECT * FROM [NoSuchTable]", CommandType.Text));
            Assert.Contains("nosuchtable", objError.Message);
        }

        #endregion
    }
}
