// Replacement of Syncfusion XlsIO on ClosedXML (see README "Stand-ins"): workbook, worksheets and cells, read only.
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
    }

    public interface IWorksheets
    {
        /// <summary>0-based</summary>
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        /// <summary>one entry per row from row 1 to the last used row</summary>
        IRange[] Rows { get; }
        /// <summary>1-based</summary>
        IRange this[int row, int column] { get; }
    }

    public interface IRange
    {
        /// <summary>the cell's text as shown (number format applied), "" for an empty cell</summary>
        string DisplayText { get; }
    }

    internal class Workbook : IWorkbook, IWorksheets
    {
        private readonly XLWorkbook book;

        public Workbook(XLWorkbook book) { this.book = book; }

        public IWorksheets Worksheets => this;

        public IWorksheet this[int index] => new Worksheet(book.Worksheet(index + 1));
    }

    internal class Worksheet : IWorksheet
    {
        private readonly IXLWorksheet sheet;
        private IRange[] rows;

        public Worksheet(IXLWorksheet sheet) { this.sheet = sheet; }

        public IRange[] Rows => rows ??= Enumerable.Range(1, sheet.LastRowUsed()?.RowNumber() ?? 0)
            .Select(r => (IRange)new Range(sheet.Cell(r, 1))).ToArray();

        public IRange this[int row, int column] => new Range(sheet.Cell(row, column));
    }

    internal class Range : IRange
    {
        private readonly IXLCell cell;

        public Range(IXLCell cell) { this.cell = cell; }

        public string DisplayText => cell.GetFormattedString() ?? "";
    }
}
