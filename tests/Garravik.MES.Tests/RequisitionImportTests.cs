/*
 * Runs ExcelImport against a temporary database and a generated .xlsx requisition, then checks the
 * tables it writes and what it reports. The TestDb fixture supplies vendor V001 (id 1), part P1
 * (id 11, pack 100) and part P2 (id 12, pack 50). Each row holds an order number, a vendor code, a
 * part number and seven daily quantities from the fixture Monday. The cases cover a first import,
 * order-suffix trimming, a per-vendor reimport, errors that save nothing, and rounding up of
 * carton counts.
 */
using System.Collections.Generic;
using System.Data;
using Garravik.MES.Forms;
using Xunit;

namespace Garravik.MES.Tests
{
    public class RequisitionImportTests
    {
        [Fact]
        public void ImportWritesDailyFactAndCartonRows()
        {
            using (TestDb db = new TestDb())
            {
                // P1 gets 250 on the first day and P2 gets 120 on the second, both under order
                // PO100A of vendor V001.
                string file = TestDb.Requisition(
                    new object[] { "PO100A", "V001", "P1", 250, 0, 0, 0, 0, 0, 0 },
                    new object[] { "PO100A", "V001", "P2", 0, 120, 0, 0, 0, 0, 0 });

                new ExcelImport(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                Assert.StartsWith("周计划订单数据文件更新成功!", db.LastLine);
                // 14 is 2 rows times 7 days: a row is expected for every day, zero quantities
                // included, which the "|0|0" filters below drop.
                Assert.Equal(14, ((DataTable)db.dgvTest.DataSource).Rows.Count);
                // The order number uses today's date, not the plan's, with sequence 0001 as the
                // first type-D number of the day in the fresh database.
                string orderNo = "D" + System.DateTime.Now.ToString("yyyyMMdd") + "0001";
                Assert.Equal(14, db.Rows("g_ht_buy_day", "order_no", "order_no").FindAll(r => r == orderNo).Count);
                // The buy number drops the last character of PO100A. Cartons round up: 250/100 =
                // 2.5 gives 3, and 120/50 = 2.4 gives 3.
                Assert.Equal(new List<string> { "2026/12/14|11|PO100|250|3", "2026/12/15|12|PO100|120|3" },
                    db.Rows("g_buy_day", "se_date,part_id,buy_no,qty,carton_qty", "se_date,part_id").FindAll(r => !r.EndsWith("|0|0")));
                // "|1" is vendor_id 1, which is V001 in the fixture.
                Assert.Equal(14, db.Rows("g_buy_day_fact", "order_no,vendor_id", "part_id").FindAll(r => r == orderNo + "|1").Count);
                // A carton number is the part padded with zeros to 14 characters, then the
                // delivery day as yyMMdd, then a three-digit sequence. Full packs come first and
                // the last carton holds the rest: 100, 100, 50 for P1 and 50, 50, 20 for P2.
                Assert.Equal(new List<string> {
                        "P1000000000000261214001|100", "P1000000000000261214002|100", "P1000000000000261214003|50",
                        "P2000000000000261215001|50", "P2000000000000261215002|50", "P2000000000000261215003|20" },
                    db.Rows("sys_stock", "carton_no,qty", "carton_no"));
            }
        }
        [Fact]
        public void SuffixIsTrimmedByColumnAndOrderNumberIsNewWhenTheOrderChanges()
        {
            using (TestDb db = new TestDb())
            {
                // P1 gets 200 on the first day and 150 on the fifth; the PO200B row holds only
                // zeros.
                string file = TestDb.Requisition(
                    new object[] { "PO100A", "V001", "P1", 200, 0, 0, 0, 150, 0, 0 },
                    new object[] { "PO200B", "V001", "P2", 0, 0, 0, 0, 0, 0, 0 });

                new ExcelImport(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                // PO100A is expected as PO100 in the first-day column and as PO10 in the fifth.
                // Cartons: 200/100 = 2, and 150/100 = 1.5 rounds up to 2.
                Assert.Equal(new List<string> { "2026/12/14|PO100|200|2", "2026/12/18|PO10|150|2" },
                    db.Rows("g_buy_day", "se_date,buy_no,qty,carton_qty", "se_date").FindAll(r => !r.EndsWith("|0|0")));
                // Expects 14 distinct order numbers in g_buy_day when the order changes from
                // PO100A to PO200B.
                Assert.Equal(14, db.Rows("g_buy_day", "DISTINCT order_no", "order_no").Count);
            }
        }

        [Fact]
        public void ReimportChangesOnlyTheFactOfItsOwnVendor()
        {
            using (TestDb db = new TestDb())
            {
                // Adds vendor V002 with id 2 and the same flags as V001.
                db.Insert("sys_vendor", "2", "V002", "供应商二", "", "", "", "", "", "", "", "Y", "", "Y");
                ExcelImport excelImport = new ExcelImport(db.Proxy());
                // The first file gives 250 of P1 to both vendors; the two later files hold V001
                // alone, with 420 and then 300.
                excelImport.ReadExcelFile(TestDb.Requisition(new object[] { "PO100A", "V001", "P1", 250, 0, 0, 0, 0, 0, 0 },
                    new object[] { "PO100A", "V002", "P1", 250, 0, 0, 0, 0, 0, 0 }), db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);
                foreach (int qty in new[] { 420, 300 })
                    excelImport.ReadExcelFile(TestDb.Requisition(new object[] { "PO100A", "V001", "P1", qty, 0, 0, 0, 0, 0, 0 }),
                        db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                // V001's fact keeps the highest quantity, 420, with difference 300 - 420 = -120.
                // V002 is absent from the later files and keeps 250 with difference 250.
                Assert.Equal(new List<string> { "1|420|-120", "2|250|250" },
                    db.Rows("g_buy_day_fact", "vendor_id,qty,diff_qty", "vendor_id").FindAll(r => !r.EndsWith("|0|0")));
            }
        }

        [Theory]
        [InlineData("V999", "P1", "第4行供应商：V999不存在")]
        [InlineData("V001", "P9", "第4行零件号：P9不存在")]
        [InlineData("V001", "P3", "第4行零件号：P3的包装规格为0,请检查")]
        public void ErrorIsShownInRedAndNothingIsSaved(string vendorCode, string partNo, string message)
        {
            using (TestDb db = new TestDb())
            {
                // Part P3 gets pack size 0 for the third case; the other cases do not use it.
                db.Insert("sys_part", "13", "P3", 0, "Y");
                string file = TestDb.Requisition(new object[] { "PO100A", vendorCode, partNo, 250, 0, 0, 0, 0, 0, 0 });

                new ExcelImport(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.True(db.IsRed);
                Assert.Equal(message, db.lblInfo.Text);
                // After an error, all five tables that an import writes must stay empty.
                Assert.Equal("0,0,0,0,0", db.Written());
            }
        }

        [Theory]
        [InlineData("2.5", 3)]
        [InlineData("2.0", 2)]
        public void CartonCountIsRoundedUp(string quotient, int cartons)
        {
            // This helper needs no database, so the proxy is null; 2.5 goes up to 3 while 2.0
            // stays 2.
            Assert.Equal(cartons, new ExcelImport(null).NumberPlace(decimal.Parse(quotient, System.Globalization.CultureInfo.InvariantCulture), 0, 0, 2));
        }
    }
}
