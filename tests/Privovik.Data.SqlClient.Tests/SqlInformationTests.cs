/*
 * Sets up a known catalog once for the test class and then checks the metadata that SqlInformation
 * reads back. CatalogFixture rebuilds the tables, comments, rows and synonyms in the default
 * database through one batch, then adds a table in the database named by the "Other" connection
 * string. Each test reads that state and expects exact names, counts and comments. Catalog names
 * come back lower case in these assertions, while synonym names keep their case.
 */
using System.Data;
using System.Linq;
using Xunit;
using SqlCommand = Privovik.Data.SqlClient.SqlCommand;

namespace Privovik.Data.SqlClient.Tests
{
    /// <summary>
    /// Makes the tables, comments and synonyms that the metadata tests read.
    /// </summary>
    public class CatalogFixture
    {
        public CatalogFixture()
        {
            // Dropping first lets reruns start clean. Clearing sys.synonyms leaves exactly two
            // entries, which the exact match on synonyms depends on. In [a]]b'c] the doubled
            // bracket escapes to the name a]b'c. This table and its x]y column check that names
            // holding a bracket or a quote survive quoting.
            SqlCommand.ExecuteNonQuery(
                "DROP TABLE IF EXISTS [Products], [Plain], [a]]b'c], [Sales].[Stock]; CREATE SCHEMA IF NOT EXISTS [Sales];" +
                "CREATE TABLE [Sales].[Stock] ([Ref] int GENERATED ALWAYS AS IDENTITY PRIMARY KEY, [Qty] int);" +
                "CREATE TABLE [Products] ([Id] int GENERATED ALWAYS AS IDENTITY PRIMARY KEY, [Title] varchar(40) NOT NULL, [Note] text);" +
                "CREATE TABLE [Plain] ([Code] int, [Label] varchar(10));" +
                "CREATE TABLE [a]]b'c] ([x]]y] int, [Other] int);" +
                "COMMENT ON TABLE [Products] IS 'Things we sell';" +
                "COMMENT ON TABLE [Plain] IS 'No identity';" +
                "COMMENT ON COLUMN [Products].[Title] IS 'Shown name';" +
                "COMMENT ON COLUMN [Products].[Note] IS 'Free text';" +
                "INSERT INTO [Products] ([Title]) VALUES ('a'), ('b'), ('c');" +
                "DELETE FROM sys.synonyms; INSERT INTO sys.synonyms VALUES ('Wares', '[dbo].[Products]'), ('Basic', '[dbo].[Plain]')", CommandType.Text);
            // Uses a second connection so the marker table lands in a separate database. IF NOT
            // EXISTS keeps it across runs, and it stays that database's only table.
            using (SqlCommand objCommand = new SqlCommand(SqlCommand.ConnectionStringSource.ConfigurationFile, "Other"))
            {
                objCommand.CommandText = "CREATE TABLE IF NOT EXISTS [Marker] ([Value] varchar(20))";
                objCommand.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Shares the stand-in's databases with SqlCommandTests, so the two classes don't run at once.
    /// </summary>
    [Collection("Stand-in databases")]
    public class SqlInformationTests : IClassFixture<CatalogFixture>
    {
        [Fact]
        public void ListsDatabasesAndServerVersion()
        {
            Assert.Contains("privovik_other", SqlInformation.GetDatabasesName());
            Assert.DoesNotContain("template1", SqlInformation.GetDatabasesName());
            // The list of names and the table of databases must describe the same set, so their
            // counts agree.
            Assert.Equal(SqlInformation.GetDatabasesName().Length, SqlInformation.GetDatabases().Rows.Count);
            Assert.StartsWith("09.00.", SqlInformation.ServerVersion());
        }

        [Fact]
        public void ListsTablesAndSynonyms()
        {
            Assert.Contains("products", SqlInformation.GetTablesName());
            Assert.Contains("plain", SqlInformation.GetTablesName("privovik", "dbo"));
            // A null database with a schema that owns nothing gives an empty list, not an error.
            Assert.Empty(SqlInformation.GetTablesName(null, "nobody"));
            Assert.Equal(new[] { "marker" }, SqlInformation.GetTablesName("privovik_other"));
            Assert.DoesNotContain("synonyms", SqlInformation.GetTablesName());
            Assert.Equal("marker", SqlInformation.GetTables("privovik_other").Rows[0]["TABLE_NAME"]);
            Assert.Equal(new[] { "Basic", "Wares" }, SqlInformation.GetSynonymsName());
        }

        [Fact]
        public void ListsColumnsFromCatalogAndFromQuery()
        {
            // The catalog lists the columns sorted by name: id, note, title.
            Assert.Equal(new[] { "id", "note", "title" }, SqlInformation.GetColumnsName(null, "dbo", "products"));
            Assert.Equal(3, SqlInformation.GetColumns(null, null, "products").Rows.Count);
            // Querying the table keeps declaration order instead, so x]y comes before other.
            Assert.Equal(new[] { "x]y", "other" }, SqlInformation.GetColumnsNameBySql(null, "a]b'c"));
            DataTable objColumns = SqlInformation.GetColumnsBySql("privovik", "Products");
            // Row 1 is the second declared column. Its varchar(40) is reported as character
            // varying(40), and its ordinal counts from 1.
            Assert.Equal("title", objColumns.Rows[1]["name"]);
            Assert.Equal("character varying(40)", objColumns.Rows[1]["system_type_name"]);
            Assert.Equal(2, objColumns.Rows[1]["column_ordinal"]);
        }

        [Fact]
        public void ReadsTableAndColumnComments()
        {
            Assert.Equal("Things we sell", SqlInformation.GetTablesComment(null, null)["products"]);
            Assert.Equal("No identity", SqlInformation.GetTablesComment("privovik", "dbo")["plain"]);
            Assert.Equal("Things we sell", SqlInformation.GetTableComment(null, null, "Products"));
            // A table with no comment yields null.
            Assert.Null(SqlInformation.GetTableComment(null, null, "a]b'c"));
            // Only Title and Note carry comments, so Id is absent and the count is 2.
            Assert.Equal(2, SqlInformation.GetColumnsComment(null, "dbo", "products").Count);
            Assert.Equal("Free text", SqlInformation.GetColumnsComment(null, null, "products")["note"]);
            Assert.Equal("Shown name", SqlInformation.GetColumnComment(null, null, "products", "title"));
        }

        [Fact]
        public void ReadsSizeKeysAndColumnProperties()
        {
            Assert.Equal(3, SqlInformation.GetTableSize("products"));
            // The bracketed, schema-qualified form is accepted too. Plain holds no rows.
            Assert.Equal(0, SqlInformation.GetTableSize("[dbo].[Plain]"));
            Assert.Equal(new[] { "id" }, SqlInformation.GetPrimaryKey(null, "dbo", "products"));
            Assert.Empty(SqlInformation.GetPrimaryKey(null, null, "plain"));
            // Id is the key and Title is NOT NULL, which leaves only note nullable.
            Assert.Equal(new[] { "note" }, SqlInformation.GetSpecificColumns(null, "dbo", "products", SqlInformation.ColumnProperty.AllowsNull));
            Assert.Empty(SqlInformation.GetSpecificColumns(null, null, "products", SqlInformation.ColumnProperty.IsRowGuidCol));
            // Without a table name, results are keyed by table and each value names the matching
            // columns.
            Assert.Equal("id", SqlInformation.GetSpecificColumns(null, "dbo", SqlInformation.ColumnProperty.IsIdentity)["products"]);
            Assert.Equal("id", SqlInformation.GetIdentityColumn(null, null, "products"));
            Assert.Equal("ref", SqlInformation.GetIdentityColumn(null, "sales", "stock"));
            // Several matches are joined with ", ". The test sorts them because their order is not
            // asserted.
            Assert.Equal(new[] { "code", "label" }, SqlInformation.GetSpecificColumns(null, "dbo", SqlInformation.ColumnProperty.AllowsNull)["plain"].Split(", ").OrderBy(strName => strName));
            Assert.Null(SqlInformation.GetIdentityColumn(null, null, "plain"));
        }
    }
}
