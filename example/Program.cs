/*
 * Recreates a Fruit table, fills it with three rows through one reused SqlCommand, reads them back
 * into a DataTable and prints them, then prints the table names that SqlInformation reports. It
 * then reads the names again through an OleDbCommand on the connection string named OleDb and
 * writes the same DataTable to a workbook. The table must exist before the inserts, and the export
 * reuses the DataTable read earlier rather than querying again.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using Privovik.Data.ExcelClient;
using Privovik.Data.SqlClient;
using OleDbCommand = Privovik.Data.OleDbClient.OleDbCommand;
using SqlCommand = Privovik.Data.SqlClient.SqlCommand;

namespace Privovik.Example
{
    /// <summary>
    /// Writes a few rows with SqlCommand, reads them back with SqlCommand and OleDbCommand, lists
    /// the tables with SqlInformation and exports the rows with ExcelExport to the given path.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument, the workbook is fruit.xlsx in the current directory.
            string strOutput = args.Length > 0 ? args[0] : "fruit.xlsx";

            SqlCommand.ExecuteNonQuery("DROP TABLE IF EXISTS [Fruit]; CREATE TABLE [Fruit] ([Id] int PRIMARY KEY, [Name] varchar(30), [Price] decimal(8,2))", CommandType.Text);
            using (SqlCommand objCommand = new SqlCommand())
            {
                objCommand.CommandText = "INSERT INTO [Fruit] VALUES (@Id, @Name, @Price)";
                string[] objNames = { "Apple", "Pear", "Plum" };
                for (int i = 0; i < objNames.Length; i++)
                {
                    // The parameters are cleared on each pass, so every INSERT carries only this
                    // row's three values.
                    objCommand.Parameters.Clear();
                    objCommand.Parameters.AddWithValue("@Id", i + 1);
                    objCommand.Parameters.AddWithValue("@Name", objNames[i]);
                    // Ids 1, 2 and 3 get the prices 1.25, 2.50 and 3.75.
                    objCommand.Parameters.AddWithValue("@Price", 1.25m * (i + 1));
                    objCommand.ExecuteNonQuery();
                }
            }
            Console.WriteLine("SqlCommand inserted 3 rows into Fruit.");

            DataTable objTable = SqlCommand.ExecuteDataTable("Fruit", "SELECT [Id], [Name], [Price] FROM [Fruit] ORDER BY [Id]", CommandType.Text);
            foreach (DataRow objRow in objTable.Rows)
            {
                // {1,-6} left-aligns the name in six characters, so the prices line up.
                Console.WriteLine("  {0}  {1,-6} {2}", objRow["Id"], objRow["Name"], objRow["Price"]);
            }
            Console.WriteLine("SqlInformation tables: " + string.Join(", ", SqlInformation.GetTablesName()));

            // If the configuration has no OleDb connection string, the indexer returns null and
            // this line throws NullReferenceException.
            using (OleDbCommand objCommand = new OleDbCommand(ConfigurationManager.ConnectionStrings["OleDb"].ConnectionString, "SELECT name FROM dbo.fruit ORDER BY id"))
            {
                Console.WriteLine("OleDbCommand read: " + string.Join(", ", objCommand.ExecuteArrayString()));
            }

            using (ExcelExport objExport = new ExcelExport(ExcelExport.Format.XLSX))
            using (FileStream objFile = File.Create(strOutput))
            {
                objExport.ExportToWorkbook(objTable, "Fruit");
                objExport.Write(objFile);
            }
            Console.WriteLine("ExcelExport wrote " + Path.GetFullPath(strOutput));
        }
    }
}
