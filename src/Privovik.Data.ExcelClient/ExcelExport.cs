/*
 * Turns a DataTable, DataSet or IDataReader into an NPOI workbook, either in the binary XLS format
 * or in SpreadsheetML, chosen at construction or from a file extension. Each export writes a bold
 * header row from the column captions or names, then one row per record. It picks each cell's type
 * from the value's runtime type and applies per-column number formats from the Formats dictionary.
 * When a sheet reaches the row cap for its format, writing goes on in a new sheet whose name
 * carries a numbered suffix. The result is read through Workbook, written to a stream or returned
 * as bytes; the static ExportToBytes helpers do all of this in one call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Privovik.Data.ExcelClient
{
    public class ExcelExport : IDisposable
    {
        /// <summary>
        /// Each cap sits a few rows under the format's hard limit, which is 65,536 rows for XLS and
        /// 1,048,576 for SpreadsheetML. RowIndex starts at 1 after the header, so an XLS sheet
        /// takes 65,499 data rows before a new sheet starts.
        /// </summary>
        private const int MAXIMUM_XLS_NUMBER_OF_ROWS = 65500;
        private const int MAXIMUM_XLSX_NUMBER_OF_ROWS = 1048570;
        /// <summary>
        /// Used by EscapeSheetName, and for overflow sheets it bounds the base name plus its " - n"
        /// suffix.
        /// </summary>
        private const int MAXIMUM_SHEET_NAME_LENGTH = 25;

        /// <summary>
        /// Created in the constructor and filled by each ExportToWorkbook call; every export adds
        /// to this same workbook, so several calls build one multi-sheet file.
        /// </summary>
        public IWorkbook Workbook { get; protected set; }

        /// <summary>
        /// Defaults to XLS, which the ExportToBytes overloads without a Format argument rely on.
        /// </summary>
        public ExcelExport()
            : this(Format.XLS)
        {
        }

        // The two accepted spreadsheet formats
        public enum Format
        {
            // Microsoft Excel 97 to 2003
            XLS,
            // Microsoft Excel 2007+
            XLSX
        }

        /// <summary>
        /// Kept so that the row cap check can tell the formats apart without testing the workbook's
        /// type.
        /// </summary>
        private readonly Format enuFormat;

        /// <summary>
        /// Maps a column name to an Excel number format string. Lookups use the default
        /// case-sensitive comparer, so a key "amount" does not match a column named "Amount".
        /// </summary>
        private readonly Dictionary<String, String> objFormats = new Dictionary<String, String>();

        /// <summary>
        /// Starts an empty workbook of the requested format.
        /// </summary>
        public ExcelExport(Format Format)
        {
            enuFormat = Format;
            switch (Format)
            {
                case Format.XLS:
                    Workbook = new HSSFWorkbook();
                    break;
                case Format.XLSX:
                    Workbook = new XSSFWorkbook();
                    break;
            }
        }

        /// <summary>
        /// Loads an existing workbook from the stream, so that later exports add sheets to it. The
        /// Format argument picks which NPOI class parses the stream, so it must match the stream's
        /// content.
        /// </summary>
        public ExcelExport(Format Format, Stream file)
        {
            enuFormat = Format;
            switch (Format)
            {
                case Format.XLS:
                    Workbook = new HSSFWorkbook(file);
                    break;
                case Format.XLSX:
                    Workbook = new XSSFWorkbook(file);
                    break;
            }
        }

        /// <summary>
        /// Picks the format from the extension without regard to case, so "Report.XLSX" loads as
        /// SpreadsheetML. A name ending in ".xlsx" does not end in ".xls", so the two tests never
        /// both match. Any other extension throws before the file is opened.
        /// </summary>
        public ExcelExport(String file)
        {
            if (file.EndsWith(".xls", StringComparison.InvariantCultureIgnoreCase))
                enuFormat = Format.XLS;
            else if (file.EndsWith(".xlsx", StringComparison.InvariantCultureIgnoreCase))
                enuFormat = Format.XLSX;
            else
                throw new ArgumentOutOfRangeException("file");
            // The file is opened read-only with shared reading and is closed as soon as the
            // workbook has loaded.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                switch (enuFormat)
                {
                    case Format.XLS:
                        Workbook = new HSSFWorkbook(fs);
                        break;
                    case Format.XLSX:
                        Workbook = new XSSFWorkbook(fs);
                        break;
                }
            }
        }

        /// <summary>
        /// Fill this before calling ExportToWorkbook. ProcessFormats reads it at the start of each
        /// export, so later changes affect only later exports.
        /// </summary>
        public Dictionary<string, string> Formats
        {
            get { return objFormats; }
        }

        /// <summary>
        /// Slashes become dashes and backslashes become spaces, while the other characters that
        /// sheet names cannot hold are dropped. The result is cut to 25 characters; a numbered
        /// sheet's base name is cut first, so that it keeps its " - 2" suffix.
        /// </summary>
        protected string EscapeSheetName(string SheetName)
        {
            // Remove invalid characters
            var ret = SheetName.Replace("/", "-").Replace("\\", " ").Replace("?", string.Empty).Replace("*", string.Empty).Replace("[", string.Empty)
                .Replace("]", string.Empty).Replace(":", string.Empty);
            // Shorten excessively long names
            if (ret.Length > MAXIMUM_SHEET_NAME_LENGTH)
                ret = ret.Substring(0, MAXIMUM_SHEET_NAME_LENGTH);
            // Example: "Sales/Returns [EU]: a*b?" becomes "Sales-Returns EU ab", which at 19
            // characters is not cut.
            return ret;
        }

        /// <summary>
        /// Reuses an existing sheet when the escaped name is already in the workbook, so a second
        /// export with that name writes into the same sheet from row 0.
        /// </summary>
        protected ISheet CreateExportSheetAndHeaderRow(DataTable ExportData, string SheetName, ICellStyle HeaderRowStyle)
        {
            // Check if there is already a sheet w/ the same name
            int index = Workbook.GetSheetIndex(EscapeSheetName(SheetName));
            // GetSheetIndex gives -1 when no sheet has the escaped name, and then a new sheet is
            // made; otherwise the header row is written again on the sheet it found.
            ISheet result;
            if (index < 0)
                result = Workbook.CreateSheet(EscapeSheetName(SheetName));
            else
                result = Workbook.GetSheetAt(index);
            IRow header = result.CreateRow(0);
            // Create headers accordingly
            for (int i = 0; i < ExportData.Columns.Count; i++)
            {
                var headerCell = header.CreateCell(i);
                // DataColumn.Caption falls back to ColumnName when no caption was set, so the
                // ColumnName branch below matters only for a caption set to empty.
                var caption = ExportData.Columns[i].Caption;
                if (string.IsNullOrEmpty(caption))
                    headerCell.SetCellValue(ExportData.Columns[i].ColumnName);
                else
                    headerCell.SetCellValue(caption);
                // A null style leaves the cell with the workbook's default style.
                if (HeaderRowStyle != null)
                    headerCell.CellStyle = HeaderRowStyle;
            }
            return result;
        }

        /// <summary>
        /// Unlike the DataTable overload, this one always calls CreateSheet and never looks for a
        /// sheet that already has the name.
        /// </summary>
        protected ISheet CreateExportSheetAndHeaderRow(IDataReader ExportData, string SheetName, ICellStyle HeaderRowStyle)
        {
            // Create the export sheet with the default name
            ISheet result = Workbook.CreateSheet(EscapeSheetName(SheetName));
            IRow header = result.CreateRow(0);
            // Create headers accordingly
            for (int i = 0; i < ExportData.FieldCount; i++)
            {
                var headerCell = header.CreateCell(i);
                // The header text is the reader's field name, which is also the key that Formats
                // is matched against.
                headerCell.SetCellValue(ExportData.GetName(i));
                if (HeaderRowStyle != null)
                    headerCell.CellStyle = HeaderRowStyle;
            }
            return result;
        }

        /// <summary>
        /// Reads the reader forward once, from its current position to the end, and does not close
        /// it. The cells follow the order of the reader's fields.
        /// </summary>
        public IWorkbook ExportToWorkbook(IDataReader ExportData, string SheetName, bool AutoSizeColumns = true, bool FreezeHeaderRow = true)
        {
            // Built only when the first TimeSpan value appears, then reused for the rest of the
            // export.
            IFormulaEvaluator eval = null;
            // The header row font / style
            var HeaderRowStyle = Workbook.CreateCellStyle();
            // The header style, the date styles and the Formats styles are new workbook styles on
            // every call, so each export adds its own set.
            HeaderRowStyle.BorderBottom = BorderStyle.Thin;
            var HeaderRowFont = Workbook.CreateFont();
            HeaderRowFont.IsBold = true;
            HeaderRowStyle.SetFont(HeaderRowFont);
            // Create the export sheet with the default name
            ISheet ExportSheet = CreateExportSheetAndHeaderRow(ExportData, SheetName, HeaderRowStyle);
            // CreateFreezePane(0, 1) freezes the top row. Only this first sheet gets the pane;
            // sheets started on overflow do not.
            if (FreezeHeaderRow)
                ExportSheet.CreateFreezePane(0, 1);
            // Start writing data below top row
            int RowIndex = 1;
            var sheetNumber = 1;
            // Null when Formats is empty, which lets the body loop skip the per-column lookup
            // altogether.
            var stylesMap = ProcessFormats();
            ICellStyle dateCellStyle;
            var dateTimeCellStyle = Workbook.CreateCellStyle();
            // Indexes 22 and 14 are Excel built-in formats. The DateTime branch below picks
            // between the two styles by whether the value has a time of day.
            dateTimeCellStyle.DataFormat = 22;
            dateCellStyle = Workbook.CreateCellStyle();
            dateCellStyle.DataFormat = 14;
            ICellStyle[] cellStyles = null;
            if (stylesMap != null)
            {
                // Resolved once per export by field position, so the inner loop reads an array
                // slot instead of doing a dictionary lookup per cell. A field with no format keeps
                // a null slot.
                cellStyles = new ICellStyle[ExportData.FieldCount];
                for (var j = 0; j < ExportData.FieldCount; j++)
                {
                    var columnName = ExportData.GetName(j);
                    if (stylesMap.ContainsKey(columnName))
                        cellStyles[j] = stylesMap[columnName];
                }
            }
            while (ExportData.Read())
            {
                // Check if we reached the Excel's maximum number of rows; if so, create a new sheet
                if (RowIndex >= MAXIMUM_XLSX_NUMBER_OF_ROWS || RowIndex >= MAXIMUM_XLS_NUMBER_OF_ROWS && enuFormat == Format.XLS)
                {
                    // Because && binds tighter than ||, the test means the SpreadsheetML cap for
                    // either format, or the smaller cap for XLS only. RowIndex goes back to 1
                    // because the new sheet gets its own header at row 0.
                    sheetNumber += 1;
                    RowIndex = 1;
                    // Create the export sheet with the default name + index, the name cut first so
                    // that the index stays
                    var suffix = " - " + sheetNumber.ToString();
                    // Example: "Quarterly revenue by region and channel" escapes to its first 25
                    // characters. For sheet 2 the suffix " - 2" has 4 characters, so the base is
                    // cut to 21 and the sheet is named "Quarterly revenue by  - 2". From sheet 10
                    // on, the base keeps 20 characters.
                    var baseName = EscapeSheetName(SheetName);
                    // The suffix holds no character that gets escaped and the total is at most 25,
                    // so escaping the name again in CreateExportSheetAndHeaderRow leaves it
                    // unchanged.
                    ExportSheet = CreateExportSheetAndHeaderRow(ExportData, baseName.Substring(0, Math.Min(baseName.Length, MAXIMUM_SHEET_NAME_LENGTH - suffix.Length)) + suffix, HeaderRowStyle);
                }
                IRow newRow = ExportSheet.CreateRow(RowIndex);
                RowIndex += 1;
                // Create body rows accordingly
                for (var j = 0; j < ExportData.FieldCount; j++)
                {
                    var cell = newRow.CreateCell(j);
                    // The indexer gives the current record's value by position. Doubles go in as
                    // they are, and the listed integral, float and decimal types are widened to
                    // double. A bool becomes the Resources text, while DateTime and TimeSpan get
                    // their own handling. Anything else, including DBNull and unlisted types such
                    // as uint, is written as its ToString() text, and DBNull gives an empty
                    // string.
                    var value = ExportData[j];
                    // Select proper type of value to write into the cell
                    if (value is double)
                    {
                        cell.SetCellValue((double)value);
                        cell.SetCellType(CellType.Numeric);
                    }
                    else if (value is float || value is Int32 || value is Int16 || value is Int64 || value is byte || value is decimal)
                    {
                        // Cells hold only doubles, so a decimal such as 12.345m is stored as the
                        // nearest double.
                        cell.SetCellValue(Convert.ToDouble(value));
                        cell.SetCellType(CellType.Numeric);
                    }
                    else if (value is bool)
                        cell.SetCellValue(((bool)value) ? Resources.BoolTrue : Resources.BoolFalse);
                    else if (value is DateTime)
                    {
                        DateTime date = (DateTime)value;
                        cell.SetCellValue(date);
                        // A value whose time of day is exactly zero takes the index 14 style, and
                        // any other value takes the index 22 style. Either way the cell holds the
                        // date as a serial number.
                        if (date.TimeOfDay.TotalSeconds == 0)
                            cell.CellStyle = dateCellStyle;
                        else
                            cell.CellStyle = dateTimeCellStyle;
                    }
                    else if (value is TimeSpan)
                    {
                        // The hours come from the floor of TotalHours, so a span of 1 day, 2 h, 3
                        // min and 4 s gives TIME(26,03,04). Minutes and seconds come from the
                        // TimeSpan "mm" and "ss" specifiers applied to the second argument.
                        cell.SetCellFormula(string.Format("TIME({0},{1:mm},{1:ss})", Math.Floor(((TimeSpan)value).TotalHours), value));
                        cell.SetCellType(CellType.Formula);
                        if (eval == null)
                            eval = Workbook.GetCreationHelper().CreateFormulaEvaluator();
                        // EvaluateInCell computes the formula and puts its result in the cell in
                        // place of the formula, so the saved cell holds a value.
                        eval.EvaluateInCell(cell);
                    }
                    else
                        cell.SetCellValue(value.ToString());
                    // Applied last, so a Formats entry replaces the date style set above for that
                    // column.
                    if (cellStyles != null && cellStyles[j] != null)
                        cell.CellStyle = cellStyles[j];
                }
            }
            // AutoSizeColumn runs only on the sheet written last; earlier overflow sheets keep
            // their default widths.
            if (AutoSizeColumns)
            {
                for (int j = 0; j < ExportData.FieldCount; j++)
                    ExportSheet.AutoSizeColumn(j);
            }
            return Workbook;
        }

        /// <summary>
        /// Adds a table to the workbook's last sheet, over the zero-based, inclusive cell range
        /// given. Only SpreadsheetML workbooks hold tables, hence the type check.
        /// </summary>
        public XSSFTable CreateTable(string tableName, int rowTop, int colLeft, int rowBottom, int colRight, string tableStyle = null)
        {
            if (!(Workbook is XSSFWorkbook))
                throw new System.ApplicationException("The workbook is not a SpreadsheetML workbook");
            var sheet = Workbook.GetSheetAt(Workbook.NumberOfSheets - 1) as XSSFSheet;
            var table = sheet.CreateTable();
            table.Name = tableName;
            var ctTable = table.GetCTTable();
            ctTable.displayName = tableName;
            // The table id is one more than the highest id of the tables already in the workbook.
            uint maxId = 0;
            // Walks the tables on every sheet and keeps the largest id. Each cast to XSSFSheet
            // holds because the workbook was checked above.
            for (int i = 0; i < Workbook.NumberOfSheets; i++)
                foreach (var other in ((XSSFSheet)Workbook.GetSheetAt(i)).GetTables())
                    maxId = Math.Max(maxId, other.GetCTTable().id);
            ctTable.id = maxId + 1;
            // Example: rowTop 0, colLeft 0, rowBottom 10 and colRight 2 give the reference A1:C11.
            ctTable.@ref = new AreaReference(new CellReference(rowTop, colLeft), new CellReference(rowBottom, colRight)).FormatAsString();
            ctTable.totalsRowShown = false;
            // A null tableStyle is passed through as the style name; row stripes are on and column
            // stripes off.
            ctTable.tableStyleInfo = new CT_TableStyleInfo { name = tableStyle, showColumnStripes = false, showRowStripes = true };
            ctTable.tableColumns = new CT_TableColumns() { tableColumn = new List<CT_TableColumn>() };
            int iColumns = colRight - colLeft + 1;
            // One column entry per cell column, with ids counted from 1: colLeft 0 and colRight 2
            // give ids 1, 2 and 3. No column names are set here.
            for (uint j = 1; j <= iColumns; j++)
                ctTable.tableColumns.tableColumn.Add(new CT_TableColumn() { id = j });
            return table;
        }

        /// <summary>
        /// Writes the sheet through the DataTable overload, then lays a SpreadsheetML table over
        /// the header and the data. On an XLS workbook, CreateTable throws after the sheet has
        /// already been written.
        /// </summary>
        public XSSFTable ExportToWorkbookAsTable(DataTable ExportData, string SheetName, bool AutoSizeColumns = true, bool FreezeHeaderRow = true, string tableStyle = null)
        {
            // Example: 10 rows, one of them deleted, and 3 columns give rows 0 to 9 and columns 0
            // to 2, which is the range A1:C10.
            ExportToWorkbook(ExportData, SheetName, AutoSizeColumns, FreezeHeaderRow);
            // The header sits in row 0, so the last data row is the count of rows not deleted. The
            // right column is Columns.Count - 1 because columns are zero-based. The sheet name also
            // serves as the table name.
            return CreateTable(SheetName, 0, 0, ExportData.Select().Length, ExportData.Columns.Count - 1, tableStyle);
        }

        /// <summary>
        /// Writes with the same layout, row caps and type rules as the IDataReader overload, with
        /// two differences: a sheet whose name already exists is reused, and a TimeSpan is written
        /// as text.
        /// </summary>
        public IWorkbook ExportToWorkbook(DataTable ExportData, string SheetName, bool AutoSizeColumns = true, bool FreezeHeaderRow = true)
        {
            // The header row font / style
            var HeaderRowStyle = Workbook.CreateCellStyle();
            HeaderRowStyle.BorderBottom = BorderStyle.Thin;
            var HeaderRowFont = Workbook.CreateFont();
            HeaderRowFont.IsBold = true;
            HeaderRowStyle.SetFont(HeaderRowFont);

            //Create the hierarchy of formats
            var stylesMap = ProcessFormats();

            var dateTimeCellStyle = Workbook.CreateCellStyle();
            dateTimeCellStyle.DataFormat = 22;
            var dateCellStyle = Workbook.CreateCellStyle();
            dateCellStyle.DataFormat = 14;
            // Create the export sheet with the default name
            var ExportSheet = CreateExportSheetAndHeaderRow(ExportData, SheetName, HeaderRowStyle);
            if (FreezeHeaderRow)
                ExportSheet.CreateFreezePane(0, 1);

            // Start writing data below top row
            int RowIndex = 1;

            var sheetNumber = 1;
            // The reader is used only to walk the rows, and it skips deleted rows. Values are read
            // through ExportData.Rows, at the position the reader has reached.
            using (var dr = ExportData.CreateDataReader())
            {
                ICellStyle[] cellStyles = null;
                if (stylesMap != null)
                {
                    // Indexed like the table's columns, so cellStyles[j] lines up with dataRow[j].
                    cellStyles = new ICellStyle[ExportData.Columns.Count];
                    for (var j = 0; j < ExportData.Columns.Count; j++)
                    {
                        var columnName = ExportData.Columns[j].ColumnName;
                        if (stylesMap.ContainsKey(columnName))
                            cellStyles[j] = stylesMap[columnName];
                    }
                }
                // Starts at -1 so the first increment gives index 0, keeping dataRowIndex in step
                // with the reader, which passes over deleted rows. It is separate from RowIndex,
                // which resets on each new sheet.
                var dataRowIndex = -1;
                while (dr.Read())
                {
                    dataRowIndex += 1;
                    // Example: row 0 is live, row 1 deleted and row 2 live. The second Read leaves
                    // dataRowIndex at 1, which is deleted, so the index moves on to 2.
                    while (ExportData.Rows[dataRowIndex].RowState == DataRowState.Deleted)
                        dataRowIndex += 1;
                    // Check if we reached the Excel's maximum number of rows; if so, create a new sheet
                    if (RowIndex >= MAXIMUM_XLSX_NUMBER_OF_ROWS || RowIndex >= MAXIMUM_XLS_NUMBER_OF_ROWS && enuFormat == Format.XLS)
                    {
                        sheetNumber += 1;
                        RowIndex = 1;
                        // Create the export sheet with the default name + index, the name cut first so
                        // that the index stays
                        var suffix = " - " + sheetNumber.ToString();
                        var baseName = EscapeSheetName(SheetName);
                        // Passes the DataTable, so an overflow sheet whose name already exists is
                        // reused rather than added.
                        ExportSheet = CreateExportSheetAndHeaderRow(ExportData, baseName.Substring(0, Math.Min(baseName.Length, MAXIMUM_SHEET_NAME_LENGTH - suffix.Length)) + suffix, HeaderRowStyle);
                    }
                    var newRow = ExportSheet.CreateRow(RowIndex);
                    RowIndex += 1;
                    // Values are read from this DataRow by column position.
                    var dataRow = ExportData.Rows[dataRowIndex];
                    // Create body rows accordingly
                    for (var j = 0; j < ExportData.Columns.Count; j++)
                    {
                        var cell = newRow.CreateCell(j);
                        var value = dataRow[j];
                        // Select proper type of value to write into the cell
                        if (value is double)
                        {
                            cell.SetCellValue((double)value);
                            cell.SetCellType(CellType.Numeric);
                        }
                        else if (value is float || value is Int32 || value is Int16 || value is Int64 || value is byte || value is decimal)
                        {
                            cell.SetCellValue(Convert.ToDouble(value));
                            cell.SetCellType(CellType.Numeric);
                        }
                        else if (value is bool)
                            cell.SetCellValue(((bool)value) ? Resources.BoolTrue : Resources.BoolFalse);
                        else if (value is DateTime)
                        {
                            DateTime date = (DateTime)value;
                            cell.SetCellValue(date);
                            if (date.TimeOfDay.TotalSeconds == 0)
                                cell.CellStyle = dateCellStyle;
                            else
                                cell.CellStyle = dateTimeCellStyle;
                        }
                        else if (value is TimeSpan)
                        {
                            // Written as text, not as a number. The "hh" specifier is only the
                            // hours component, so 1 day, 2 h, 3 min and 4 s shows as 02:03:04.
                            cell.SetCellValue(string.Format(@"{0:hh\:mm\:ss}", (TimeSpan)value));
                        }
                        else
                            cell.SetCellValue(value.ToString());
                        if (cellStyles != null && cellStyles[j] != null)
                            cell.CellStyle = cellStyles[j];
                    }
                }
            }
            if (AutoSizeColumns)
            {
                for (int j = 0; j < ExportData.Columns.Count; j++)
                    ExportSheet.AutoSizeColumn(j);
            }
            return Workbook;
        }

        /// <summary>
        /// Builds one cell style for each distinct format string and maps every Formats key to it.
        /// Example: Price and Cost both set to "0.00" share one style, while Qty set to "0" gets a
        /// second, so three keys create two styles. Returns null when Formats is empty, which
        /// callers read as no column styling.
        /// </summary>
        private Dictionary<string, ICellStyle> ProcessFormats()
        {
            var result = new Dictionary<string, ICellStyle>();
            var tempformats = new Dictionary<string, ICellStyle>();
            if (objFormats.Count > 0)
            {
                // GetFormat gives the workbook's index for a format string and registers the
                // string when it is new.
                var objFormatter = Workbook.CreateDataFormat();
                foreach (string KeyName in objFormats.Keys)
                {
                    var format = objFormats[KeyName];
                    if (tempformats.ContainsKey(format))
                        result.Add(KeyName, tempformats[format]);
                    else
                    {
                        var style = Workbook.CreateCellStyle();
                        style.DataFormat = objFormatter.GetFormat(format);
                        result.Add(KeyName, style);
                        tempformats.Add(format, style);
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Writes each table of the DataSet to a sheet through the DataTable overload, in table
        /// order, keeping that overload's default freeze pane. Example: SheetsName {"Orders"} with
        /// two tables names the first sheet Orders and the second after its TableName. Two names
        /// that escape to the same text end up on one sheet, since that overload reuses a sheet by
        /// name.
        /// </summary>
        public IWorkbook ExportToWorkbook(DataSet ExportData, string[] SheetsName = null, bool AutoSizeColumns = true)
        {
            for (int i = 0; i <= ExportData.Tables.Count - 1; i++)
            {
                string name;
                if (SheetsName == null || SheetsName.Length <= i)
                    name = ExportData.Tables[i].TableName;
                else
                    name = SheetsName[i];
                ExportToWorkbook(ExportData.Tables[i], name, AutoSizeColumns);
            }
            return Workbook;
        }

        /// <summary>
        /// Exports one table to a new XLS workbook and returns the file's bytes.
        /// </summary>
        public static byte[] ExportToBytes(DataTable ExportData, string SheetName, bool AutoSizeColumns = true)
        {
            using (var ex = new ExcelExport())
            {
                ex.ExportToWorkbook(ExportData, SheetName, AutoSizeColumns);
                return ex.GetBytes();
            }
        }

        public static byte[] ExportToBytes(DataSet ExportData, string[] SheetsName = null, bool AutoSizeColumns = true)
        {
            using (var ex = new ExcelExport())
            {
                ex.ExportToWorkbook(ExportData, SheetsName, AutoSizeColumns);
                return ex.GetBytes();
            }
        }

        /// <summary>
        /// As the overloads above, with the format chosen by the caller.
        /// </summary>
        public static byte[] ExportToBytes(Format Format, DataTable ExportData, string SheetName, bool AutoSizeColumns = true)
        {
            using (var ex = new ExcelExport(Format))
            {
                ex.ExportToWorkbook(ExportData, SheetName, AutoSizeColumns);
                return ex.GetBytes();
            }
        }

        public static byte[] ExportToBytes(Format Format, DataSet ExportData, string[] SheetsName = null, bool AutoSizeColumns = true)
        {
            using (var ex = new ExcelExport(Format))
            {
                ex.ExportToWorkbook(ExportData, SheetsName, AutoSizeColumns);
                return ex.GetBytes();
            }
        }

        /// <summary>
        /// Writes the header plus every remaining record of the reader; the reader stays open
        /// afterwards.
        /// </summary>
        public static byte[] ExportToBytes(IDataReader ExportData, string SheetName, bool AutoSizeColumns = true)
        {
            using (var ex = new ExcelExport())
            {
                ex.ExportToWorkbook(ExportData, SheetName, AutoSizeColumns);
                return ex.GetBytes();
            }
        }

        /// <summary>
        /// Serializes the whole workbook into memory and returns a copy of the buffer. Calling it
        /// again after more exports includes the new sheets.
        /// </summary>
        public byte[] GetBytes()
        {
            using (var ms = new System.IO.MemoryStream())
            {
                Workbook.Write(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Serializes the workbook into the caller's stream.
        /// </summary>
        public void Write(System.IO.Stream stream)
        {
            Workbook.Write(stream);
        }

        #region IDisposable

        /// <summary>
        /// Empty; the using blocks in ExportToBytes call it, but it releases nothing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
