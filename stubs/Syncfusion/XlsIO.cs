// Stand-in for Syncfusion's XlsIO: reads a .csv/.txt file itself, with the chosen separator and quotes honoured,
// into one sheet named after the file, and every other workbook through ExcelDataReader, one sheet per sheet.
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Syncfusion.XlsIO
{
    public enum ExcelOpenType
    {
        Automatic
    }

    public enum ExcelExportDataTableOptions
    {
        ColumnNames
    }

    public class ExcelEngine
    {
        public ExcelApplication Excel { get; } = new ExcelApplication();
    }

    public class ExcelApplication
    {
        public ExcelApplication()
        {
            Workbooks = new ExcelWorkbooks(this);
        }

        public string CSVSeparator { get; set; } = ",";

        public ExcelWorkbooks Workbooks { get; }
    }

    public class ExcelWorkbooks
    {
        private readonly ExcelApplication application;

        internal ExcelWorkbooks(ExcelApplication application)
        {
            this.application = application;
        }

        /// <summary>
        /// The openType argument is ignored in this stub, and the format is chosen by the file
        /// extension alone, unlike Syncfusion, which uses the open type it is given.
        /// </summary>
        public IWorkbook Open(string path, ExcelOpenType openType)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".csv" || extension == ".txt")
                return new Workbook(new[] { new Worksheet(Path.GetFileNameWithoutExtension(path), ReadCsv(File.ReadAllText(path), application.CSVSeparator)) });
            List<IWorksheet> sheets = new List<IWorksheet>();
            using (FileStream stream = File.OpenRead(path))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<string[]> rows = new List<string[]>();
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
                    sheets.Add(new Worksheet(reader.Name, rows));
                }
                while (reader.NextResult());
            }
            return new Workbook(sheets);
        }

        private static List<string[]> ReadCsv(string text, string separator)
        {
            List<string[]> rows = new List<string[]>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    i += separator.Length - 1;
                }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    fields.Add(field.ToString());
                    field.Clear();
                    rows.Add(fields.ToArray());
                    fields.Clear();
                }
                else
                    field.Append(c);
            }
            // This keeps the last row when the text does not end with a line break. When it does
            // end with one, no empty extra row is added.
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                rows.Add(fields.ToArray());
            }
            return rows;
        }
    }

    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }

        IWorksheet ActiveSheet { get; }
    }

    /// <summary>The cells of a range, row by row, as text.</summary>
    public interface IRange
    {
        IReadOnlyList<string[]> Rows { get; }
    }

    public interface IWorksheet
    {
        string Name { get; }

        IRange UsedRange { get; }

        /// <summary>One entry per used row.</summary>
        IReadOnlyList<string[]> Rows { get; }

        DataTable ExportDataTable(IRange range, ExcelExportDataTableOptions options);
    }

    public class WorksheetCollection : ReadOnlyCollection<IWorksheet>
    {
        internal WorksheetCollection(IList<IWorksheet> sheets) : base(sheets)
        {
        }

        public IWorksheet this[string name]
        {
            get { return this.First(sheet => sheet.Name == name); }
        }
    }

    internal class Workbook : IWorkbook
    {
        internal Workbook(IList<IWorksheet> sheets)
        {
            Worksheets = new WorksheetCollection(sheets);
        }

        public WorksheetCollection Worksheets { get; }

        /// <summary>
        /// This stub always returns the first sheet, unlike Syncfusion, where the active sheet is
        /// the one stored as active in the workbook.
        /// </summary>
        public IWorksheet ActiveSheet
        {
            get { return Worksheets[0]; }
        }
    }

    /// <summary>A sheet is its own used range: the rows up to the last one with text, as wide as the widest.</summary>
    internal class Worksheet : IWorksheet, IRange
    {
        internal Worksheet(string name, List<string[]> cells)
        {
            Name = name;
            // The width is the furthest non-empty cell in any row, and shorter rows are padded
            // with empty strings. For example, rows of lengths 2 and 4, where each ends in text,
            // both become 4 wide.
            int width = cells.Select(row => Array.FindLastIndex(row, cell => cell != "") + 1).DefaultIfEmpty(0).Max();
            int height = cells.FindLastIndex(row => row.Any(cell => cell != "")) + 1;
            Rows = cells.Take(height).Select(row => Enumerable.Range(0, width).Select(i => i < row.Length ? row[i] : "").ToArray()).ToList();
        }

        public string Name { get; }

        public IRange UsedRange
        {
            get { return this; }
        }

        public IReadOnlyList<string[]> Rows { get; }

        /// <summary>The first row of the range names the columns; the others become the table's rows.</summary>
        public DataTable ExportDataTable(IRange range, ExcelExportDataTableOptions options)
        {
            DataTable table = new DataTable(Name);
            foreach (string columnName in range.Rows.FirstOrDefault() ?? new string[0])
                table.Columns.Add(columnName);
            foreach (string[] row in range.Rows.Skip(1))
                table.Rows.Add(row);
            return table;
        }
    }
}
