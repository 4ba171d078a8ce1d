using System.Collections.Generic;
using Garravik.MES.Forms;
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
                string file = TestDb.WeeklyPlan(new[] { "V001" },
                    new object[] { "P1", "X1", "PO001", 100, 8, 250, 0, 0, 0, 0, 0, 0 },
                    new object[] { "P2", "X1", "PO001", 50, 8, 0, 100, 0, 0, 0, 0, 0 },
                    new object[] { null, "", "", null, 14, 0, 30, 0, 0, 0, 0, 0 });

                new ExcelTransact(db.Proxy()).ReadExcelFile(file, db.lstInfo, db.plInfo, db.lblInfo, db.dgvTest);

                Assert.False(db.IsRed, db.lblInfo.Text);
                Assert.StartsWith("周计划订单数据文件更新成功!", db.LastLine);
                Assert.Equal(new List<string> { "51|PO001|1|9|2026/12/14|F1" },
                    db.Rows("g_buy_weekly", "weekly_no,buy_no,vendor_id,iss_id,iss_date,factory_id", "order_no"));
                List<string> days = new List<string> { "11|2026/12/14|08:00|250|100|3", "12|2026/12/15|08:00|100|50|2", "12|2026/12/15|14:00|30|50|1" };
                Assert.Equal(days, db.Rows("g_ht_buy_day", "part_id,se_date,se_time,qty,snp_qty,carton_qty", "part_id,se_time"));
                Assert.Equal(days, db.Rows("g_buy_day", "part_id,se_date,se_time,qty,snp_qty,carton_qty", "part_id,se_time"));
                Assert.Equal(new List<string> { "DR20261214|11|21|PO001|261214|250|3|250", "DR20261215|12|21|PO001|261215|130|3|130" },
                    db.Rows("g_buy_day_fact", "order_no,part_id,type_id,buy_no,lot_no,qty,carton_qty,diff_qty", "part_id"));
                Assert.Equal(new List<string> {
                        "11|P10000000000000000261214001|100", "11|P10000000000000000261214002|100", "11|P10000000000000000261214003|50",
                        "12|P20000000000000000261215001|50", "12|P20000000000000000261215002|50", "12|P20000000000000000261215003|30" },
                    db.Rows("sys_stock", "part_id,carton_no,qty", "carton_no"));
            }
        }
    }
}
