/*
 * Runs ExcelTransact, and once the main window, over generated weekly-plan workbooks against a
 * temporary database. Each case then checks g_buy_weekly, g_ht_buy_day, g_buy_day, g_buy_day_fact
 * and sys_stock, the red error panel and the log. A plan row holds the part number, project, PO
 * number, SNP, delivery hour and seven daily quantities from the fixture Monday. Reimport cases
 * reuse one importer or the window over several files, to follow how quantity, difference and
 * carton sequence carry over. The error theory expects a failed import to leave every written
 * table empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garravik.MES.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Garravik.MES.Tests
{
    public class WeeklyPlanImportTests
    {
        [Fact]
        public void ImportWritesWeeklyDailyFactAndCartonRows()
        {
            using (TestDb db = new TestDb())
            {
                // The third row has no part number or project; it is expected to count as a second
                // delivery of P2, with 30 pieces at 14:00 on the second day.
                string file = TestDb.WeeklyPlan(new[] { "V001" },
                    new object[] { "P1", "X1", "PO001", 100, 8, 250, 0, 0, 0, 0, 0, 0 },
                    new object[] { "P2", "X1", "PO001", 50, 8, 0, 100, 0, 0, 0, 0, 0 },
                    new object[] { null, "", "", null, 14, 0, 30, 0, 0, 0, 0, 0 });

                new ExcelTransact(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                Assert.StartsWith("周计划订单数据文件更新成功!", db.LastLine);
                // Week 51 comes from row 16, PO001 from A8, vendor 1, issuer 9 matched by name,
                // and factory F1 from the admin user.
                Assert.Equal(new List<string> { "51|PO001|1|9|2026/12/14|F1" },
                    db.Rows("g_buy_weekly", "weekly_no,buy_no,vendor_id,iss_id,iss_date,factory_id", "order_no"));
                // Cartons round up per delivery: 250/100 gives 3, 100/50 gives 2, and 30/50 gives
                // 1.
                List<string> days = new List<string> { "11|2026/12/14|08:00|250|100|3", "12|2026/12/15|08:00|100|50|2", "12|2026/12/15|14:00|30|50|1" };
                Assert.Equal(days, db.Rows("g_ht_buy_day", "part_id,se_date,se_time,qty,snp_qty,carton_qty", "part_id,se_time"));
                Assert.Equal(days, db.Rows("g_buy_day", "part_id,se_date,se_time,qty,snp_qty,carton_qty", "part_id,se_time"));
                // The fact sums both P2 deliveries of the day, 100 + 30 = 130 in 2 + 1 = 3
                // cartons. Its order number is DR followed by the day as yyyyMMdd, and on a first
                // import the difference equals the quantity.
                Assert.Equal(new List<string> { "DR20261214|11|21|PO001|261214|250|3|250", "DR20261215|12|21|PO001|261215|130|3|130" },
                    db.Rows("g_buy_day_fact", "order_no,part_id,type_id,buy_no,lot_no,qty,carton_qty,diff_qty", "part_id"));
                // Parts are padded to 18 characters here. P2's sequence runs on across its two
                // deliveries: 50 and 50, then 30 from the 14:00 delivery as 003.
                Assert.Equal(new List<string> {
                        "11|P10000000000000000261214001|100", "11|P10000000000000000261214002|100", "11|P10000000000000000261214003|50",
                        "12|P20000000000000000261215001|50", "12|P20000000000000000261215002|50", "12|P20000000000000000261215003|30" },
                    db.Rows("sys_stock", "part_id,carton_no,qty", "carton_no"));
            }
        }
        [Fact]
        public void ReimportRaisesTheFactWithNewCartonsOrLowersOnlyItsDifference()
        {
            using (TestDb db = new TestDb())
            {
                ExcelTransact excelTransact = new ExcelTransact(db.Proxy());
                // The same importer reads three plans for P1 on the first day: 250, then 420, then
                // 300.
                foreach (int qty in new[] { 250, 420, 300 })
                    excelTransact.ReadExcelFile(TestDb.WeeklyPlan(new[] { "V001" }, new object[] { "P1", "X1", "PO001", 100, 8, qty, 0, 0, 0, 0, 0, 0 }),
                        db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                // 250 makes cartons of 100, 100 and 50. Raising to 420 adds the 170 more as 100
                // and 70, for 5 cartons. Lowering to 300 adds none, keeps 420 and records 300 -
                // 420 = -120.
                Assert.Equal(new List<string> { "420|5|-120" }, db.Rows("g_buy_day_fact", "qty,carton_qty,diff_qty", "1"));
                Assert.Equal(new List<string> { "001|100", "002|100", "003|50", "004|100", "005|70" },
                    db.Rows("sys_stock", "substr(carton_no,-3),qty", "carton_no"));
                // Each import adds its own g_buy_weekly row, with issue sequences ending 001, 002
                // and 003.
                Assert.Equal(new List<string> { "001", "002", "003" }, db.Rows("g_buy_weekly", "substr(iss_seq,-3)", "iss_seq"));
            }
        }

        [Fact]
        public void ReimportChangesOnlyTheFactOfItsOwnVendor()
        {
            using (TestDb db = new TestDb())
            {
                db.Insert("sys_vendor", "2", "V002", "供应商二", "", "", "", "", "", "", "", "Y", "", "Y");
                ExcelTransact excelTransact = new ExcelTransact(db.Proxy());
                foreach (int qty in new[] { 250, 420, 300 })
                    excelTransact.ReadExcelFile(TestDb.WeeklyPlan(qty == 250 ? new[] { "V001", "V002" } : new[] { "V001" },
                        new object[] { "P1", "X1", "PO001", 100, 8, qty, 0, 0, 0, 0, 0, 0 }), db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                // V002's fact keeps its first import, 250 with difference 250, while V001 moves to
                // 420 and -120.
                Assert.Equal(new List<string> { "1|420|-120", "2|250|250" }, db.Rows("g_buy_day_fact", "vendor_id,qty,diff_qty", "vendor_id"));
            }
        }

        [Fact]
        public void OneImporterReadsTheWeekDatesOfEachFile()
        {
            using (TestDb db = new TestDb())
            {
                ExcelTransact excelTransact = new ExcelTransact(db.Proxy());
                // One importer is given a plan for the fixture Monday and then one starting 7 days
                // later; each must land on its own dates.
                foreach (DateTime monday in new[] { TestDb.Monday, TestDb.Monday.AddDays(7) })
                    excelTransact.ReadExcelFile(TestDb.WeeklyPlan(monday, new[] { "V001" }, new object[] { "P1", "X1", "PO001", 100, 8, 10, 0, 0, 0, 0, 0, 0 }),
                        db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.Equal(new List<string> { "2026/12/14|10", "2026/12/21|10" }, db.Rows("g_buy_day", "se_date,qty", "se_date"));
            }
        }

        [Fact]
        public void SheetEndingAtItsLastDataRowWithATextFormulaIsImported()
        {
            using (TestDb db = new TestDb())
            {
                HSSFWorkbook book;
                using (FileStream file = File.OpenRead(TestDb.WeeklyPlan(new[] { "V001" }, new object[] { "P1", "X1", "PO001", 100, 8, 250, 0, 0, 0, 0, 0, 0 })))
                    book = new HSSFWorkbook(file);
                ISheet sheet = book.GetSheetAt(5);
                // Removes row index 19, the 备注 line, so the sheet ends at its only data row.
                sheet.RemoveRow(sheet.GetRow(19));
                ICell partNo = sheet.GetRow(18).GetCell(0);
                // The part number becomes the formula "P"&1; its cached result, P1, is what the
                // formula evaluator yields when the workbook is read.
                partNo.SetCellFormula("\"P\"&1");
                book.GetCreationHelper().CreateFormulaEvaluator().EvaluateFormulaCell(partNo);

                new ExcelTransact(db.Proxy()).ReadExcelFile(TestDb.Save(book, ".xls"), db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                Assert.Equal(new List<string> { "11|250" }, db.Rows("g_buy_day", "part_id,qty", "1"));
            }
        }

        [Fact]
        public void WindowImportsEachWeeklyPlanOnItsOwnDates()
        {
            using (TestDb db = new TestDb())
            {
                string firstWeek = TestDb.WeeklyPlan(new[] { "V001" }, new object[] { "P1", "X1", "PO001", 100, 8, 420, 0, 0, 0, 0, 0, 0 });
                string nextWeek = TestDb.WeeklyPlan(TestDb.Monday.AddDays(7), new[] { "V001" }, new object[] { "P1", "X1", "PO001", 100, 8, 10, 0, 0, 0, 0, 0, 0 });
                MainForm mainForm = new MainForm(db.Proxy());
                // Imports the first week with 420, the next week with 10, then the first week
                // again with the same 420.
                foreach (string file in new[] { firstWeek, nextWeek, firstWeek })
                    mainForm.ImportWeeklyPlan(file);

                Assert.Equal(new List<string> { "2026/12/14|420", "2026/12/21|10" }, db.Rows("g_buy_day", "se_date,qty", "se_date"));
                // Reimporting an unchanged quantity is expected to leave the difference at 0; the
                // next week keeps 10 with difference 10.
                Assert.Equal(new List<string> { "2026/12/14|420|0", "2026/12/21|10|10" }, db.Rows("g_buy_day_fact", "se_date,qty,diff_qty", "se_date"));
            }
        }

        /// <summary>
        /// Each case breaks one thing: an unknown vendor, an SNP of 120 against the configured 100,
        /// an unknown project, an unknown PO, a text quantity in H19 (row 19, column 8), or a
        /// dropped sys_stock that makes the save fail.
        /// </summary>
        [Theory]
        [InlineData("V999", 100, "X1", "PO001", 250, null, "供应商[V999]信息查询错误")]
        [InlineData("V001", 120, "X1", "PO001", 250, null, "此零件标准包装[120]与系统配置数据[100]不符")]
        [InlineData("V001", 100, "Y9", "PO001", 250, null, "此零件所属项目[Y9]信息未配置或与系统不符")]
        [InlineData("V001", 100, "X1", "PO999", 250, null, "此零件所属采购单号[PO999]信息验证失败")]
        [InlineData("V001", 100, "X1", "PO001", "-", null, "第[19]行，第[8]列，数据格式错误!")]
        [InlineData("V001", 100, "X1", "PO001", 250, "sys_stock", "周计划订单数据保存失败!")]
        public void ErrorIsShownInRedAndNothingIsSaved(string vendorCode, int snp, string project, string poNo, object qty, string droppedTable, string message)
        {
            using (TestDb db = new TestDb())
            {
                if (droppedTable != null)
                    db.Execute("DROP TABLE " + droppedTable);
                string file = TestDb.WeeklyPlan(new[] { vendorCode }, new object[] { "P1", project, poNo, snp, 8, qty, 0, 0, 0, 0, 0, 0 });

                new ExcelTransact(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.True(db.IsRed);
                Assert.Contains(message, db.lblInfo.Text);
                Assert.Equal(droppedTable == null ? "0,0,0,0,0" : "0,0,0,0,-1", db.Written());
            }
        }

        [Fact]
        public void WorkbookWithTooFewSheetsIsRefused()
        {
            using (TestDb db = new TestDb())
            {
                HSSFWorkbook book = new HSSFWorkbook();
                // Only 4 sheets, while the vendor sheets start at index 5.
                for (int i = 0; i < 4; i++)
                    book.CreateSheet("Sheet" + i);

                new ExcelTransact(db.Proxy()).ReadExcelFile(TestDb.Save(book, ".xls"), db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.True(db.IsRed);
                Assert.StartsWith("所选取周计划数据[Sheet]数量不足", db.lblInfo.Text);
            }
        }

        [Fact]
        public void VendorNotMarkedForPrintIsSkipped()
        {
            using (TestDb db = new TestDb())
            {
                // V002 has N where V001 has Y; its sheet comes first in the workbook but is
                // expected to add no rows.
                db.Insert("sys_vendor", "2", "V002", "供应商二", "", "", "", "", "", "", "", "N", "", "Y");
                string file = TestDb.WeeklyPlan(new[] { "V002", "V001" }, new object[] { "P1", "X1", "PO001", 100, 8, 250, 0, 0, 0, 0, 0, 0 });

                new ExcelTransact(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                Assert.Equal(new List<string> { "1" }, db.Rows("g_buy_weekly", "vendor_id", "1"));
                Assert.Equal(new List<string> { "1|250" }, db.Rows("g_buy_day", "vendor_id,qty", "1"));
            }
        }
    }
}
