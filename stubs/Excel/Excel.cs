// Stand-in for Excel's automation interface, Microsoft.Office.Interop.Excel: Excel is not on
// these machines and there is no COM here. It reads the real workbook (.xls or .xlsx) with NPOI.
// Only the members that the program calls.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Application Application { get; }
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application
    {
        private Workbooks _workbooks = new Workbooks();

        public Application Application { get { return this; } }
        public bool DisplayAlerts { get; set; }
        public bool Visible { get; set; }
        public Workbooks Workbooks { get { return _workbooks; } }
        /// <summary>
        /// Quit does nothing in this stub, whereas Excel's Quit closes the Excel application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object Template)
        {
            return new Workbook(new HSSFWorkbook());
        }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            using (FileStream file = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                return new Workbook(WorkbookFactory.Create(file));
        }

        public void Close() { }
    }

    public class Workbook
    {
        private IWorkbook _workbook;

        public Workbook(IWorkbook workbook)
        {
            _workbook = workbook;
        }

        public Sheets Sheets { get { return new Sheets(_workbook); } }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }

    public class Sheets
    {
        private IWorkbook _workbook;

        public Sheets(IWorkbook workbook)
        {
            _workbook = workbook;
        }

        //Excel的Sheet序号从1开始
        public object this[object Index]
        {
            // Index must convert to a number here; Excel's Sheets also accepts a sheet name, which
            // fails to convert in this stub.
            get { return new Worksheet(_workbook, _workbook.GetSheetAt(Convert.ToInt32(Index) - 1)); }
        }
    }

    public class Worksheet
    {
        private ISheet _sheet;
        private IFormulaEvaluator _evaluator;

        public Worksheet(IWorkbook workbook, ISheet sheet)
        {
            _sheet = sheet;
            _evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
        }

        public string Name { get { return _sheet.SheetName; } }

        //Cell1为A1格式的单元格地址
        public Range get_Range(object Cell1, object Cell2)
        {
            // Cell2 is ignored, so only the single cell at Cell1 is read, unlike Excel, where the
            // range spans Cell1 to Cell2.
            CellReference reference = new CellReference(Cell1.ToString());
            IRow row = _sheet.GetRow(reference.Row);
            ICell cell = row == null ? null : row.GetCell(reference.Col);
            return new Range(new DataFormatter().FormatCellValue(cell, _evaluator));
        }
    }

    public class Range
    {
        public Range(string text)
        {
            Text = text;
        }

        //单元格按Excel显示的文本
        public object Text { get; private set; }
    }
}
