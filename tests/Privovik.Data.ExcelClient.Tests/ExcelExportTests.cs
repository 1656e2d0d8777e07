/*
 * Checks ExcelExport by building a small typed DataTable, exporting it through instance methods or
 * the static ExportToBytes helpers, then reading the bytes back with NPOI and asserting on sheet
 * names, header cells, cell types, data formats and Excel tables. Jobs cover DataTable, DataSet
 * and IDataReader sources, existing workbooks opened by path or stream, and table export. Rules
 * pin down the XLS row limit with continuation sheets, sheet-name cleaning and length, and the
 * errors for an XLS table or an unknown extension. Every export is reopened from its bytes, so the
 * assertions see what a saved file holds rather than in-memory objects.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Privovik.Data.ExcelClient;
using Xunit;

namespace Privovik.Data.ExcelClient.Tests
{
    public class ExcelExportTests
    {
        #region Helpers

        /// <summary>
        /// Six columns, one per value type the exporter must handle; Id's caption "Number" should
        /// head column 0, while Name's empty caption should make the header fall back to the column
        /// name. Row 1's date has no time part and row 2's has 10:30; row 2's TimeSpan also carries
        /// a whole day.
        /// </summary>
        private static DataTable MakeTable(string strName = "Sales")
        {
            DataTable objTable = new DataTable(strName);
            objTable.Columns.Add("Id", typeof(int)).Caption = "Number";
            objTable.Columns.Add("Price", typeof(decimal));
            objTable.Columns.Add("Paid", typeof(bool));
            objTable.Columns.Add("Day", typeof(DateTime));
            objTable.Columns.Add("Took", typeof(TimeSpan));
            objTable.Columns.Add("Name", typeof(string)).Caption = string.Empty;
            objTable.Rows.Add(1, 2.5m, true, new DateTime(2024, 3, 1), new TimeSpan(2, 3, 4), "one");
            objTable.Rows.Add(2, 7m, false, new DateTime(2024, 3, 1, 10, 30, 0), new TimeSpan(1, 2, 3, 4), "two");
            return objTable;
        }

        /// <summary>
        /// Picks the NPOI reader that matches the format (HSSF for XLS, XSSF for XLSX), so a byte
        /// stream in the wrong format fails to parse.
        /// </summary>
        private static IWorkbook Reopen(byte[] objBytes, ExcelExport.Format enuFormat)
        {
            using (MemoryStream objStream = new MemoryStream(objBytes))
            {
                return enuFormat == ExcelExport.Format.XLS ? (IWorkbook)new HSSFWorkbook(objStream) : new XSSFWorkbook(objStream);
            }
        }

        #endregion

        #region Jobs

        /// <summary>
        /// The same expectations hold for both formats.
        /// </summary>
        [Theory]
        [InlineData(ExcelExport.Format.XLS)]
        [InlineData(ExcelExport.Format.XLSX)]
        public void ExportsDataTableWithHeaderTypesAndFormats(ExcelExport.Format enuFormat)
        {
            using (ExcelExport objExport = new ExcelExport(enuFormat))
            {
                // Formats is keyed by column name and gives that column's data format string,
                // asserted on the Price cell below.
                objExport.Formats.Add("Price", "0.000");
                objExport.ExportToWorkbook(MakeTable(), "Sales");
                ISheet objSheet = Reopen(objExport.GetBytes(), enuFormat).GetSheet("Sales");

                IRow objHeader = objSheet.GetRow(0);
                Assert.Equal("Number", objHeader.GetCell(0).StringCellValue);
                Assert.Equal("Name", objHeader.GetCell(5).StringCellValue);
                // The header must be bold with a thin bottom border, the first row must be frozen
                // (split position 1), and the Name column must be widened from the default.
                Assert.True(objHeader.GetCell(0).CellStyle.GetFont(objSheet.Workbook).IsBold);
                Assert.Equal(BorderStyle.Thin, objHeader.GetCell(0).CellStyle.BorderBottom);
                Assert.Equal(1, objSheet.PaneInformation.HorizontalSplitPosition);
                Assert.True(objSheet.GetColumnWidth(5) != objSheet.DefaultColumnWidth * 256);

                IRow objFirst = objSheet.GetRow(1);
                IRow objSecond = objSheet.GetRow(2);
                Assert.Equal(CellType.Numeric, objFirst.GetCell(0).CellType);
                Assert.Equal(2.5, objFirst.GetCell(1).NumericCellValue);
                Assert.Equal("0.000", objFirst.GetCell(1).CellStyle.GetDataFormatString());
                // Booleans are written as the text "True"/"False", not as boolean cells.
                Assert.Equal("True", objFirst.GetCell(2).StringCellValue);
                Assert.Equal("False", objSecond.GetCell(2).StringCellValue);
                Assert.Equal(new DateTime(2024, 3, 1), objFirst.GetCell(3).DateCellValue);
                // Built-in format 14 is the date-only format and 22 is date with time, so the
                // format depends on whether the value has a time part: midnight on row 1, 10:30 on
                // row 2.
                Assert.Equal(14, objFirst.GetCell(3).CellStyle.DataFormat);
                Assert.Equal(22, objSecond.GetCell(3).CellStyle.DataFormat);
                // Row 2 holds 1 day 02:03:04 yet expects "02:03:04", so from a DataTable the day
                // part is not written.
                Assert.Equal("02:03:04", objFirst.GetCell(4).StringCellValue);
                Assert.Equal("02:03:04", objSecond.GetCell(4).StringCellValue);
                Assert.Equal("two", objSecond.GetCell(5).StringCellValue);
            }
        }

        /// <summary>
        /// With no Format argument, the reader helper writes XLS.
        /// </summary>
        [Fact]
        public void ExportsReaderOnceWithEvaluatedTimeFormula()
        {
            DataTable objTable = MakeTable();
            using (DataTableReader objReader = objTable.CreateDataReader())
            {
                IWorkbook objBook = Reopen(ExcelExport.ExportToBytes(objReader, "Reader"), ExcelExport.Format.XLS);
                ISheet objSheet = objBook.GetSheet("Reader");

                // The export must read the reader through to the end, leaving nothing for a
                // further Read.
                Assert.False(objReader.Read());
                Assert.Equal("Name", objSheet.GetRow(0).GetCell(5).StringCellValue);
                // LastRowNum is zero-based: header row 0 plus two data rows gives 2.
                Assert.Equal(2, objSheet.LastRowNum);
                // From a reader the TimeSpan column comes back numeric, in days: 02:03:04 is 7384
                // s / 86400 ≈ 0.085463. Row 2 (1.02:03:04) expects the same value, so the day is
                // dropped here too.
                Assert.Equal(CellType.Numeric, objSheet.GetRow(1).GetCell(4).CellType);
                Assert.Equal(new TimeSpan(2, 3, 4).TotalDays, objSheet.GetRow(1).GetCell(4).NumericCellValue, 6);
                Assert.Equal(new TimeSpan(2, 3, 4).TotalDays, objSheet.GetRow(2).GetCell(4).NumericCellValue, 6);
                Assert.Equal("True", objSheet.GetRow(1).GetCell(2).StringCellValue);
            }
        }

        [Fact]
        public void ExportsDataSetOneSheetPerTable()
        {
            DataSet objSet = new DataSet();
            objSet.Tables.Add(MakeTable("First"));
            objSet.Tables.Add(MakeTable("Second"));
            objSet.Tables.Add(MakeTable("Third"));

            // Two names for three tables: the first two sheets take the given names and the third
            // falls back to its table name.
            IWorkbook objBook = Reopen(ExcelExport.ExportToBytes(ExcelExport.Format.XLSX, objSet, new[] { "A", "B" }), ExcelExport.Format.XLSX);

            Assert.Equal(3, objBook.NumberOfSheets);
            Assert.Equal("A", objBook.GetSheetName(0));
            Assert.Equal("B", objBook.GetSheetName(1));
            Assert.Equal("Third", objBook.GetSheetName(2));
            Assert.Equal(2, objBook.GetSheet("Third").LastRowNum);
        }

        [Fact]
        public void ExportsDataTableAsExcelTable()
        {
            using (ExcelExport objExport = new ExcelExport(ExcelExport.Format.XLSX))
            {
                // The range spans six columns (A to F) and header plus two rows (1 to 3).
                XSSFTable objTable = objExport.ExportToWorkbookAsTable(MakeTable(), "Sales", tableStyle: "TableStyleMedium2");
                Assert.Equal("A1:F3", objTable.GetCTTable().@ref);

                XSSFWorkbook objBook = (XSSFWorkbook)Reopen(objExport.GetBytes(), ExcelExport.Format.XLSX);
                XSSFTable objRead = ((XSSFSheet)objBook.GetSheet("Sales")).GetTables()[0];
                // The Excel table takes the name passed for the sheet.
                Assert.Equal("Sales", objRead.Name);
                Assert.Equal(6, objRead.GetCTTable().tableColumns.tableColumn.Count);
            }
        }

        [Fact]
        public void TablesOnTwoSheetsGetDistinctIds()
        {
            // Two tables in one workbook must get different ids, checked after the bytes are
            // reopened.
            using (ExcelExport objExport = new ExcelExport(ExcelExport.Format.XLSX))
            {
                objExport.ExportToWorkbookAsTable(MakeTable(), "Sales");
                objExport.ExportToWorkbookAsTable(MakeTable(), "More");
                XSSFWorkbook objBook = (XSSFWorkbook)Reopen(objExport.GetBytes(), ExcelExport.Format.XLSX);

                Assert.NotEqual(((XSSFSheet)objBook.GetSheet("Sales")).GetTables()[0].GetCTTable().id, ((XSSFSheet)objBook.GetSheet("More")).GetTables()[0].GetCTTable().id);
            }
        }

        [Fact]
        public void DeletedRowsAreLeftOut()
        {
            DataTable objTable = MakeTable();
            // AcceptChanges first, so Delete marks the row Deleted and leaves it in Rows; a row
            // deleted while still Added would simply be removed, and the test would prove nothing.
            objTable.AcceptChanges();
            objTable.Rows[0].Delete();
            using (ExcelExport objExport = new ExcelExport(ExcelExport.Format.XLSX))
            {
                XSSFTable objExcelTable = objExport.ExportToWorkbookAsTable(objTable, "Sales");
                ISheet objSheet = Reopen(objExport.GetBytes(), ExcelExport.Format.XLSX).GetSheet("Sales");

                // With one data row left, the range shrinks to A1:F2 and row 1 holds the surviving
                // "two".
                Assert.Equal("A1:F2", objExcelTable.GetCTTable().@ref);
                Assert.Equal(1, objSheet.LastRowNum);
                Assert.Equal("two", objSheet.GetRow(1).GetCell(5).StringCellValue);
            }
        }

        [Fact]
        public void OneCallHelpersGiveBytesThatOpenAgain()
        {
            DataSet objSet = new DataSet();
            objSet.Tables.Add(MakeTable("Only"));

            // The helpers without a Format argument produce XLS, which is why these results are
            // reopened as XLS.
            Assert.Equal("Sales", Reopen(ExcelExport.ExportToBytes(MakeTable(), "Sales"), ExcelExport.Format.XLS).GetSheetName(0));
            Assert.Equal("Only", Reopen(ExcelExport.ExportToBytes(objSet), ExcelExport.Format.XLS).GetSheetName(0));
            Assert.Equal("Sales", Reopen(ExcelExport.ExportToBytes(ExcelExport.Format.XLSX, MakeTable(), "Sales"), ExcelExport.Format.XLSX).GetSheetName(0));

            using (ExcelExport objExport = new ExcelExport(ExcelExport.Format.XLSX))
            {
                objExport.ExportToWorkbook(MakeTable(), "Written");
                MemoryStream objStream = new MemoryStream();
                // Write sends the workbook to a caller's stream, an alternative to GetBytes.
                objExport.Write(objStream);
                Assert.Equal("Written", Reopen(objStream.ToArray(), ExcelExport.Format.XLSX).GetSheetName(0));
            }
        }

        [Theory]
        [InlineData(".xls", ExcelExport.Format.XLS)]
        [InlineData(".xlsx", ExcelExport.Format.XLSX)]
        public void OpensExistingWorkbookAndAddsExport(string strExtension, ExcelExport.Format enuFormat)
        {
            // A unique temp file holds an existing one-sheet workbook named "Old"; the finally
            // block deletes it.
            string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + strExtension);
            File.WriteAllBytes(strFile, ExcelExport.ExportToBytes(enuFormat, MakeTable(), "Old"));
            try
            {
                // Opened by path, the format follows the extension, and new sheets go after the
                // existing ones.
                using (ExcelExport objExport = new ExcelExport(strFile))
                {
                    objExport.ExportToWorkbook(MakeTable(), "New");
                    IWorkbook objBook = Reopen(objExport.GetBytes(), enuFormat);
                    Assert.Equal(new[] { "Old", "New" }, new[] { objBook.GetSheetName(0), objBook.GetSheetName(1) });
                }
                using (FileStream objStream = File.OpenRead(strFile))
                using (ExcelExport objExport = new ExcelExport(enuFormat, objStream))
                {
                    objExport.ExportToWorkbook(MakeTable(), "Streamed");
                    Assert.Equal(2, objExport.Workbook.NumberOfSheets);
                }
            }
            finally
            {
                File.Delete(strFile);
            }
        }

        #endregion

        #region Rules

        [Theory]
        [InlineData(false, "Big", "Big", "Big - 2")]
        [InlineData(false, "A sheet name of thirty chars", "A sheet name of thirty ch", "A sheet name of thirt - 2")]
        [InlineData(true, "A sheet name of thirty chars", "A sheet name of thirty ch", "A sheet name of thirt - 2")]
        public void RowsPastXlsLimitContinueOnNumberedSheetWithHeader(bool blnReader, string strName, string strFirst, string strNext)
        {
            DataTable objTable = new DataTable();
            objTable.Columns.Add("N", typeof(int));
            for (int i = 0; i < 65501; i++)
            {
                objTable.Rows.Add(i);
            }

            // blnReader runs the same data through the IDataReader path instead of the DataTable
            // path.
            byte[] objBytes = blnReader ? ExcelExport.ExportToBytes(objTable.CreateDataReader(), strName, false) : ExcelExport.ExportToBytes(objTable, strName, false);
            IWorkbook objBook = Reopen(objBytes, ExcelExport.Format.XLS);

            Assert.Equal(65499, objBook.GetSheet(strFirst).LastRowNum);
            ISheet objNext = objBook.GetSheet(strNext);
            Assert.Equal("N", objNext.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(2, objNext.LastRowNum);
            Assert.Equal(65500, objNext.GetRow(2).GetCell(0).NumericCellValue);
        }

        [Fact]
        public void SheetNamesAreEscapedAndShortened()
        {
            // '/' becomes '-', '\' becomes a space, and ? * [ ] : are removed, giving "a-b cde and
            // a much longer tail", which is then cut to its first 25 characters.
            IWorkbook objBook = Reopen(ExcelExport.ExportToBytes(MakeTable(), "a/b\\c?*[d]:e and a much longer tail"), ExcelExport.Format.XLS);

            Assert.Equal("a-b cde and a much longer", objBook.GetSheetName(0));
        }

        [Fact]
        public void CreateTableRefusesXlsWorkbook()
        {
            using (ExcelExport objExport = new ExcelExport(ExcelExport.Format.XLS))
            {
                // Excel tables exist only in XLSX, so asking for one in an XLS workbook throws.
                Assert.Throws<ApplicationException>(() => objExport.ExportToWorkbookAsTable(MakeTable(), "Sales"));
            }
        }

        [Fact]
        public void OpeningUnknownExtensionIsRefused()
        {
            // The file does not exist, so getting ArgumentOutOfRangeException rather than a file
            // error shows the extension is checked before the file is opened.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ExcelExport("book.csv"));
        }

        #endregion
    }
}
