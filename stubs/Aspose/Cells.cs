// Stand-in for Aspose.Cells, which no registry here serves: only the members that PubMethod calls.
// NPOI reads and writes the workbook: HSSF for .xls, XSSF for .xlsx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        IWorkbook book;

        public Workbook()
        {
            book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
        }

        public Workbook(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                book = WorkbookFactory.Create(stream);
        }

        public WorksheetCollection Worksheets => new WorksheetCollection(book);

        // The file name's extension names the format; cells move to the other kind of workbook as they are shown.
        public void Save(string path)
        {
            bool xls = Path.GetExtension(path).Equals(".xls", StringComparison.OrdinalIgnoreCase);
            if (xls != book is HSSFWorkbook)
            {
                IWorkbook target = xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
                // On a change of format, each cell in the data range is copied only as its shown
                // text, so numbers and dates become text and formulas, styles and merged areas are
                // lost; Aspose.Cells keeps them when it saves in the other format.
                foreach (Worksheet sheet in Worksheets)
                {
                    var cells = new Worksheet(target, target.CreateSheet(sheet.Sheet.SheetName)).Cells;
                    for (int row = 0; row <= sheet.Cells.MaxDataRow; row++)
                        for (int col = 0; col <= sheet.Cells.MaxDataColumn; col++)
                            cells[row, col].Value = sheet.Cells[row, col].StringValue;
                }
                book = target;
            }
            using (FileStream stream = File.Create(path))
                book.Write(stream);
        }

        public void Dispose() => book.Close();
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly List<Worksheet> sheets;

        internal WorksheetCollection(IWorkbook book)
        {
            sheets = Enumerable.Range(0, book.NumberOfSheets).Select(i => new Worksheet(book, book.GetSheetAt(i))).ToList();
        }

        public Worksheet this[int index] => sheets[index];

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly ISheet Sheet;

        internal Worksheet(IWorkbook book, ISheet sheet)
        {
            Sheet = sheet;
            Cells = new Cells(book, sheet);
        }

        public Cells Cells { get; }
    }

    public class Cells
    {
        readonly ISheet sheet;
        readonly IFormulaEvaluator evaluator;
        readonly DataFormatter formatter = new DataFormatter();

        internal Cells(IWorkbook book, ISheet sheet)
        {
            this.sheet = sheet;
            evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
        }

        IEnumerable<ICell> DataCells =>
            Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null)
                .SelectMany(r => r.Cells).Where(c => Shown(c).Length > 0);

        // The last row and column that hold data, from 0; -1 on an empty sheet.
        public int MaxDataRow => DataCells.Select(c => c.RowIndex).DefaultIfEmpty(-1).Max();

        public int MaxDataColumn => DataCells.Select(c => c.ColumnIndex).DefaultIfEmpty(-1).Max();

        public Cell this[int row, int column] => new Cell(this, row, column);

        internal string Shown(ICell cell) => cell == null ? "" : formatter.FormatCellValue(cell, evaluator);

        internal ICell Find(int row, int column) => sheet.GetRow(row)?.GetCell(column);

        internal ICell Make(int row, int column) => (sheet.GetRow(row) ?? sheet.CreateRow(row)).GetCell(column) ?? sheet.GetRow(row).CreateCell(column);
    }

    public class Cell
    {
        readonly Cells cells;
        readonly int row, column;

        internal Cell(Cells cells, int row, int column) { this.cells = cells; this.row = row; this.column = column; }

        // The value as it is shown: text, a number, the result of a formula; empty for an empty cell.
        public string StringValue => cells.Shown(cells.Find(row, column));

        public object Value
        {
            set
            {
                ICell cell = cells.Make(row, column);
                // Only double and int become numbers; a bool, a DateTime or any other value is
                // stored as its text, where Aspose.Cells keeps the value's type.
                if (value is double || value is int)
                    cell.SetCellValue(Convert.ToDouble(value));
                else
                    cell.SetCellValue(Convert.ToString(value));
            }
        }
    }
}
