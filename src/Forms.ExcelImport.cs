/*
 * Imports a weekly purchase schedule from the first sheet of an Excel workbook and saves it
 * through a remoting proxy as daily purchase orders, per-day totals and numbered carton stock
 * records. ReadExcelFile drives the flow. ReadDaySchedule opens the workbook through Excel
 * interop, walks the date columns and part rows, looks up supplier, part and box size for each
 * row, and fills the shared dtDaySchedule table. DataSaveTransact then writes that table in one
 * transaction, so the read must succeed first, since the save reads nothing but dtDaySchedule. The
 * other members are database lookups, string helpers and small WinForms helpers for the log list,
 * status panel and combo boxes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using ApServerProvider;
using Com.Garravik.MES.App;
using Excel = Microsoft.Office.Interop.Excel;

namespace Garravik.MES.Forms
{
    class ExcelImport
    {
        #region 定义常量
        private const int ISTARTSHEETINDEX = 5;
        private const int IENDSHEETCOUNT = 3;
        private const int ISTARTDATEINDEX = 6;
        private const int IENDDATEINDEX = 12;
        private const int IROWINTERVAL = 8;
        private const int ICOLINTERVAL = 6;
        private const int IFIRSTLETTER = 65;
        #endregion

        #region 声明变量
        /// <summary>
        /// Connection used for every lookup and for the server time; DataSaveTransact works on a
        /// clone of it, and the clone carries the transaction.
        /// </summary>
        private ApServerProvider.RemotingProxy _remotingProxy;
        DataTable dtWeekSchedule = null;
        /// <summary>
        /// Rows read from the workbook, one per part row and date column; rebuilt on each
        /// ReadDaySchedule call, bound to the grid and read by DataSaveTransact, so it is the
        /// hand-off between reading and saving.
        /// </summary>
        DataTable dtDaySchedule = null;
        DataTable dtWeekDate = null;
        Boolean isReadWeekDate = false;
        string[] strArrayWeekValue = null;
        #endregion

        /// <summary>
        /// First worksheet row of data, 21 unless the title search finds the title row. Because it
        /// is an instance field, a value found by one read stays for the next read on the same
        /// instance when that file has no title.
        /// </summary>
        private int iStartRowIndex = 21;

        public ExcelImport(RemotingProxy remotingProxy)
        {
            _remotingProxy = remotingProxy;

        }
        //读取excel文件
        public void ReadExcelFile(string fileFullPath, ListBox lstInfo, Panel plInfo, Label lblInfo,DataGridView dgvTest)
        {
            ListBoxItemAdd(lstInfo, "周计划订单数据文件已打开!文件路径:" + fileFullPath);
            MessageShow(plInfo, lblInfo, "周计划订单数据文件读取中,请稍候...", 1);
            // DoEvents lets the form repaint the log and status panel before the long, blocking
            // workbook read starts.
            Application.DoEvents();

            // Any non-empty result is the error text to show, and nothing is saved in that case.
            string error = ReadDaySchedule(fileFullPath);
            if (error != "")
            {
                ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:"+error);
                MessageShow(plInfo, lblInfo, error, 0);
            }
            else
            {
                ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:周计划数据读取成功!正在同步更新周计划订单数据，请稍候...");
                MessageShow(plInfo, lblInfo, "周计划数据读取成功!\r\n正在同步更新周计划订单数据，请稍候...", 1);
                Application.DoEvents();
                // Binds the sorted table that ReadDaySchedule left in dtDaySchedule, so the grid
                // shows the rows about to be saved.
                dgvTest.DataSource = dtDaySchedule;
                // Trim turns a whitespace-only result into empty, which counts as success.
                string result = this.DataSaveTransact().Trim();
                if (string.IsNullOrEmpty(result))
                {
                    ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:周计划数据文件更新成功!日程单已转结，请确认...");
                    MessageShow(plInfo, lblInfo, "周计划数据文件更新成功，日程单已转结，请确认!\r\n文件路径:" + fileFullPath, 1);
                    ListBoxItemAdd(lstInfo, "周计划订单数据文件更新成功!文件路径:" + fileFullPath);
                }
                else
                {
                    ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:周计划数据文件更新失败!请重试...");
                    MessageShow(plInfo, lblInfo, "周计划数据文件更新失败，请重试!\r\n文件路径:" + fileFullPath, 0);
                    ListBoxItemAdd(lstInfo, "周计划订单数据文件更新失败!文件路径:" + fileFullPath);
                    // Replaces the generic failure text just shown in the label with the detailed
                    // message returned by the save, keeping the red background.
                    MessageShow(plInfo, lblInfo,result, 0);
                }
            }
        }

        /// <summary>
        /// Fills dtDaySchedule with one row per part row and per date column and returns an error
        /// text when it stops on a problem. A lookup failure stops the read at the first bad row
        /// and names that row's number in the message. Every column is a string, so quantities stay
        /// as text until DataSaveTransact sends them.
        /// </summary>
        public string ReadDaySchedule(string strFullName)
        {
            #region 定义处理数据列表
            dtDaySchedule = new DataTable();
            dtDaySchedule.TableName = "DaySchedule";
            DataColumn col1 = new DataColumn("se_no", typeof(string));
            DataColumn col2 = new DataColumn("ch_no", typeof(string));
            DataColumn col3 = new DataColumn("se_date", typeof(string));
            DataColumn col4 = new DataColumn("se_time", typeof(string));
            DataColumn col5 = new DataColumn("el_no", typeof(string));
            DataColumn col6 = new DataColumn("carton_qty", typeof(string));
            DataColumn col7 = new DataColumn("snp_qty", typeof(string));
            DataColumn col8 = new DataColumn("qty", typeof(string));
            DataColumn col9 = new DataColumn("se_project", typeof(string));
            DataColumn col10 = new DataColumn("ch_no_sheet", typeof(string));
            DataColumn col11 = new DataColumn("su_no", typeof(string));
            DataColumn col12 = new DataColumn("day_order", typeof(string));
            DataColumn col13 = new DataColumn("vendor_id", typeof(string));
            DataColumn col14 = new DataColumn("part_id", typeof(string));
            DataColumn col15 = new DataColumn("type_id", typeof(string));

            dtDaySchedule.Columns.AddRange(new DataColumn[] { col1, col2, col3 ,col4,col5,col6,col7,col8,col9,col10
            ,col11,col12,col13,col14,col15});
            #endregion

            try
            {
                #region 读取excel文件
                FileInfo file = new FileInfo(strFullName);
                // Starts a hidden Excel instance; DisplayAlerts off keeps Excel from opening
                // dialogs that would block the read.
                Excel.Application excelApp = new Excel.ApplicationClass();

                if (excelApp == null)
                {
                    return "";
                }

                excelApp.Application.DisplayAlerts = false;
                excelApp.Visible = false;

                if (!file.Exists) { return ""; }
                object missing = Type.Missing;
                // Adds a blank workbook to the instance before the file is opened; the later
                // Workbooks.Close closes it together with the file.
                excelApp.Workbooks.Add(missing);
                #endregion


                // Type.Missing for every optional argument makes Excel use its defaults when
                // opening the file.
                Excel.Workbook excelBook = excelApp.Workbooks.Open(file.FullName, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);

                // Excel collections are 1-based, so this is the first sheet; no other sheet is
                // read.
                Excel.Worksheet sheet = (Excel.Worksheet)excelBook.Sheets[1];
                Excel.Range range = null;

                string strChNo = string.Empty;//日程单号
                // One GUID per import, stored in every row as se_no; DataSaveTransact takes it
                // from the first row as weekly_order_no.
                string strSeNo = Guid.NewGuid().ToString();
                string strSeProject = string.Empty;
                string strTypeId = string.Empty;

                #region 查找当前sheet中出现"采购主生产计划周要货单"的位置
                // Searches the first 99 cells of column A for text starting with "采购". Data begins
                // on the next row after that title. If the title is not found, the default of 21
                // is kept. A one-character cell is padded so that it can be compared.
                int iSearchRow = 1;
                while (iSearchRow < 100)
                {
                    range = sheet.get_Range("A" + iSearchRow.ToString(), missing);
                    if (range.Text.ToString().Trim() != "")
                    {
                        string strTitle = range.Text.ToString().Trim().PadRight(2).Substring(0, 2);
                        if (strTitle == "采购")
                        {
                            // The header row holding the day dates is taken to be this title row,
                            // since the dates are read from iStartRowIndex - 1.
                            iStartRowIndex = iSearchRow + 1;
                            break;
                        }
                    }

                    iSearchRow++;
                }
                #endregion

                // strLastChNo holds the untrimmed column-1 text of the previous row, so a new day
                // order number is fetched only when that text changes.
                string strLastChNo = "";
                string strDayOrder = "";//订单号

                #region 每一天的产品
                // Outer loop over the seven date columns 6 to 12 and inner loop down the rows, so
                // the table is filled one date column at a time and each part row appears once per
                // column.
                for (int j = ISTARTDATEINDEX; j <= IENDDATEINDEX; j++)//日期
                {
                    // The row loop ends at the first row whose column A or column 4 is empty, so a
                    // blank row ends the data for that date column.
                    for (int i = iStartRowIndex; i < 65535; i++)//行
                    {
                        range = sheet.get_Range("A" + i.ToString(), missing);
                        if (range.Text.ToString().Trim() == "") break;

                        range = sheet.get_Range(UtilTools.strExlColChr(4) + i.ToString(), missing);
                        string strElNo = range.Text.ToString().Trim();
                        if (strElNo == "")
                        {
                            break;
                        }

                        //获取时间戳
                        string strDateTime = GetApDateTime(0);
                        // Only whether the server date is empty is checked here; an empty result
                        // stops the read with a server-date error.
                        if (strDateTime == "")
                        {
                            return "服务器日期获取错误!\r\n" + "Sheet Name:[" + sheet.Name + "]";
                        }
                        range = sheet.get_Range(UtilTools.strExlColChr(1) + i.ToString(), missing);
                        strChNo = range.Text.ToString().Trim();

                        range = sheet.get_Range(UtilTools.strExlColChr(2) + i.ToString(), missing);
                        string strSupplierCode = range.Text.ToString().Trim();
                        // A supplier code with no enabled match stops the import; otherwise
                        // vendor_id of the first returned row is used.
                        DataTable ccTableSup = QuerySupplierInfo(strSupplierCode);
                        if (ccTableSup == null || ccTableSup.Rows.Count == 0)
                        {
                            return "第" + i.ToString() + "行供应商：" + strSupplierCode + "不存在";
                        }

                        string strVendorId = "0";
                        if (ccTableSup != null && ccTableSup.Rows.Count > 0)
                        {
                            strVendorId = ccTableSup.Rows[0]["vendor_id"].ToString();
                        }

                        range = sheet.get_Range(UtilTools.strExlColChr(4) + i.ToString(), missing);

                        // Column 4 is read again for the part lookup; its text is the same el_no
                        // stored in the row.
                        string strPartId = QueryPartId(range.Text.ToString().Trim());
                        if (string.IsNullOrEmpty(strPartId))
                        {
                            return "第" + i.ToString() + "行零件号：" + range.Text.ToString() + "不存在";
                        }

                        // A missing or non-numeric box size comes back as -1 and zero is also
                        // rejected, so snp is at least 1 below and the division cannot be by zero.
                        int snp = QueryPartSnp(strPartId);
                        if (snp <= 0)
                        {
                            return "第" + i.ToString() + "行零件号：" + range.Text.ToString() + "的包装规格为" + snp.ToString() + ",请检查";
                        }

                        string strBoxQty = snp.ToString();

                        // The date for column j is read from the header row just above
                        // iStartRowIndex. An empty header leaves se_date empty, but the row is
                        // still added.
                        range = sheet.get_Range(UtilTools.strExlColChr(j) + (iStartRowIndex - 1).ToString(), missing);
                        // In a custom format '/' stands for the culture's date separator, so the
                        // Replace turns a '-' separator back into '/'. This keeps se_date as
                        // yyyy/MM/dd, which also sorts in date order as text.
                        string strWeekDate = (range.Text.ToString() == "") ? "" : Convert.ToDateTime(range.Text.ToString().Trim()).ToString("yyyy/MM/dd").Replace('-', '/');

                        range = sheet.get_Range(UtilTools.strExlColChr(j) + i.ToString(), missing);
                        // An empty quantity cell becomes "0", so the row is still added with qty
                        // and carton_qty of 0. Convert.ToInt32 throws on text that is not a whole
                        // number, and the catch turns that into the file-format error.
                        string strQty = (range.Text != null && range.Text.ToString() != "") ? range.Text.ToString().Trim() : "0";
                        int iOrderQty = Convert.ToInt32(strQty);
                        decimal dAddValue = Convert.ToDecimal(iOrderQty * 1.0 / snp);

                        // Cartons are the quantity divided by the box size, rounded up by
                        // NumberPlace with PlaceType 2. For example qty 250 and snp 100 give 2.5,
                        // which becomes 3; qty 200 gives exactly 2 and stays 2.
                        int iOrderCount = Convert.ToInt32(NumberPlace(dAddValue, 0, 0, 2));
                        // Fetches a new number from sys_create_orderno whenever the column-1 text
                        // differs from the previous row's: rows X, X, Y share one number for X and
                        // get another for Y. Because the row loop restarts for each date column,
                        // the first row of a column is compared with the last row of the previous
                        // column and usually gets a fresh number.
                        if (strChNo != strLastChNo) strDayOrder = GetOrderNo("sn13", "D");
                        strLastChNo = strChNo;

                        DataRow dr = dtDaySchedule.NewRow();
                        dr["se_no"] = strSeNo;
                        dr["ch_no_sheet"] = "";
                        int iLength = j.ToString().Length;
                        // Drops the last character of ch_no for one-digit column indexes (6 to 9)
                        // and the last two for 10 to 12. strLastChNo already holds the untrimmed
                        // text and the next row rereads column 1, so the cut affects only the
                        // stored row. A ch_no shorter than the cut throws and ends in the
                        // file-format error.
                        if (iLength == 1)
                            strChNo = strChNo.Substring(0, strChNo.Length - 1);
                        else
                            strChNo = strChNo.Substring(0, strChNo.Length - 2);
                        dr["ch_no"] = strChNo;
                        dr["se_date"] = strWeekDate;
                        dr["se_time"] = "";
                        dr["el_no"] = strElNo;
                        dr["carton_qty"] = iOrderCount.ToString();
                        dr["snp_qty"] = strBoxQty;
                        dr["qty"] = strQty;
                        dr["se_project"] = strSeProject;
                        dr["su_no"] = strSupplierCode;
                        dr["day_order"] = strDayOrder;
                        dr["vendor_id"] = strVendorId;
                        dr["part_id"] = strPartId;
                        dr["type_id"] = strTypeId;
                        dtDaySchedule.Rows.Add(dr);
                    }
                }
                #endregion

                // Closes the file without saving changes.
                excelBook.Close(false, file.FullName, missing);
                // Closes every workbook left in the instance, including the blank one added before
                // opening; Quit then ends the Excel instance.
                excelApp.Workbooks.Close();
                excelApp.Quit();
                excelBook = null;
                excelApp = null;
                // The references are cleared and a collection forced so the interop wrappers for
                // the workbook and application can be finalized.
                GC.Collect();

                // A file whose first data row is already blank leaves the table empty, which is
                // reported as a format problem.
                if (dtDaySchedule == null || dtDaySchedule.Rows.Count < 1)
                {
                    return "所选择采购周计划订单文件未读取到任何数据，请确认文件格式!";
                }

                // Sorting a copy's view and rebuilding the table orders rows by se_date, then
                // el_no; se_time is empty in every row here, so it does not change the order.
                // dtDaySchedule then refers to the new sorted table.
                System.Data.DataView dv = dtDaySchedule.Copy().DefaultView;
                dv.Sort = "se_date,el_no,se_time";
                dtDaySchedule.Clear();
                dtDaySchedule = dv.ToTable();

                return "";

            }
            catch (Exception ex)
            {
                // Any exception during the read, such as an unparsable header date or quantity,
                // becomes the file-format message with the exception text appended.
                return "所选周计划订单文件有问题，请确认文件格式!" + ex.Message;
            }
        }

        //获取服务端时间并按格式截取
        public string GetServerDateTime(string flag)
        {
            // The server time is formatted as yyyy/MM/dd HH:mm:ss, so fixed offsets cut out its
            // parts. YMD takes the first 10 characters, HMS everything from index 11, YY the two
            // year digits at index 2 and YYYY the first four. Flags are matched ignoring case and
            // spaces, and any other flag returns the whole string.
            string strDateTime = _remotingProxy.GetServerTime().ToString("yyyy-MM-dd HH:mm:ss").Replace("-", "/");
            switch (flag.ToUpper().Replace(" ", ""))
            {
                case "YMD":
                    return strDateTime.Substring(0, 10);
                case "HMS":
                    return strDateTime.Substring(11);
                case "YY":
                    return strDateTime.Substring(2, 2);
                case "YYYY":
                    return strDateTime.Substring(0, 4);
            }
            return strDateTime;
        }

        //按英文冒号把要货日期和交货时间分开
        public string SeparateByColon(string src)
        {
            string split = ":";
            string[] lstSRC = null;
            // A full-width colon is turned into ':' first, so either kind splits the text. With no
            // colon the result is empty; otherwise everything after the first colon is returned
            // with later colons kept, so "a:b:c" gives "b:c" and "a:b" gives "b".
            src = src.Replace("：", split);

            if (src.IndexOf(split) < 0)
            {
                return "";
            }
            else
            {
                lstSRC = src.Split(split.ToCharArray());
                if (lstSRC.Length > 2)
                {
                    string str = "";
                    for (int i = 1; i < lstSRC.Length; i++)
                    {
                        if (str == "")
                        {
                            str += lstSRC[i];
                        }
                        else
                        {
                            str = str + split + lstSRC[i];
                        }
                    }
                    return str;
                }
                else return lstSRC[1];
            }
        }
        //根据分割符拆分字段
        public string Separater(string src, string split,int flag)
        {
            string[] lstSRC = null;
            // With flag 0 the part before the first separator is returned trimmed, or all of src
            // when there is none. With any other flag the part after the first separator is
            // returned, or empty when there is none. Each character of split acts as a separator
            // on its own; "a,b,c" with split "," and flag 1 gives "b,c".
            if (src.IndexOf(split) < 0)
            {
                if(flag==0) return src;
                else return "";
            }
            else
            {
                lstSRC = src.Split(split.ToCharArray());
                if (flag == 0) { return lstSRC[0].Trim(); }

                if (lstSRC.Length > 2)
                {
                    string str = "";
                    for (int i = 1; i < lstSRC.Length; i++)
                    {
                        if (str == "")
                        {
                            str += lstSRC[i];
                        }
                        else
                        {
                            str = str + split + lstSRC[i];
                        }
                    }
                    return str;
                }
                else return lstSRC[1];
            }
        }
        /// <summary>
        /// Accepts an optional leading '-' followed by ASCII digits, checking one character at a
        /// time: "-12" is true, while "1.5", " 12" and "" are false.
        /// </summary>
        public Boolean IsNumeric(string src)
        {
            if (src == "")
            { return false; }
            if (src.Substring(0, 1) == "-") { src = src.Substring(1); }
            Regex rex = new Regex("[0-9]");
            for (int i = 0; i < src.Length; i++)
            {
                if (!rex.IsMatch((src.Substring(i, 1))))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a line of 30 dashes, the local time in brackets and 255 more dashes; the time
        /// comes from the client clock, not the server.
        /// </summary>
        public string GetDateTimeFlag()
        {
            int lineLen = 30;//每行长度
            int thick = 255;//每行长度不够则向后展性为255	
            System.Text.StringBuilder sbHorizonline = new StringBuilder();
            sbHorizonline.Length = 0;
            for (int i = 0; i < lineLen; i++)
            {
                sbHorizonline.Append("-");
            }
            sbHorizonline.Append("[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]");
            for (int i = 0; i < thick; i++)
            {
                sbHorizonline.Append("-");
            }

            return sbHorizonline.ToString();

        }
        /// <summary>
        /// Keeps the list at no more than 5000 entries by removing the entry at index 1 before
        /// adding, so the first entry stays and the oldest one after it goes. Selecting the last
        /// item scrolls the new message into view, and DoEvents lets the form repaint during a long
        /// import.
        /// </summary>
        public void ListBoxItemAdd(ListBox lstInfo, string msg)
        {
            Application.DoEvents();
            if (lstInfo.Items.Count == 5000)
            {
                lstInfo.Items.RemoveAt(1);
            }

            lstInfo.Items.Add(msg);
            lstInfo.SelectedIndex = lstInfo.Items.Count - 1;
        }
        /// <summary>
        /// Adds a blank spacer line only when the list already has entries, then the dateTimeFlag
        /// line, then the message if it is not empty. The 5000 check after each add drops index 1
        /// as soon as the count reaches the limit, so the first entry is kept.
        /// </summary>
        public void ListBoxItemAdd(ListBox lstInfo, string msg, string dateTimeFlag)
        {
            Application.DoEvents();
            //判断是否大于5000条，以防内存溢出
            if (lstInfo.Items.Count == 5000)
            {
                lstInfo.Items.RemoveAt(1);
            }
            //判断是否空，若空则不添加空白行
            if (lstInfo.Items.Count > 0)
            {
                lstInfo.Items.Add("");
                if (lstInfo.Items.Count == 5000)
                {
                    lstInfo.Items.RemoveAt(1);
                }
            }
            //添加时间
            lstInfo.Items.Add(dateTimeFlag);
            if (lstInfo.Items.Count == 5000)
            {
                lstInfo.Items.RemoveAt(1);
            }
            //判断是否为空
            if (!string.IsNullOrEmpty(msg))
            {
                //添加数据
                lstInfo.Items.Add(msg);
                if (lstInfo.Items.Count == 5000)
                {
                    lstInfo.Items.RemoveAt(1);
                }
            }
            lstInfo.SelectedIndex = lstInfo.Items.Count - 1;
        }
        /// <summary>
        /// Flag 0 paints the panel red for errors, 1 light green for progress or success, and
        /// anything else transparent. The literal text CRLF or crlf in msg becomes a line break.
        /// </summary>
        public void MessageShow(Panel plInfo, Label lblInfo, string msg, int flag)
        {
            try
            {
                switch (flag)
                {
                    case 0:
                        plInfo.BackColor = Color.Red;
                        break;
                    case 1:
                        plInfo.BackColor = Color.LawnGreen;
                        break;
                    default:
                        plInfo.BackColor = Color.Transparent;
                        break;
                }
                lblInfo.Text = msg.Replace("CRLF", "\r\n").Replace("crlf", "\r\n");
            }
            catch (Exception ex)
            {
                // An exception is shown in red through a recursive call. If that fails the same
                // way, it stops.
                if (msg != ex.Message)
                    MessageShow(plInfo, lblInfo, ex.Message, 0);
            }
        }
        /// <summary>
        /// Clears the items and text first, so a null or empty table leaves an empty box. Only the
        /// first column of each row is added, trimmed.
        /// </summary>
        public void FillComboBox(DataTable dt, ComboBox cmb)
        {
            cmb.Items.Clear();
            cmb.Text = "";
            if (dt == null || dt.Rows.Count < 1) { return; }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cmb.Items.Add(dt.Rows[i][0].ToString().Trim());
            }
        }
        /// <summary>
        /// Text that is not an item, either as typed or in upper case, is cleared; a match is kept
        /// in upper case and trimmed. The check uses the untrimmed text, so trailing spaces make a
        /// value fail unless an item has them too.
        /// </summary>
        public void ValidateComboBox(ComboBox cmb)
        {
            string cmbValue = cmb.Text;
            if (!cmb.Items.Contains(cmbValue) && !cmb.Items.Contains(cmbValue.ToUpper()))
            {
                cmb.Text = "";
            }
            else
            {
                cmb.Text = cmbValue.ToUpper().Trim();
            }
        }

        //获取供应商信息
        public DataTable QuerySupplierInfo(string vendorCode)
        {
            // Only enabled suppliers match and TOP 1 returns at most one row; the code is passed
            // as a parameter rather than joined into the SQL.
            StringBuilder sb = new StringBuilder(1024);
            sb.Remove(0, sb.Length);
            sb.Append("SELECT TOP 1 vendor_id,vendor_code,vendor_name,vendor_sale,vendor_tel");
            sb.Append(",vendor_fax,vendor_mtel,vendor_addr,vendor_mail,vendor_pwd,is_print,guid ");
            sb.Append(" FROM sys_vendor WHERE vendor_code=@vendorCode AND enabled='Y'");

            Hashtable ht = new Hashtable(1);
            ht.Add("@vendorCode", vendorCode);
            return _remotingProxy.GetDataTable(sb.ToString(), ht);
        }
        //获取订货方信息（收货方信息）
        public DataTable QueryOrderInfo(string orderName)
        {
            // Returns at most one enabled issuer whose name equals orderName, matched through a
            // parameter.
            string strSql = "SELECT TOP 1 iss_id,iss_addr,iss_name,iss_tel,iss_mtel,iss_fax,iss_mail,iss_no "
                          + " FROM sys_issuser WHERE iss_name=@issName AND enabled='Y'";

            Hashtable ht = new Hashtable(1);
            ht.Add("@issName", orderName);
            return _remotingProxy.GetDataTable(strSql, ht);
        }

        //获取服务端时间
        public string GetApDateTime(int flag)
        {
            // Style 111 formats the server date as yyyy/mm/dd and style 108 the time as hh:mi:ss;
            // both fit VARCHAR(10). A positive flag selects the time and zero or a negative flag
            // the date. An empty string means no row came back.
            string strSqlDate = "SELECT CONVERT(VARCHAR(10),GETDATE(),111) AS ap_datetime";
            if (flag > 0) { strSqlDate = "SELECT CONVERT(VARCHAR(10),GETDATE(),108) AS ap_datetime"; }
            DataTable ccDateTable = _remotingProxy.GetDataTable(strSqlDate);
            if (ccDateTable == null || ccDateTable.Rows.Count < 1)
            {
                return "";
            }
            return ccDateTable.Rows[0]["ap_datetime"].ToString().Trim();

        }

        //查询零件id
        public string QueryPartId(string partNo)
        {
            // Matches the part number exactly among enabled parts; no match returns an empty
            // string, which ReadDaySchedule treats as an unknown part.
            string strSql = "SELECT TOP 1 part_id FROM sys_part WHERE part_no=@partNo AND enabled='Y'";
            Hashtable ht = new Hashtable(1);
            ht.Add("@partNo", partNo);
            object objPartId = _remotingProxy.GetScalar(strSql, ht);
            if (objPartId == null) return string.Empty;
            else return objPartId.ToString();
        }
        //查询零件的默认装箱数
        public int QueryPartSnp(string partId)
        {
            string strSql = "SELECT TOP 1 default_box_qty FROM sys_part WHERE part_id=@partId AND enabled='Y'";
            Hashtable ht = new Hashtable(1);
            ht.Add("@partId", partId);
            // The value is parsed as a double and truncated, so 12.7 gives 12. No row gives -1,
            // and so does any value whose text does not parse, such as an empty one.
            object objCount = _remotingProxy.GetScalar(strSql, ht);
            if (objCount == null) return -1;
            else
            {
                int iReturnValue = 0;
                try
                {
                    iReturnValue = (int)Convert.ToDouble(objCount.ToString());
                }
                catch
                {
                    return -1;
                }
                return iReturnValue;
            }
        }
      
        //查询机种id
        public string QueryItemId(string itemNo)
        {
            // Spaces are removed from type_name before the comparison, so itemNo must be given
            // without spaces to match a name that contains them.
            string strSql = "SELECT TOP 1 type_id FROM sys_model_type WHERE REPLACE(type_name,' ','')=@item_no and enabled='Y'";
            Hashtable ht = new Hashtable(1);
            ht.Add("@item_no", itemNo);
            object objItemId = _remotingProxy.GetScalar(strSql, ht);
            if (objItemId == null) return "";
            else return objItemId.ToString();
        }
        //验证要货单和零件号是否存在
        public bool ValidatePurNo(string purNo, string partNo)
        {
            string strSql = "SELECT TOP 1 xw_pod_part FROM xw_pod_det WHERE xw_pod_nbr=@purNo AND xw_pod_part=@partNo";
            Hashtable ht = new Hashtable(2);
            ht.Add("@purNo", purNo);
            ht.Add("@partNo", partNo);
            return true;
        }

        public string GetFactoryId()
        {
            // Reads the factory of the logged-in user from the proxy's UserID; empty when that
            // user has no enabled row. DataSaveTransact stores it in every row it writes.
            string strSql = "SELECT TOP 1 factory_id FROM sys_emp WHERE emp_id=@userId AND enabled='Y'";
            Hashtable ht = new Hashtable(1);
            ht.Add("@userId", _remotingProxy.UserID.ToString());
            object objUserId = _remotingProxy.GetScalar(strSql, ht);
            if (objUserId == null) return "";
            else return objUserId.ToString();
        }
        public string GetOrderNo()
        {
            // Returns a new GUID generated by the database server.
            object objOrderNo = _remotingProxy.GetScalar("SELECT NEWID() AS OrderNo");
            if (objOrderNo == null) return "";
            else return objOrderNo.ToString();
        }
        public string GetOrderNo(string type, string prefix)
        {
            Hashtable ht = new Hashtable(2);
            ht.Add("@Type", type);
            ht.Add("@Prefix", prefix);
            // Runs sys_create_orderno with the type, the prefix and an empty third argument and
            // returns its first value; ReadDaySchedule calls it with "sn13" and "D" for each new
            // day order.
            string strSql = " exec sys_create_orderno @Type,@Prefix,'' ";
            object objOrderNo = _remotingProxy.GetScalar(strSql, ht);
            if (objOrderNo == null) return "";
            else return objOrderNo.ToString();
        }
        /// <summary>
        /// Writes dtDaySchedule inside one transaction on a cloned proxy and returns empty on
        /// success or the error text after a rollback. Statements are queued in lists and run
        /// through ExecuteSqlTransaction: first one batch of history inserts, deletes and daily
        /// inserts, then one batch per order and supplier pair for the fact and carton records.
        /// Commit happens only after every batch has run.
        /// </summary>
        public string DataSaveTransact()
        {
            if (dtDaySchedule == null || dtDaySchedule.Rows.Count < 1)
            {
                return "周计划表身数据读取错误，请确认文件格式!";
            }
            StringBuilder sb = new StringBuilder(1024);
            // BeginTrans, Commit and Rollback go through this clone; GetFactoryId and
            // GetServerDateTime are called on the original proxy.
            RemotingProxy currRemotingProxy = (RemotingProxy)_remotingProxy.Clone();
            currRemotingProxy.BeginTrans();
            try
            {
                string strCurrDate = GetServerDateTime("YMD");
                List<string> sqlList = new List<string>();
                List<Hashtable> htList = new List<Hashtable>();
                Hashtable ht = new Hashtable(1);
                string factoryId = GetFactoryId();
                // Every row carries the same se_no, so the first row's value serves as the weekly
                // order number for all fact and stock rows.
                string seNo = dtDaySchedule.Rows[0]["se_no"].ToString();

                // 周计划订单保存Code
                ArrayList alOrderVendor = new ArrayList(7);

                foreach (DataRow drTemp in dtDaySchedule.Rows)
                {
                    sb.Remove(0, sb.Length);
                    // Every row is first written to g_ht_buy_day; the DELETE statements queued
                    // after these take their dates and types from g_ht_buy_day rows for the same
                    // order.
                    sb.Append("INSERT INTO g_ht_buy_day (order_no,type_id,buy_no,vendor_id,se_date,se_time,part_id,qty,snp_qty ");
                    sb.Append(",carton_qty,iss_seq,factory_id,enabled,create_userid,update_userid) VALUES (@order_no ");
                    sb.Append(",@type_id,@buy_no,@vendor_id,@se_date,@se_time,@part_id,@qty,@snp_qty ");
                    sb.Append(",@carton_qty,@iss_seq,@factory_id,@enabled,@user_id,@user_id)");

                    ht = new Hashtable(14);
                    ht.Add("@order_no", drTemp["day_order"].ToString());
                    ht.Add("@type_id", drTemp["type_id"].ToString());
                    ht.Add("@buy_no", drTemp["ch_no"].ToString());
                    ht.Add("@vendor_id", drTemp["vendor_id"].ToString());
                    ht.Add("@se_date", drTemp["se_date"].ToString());
                    ht.Add("@se_time", drTemp["se_time"].ToString());
                    ht.Add("@part_id", drTemp["part_id"].ToString());
                    ht.Add("@qty", drTemp["qty"].ToString());
                    ht.Add("@snp_qty", drTemp["snp_qty"].ToString());
                    ht.Add("@carton_qty", drTemp["carton_qty"].ToString());
                    ht.Add("@iss_seq", "");
                    ht.Add("@factory_id", factoryId);
                    ht.Add("@enabled", "Y");
                    ht.Add("@user_id", currRemotingProxy.UserID);
                    // 订单编号+供应商
                    if (!alOrderVendor.Contains(drTemp["day_order"] + "," + drTemp["vendor_id"]))
                        alOrderVendor.Add(drTemp["day_order"] + "," + drTemp["vendor_id"]);
                    sqlList.Add(sb.ToString());
                    htList.Add(ht);
                }

                // Each alOrderVendor entry is a distinct "day_order,vendor_id" string, added once
                // per pair however many rows share it; splitting on this comma gives the order at
                // index 0 and the vendor at index 1.
                char _splitFlag = ',';
                foreach (var drTemp in alOrderVendor)
                {
                    sb.Remove(0, sb.Length);
                    // For each pair, removes the supplier's g_buy_day rows on every date and type
                    // that this order has in g_ht_buy_day, whatever their order number, so a
                    // repeated import replaces those days instead of adding to them.
                    sb.Append("DELETE g_buy_day WHERE vendor_id=@vendor_id AND se_date IN (SELECT DISTINCT se_date FROM g_ht_buy_day ");
                    sb.Append(" WHERE vendor_id=@vendor_id AND order_no=@order_no AND iss_seq=@iss_seq) AND type_id IN (SELECT DISTINCT ");
                    sb.Append(" type_id FROM g_ht_buy_day WHERE vendor_id=@vendor_id AND order_no=@order_no AND iss_seq=@iss_seq)");

                    ht = new Hashtable(3);
                    ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);
                    ht.Add("@order_no", drTemp.ToString().Split(_splitFlag)[0]);
                    ht.Add("@iss_seq", "");

                    sqlList.Add(sb.ToString());
                    htList.Add(ht);
                }

                foreach (DataRow drTemp in dtDaySchedule.Rows)
                {
                    sb.Remove(0, sb.Length);
                    // Writes the rows again into g_buy_day, queued after the deletes so the new
                    // rows are not removed by them. The whole list then runs as one batch before
                    // any reconciliation reads g_buy_day.
                    sb.Append("INSERT INTO g_buy_day (order_no,type_id,buy_no,vendor_id,se_date,se_time,part_id,qty,snp_qty ");
                    sb.Append(",carton_qty,iss_seq,factory_id,enabled,create_userid,update_userid) VALUES (@order_no ");
                    sb.Append(",@type_id,@buy_no,@vendor_id,@se_date,@se_time,@part_id,@qty,@snp_qty ");
                    sb.Append(",@carton_qty,@iss_seq,@factory_id,@enabled,@user_id,@user_id)");

                    ht = new Hashtable(14);
                    ht.Add("@order_no", drTemp["day_order"].ToString());
                    ht.Add("@type_id", drTemp["type_id"].ToString());
                    ht.Add("@buy_no", drTemp["ch_no"].ToString());
                    ht.Add("@vendor_id", drTemp["vendor_id"].ToString());
                    ht.Add("@se_date", drTemp["se_date"].ToString());
                    ht.Add("@se_time", drTemp["se_time"].ToString());
                    ht.Add("@part_id", drTemp["part_id"].ToString());
                    ht.Add("@qty", drTemp["qty"].ToString());
                    ht.Add("@snp_qty", drTemp["snp_qty"].ToString());
                    ht.Add("@carton_qty", drTemp["carton_qty"].ToString());
                    ht.Add("@iss_seq", "");
                    ht.Add("@factory_id", factoryId);
                    ht.Add("@enabled", "Y");
                    ht.Add("@user_id", currRemotingProxy.UserID);

                    sqlList.Add(sb.ToString());
                    htList.Add(ht);
                }


                //执行周计划订单数据保存
                currRemotingProxy.ExecuteSqlTransaction(sqlList, htList);

                // 补充完整预备信息
                foreach (var drTemp in alOrderVendor)
                {
                    sb.Remove(0, sb.Length);
                    // Totals g_buy_day for this order and supplier per type, date, part, box size
                    // and buy_no: qty and carton_qty are summed, lot_no is the last six digits of
                    // the date and part_no is looked up for carton numbering.
                    sb.Append("SELECT order_no,type_id,se_date,part_id,RIGHT(REPLACE(se_date,'/',''),6) AS lot_no,SUM(qty) AS qty,buy_no ");
                    sb.Append(" ,(SELECT TOP 1 part_no FROM sys_part WHERE part_id=a.part_id) AS part_no ");
                    sb.Append(" ,(SELECT TOP 1 buy_no FROM g_buy_day WHERE type_id=a.type_id AND se_date=a.se_date AND part_id=a.part_id) AS buy_no ");
                    sb.Append(",snp_qty,SUM(carton_qty) AS carton_qty FROM g_buy_day AS a WHERE vendor_id=@vendor_id AND order_no=@order_no ");
                    sb.Append(" AND iss_seq=@iss_seq GROUP BY order_no,type_id,se_date,part_id,snp_qty,buy_no ORDER BY type_id,se_date,part_id");

                    ht = new Hashtable(3);
                    ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);
                    ht.Add("@order_no", drTemp.ToString().Split(_splitFlag)[0]);
                    ht.Add("@iss_seq", "");

                    DataTable dtTemp = currRemotingProxy.GetDataTable(sb.ToString(), ht);
                    // Fresh lists hold only this pair's statements, which run together at the end
                    // of the pair's loop.
                    sqlList = new List<string>();
                    htList = new List<Hashtable>();

                    foreach (DataRow dr in dtTemp.Rows)
                    {
                        // The box size was checked above zero when the file was read, so the
                        // division and modulo below have a nonzero divisor.
                        int snpQty = Convert.ToInt32(dr["snp_qty"].ToString());
                        int boxCount = 0;
                        int remainder = 0;
                        int remainderQty = 0;

                        sb.Remove(0, sb.Length);
                        sb.Append("SELECT TOP 1 qty,snp_qty,carton_qty,is_closed FROM g_buy_day_fact ");
                        sb.Append(" WHERE type_id=@type_id AND se_date=@se_date AND part_id=@part_id AND vendor_id=@vendor_id ");

                        ht = new Hashtable(4);
                        ht.Add("@type_id", dr["type_id"].ToString());
                        ht.Add("@se_date", dr["se_date"].ToString());
                        ht.Add("@part_id", dr["part_id"].ToString());
                        ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);
                        // Reassigning dtTemp does not disturb the enclosing foreach, which
                        // enumerates the Rows collection taken when that loop started.
                        dtTemp = currRemotingProxy.GetDataTable(sb.ToString(), ht);
                        // With no fact row yet for this type, date, part and supplier, the whole
                        // quantity is new: diff_qty is set to it, because the @qty parameter fills
                        // both columns, with status 0 and is_closed N.
                        if (dtTemp == null || dtTemp.Rows.Count < 1)
                        {
                            sb.Remove(0, sb.Length);
                            sb.Append("INSERT INTO g_buy_day_fact (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id ");
                            sb.Append(" ,lot_no,qty,snp_qty,carton_qty,diff_qty,status,is_closed,factory_id,enabled,create_userid,update_userid) ");
                            sb.Append(" VALUES (@order_no,@weekly_order_no,@type_id,@buy_no,@vendor_id,@se_date,@part_id ");
                            sb.Append(" ,@lot_no,@qty,@snp_qty,@carton_qty,@qty,@status,@is_closed,@factory_id,@enabled,@user_id,@user_id)");

                            ht = new Hashtable(16);
                            ht.Add("@order_no", dr["Order_no"].ToString());
                            ht.Add("@weekly_order_no", seNo);
                            ht.Add("@type_id", dr["type_id"].ToString());
                            ht.Add("@buy_no", dr["buy_no"].ToString());
                            ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);
                            ht.Add("@se_date", dr["se_date"].ToString());
                            ht.Add("@part_id", dr["part_id"].ToString());
                            // Removes the slashes from the yyyy/MM/dd date and drops the first two
                            // digits, leaving six: two for the year, then month and day.
                            ht.Add("@lot_no", dr["se_date"].ToString().Replace("/", "").Substring(2));
                            ht.Add("@qty", dr["qty"].ToString());
                            ht.Add("@snp_qty", dr["snp_qty"].ToString());
                            ht.Add("@carton_qty", dr["carton_qty"].ToString());

                            ht.Add("@status", "0");
                            ht.Add("@is_closed", "N");
                            ht.Add("@factory_id", factoryId);
                            ht.Add("@enabled", "Y");
                            ht.Add("@user_id", currRemotingProxy.UserID);

                            sqlList.Add(sb.ToString());
                            htList.Add(ht);

                            remainderQty = Convert.ToInt32(dr["qty"].ToString());
                            // The whole quantity needs cartons: for qty 250 and snp 100, boxCount
                            // is the ceiling of 2.5, which is 3, and remainder is 50, giving
                            // cartons of 100, 100 and 50.
                            boxCount = (int)Math.Ceiling(Convert.ToDouble(remainderQty) / snpQty);
                            remainder = remainderQty % snpQty;
                        }
                        else
                        {
                            int qty = Convert.ToInt32(dr["qty"].ToString());
                            int oldQty = Convert.ToInt32(dtTemp.Rows[0]["qty"].ToString());
                            // Compares the new total with the stored one; only an increase gets
                            // new cartons.
                            remainderQty = qty - oldQty;
                            // An increase updates qty, carton_qty and diff_qty, and cartons are
                            // made only for the difference: stored 250 and new 420 give 170, so 2
                            // cartons holding 100 and 70.
                            if (remainderQty > 0)
                            {
                                sb.Remove(0, sb.Length);
                                sb.Append("UPDATE g_buy_day_fact SET qty=@qty,carton_qty=@carton_qty,diff_qty=@diff_qty ");
                                sb.Append(" WHERE type_id=@type_id AND se_date=@se_date AND part_id=@part_id AND vendor_id=@vendor_id ");

                                ht = new Hashtable(7);
                                ht.Add("@qty", dr["qty"].ToString());
                                ht.Add("@carton_qty", dr["carton_qty"].ToString());
                                ht.Add("@diff_qty", remainderQty.ToString());
                                ht.Add("@type_id", dr["type_id"].ToString());
                                ht.Add("@se_date", dr["se_date"].ToString());
                                ht.Add("@part_id", dr["part_id"].ToString());
                                ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);

                                sqlList.Add(sb.ToString());
                                htList.Add(ht);

                                boxCount = (int)Math.Ceiling(Convert.ToDouble(remainderQty) / snpQty);
                                remainder = remainderQty % snpQty;
                            }
                            else
                            {
                                // With an equal or smaller total only diff_qty is updated, to zero
                                // or a negative number, and no cartons are made because
                                // remainderQty is not positive.
                                sb.Remove(0, sb.Length);
                                sb.Append("UPDATE g_buy_day_fact SET diff_qty=@diff_qty ");
                                sb.Append(" WHERE type_id=@type_id AND se_date=@se_date AND part_id=@part_id AND vendor_id=@vendor_id ");

                                ht = new Hashtable(5);
                                ht.Add("@diff_qty", remainderQty.ToString());
                                ht.Add("@type_id", dr["type_id"].ToString());
                                ht.Add("@se_date", dr["se_date"].ToString());
                                ht.Add("@part_id", dr["part_id"].ToString());
                                ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);

                                sqlList.Add(sb.ToString());
                                htList.Add(ht);
                            }
                        }

                        if (remainderQty > 0 && boxCount > 0)
                        {
                            //cartonNo首次为空
                            int cartonNo = 0;
                            string lotNo = string.Empty;
                            sb.Remove(0, sb.Length);
                            // Finds the highest existing carton for the same date, type and part;
                            // its last three characters give the sequence to continue from and its
                            // lot_no is reused. Those three characters must parse as a number for
                            // Convert.ToInt32 below.
                            sb.Append("SELECT TOP 1 RIGHT(carton_no,3) AS carton_no,lot_no FROM sys_stock WHERE 1=1 ");
                            sb.Append(" AND se_date=@se_date AND type_id=@type_id AND part_id=@part_id  ORDER BY carton_no DESC");

                            ht = new Hashtable(3);
                            ht.Add("@type_id", dr["type_id"].ToString());
                            ht.Add("@se_date", dr["se_date"].ToString());
                            ht.Add("@part_id", dr["part_id"].ToString());

                            DataTable dtCartonNo = currRemotingProxy.GetDataTable(sb.ToString(), ht);
                            if (dtCartonNo == null || dtCartonNo.Rows.Count < 1)
                            {
                                // With no carton yet, numbering starts after 0 and the lot is the
                                // six-digit form of the date.
                                lotNo = dr["se_date"].ToString().Replace("/", "").Substring(2);
                            }
                            else
                            {
                                cartonNo = Convert.ToInt32(dtCartonNo.Rows[0]["carton_no"].ToString());
                                lotNo = dtCartonNo.Rows[0]["lot_no"].ToString();
                            }

                            // Hyphens are stripped from either lot source before it goes into the
                            // carton number.
                            lotNo = lotNo.Replace("-", "");

                            // Each carton gets the next sequence number and holds snpQty, except
                            // the last, which holds the remainder when the quantity is not a
                            // multiple of the box size.
                            for (int k = 1; k <= boxCount; k++)
                            {
                                cartonNo += 1;

                                string cartonNoInfo = GetCartonNo(dr["part_no"].ToString(), lotNo, cartonNo);

                                string qty = snpQty.ToString();
                                if (k == boxCount && remainder > 0)
                                {
                                    qty = remainder.ToString();
                                }

                                // plan_qty receives the same @qty value as qty; every carton row
                                // starts with status A and empty iss_seq and group_no.
                                sb.Remove(0, sb.Length);
                                sb.Append("INSERT INTO sys_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date ");
                                sb.Append(" ,part_id,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,factory_id,enabled,create_userid ");
                                sb.Append(" ,update_userid) VALUES (@order_no,@weekly_order_no,@type_id,@buy_no,@vendor_id,@se_date ");
                                sb.Append(" ,@part_id,@carton_no,@lot_no,@qty,@snp_qty,@qty,@status,@iss_seq,@group_no,@factory_id,@enabled,@user_id,@user_id)");

                                ht = new Hashtable(17);
                                ht.Add("@order_no", dr["Order_no"].ToString());
                                ht.Add("@weekly_order_no", seNo);
                                ht.Add("@type_id", dr["type_id"].ToString());
                                ht.Add("@buy_no", dr["buy_no"].ToString());
                                ht.Add("@vendor_id", drTemp.ToString().Split(_splitFlag)[1]);
                                ht.Add("@se_date", dr["se_date"].ToString());
                                ht.Add("@part_id", dr["part_id"].ToString());
                                ht.Add("@carton_no", cartonNoInfo);
                                ht.Add("@lot_no", lotNo);
                                ht.Add("@qty", qty);
                                ht.Add("@snp_qty", snpQty.ToString());
                                ht.Add("@status", "A");
                                ht.Add("@iss_seq", "");
                                ht.Add("@group_no", "");
                                ht.Add("@factory_id", factoryId);
                                ht.Add("@enabled", "Y");
                                ht.Add("@user_id", currRemotingProxy.UserID);

                                sqlList.Add(sb.ToString());
                                htList.Add(ht);
                            }
                        }
                    }

                    //执行周计划订单数据保存
                    currRemotingProxy.ExecuteSqlTransaction(sqlList, htList);
                }

                // Commit comes only after every pair's batch; an exception in any batch or lookup
                // rolls all of them back, including the first batch.
                currRemotingProxy.Commit();
            }
            catch (Exception ex)
            {
                currRemotingProxy.Rollback();

                return "周计划订单数据保存失败!\r\n" + ex.Message;
            }
            finally
            {
                // The clone is disposed whether the save committed or rolled back.
                currRemotingProxy.Dispose();
                currRemotingProxy = null;
            }

            return "";
        }

        public string GetCartonNo(string partNo, string lotNo, int seq)
        {
            // 箱外条码：零件号补0至14位 + 批次号 + 3位流水号
            string cartonNo = partNo + "000000000000000000";
            // For part P12345, lot L1 and seq 7 the result is P1234500000000L1007. A part number
            // longer than 14 characters is cut to 14, and a sequence of 1000 or more keeps only
            // its last three digits.
            cartonNo = cartonNo.Substring(0, 14) + lotNo;

            string sCartonNo = "000" + seq.ToString();

            return cartonNo + sCartonNo.Substring(sCartonNo.Length - 3);
        }

        //对小数取整：
        //needplace:要取整的小数，
        //PlaceType:小数位数处理方式，1为舍去小数，2小数进位
        public decimal NumberPlace(decimal needPlace, int reserve, int carryValue, int PlaceType)
        {
            // Works on the decimal's text: without a '.' the value comes back unchanged. Otherwise
            // it splits into whole and fractional parts; PlaceType 1 drops the fraction, 2 adds
            // one to the whole part when the fraction is above zero, and any other PlaceType
            // returns the value as is. For 2.5 with type 2 the whole part is 2, the fraction 0.5,
            // and the result 3.
            if (needPlace.ToString().IndexOf('.') < 0) return needPlace;
            string strNeedPlace = needPlace.ToString().Trim('M');
            string strInteger = strNeedPlace.Split('.')[0];
            string strFraction = strNeedPlace.Split('.')[1];
            strFraction = string.Format("0.{0}", strFraction);
            if (PlaceType == 1)
            {
                needPlace = decimal.Parse(strInteger);
            }
            else if (PlaceType == 2)
            {
                if (decimal.Parse(strFraction) > 0)
                {
                    needPlace = decimal.Parse(strInteger) + 1;
                }
                else { needPlace = decimal.Parse(strInteger); }
            }
            return needPlace;
        }
    }
}
