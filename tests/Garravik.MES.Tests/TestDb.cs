/*
 * Each test gets its own SQLite file, filled from schema.sql with master rows, plus the four
 * controls an import reports into. The helpers open a short-lived connection of their own for
 * every call, separate from the RemotingProxy that Proxy() hands to the importer, and read back
 * only after the import returns. The workbook builders write temporary files with NPOI, in the
 * layout each importer reads. Test parallelization is turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ApServerProvider;
using Mono.Data.Sqlite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garravik.MES.Tests
{
    // A temporary MES database from db/schema.sql with the master data that a first import needs,
    // the window's controls, and the workbooks of both imports.
    class TestDb : IDisposable
    {
        /// <summary>
        /// First of the seven plan days in both workbook builders; a weekly plan for this Monday
        /// carries week number 51.
        /// </summary>
        public static readonly DateTime Monday = new DateTime(2026, 12, 14);
        /// <summary>
        /// GetTempFileName creates an empty file, which SQLite opens as an empty database for
        /// schema.sql to fill.
        /// </summary>
        public readonly string FileName = Path.GetTempFileName();
        public readonly ListBox lstInfo = new ListBox();
        public readonly Panel plInfo = new Panel();
        public readonly Label lblInfo = new Label();
        public readonly DataGridView dgvTest = new DataGridView();

        public TestDb()
        {
            // schema.sql is read from the working directory, so it must be copied next to the test
            // binaries.
            Execute(File.ReadAllText("schema.sql"));
            // Values are positional and must follow each table's column order in schema.sql. The
            // employee admin, in factory F1, is the user that Proxy() logs in as.
            Insert("sys_emp", "admin", "F1", "Y");
            Insert("sys_vendor", "1", "V001", "供应商一", "", "", "", "", "", "", "", "Y", "", "Y");
            // Issuer 9 is matched by the name that WeeklyPlan writes after 下单员.
            Insert("sys_issuser", "9", "", "张三", "", "", "", "", "", "Y");
            Insert("sys_part", "11", "P1", 100, "Y");
            Insert("sys_part", "12", "P2", 50, "Y");
            // The weekly tests write project X1 and expect type_id 21 from this row, even though
            // this name holds a space.
            Insert("sys_model_type", "21", "X 1", "Y");
            // Order lines that let PO001 pass the purchase-order check for P1 and P2.
            Insert("xw_pod_det", "PO001", "P1");
            Insert("xw_pod_det", "PO001", "P2");
        }

        public RemotingProxy Proxy()
        {
            // Every call opens a new connection to the same file, as user admin.
            return new RemotingProxy(FileName, "admin");
        }

        private SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + FileName);
            conn.Open();
            return conn;
        }

        public void Insert(string table, params object[] values)
        {
            // One "?" placeholder per value, bound by position in Execute.
            Execute("INSERT INTO " + table + " VALUES (" + string.Join(",", Array.ConvertAll(values, v => "?")) + ")", values);
        }

        public void Execute(string sql, params object[] values)
        {
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                foreach (object value in values)
                    cmd.Parameters.Add(new SqliteParameter { Value = value });
                cmd.ExecuteNonQuery();
            }
        }

        // Every row of a table as "value|value", in the given order.
        public List<string> Rows(string table, string columns, string orderBy)
        {
            // orderBy is required; the tests pass "1" to sort by the first selected column.
            List<string> rows = new List<string>();
            DataTable dt = new DataTable();
            using (SqliteConnection conn = Open())
            using (SqliteDataAdapter da = new SqliteDataAdapter("SELECT " + columns + " FROM " + table + " ORDER BY " + orderBy, conn))
                da.Fill(dt);
            foreach (DataRow dr in dt.Rows)
                rows.Add(string.Join("|", Array.ConvertAll(dr.ItemArray, v => v.ToString())));
            return rows;
        }

        /// <summary>
        /// The importers show an error by turning the info panel red.
        /// </summary>
        public bool IsRed { get { return plInfo.BackColor == System.Drawing.Color.Red; } }

        // Row counts of the tables that an import writes (a dropped table counts -1).
        public string Written()
        {
            // Selecting "1" ordered by "1" gives one entry per row, so the count is the table's
            // row count; a failed save with sys_stock dropped reads "0,0,0,0,-1".
            List<string> tables = Rows("sqlite_master", "name", "name");
            return string.Join(",", Array.ConvertAll(new[] { "g_buy_weekly", "g_ht_buy_day", "g_buy_day", "g_buy_day_fact", "sys_stock" },
                t => tables.Contains(t) ? Rows(t, "1", "1").Count : -1));
        }

        /// <summary>
        /// Throws when the log is empty, so call it only after an import has written a line.
        /// </summary>
        public string LastLine { get { return lstInfo.Items[lstInfo.Items.Count - 1].ToString(); } }

        public void Dispose()
        {
            File.Delete(FileName);
        }

        // Weekly plan (.xls): sheets 0-4, one vendor sheet per code, and the last 3 sheets.
        // A row: part no, project, PO no, SNP, delivery hour, then the quantities of the 7 days.
        public static string WeeklyPlan(string[] vendorCodes, params object[][] rows)
        {
            return WeeklyPlan(Monday, vendorCodes, rows);
        }

        public static string WeeklyPlan(DateTime monday, string[] vendorCodes, params object[][] rows)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            // Five leading sheets, one per vendor, and three trailing ones, so the first vendor
            // sheet has index 5.
            for (int i = 0; i < vendorCodes.Length + 8; i++)
                book.CreateSheet("Sheet" + i);
            for (int v = 0; v < vendorCodes.Length; v++)
            {
                ISheet sheet = book.GetSheetAt(5 + v);
                for (int d = 0; d < 7; d++)
                {
                    // Row 16, columns H to N, gets the week number: 51 plus the weeks after the
                    // fixture Monday, so a plan starting 7 days later carries 52.
                    SetCell(sheet, 15, 7 + d, 51 + (monday - Monday).Days / 7);
                    // Row 17 holds each day's date as an OLE serial number.
                    SetCell(sheet, 16, 7 + d, monday.AddDays(d).ToOADate());
                }
                // Header cells A6, A8, K6 and G8; the vendor line uses a half-width colon and the
                // issuer line a full-width one.
                SetCell(sheet, 5, 0, "供应商代码:" + vendorCodes[v]);
                SetCell(sheet, 7, 0, "采购单号:PO001");
                SetCell(sheet, 5, 10, monday.ToOADate());
                SetCell(sheet, 7, 6, "下单员：张三");
                for (int r = 0; r < rows.Length; r++)
                {
                    // Columns A to G are part number, blank, project, PO number, blank, SNP, and
                    // the delivery hour as a fraction of a day (8 becomes 8/24). Columns H to N
                    // take the seven quantities from the row's indexes 5 to 11.
                    object[] cells = { rows[r][0], null, rows[r][1], rows[r][2], null, rows[r][3], Convert.ToDouble(rows[r][4]) / 24 };
                    for (int c = 0; c < rows[r].Length + 2; c++)
                        SetCell(sheet, 18 + r, c, c < cells.Length ? cells[c] : rows[r][c - 2]);
                }
                // A 备注 line right after the last data row; with one data row it sits at index 19.
                SetCell(sheet, 18 + rows.Length, 0, "备注");
            }
            return Save(book, ".xls");
        }

        // Purchase requisition: the "采购" title row with the 7 dates in F..L, then one row per
        // order line: order no, supplier, part no and the 7 quantities.
        public static string Requisition(params object[][] rows)
        {
            // Row 3 holds the title and the seven dates in F to L. Data starts at index 3, which
            // is sheet row 4, the row the import's error messages name.
            XSSFWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            SetCell(sheet, 0, 0, "说明");
            SetCell(sheet, 2, 0, "采购主生产计划周要货单");
            ICellStyle dateStyle = book.CreateCellStyle();
            dateStyle.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd");
            for (int d = 0; d < 7; d++)
                SetCell(sheet, 2, 5 + d, Monday.AddDays(d).ToOADate()).CellStyle = dateStyle;
            for (int r = 0; r < rows.Length; r++)
            {
                // Columns A to E are order number, vendor, blank, part number and blank; F to L
                // take the row's quantities from indexes 3 to 9.
                object[] cells = { rows[r][0], rows[r][1], null, rows[r][2], null };
                for (int c = 0; c < rows[r].Length + 2; c++)
                    SetCell(sheet, 3 + r, c, c < cells.Length ? cells[c] : rows[r][c - 2]);
            }
            return Save(book, ".xlsx");
        }

        private static ICell SetCell(ISheet sheet, int row, int col, object value)
        {
            // Reuses an existing row, so several cells can be written into one row.
            IRow sheetRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
            ICell cell = sheetRow.CreateCell(col);
            // A null value leaves the cell blank, strings stay text, and every other value is
            // stored as a double.
            if (value is string)
                cell.SetCellValue((string)value);
            else if (value != null)
                cell.SetCellValue(Convert.ToDouble(value));
            return cell;
        }

        public static string Save(IWorkbook book, string extension)
        {
            // The extension is appended, so the importers see .xls or .xlsx.
            string fileName = Path.GetTempFileName() + extension;
            using (FileStream file = new FileStream(fileName, FileMode.Create))
                book.Write(file);
            return fileName;
        }
    }
}
