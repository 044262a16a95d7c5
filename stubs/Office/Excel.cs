// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): only the types and members that
// the add-in and the host call, behaving as Excel does for them. A new Application has one workbook
// with "Sheet1" active at A1; each sheet keeps its active cell, and each cell its value and the formats
// set on it. Nothing is calculated, drawn or saved.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlBorderWeight { xlMedium = -4138, xlThin = 2, xlThick = 4 }
    public enum XlPattern { xlPatternSolid = 1 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105 }
    public enum XlThemeColor { xlThemeColorLight1 = 2 }
    public enum XlPageOrientation { xlLandscape = 2 }

    public class Application
    {
        public Workbook ActiveWorkbook { get; } = new Workbook();
        public bool ScreenUpdating { get; set; } = true;
        public Sheets Worksheets { get { return ActiveWorkbook.Worksheets; } }
        public object ActiveSheet { get { return ActiveWorkbook.ActiveSheet; } }
        public Range ActiveCell { get { return ActiveWorkbook.ActiveSheet.ActiveCell; } }
        public Range Cells { get { return ActiveWorkbook.ActiveSheet.get_Range("A1", "XFD1048576"); } }

        public Range get_Range(object Cell1, object Cell2)
        {
            return ActiveWorkbook.ActiveSheet.get_Range(Cell1, Cell2);
        }
    }

    public class Workbook
    {
        internal Worksheet ActiveSheet;

        public Workbook()
        {
            Worksheets = new Sheets(this);
            Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        public Sheets Worksheets { get; }
    }

    public class Sheets : IEnumerable
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();
        readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count { get { return sheets.Count; } }

        /// <summary>
        /// Only a 1-based int index works here. Excel also takes a sheet name, and this cast turns
        /// a name into an InvalidCastException.
        /// </summary>
        public object this[object Index] { get { return sheets[(int)Index - 1]; } }

        // A new sheet goes after After where given, else before the active sheet, and becomes the active one.
        public object Add(object Before, object After, object Count, object Type)
        {
            var sheet = new Worksheet(workbook, "Sheet" + (sheets.Count + 1));
            var after = After as Worksheet;
            // Before, Count and Type are ignored here. Excel puts the new sheet before Before when
            // it is given, and adds Count sheets.
            sheets.Insert(after != null ? sheets.IndexOf(after) + 1 : Math.Max(0, sheets.IndexOf(workbook.ActiveSheet)), sheet);
            sheet.Activate();
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return sheets.GetEnumerator();
        }
    }

    public class PageSetup
    {
        public XlPageOrientation Orientation { get; set; }
        public object Zoom { get; set; }
        public object FitToPagesTall { get; set; }
        public object FitToPagesWide { get; set; }
    }

    public class Worksheet
    {
        readonly Workbook workbook;
        internal int ActiveRow = 1, ActiveColumn = 1;

        // Each cell that holds a value or a format, in row order: "Value2", "Bold", "Color", ... to what was set.
        public readonly SortedDictionary<Tuple<int, int>, Dictionary<string, object>> Contents =
            new SortedDictionary<Tuple<int, int>, Dictionary<string, object>>();
        public readonly List<Range> MergedAreas = new List<Range>();

        internal Worksheet(Workbook workbook, string name)
        {
            this.workbook = workbook;
            Name = name;
        }

        public string Name { get; set; }
        public PageSetup PageSetup { get; } = new PageSetup();
        internal Range ActiveCell { get { return new Range(this, ActiveRow, ActiveColumn, ActiveRow, ActiveColumn); } }

        public void Activate()
        {
            workbook.ActiveSheet = this;
        }

        // Cell1 and Cell2 are "A1"-style addresses or Ranges; the result spans both.
        public Range get_Range(object Cell1, object Cell2)
        {
            Range a = Cell1 as Range ?? Parse((string)Cell1), b = Cell2 as Range ?? Parse((string)Cell2);
            return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column),
                             Math.Max(a.LastRow, b.LastRow), Math.Max(a.LastColumn, b.LastColumn));
        }

        Range Parse(string address)
        {
            int i = 0, column = 0;
            // Only plain addresses such as "B12" parse here. Excel's Range also takes "$B$12",
            // "A1:B2" and defined names, which this stub either throws on or misreads.
            for (; char.IsLetter(address[i]); i++)
            {
                column = column * 26 + char.ToUpperInvariant(address[i]) - 'A' + 1;
            }
            int row = int.Parse(address.Substring(i));
            return new Range(this, row, column, row, column);
        }
    }

    public class Range
    {
        readonly Worksheet sheet;
        internal readonly int LastRow, LastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        public int Row { get; }
        public int Column { get; }

        public string Address
        {
            get
            {
                string first = ColumnName(Column) + Row;
                // Gives relative "B12" or "A1:C3". Excel's Address without arguments gives
                // absolute "$B$12" or "$A$1:$C$3".
                return Row == LastRow && Column == LastColumn ? first : first + ":" + ColumnName(LastColumn) + LastRow;
            }
        }

        public object Value2
        {
            // Reads only the top left cell here. Excel gives a two-dimensional array for a range
            // of more than one cell.
            get { return Get("Value2"); }
            set { Set("Value2", value); }
        }

        public Font Font { get { return new Font(this); } }
        public Interior Interior { get { return new Interior(this); } }
        public Borders Borders { get { return new Borders(this); } }
        public Range EntireColumn { get { return new Range(sheet, 1, Column, 1048576, LastColumn); } }

        // The cell at RowIndex, ColumnIndex counted from this range's top left cell (1, 1).
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return Cell(Row + (int)RowIndex - 1, Column + (int)ColumnIndex - 1); }
        }

        public Range get_Offset(object RowOffset, object ColumnOffset)
        {
            int rows = (int)RowOffset, columns = (int)ColumnOffset;
            return new Range(sheet, Row + rows, Column + columns, LastRow + rows, LastColumn + columns);
        }

        public object Activate()
        {
            sheet.ActiveRow = Row;
            sheet.ActiveColumn = Column;
            return true;
        }

        // Column widths are not kept.
        public object AutoFit()
        {
            return true;
        }

        // As in Excel, a merged area keeps the first value found from its upper left cell on, in that cell;
        // Across merges each row apart.
        public object Merge(object Across)
        {
            if (Across is bool && (bool)Across)
            {
                for (int row = Row; row <= LastRow; row++)
                {
                    new Range(sheet, row, Column, row, LastColumn).Merge(false);
                }
                return true;
            }
            object value = null;
            for (int row = Row; row <= LastRow; row++)
            {
                for (int column = Column; column <= LastColumn; column++)
                {
                    value = value ?? Cell(row, column).Value2;
                }
            }
            Value2 = null;
            Cell(Row, Column).Value2 = value;
            sheet.MergedAreas.Add(this);
            return true;
        }

        Range Cell(int row, int column)
        {
            return new Range(sheet, row, column, row, column);
        }

        // The cells along one edge of this range.
        internal Range Edge(XlBordersIndex index)
        {
            return new Range(sheet,
                             index == XlBordersIndex.xlEdgeBottom ? LastRow : Row,
                             index == XlBordersIndex.xlEdgeRight ? LastColumn : Column,
                             index == XlBordersIndex.xlEdgeTop ? Row : LastRow,
                             index == XlBordersIndex.xlEdgeLeft ? Column : LastColumn);
        }

        internal object Get(string key)
        {
            Dictionary<string, object> cell;
            object value;
            return sheet.Contents.TryGetValue(Tuple.Create(Row, Column), out cell) && cell.TryGetValue(key, out value) ? value : null;
        }

        internal void Set(string key, object value)
        {
            for (int row = Row; row <= LastRow; row++)
            {
                for (int column = Column; column <= LastColumn; column++)
                {
                    Dictionary<string, object> cell;
                    if (!sheet.Contents.TryGetValue(Tuple.Create(row, column), out cell))
                    {
                        sheet.Contents[Tuple.Create(row, column)] = cell = new Dictionary<string, object>();
                    }
                    cell[key] = value;
                }
            }
        }

        public static string ColumnName(int column)
        {
            string name = ((char)('A' + (column - 1) % 26)).ToString();
            return column > 26 ? ColumnName((column - 1) / 26) + name : name;
        }
    }

    public class Font
    {
        readonly Range range;
        internal Font(Range range) { this.range = range; }

        /// <summary>
        /// Each getter gives what was set on the top left cell, or null if nothing was set. Excel
        /// gives the cell's actual format, such as false for an unset Bold, and null where the
        /// cells of the range differ.
        /// </summary>
        public object Bold { get { return range.Get("Bold"); } set { range.Set("Bold", value); } }
        public object Italic { get { return range.Get("Italic"); } set { range.Set("Italic", value); } }
        public object Size { get { return range.Get("Size"); } set { range.Set("Size", value); } }
        public object Color { get { return range.Get("Color"); } set { range.Set("Color", value); } }
    }

    public class Interior
    {
        readonly Range range;
        internal Interior(Range range) { this.range = range; }

        public object Pattern { get { return range.Get("Pattern"); } set { range.Set("Pattern", value); } }
        public object PatternColorIndex { get { return range.Get("PatternColorIndex"); } set { range.Set("PatternColorIndex", value); } }
        public object ThemeColor { get { return range.Get("ThemeColor"); } set { range.Set("ThemeColor", value); } }
        public object TintAndShade { get { return range.Get("TintAndShade"); } set { range.Set("TintAndShade", value); } }
        public object PatternTintAndShade { get { return range.Get("PatternTintAndShade"); } set { range.Set("PatternTintAndShade", value); } }
    }

    public class Borders
    {
        readonly Range range;
        internal Borders(Range range) { this.range = range; }

        // An edge's border is set on the cells along that edge of the range.
        public Border this[XlBordersIndex Index]
        {
            get { return new Border(range.Edge(Index), Index.ToString()); }
        }
    }

    public class Border
    {
        readonly Range range;
        readonly string edge;
        internal Border(Range range, string edge) { this.range = range; this.edge = edge; }

        public object LineStyle { get { return range.Get(edge + ".LineStyle"); } set { range.Set(edge + ".LineStyle", value); } }
        public object Weight { get { return range.Get(edge + ".Weight"); } set { range.Set(edge + ".Weight", value); } }
    }
}
