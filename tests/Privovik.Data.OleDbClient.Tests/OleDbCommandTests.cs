/*
 * Exercises the OleDbCommand wrapper against a database that speaks PostgreSQL SQL, reached
 * through an OLE DB connection string from the "Privovik" configuration entry. OleOrdersFixture
 * builds ole_orders once for the test class before any test runs. The table holds two filled rows
 * and a third row with every column but id NULL. Tests use instance calls, where one command
 * object is reused by changing CommandText between executions. They also use static helpers that
 * take text and a CommandType and build a command per call. ROWS and FIRST are SQL tails appended
 * to a single column name, so each query returns one column.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using Xunit;
using OleDbCommand = Privovik.Data.OleDbClient.OleDbCommand;

namespace Privovik.Data.OleDbClient.Tests
{
    /// <summary>
    /// A subclass that supplies its connection, as a program's own command class would.
    /// </summary>
    public class PrivovikCommand : OleDbCommand
    {
        /// <summary>
        /// Text, type and parameters pass to the base constructor unchanged; the test expects the
        /// connection string to come from the SetConnectionString override below.
        /// </summary>
        public PrivovikCommand(string CommandText, CommandType CmdType, params OleDbParameter[] Params)
            : base(CommandText, CmdType, Params)
        {
        }

        public override void SetConnectionString()
        {
            // Swaps the database name in the configured string so the command reaches
            // privovik_other; if the configured text does not contain Database=privovik exactly,
            // Replace changes nothing and the configured database is used.
            ConnectionString = ConfigurationManager.ConnectionStrings["Privovik"].ConnectionString.Replace("Database=privovik", "Database=privovik_other");
        }
    }

    /// <summary>
    /// Makes the table these tests read, in PostgreSQL through the OLE DB stand-in.
    /// </summary>
    public class OleOrdersFixture
    {
        /// <summary>
        /// xUnit creates this fixture once for OleDbCommandTests and shares it across all its
        /// tests, so the table is rebuilt once per test run, not once per test.
        /// </summary>
        public OleOrdersFixture()
        {
            // Dropping first lets the fixture run again against a database left from an earlier
            // run; both statements travel in one call separated by a semicolon.
            OleDbCommand.ExecuteNonQuery("DROP TABLE IF EXISTS ole_orders; CREATE TABLE ole_orders (id int PRIMARY KEY, name varchar(50), price numeric(10,2), qty smallint, big bigint, ratio float8, flag boolean, day timestamp, small sys.tinyint, data bytea)", CommandType.Text);
            // Row 3 is NULL in every column but id, so ROWS and FIRST never select it while the
            // null-rule tests read it on purpose; big in row 1 is above Int32.MaxValue, which
            // makes the Int64 reads meaningful.
            OleDbCommand.ExecuteNonQuery("INSERT INTO ole_orders VALUES (1, 'one', 2.5, 3, 3000000000, 0.5, true, '2024-01-02 03:04:05', 7, '\\x0102'), (2, 'two', 4, 5, 5, 1.5, false, '2024-02-03', 9, NULL), (3, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL)", CommandType.Text);
        }
    }

    public class OleDbCommandTests : IClassFixture<OleOrdersFixture>
    {
        /// <summary>
        /// Selects rows 1 and 2 in id order, leaving out the all-NULL row 3, so array results have
        /// exactly two entries.
        /// </summary>
        private const string ROWS = " FROM ole_orders WHERE id < 3 ORDER BY id";
        private const string FIRST = " FROM ole_orders WHERE id = 1";

        /// <summary>
        /// Builds a command from the configured connection string and the given text; the caller
        /// owns the command and disposes it with using.
        /// </summary>
        private static OleDbCommand Command(string strCommandText)
        {
            return new OleDbCommand(ConfigurationManager.ConnectionStrings["Privovik"].ConnectionString, strCommandText);
        }

        #region Jobs

        [Fact]
        public void ConnectionStringComesFromSubclassArgumentOrConfig()
        {
            // The subclass override points the command at privovik_other.
            using (PrivovikCommand objCommand = new PrivovikCommand("SELECT current_database()", CommandType.Text))
            {
                Assert.Equal("privovik_other", objCommand.ExecuteString());
            }
            // With only a connection string, CommandText is set afterward and the configured
            // database privovik is used.
            using (OleDbCommand objCommand = new OleDbCommand(ConfigurationManager.ConnectionStrings["Privovik"].ConnectionString))
            {
                objCommand.CommandText = "SELECT current_database()";
                Assert.Equal("privovik", objCommand.ExecuteString());
            }
            // With text and type but no connection string, the expected privovik result shows the
            // command falls back to the configuration entry.
            using (OleDbCommand objCommand = new OleDbCommand("SELECT current_database()", CommandType.Text))
            {
                Assert.Equal("privovik", objCommand.ExecuteString());
            }
        }

        [Fact]
        public void RunsStatementsWithPositionalParametersAndTypedScalars()
        {
            OleDbCommand.ExecuteNonQuery("DROP TABLE IF EXISTS ole_pairs; CREATE TABLE ole_pairs (a int, b varchar(10))", CommandType.Text);
            using (OleDbCommand objCommand = Command("INSERT INTO ole_pairs VALUES (?, ?), (?, ?)"))
            {
                // OLE DB binds ? markers by position, so the names b, a, a, b are ignored and the
                // rows become (1, 'x') and (2, 'y'); ExecuteNonQuery reports 2, and ordering by a
                // aggregates b as x,y.
                objCommand.Parameters.Add(new OleDbParameter("b", 1));
                objCommand.Parameters.Add(new OleDbParameter("a", "x"));
                objCommand.Parameters.Add(new OleDbParameter("a", 2));
                objCommand.Parameters.Add(new OleDbParameter("b", "y"));
                Assert.Equal(2, objCommand.ExecuteNonQuery());
            }
            Assert.Equal("x,y", OleDbCommand.ExecuteString("SELECT string_agg(b, ',' ORDER BY a) FROM ole_pairs", CommandType.Text));

            using (OleDbCommand objCommand = Command("SELECT id" + FIRST))
            {
                // ExecuteScalar returns the boxed int; the typed variants below read the same kind
                // of single cell, and the command is reused by changing CommandText between calls.
                Assert.Equal(1, objCommand.ExecuteScalar());
                Assert.Equal(1, objCommand.ExecuteInt32());
                Assert.Equal(1, objCommand.ExecuteNInt32());
                objCommand.CommandText = "SELECT flag" + FIRST;
                Assert.True(objCommand.ExecuteBoolean());
                Assert.True(objCommand.ExecuteNBool());
                objCommand.CommandText = "SELECT day" + FIRST;
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), objCommand.ExecuteNDateTime());
                objCommand.CommandText = "SELECT qty" + FIRST;
                Assert.Equal(3, objCommand.ExecuteInt16());
                objCommand.CommandText = "SELECT big" + FIRST;
                // 3000000000 exceeds Int32.MaxValue, so this only passes if the value is read as
                // 64-bit.
                Assert.Equal(3000000000L, objCommand.ExecuteInt64());
                objCommand.CommandText = "SELECT price" + FIRST;
                Assert.Equal(2.5m, objCommand.ExecuteDecimal());
                objCommand.CommandText = "SELECT ratio" + FIRST;
                Assert.Equal(0.5, objCommand.ExecuteDouble());
                objCommand.CommandText = "SELECT small" + FIRST;
                Assert.Equal(7, objCommand.ExecuteByte());
                objCommand.CommandText = "SELECT data" + FIRST;
                Assert.Equal(new byte[] { 1, 2 }, objCommand.ExecuteBytes());
                objCommand.CommandText = "SELECT name" + FIRST;
                Assert.Equal("one", objCommand.ExecuteString());
            }
        }

        [Fact]
        public void ReturnsArrays()
        {
            using (OleDbCommand objCommand = Command("SELECT qty" + ROWS))
            {
                Assert.Equal(new short[] { 3, 5 }, objCommand.ExecuteArrayInt16());
                objCommand.CommandText = "SELECT id" + ROWS;
                Assert.Equal(new[] { 1, 2 }, objCommand.ExecuteArrayInt32());
                objCommand.CommandText = "SELECT big" + ROWS;
                Assert.Equal(new[] { 3000000000L, 5L }, objCommand.ExecuteArrayInt64());
                objCommand.CommandText = "SELECT price" + ROWS;
                Assert.Equal(new[] { 2.5m, 4m }, objCommand.ExecuteArrayDecimal());
                objCommand.CommandText = "SELECT ratio" + ROWS;
                Assert.Equal(new[] { 0.5, 1.5 }, objCommand.ExecuteArrayDouble());
                objCommand.CommandText = "SELECT small" + ROWS;
                Assert.Equal(new byte[] { 7, 9 }, objCommand.ExecuteArrayByte());
                objCommand.CommandText = "SELECT name" + ROWS;
                Assert.Equal(new[] { "one", "two" }, objCommand.ExecuteArrayString());
            }
        }

        [Fact]
        public void ReturnsTablesAndReaders()
        {
            using (OleDbCommand objCommand = Command("SELECT id, name" + ROWS))
            {
                // Row index 1 is id 2 because ROWS orders by id.
                Assert.Equal("two", objCommand.ExecuteDataSet().Tables[0].Rows[1]["name"]);
                DataTable objTable = objCommand.ExecuteDataTable("Named");
                Assert.Equal("Named", objTable.TableName);
                Assert.Equal(2, objTable.Rows.Count);
                Assert.Equal(1, objCommand.ExecuteDataTable().Rows[0]["id"]);
                // Disposing this reader closes the connection because of CloseConnection; the test
                // expects the next ExecuteReader on the same command to still work.
                using (OleDbDataReader objReader = objCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    Assert.True(objReader.Read());
                    Assert.Equal("one", objReader.GetString(1));
                }
                using (OleDbDataReader objReader = objCommand.ExecuteReader())
                {
                    Assert.True(objReader.Read());
                    Assert.Equal(1, objReader["id"]);
                }
            }
        }

        [Fact]
        public void TransactionsCommitRollBackAndGuardClose()
        {
            OleDbCommand.ExecuteNonQuery("DROP TABLE IF EXISTS ole_transactions; CREATE TABLE ole_transactions (id int)", CommandType.Text);
            using (OleDbCommand objCommand = Command("INSERT INTO ole_transactions VALUES (1)"))
            {
                // Inside the transaction, Close throws a DataException with this exact message
                // instead of closing, and the transaction stays open so Rollback can still run.
                objCommand.BeginTransaction();
                Assert.True(objCommand.IsTransactioned);
                objCommand.ExecuteNonQuery();
                DataException objError = Assert.Throws<DataException>(() => objCommand.Close());
                Assert.Equal("No se puede cerrar la conexión, se está trabajando en una transacción.", objError.Message);
                // Rollback discards row 1 and clears IsTransactioned.
                objCommand.Rollback();
                Assert.False(objCommand.IsTransactioned);

                objCommand.BeginTransaction(IsolationLevel.Serializable);
                objCommand.CommandText = "INSERT INTO ole_transactions VALUES (2)";
                objCommand.ExecuteNonQuery();
                // These reads run inside the open transaction, so they see the uncommitted row 2;
                // row 1 was rolled back, so the array holds only 2.
                objCommand.CommandText = "SELECT id = 2 FROM ole_transactions";
                Assert.True(objCommand.ExecuteBoolean());
                objCommand.CommandText = "SELECT id FROM ole_transactions";
                Assert.Equal(new[] { 2 }, objCommand.ExecuteArrayInt32());
                objCommand.Commit();
            }
            // A separate static call on its own connection sees row 2 only because Commit ran.
            Assert.Equal(new[] { 2 }, OleDbCommand.ExecuteArrayInt32("SELECT id FROM ole_transactions", CommandType.Text));
        }

        [Fact]
        public void StaticHelpersRunOneCall()
        {
            // Each static helper opens, runs and closes its own command; the ? marker binds by
            // position as in the instance test.
            Assert.Equal(1, OleDbCommand.ExecuteScalar("SELECT id" + FIRST, CommandType.Text));
            Assert.True(OleDbCommand.ExecuteBoolean("SELECT flag" + FIRST, CommandType.Text));
            Assert.Equal(3, OleDbCommand.ExecuteInt16("SELECT qty" + FIRST, CommandType.Text));
            Assert.Equal(1, OleDbCommand.ExecuteInt32("SELECT id FROM ole_orders WHERE id = ?", CommandType.Text, new OleDbParameter("id", 1)));
            Assert.Equal(1, OleDbCommand.ExecuteNInt32("SELECT id" + FIRST, CommandType.Text));
            Assert.False(OleDbCommand.ExecuteNBool("SELECT flag FROM ole_orders WHERE id = 2", CommandType.Text));
            Assert.Equal(3000000000L, OleDbCommand.ExecuteInt64("SELECT big" + FIRST, CommandType.Text));
            Assert.Equal(2.5m, OleDbCommand.ExecuteDecimal("SELECT price" + FIRST, CommandType.Text));
            Assert.Equal(0.5, OleDbCommand.ExecuteDouble("SELECT ratio" + FIRST, CommandType.Text));
            Assert.Equal(7, OleDbCommand.ExecuteByte("SELECT small" + FIRST, CommandType.Text));
            Assert.Equal(new byte[] { 1, 2 }, OleDbCommand.ExecuteBytes("SELECT data" + FIRST, CommandType.Text));
            Assert.Equal(new short[] { 3, 5 }, OleDbCommand.ExecuteArrayInt16("SELECT qty" + ROWS, CommandType.Text));
            Assert.Equal(new[] { 3000000000L, 5L }, OleDbCommand.ExecuteArrayInt64("SELECT big" + ROWS, CommandType.Text));
            Assert.Equal(new[] { 2.5m, 4m }, OleDbCommand.ExecuteArrayDecimal("SELECT price" + ROWS, CommandType.Text));
            Assert.Equal(new[] { 0.5, 1.5 }, OleDbCommand.ExecuteArrayDouble("SELECT ratio" + ROWS, CommandType.Text));
            Assert.Equal(new byte[] { 7, 9 }, OleDbCommand.ExecuteArrayByte("SELECT small" + ROWS, CommandType.Text));
            Assert.Equal(new[] { "one", "two" }, OleDbCommand.ExecuteArrayString("SELECT name" + ROWS, CommandType.Text));
            // SELECT 1 yields exactly one table.
            Assert.Single(OleDbCommand.ExecuteDataSet("SELECT 1", CommandType.Text).Tables);
            Assert.Equal(2, OleDbCommand.ExecuteDataTable("SELECT id" + ROWS, CommandType.Text).Rows.Count);
            Assert.Equal("T", OleDbCommand.ExecuteDataTable("T", "SELECT 1", CommandType.Text).TableName);
            // Two Read calls succeed because ROWS returns two rows; CloseConnection closes the
            // helper's connection when the reader is disposed.
            using (OleDbDataReader objReader = OleDbCommand.ExecuteReader(CommandBehavior.CloseConnection, "SELECT name" + ROWS, CommandType.Text))
            {
                Assert.True(objReader.Read());
                Assert.Equal("one", objReader.GetString(0));
                Assert.True(objReader.Read());
            }
            using (OleDbDataReader objReader = OleDbCommand.ExecuteReader("SELECT name" + FIRST, CommandType.Text))
            {
                Assert.True(objReader.Read());
                Assert.Equal("one", objReader[0]);
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void NullGivesZeroInPlainAndNullInNullableMethods()
        {
            // Row 3 holds NULL in every column but id.
            const string NULLS = " FROM ole_orders WHERE id = 3";
            // Plain numeric methods map NULL to 0, while the N-prefixed methods, ExecuteBytes and
            // ExecuteString return null.
            Assert.Equal(0, OleDbCommand.ExecuteInt32("SELECT qty" + NULLS, CommandType.Text));
            Assert.Equal(0m, OleDbCommand.ExecuteDecimal("SELECT price" + NULLS, CommandType.Text));
            Assert.Equal(0, OleDbCommand.ExecuteDouble("SELECT ratio" + NULLS, CommandType.Text));
            Assert.Null(OleDbCommand.ExecuteNInt32("SELECT qty" + NULLS, CommandType.Text));
            Assert.Null(OleDbCommand.ExecuteNBool("SELECT flag" + NULLS, CommandType.Text));
            Assert.Null(OleDbCommand.ExecuteBytes("SELECT data" + NULLS, CommandType.Text));
            Assert.Null(OleDbCommand.ExecuteString("SELECT name" + NULLS, CommandType.Text));
            // A query with no rows also gives null from ExecuteString.
            Assert.Null(OleDbCommand.ExecuteString("SELECT name FROM ole_orders WHERE id < 0", CommandType.Text));
            // Without the ROWS tail, row 3 is included, and its NULL stays as a null entry rather
            // than being dropped.
            Assert.Equal(new[] { "one", "two", null }, OleDbCommand.ExecuteArrayString("SELECT name FROM ole_orders ORDER BY id", CommandType.Text));
            using (OleDbCommand objCommand = Command("SELECT day" + NULLS))
            {
                Assert.Null(objCommand.ExecuteNDateTime());
            }
        }

        [Fact]
        public void StaticReaderOutlivesItsWrapper()
        {
            List<int> objIds = new List<int>();
            using (OleDbDataReader objReader = OleDbCommand.ExecuteReader(CommandBehavior.CloseConnection, "SELECT id FROM ole_orders ORDER BY id", CommandType.Text))
            {
                // Forces a collection and runs pending finalizers before reading, so any wrapper
                // object no longer referenced is finalized while the reader is open; the test
                // expects all three ids to be read afterward.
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
        public void OtherProviderFailsAsUnregistered()
        {
            // A connection string naming another provider makes ExecuteScalar throw
            // InvalidOperationException instead of running the query.
            using (OleDbCommand objCommand = new OleDbCommand("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=x.accdb", "SELECT 1"))
            {
                Assert.Throws<InvalidOperationException>(() => objCommand.ExecuteScalar());
            }
        }

        #endregion
    }
}
