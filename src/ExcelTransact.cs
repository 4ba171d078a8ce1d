/*
 * Imports a weekly purchase schedule from an .xls workbook into the database. ReadExcelFile opens
 * the file with NPOI and then calls, in this required order, ReadWeekDate (seven dates and week
 * numbers from sheet index 5), ReadWeekSchedule (one header per vendor sheet, checked against
 * vendor, issuer and user tables), ReadDaySchedule (one row per part, day and delivery time, each
 * checked against part, project and order tables) and DataSaveTransact. These steps share state
 * through three DataTable fields, and each later step indexes into the tables built by the earlier
 * ones. DataSaveTransact writes all vendors in one transaction on a cloned RemotingProxy. The
 * remaining members are cell, text and WinForms helpers for reading values and showing progress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.HPSF;
using ApServerProvider;
using System.Text.RegularExpressions;
using System.Drawing;

namespace Garravik.MES.Forms
{
    /// <summary>
    /// Holds the three parsed tables between calls, so one instance works on one file at a time;
    /// each Read method replaces its own table rather than adding to it.
    /// </summary>
    class ExcelTransact
    {
        /// <summary>
        /// Sheet index of the first vendor sheet; ReadWeekDate also takes the week numbers and
        /// dates from this sheet.
        /// </summary>
        private const int ISTARTSHEETINDEX = 5;
        /// <summary>
        /// The last three sheets are left out of the vendor range, so vendor sheets run from index
        /// 5 up to the sheet count minus 4; a 10-sheet workbook gives indexes 5 and 6.
        /// </summary>
        private const int IENDSHEETCOUNT = 3;
        /// <summary>
        /// Zero-based index of the first order row on each vendor sheet, which is row 19 in Excel.
        /// </summary>
        private const int ISTARTROWINDEX = 18;
        /// <summary>
        /// Columns 7 to 13 (H to N) hold one day each, seven in all; row 15 gives their week
        /// numbers, row 16 their dates, and each order row its quantities.
        /// </summary>
        private const int ISTARTDATEINDEX = 7;
        private const int IENDDATEINDEX = 13;
        private const int IROWINTERVAL = 8;
        private const int ICOLINTERVAL = 6;
        private const int IFIRSTLETTER = 65;

        /// <summary>
        /// Connection used for every lookup and, through a clone, for the save transaction.
        /// </summary>
        private RemotingProxy _remotingProxy;

        /// <summary>
        /// One row per vendor sheet, in sheet order; ReadDaySchedule reaches the row for sheet i as
        /// row i - 5, so the two loops must cover the same sheets.
        /// </summary>
        DataTable dtWeekSchedule = null;
        /// <summary>
        /// One row per part, day and delivery time with a non-zero quantity, sorted by part, date
        /// and time before saving.
        /// </summary>
        DataTable dtDaySchedule = null;
        /// <summary>
        /// Seven rows, one per date column, holding week number, date and weekday name.
        /// </summary>
        DataTable dtWeekDate = null;
        bool isReadWeekDate = false;
        string[] strArrayWeekValue = null;

        /// <summary>
        /// Leaves the proxy and the weekday names unset, so the reading and database methods need
        /// the other constructor.
        /// </summary>
        public ExcelTransact() { }

        public ExcelTransact(RemotingProxy remotingProxy)
        {
            _remotingProxy = remotingProxy;
            // Weekday names indexed by DayOfWeek, with Sunday at index 0.
            this.strArrayWeekValue = new string[7] { "日", "一", "二", "三", "四", "五", "六" };
            this.isReadWeekDate = false;
        }

        /// <summary>
        /// Drives the whole import: progress goes to lstInfo as timestamped lines and to lblInfo on
        /// a coloured panel, and dgvTest shows each table as it is built. Any step that returns a
        /// non-empty message stops the run, and that message is shown in red.
        /// </summary>
        public void ReadExcelFile(string fileFullPath, ListBox lstInfo, Panel plInfo, Label lblInfo, DataGridView dgvTest)
        {
            string errorMsg = "";
            this.isReadWeekDate = false;   //每个文件按其Sheet5读取周数及日期

            ListBoxItemAdd(lstInfo, "周计划订单数据文件已打开!文件路径:" + fileFullPath);
            MessageShow(plInfo, lblInfo, "周计划订单数据文件读取中,请稍候...", 1);
            System.Windows.Forms.Application.DoEvents();

            // The stream is closed once NPOI has loaded the workbook; every later read works on
            // the in-memory HSSF (.xls) object.
            HSSFWorkbook hsWorkbook;
            using (FileStream file = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                hsWorkbook = new HSSFWorkbook(file);

            int iSheetCount = hsWorkbook.Workbook.NumSheets;
            // This only guarantees that sheet index 5 can be read by ReadWeekDate. With 6 to 8
            // sheets, the vendor-sheet loops do nothing, and ReadDaySchedule then reports that no
            // data was read.
            if (iSheetCount <= ISTARTSHEETINDEX)
            {
                ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:所选取周计划数据[Sheet]数量不足，请确认采购单格式!");
                MessageShow(plInfo, lblInfo, "所选取周计划数据[Sheet]数量不足，请确认采购单格式!\r\n" + fileFullPath, 0);
            }
            else
            {
                if (this.isReadWeekDate == false)
                {
                    // Week dates come first because ReadWeekSchedule takes the week number from
                    // dtWeekDate and ReadDaySchedule takes each column's date from it.
                    errorMsg = this.ReadWeekDate(hsWorkbook);
                    if (errorMsg != "")
                    {
                        ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:" + errorMsg);
                        MessageShow(plInfo, lblInfo, errorMsg, 0);
                        return;
                    }
                    else
                    {
                        this.isReadWeekDate = true;
                        ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:周数及对应日期读取成功!正在读取周计划表头数据，请稍候...");
                        MessageShow(plInfo, lblInfo, "周数及对应日期读取成功!\r\n正在读取周计划表头数据，请稍候...", 1);
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
 
                // Headers are read for every vendor sheet before any order row, since
                // ReadDaySchedule takes each sheet's vendor, order number and print flag from
                // dtWeekSchedule.
                errorMsg = this.ReadWeekSchedule(hsWorkbook, iSheetCount);
                if (errorMsg != "")
                {
                    ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:" + errorMsg);
                    MessageShow(plInfo, lblInfo, errorMsg, 0);
                    return;
                }
                else
                {
                    ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:周计划表头数据读取成功!正在读取周计划订单数据，请稍候...");
                    MessageShow(plInfo, lblInfo, "周计划表头数据读取成功!\r\n正在读取周计划订单数据，请稍候...", 1);
                    System.Windows.Forms.Application.DoEvents();

                    dgvTest.DataSource = dtWeekDate;
                    dgvTest.DataSource = dtWeekSchedule;

                    errorMsg = this.ReadDaySchedule(hsWorkbook, iSheetCount);
                    if (errorMsg != "")
                    {
                        ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:" + errorMsg);
                        MessageShow(plInfo, lblInfo, errorMsg, 0);
                    }
                    else
                    {
                        ListBoxItemAdd(lstInfo, "[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]:周计划数据读取成功!正在同步更新周计划订单数据，请稍候...");
                        MessageShow(plInfo, lblInfo, "周计划数据读取成功!\r\n正在同步更新周计划订单数据，请稍候...", 1);
                        System.Windows.Forms.Application.DoEvents();
                        dgvTest.DataSource = dtDaySchedule;

                        // Saving starts only after every sheet parsed without error, so a bad row
                        // leaves the database untouched; an empty result means the transaction
                        // committed.
                        string strTransact = this.DataSaveTransact().Trim();
                        if (string.IsNullOrEmpty(strTransact))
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
                            // The error text from DataSaveTransact replaces the summary on the
                            // label.
                            MessageShow(plInfo, lblInfo, strTransact, 0);
                        }
                    }
                }
            }
        }
  
        //读取每日排程计数据(获取有效数据写入DataTable)
        public string ReadDaySchedule(HSSFWorkbook hsWorkbook, int iSheetCount)
        {   
            // Builds dtDaySchedule from every vendor sheet and stops at the first row that fails a
            // check, returning a message with the 1-based Excel row and the sheet name; an empty
            // string means success. dtWeekSchedule and dtWeekDate must be filled first.
            dtDaySchedule = new DataTable();
            dtDaySchedule.TableName = "DaySchedule";
            DataColumn c_se_no = new DataColumn("se_no", typeof(string)); 
            DataColumn c_ch_no = new DataColumn("ch_no", typeof(string)); 
            DataColumn c_se_date = new DataColumn("se_date", typeof(string)); 
            DataColumn c_se_time = new DataColumn("se_time", typeof(string)); 
            DataColumn c_el_no = new DataColumn("el_no", typeof(string)); 
            DataColumn c_carton_qty = new DataColumn("carton_qty", typeof(string)); 
            DataColumn c_snp_qty = new DataColumn("snp_qty", typeof(string)); 
            DataColumn c_qty = new DataColumn("qty", typeof(string)); 
            DataColumn c_se_project = new DataColumn("se_project", typeof(string)); 
            DataColumn c_ch_no_sheet = new DataColumn("ch_no_sheet", typeof(string)); 
            DataColumn c_su_no = new DataColumn("su_no", typeof(string)); 
            DataColumn c_day_order = new DataColumn("day_order", typeof(string)); 
            DataColumn c_vendor_id = new DataColumn("vendor_id", typeof(string)); 
            DataColumn c_part_id = new DataColumn("part_id", typeof(string));
            DataColumn c_type_id = new DataColumn("type_id", typeof(string));
            
            dtDaySchedule.Columns.AddRange(new DataColumn[] {c_se_no,c_ch_no,c_se_date,c_se_time,c_el_no,c_carton_qty,
                c_snp_qty,c_qty,c_se_project,c_ch_no_sheet,c_su_no,c_day_order,c_vendor_id,c_part_id,c_type_id});

            for (int iSheetIndex = ISTARTSHEETINDEX; iSheetIndex < iSheetCount - IENDSHEETCOUNT; iSheetIndex++)
            {
                // Sheets whose vendor is_print is anything other than Y are skipped; their header
                // row stays in dtWeekSchedule, so the index mapping still holds.
                if (dtWeekSchedule.Rows[iSheetIndex - ISTARTSHEETINDEX]["is_print"].ToString().Trim().ToUpper() != "Y")
                    continue;
                
                // The vendor code, weekly order number and vendor id from this sheet's header are
                // copied onto each row the sheet produces.
                string suNo = dtWeekSchedule.Rows[iSheetIndex - ISTARTSHEETINDEX]["su_no"].ToString().Trim().ToUpper();
                string purNo = dtWeekSchedule.Rows[iSheetIndex - ISTARTSHEETINDEX]["se_no"].ToString().Trim().ToUpper();
                string vendorId = dtWeekSchedule.Rows[iSheetIndex - ISTARTSHEETINDEX]["vendor_id"].ToString().Trim().ToUpper();

                HSSFSheet hsSheet = (HSSFSheet)hsWorkbook.GetSheetAt(iSheetIndex);
                
                string chNo = dtWeekSchedule.Rows[0][1].ToString();

                // Data rows run from row 19 (index 18) until a row whose first cell reads "备注",
                // whose delivery-time cell (column 6) is empty, or that does not exist.
                for (int iRowIndex = ISTARTROWINDEX; iRowIndex < 65535; iRowIndex++)
                {
                    if (hsSheet.GetRow(iRowIndex) == null)
                        break;
                    HSSFCell hsCell = (HSSFCell)(hsSheet.GetRow(iRowIndex)).GetCell(0);
                    string strElNo = GetCellValue(hsCell).Trim();   //零件号
                    if(strElNo=="备注")
                        break;
                    hsCell = (HSSFCell)(hsSheet.GetRow(iRowIndex)).GetCell(6);   //如果送货时间为空，则结束此Sheet的解析
                    if (GetCellValue(hsCell).Trim() == "")
                        break;

                    hsCell = (HSSFCell)(hsSheet.GetRow(iRowIndex)).GetCell(5);   //出库单位
                    string strPartSnp = GetCellValue(hsCell);

                    hsCell = (HSSFCell)(hsSheet.GetRow(iRowIndex)).GetCell(2);   //项目信息
                    // Project text is upper-cased with all spaces removed for the QueryItemId
                    // lookup.
                    string strProjectNo = GetCellValue(hsCell).ToUpper().Replace(" ",""); 

                    hsCell = (HSSFCell)(hsSheet.GetRow(iRowIndex)).GetCell(3);   //零件所属采购单号
                    chNo = GetCellValue(hsCell).ToUpper().Trim();

                    // A blank part cell takes the part number, SNP, project and order number from
                    // the nearest row above that has a part number, so several delivery rows of
                    // one part can share a single part cell.
                    if (strElNo == "")
                    {
                        for (int iDefPartIndex = iRowIndex; iDefPartIndex >= ISTARTROWINDEX; iDefPartIndex--)
                        {
                            hsCell = (HSSFCell)(hsSheet.GetRow(iDefPartIndex)).GetCell(0);
                            string strDefPartNo = GetCellValue(hsCell).Trim();
                            if (strDefPartNo != "")
                            {
                                strElNo = strDefPartNo;

                                hsCell = (HSSFCell)(hsSheet.GetRow(iDefPartIndex)).GetCell(5);   //出库单位
                                strPartSnp = GetCellValue(hsCell);

                                hsCell = (HSSFCell)(hsSheet.GetRow(iDefPartIndex)).GetCell(2);   //项目信息
                                // Cleaned as the current-row read is, so QueryItemId matches it.
                                strProjectNo = GetCellValue(hsCell).ToUpper().Replace(" ","");

                                hsCell = (HSSFCell)(hsSheet.GetRow(iDefPartIndex)).GetCell(3);   //零件所属采购单号
                                chNo = GetCellValue(hsCell).ToUpper().Trim();
                                break;
                            }
                        }
                    }

                    // Reached only when no row from the first data row down to this one has a part
                    // number.
                    if (strElNo == "")
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，零件号读取错误!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    // Checks run in a fixed order: the part exists, the sheet SNP is a positive
                    // whole number, the system SNP is at least 1 and equal to it, the project maps
                    // to a type, and the order number holds this part.
                    string strPartId = this.QueryPartId(strElNo);
                    if (string.IsNullOrEmpty(strPartId))
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，零件号信息查询错误!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    if (IsNumeric(strPartSnp) == false)
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，零件标准包装读取错误!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                    int iPartSnp = Convert.ToInt32(strPartSnp);
                    if (iPartSnp <= 0)
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，零件标准包装配置有误!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    int iPartSnpB = this.QueryPartSnp(strPartId);
                    if (iPartSnpB < 1)
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，无此零件配置信息或标准包装配置有误!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                    // The comparison is on text, so a sheet SNP of "0100" fails against a system
                    // value of 100 even though both parse to the same number.
                    if (strPartSnp != iPartSnpB.ToString())
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，此零件标准包装[" + strPartSnp + "]与系统配置数据[" + iPartSnpB.ToString() + "]不符!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    string strItemId = this.QueryItemId(strProjectNo);
                    if (string.IsNullOrEmpty(strItemId))
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，此零件所属项目[" + strProjectNo + "]信息未配置或与系统不符!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    // The order number and the part must appear together as a line in xw_pod_det.
                    if (this.ValidatePurNo(chNo, strElNo) == false)
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，此零件所属采购单号[" + chNo + "]信息验证失败，请确认QAD采购单数据已同步!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    hsCell = (HSSFCell)(hsSheet.GetRow(iRowIndex)).GetCell(6); //获取送货时间
                    // The delivery time must be a numeric time cell; a text time gives "" here and
                    // stops the read.
                    string strBuyTime = this.GetTimeCellValue(hsCell);
                    if (strBuyTime == "")
                        return "第[" + Convert.ToString(iRowIndex + 1) + "]行，送货时间读取错误!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    // A failed server date lookup stops the read with this message.
                    string strServerDate = this.GetApDateTime(0);
                    if (string.IsNullOrEmpty(strServerDate))
                        return "服务器日期获取错误!\r\nSheet Name:[" + hsSheet.SheetName + "]";

                    // Each date column yields its own row, and empty or "0" cells are skipped, so
                    // a part with quantities on three days gives three rows.
                    for (int iDateIndex = ISTARTDATEINDEX; iDateIndex <= IENDDATEINDEX; iDateIndex++)
                    {
                        string strBuyDate = dtWeekDate.Rows[iDateIndex - ISTARTDATEINDEX][1].ToString();
                        hsCell = (HSSFCell)((hsSheet.GetRow(iRowIndex)).GetCell(iDateIndex));
                        string strBuyQty = GetCellValue(hsCell);    //零件用量
                        if (strBuyQty == "0" || strBuyQty == "")
                            continue;
                        // Decimals or text stop the read, and the message reports the row and the
                        // 1-based column.
                        if (this.IsNumeric(strBuyQty) == false)
                            return "第[" + Convert.ToString(iRowIndex + 1) + "]行，第[" + Convert.ToString(iDateIndex + 1) + "]列，数据格式错误!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                       
                        //计算卡板
                        int iNum = Convert.ToInt32(strBuyQty);
                        // Cartons round up: 250 pieces at an SNP of 100 give 3.
                        int iCarton = (int)Math.Ceiling(Convert.ToDouble(iNum) / iPartSnp);
                        
                        DataRow drNew = dtDaySchedule.NewRow();
                        drNew["se_no"] = purNo;
                        // ch_no_sheet keeps the order number from the sheet header, while ch_no
                        // holds the one read from the row's column 3.
                        drNew["ch_no_sheet"] = dtWeekSchedule.Rows[iSheetIndex - ISTARTSHEETINDEX]["ch_no"].ToString();
                        drNew["ch_no"] = chNo;
                        drNew["se_date"] = strBuyDate;
                        drNew["se_time"] = strBuyTime;                      
                        drNew["el_no"] = strElNo;
                        drNew["carton_qty"] = iCarton.ToString();     //计算卡板数                 
                        drNew["snp_qty"] = strPartSnp;                      
                        drNew["qty"] = strBuyQty;
                        drNew["se_project"] = strProjectNo;
                        drNew["su_no"] = suNo;
                        // day_order is DR followed by the date without slashes.
                        drNew["day_order"] = "DR" + strBuyDate.Replace("/", "");
                        drNew["vendor_id"] = vendorId;
                        drNew["part_id"] = strPartId;
                        drNew["type_id"] = strItemId;

                        dtDaySchedule.Rows.Add(drNew);
                    }
                }
            }

            // Finding no rows at all counts as an error, for instance when every vendor has an
            // is_print other than Y.
            if (dtDaySchedule == null || dtDaySchedule.Rows.Count < 1)
            {
                return "所选择采购周计划订单文件未读取到任何数据，请确认文件格式!";
            }

            //数据排序
            // The rows are sorted by part, date and time, and the table is rebuilt from the sorted
            // view, so DataSaveTransact sees each part's rows together in time order.
            DataView dvSchedule = dtDaySchedule.Copy().DefaultView;
            dvSchedule.Sort = "el_no,se_date,se_time";
            dtDaySchedule.Clear();
            dtDaySchedule = dvSchedule.ToTable();
     
            return "";
        }

        //读取周排程单日期表数据(获取有效数据写入DataTable)
        public string ReadWeekDate(HSSFWorkbook hsWorkbook)
        {
            // Fills dtWeekDate from the first vendor sheet: for columns 7 to 13, row 15 gives the
            // week number and row 16 gives the date as an Excel serial number.
            dtWeekDate = new DataTable();
            dtWeekDate.TableName = "WeekDate";
            DataColumn c_week_no = new DataColumn("week_no", typeof(string)); 
            DataColumn c_day_value = new DataColumn("day_value", typeof(string));
            DataColumn c_week_value = new DataColumn("week_value", typeof(string)); 
            dtWeekDate.Columns.AddRange(new DataColumn[] { c_week_no, c_day_value, c_week_value});
            HSSFSheet hsSheet = (HSSFSheet)hsWorkbook.GetSheetAt(ISTARTSHEETINDEX);
           
            //获取日期
            for (int iDateIndex = ISTARTDATEINDEX; iDateIndex <= IENDDATEINDEX; iDateIndex++)
            {
                DataRow drNew = dtWeekDate.NewRow();
                HSSFCell hsCell = (HSSFCell)((hsSheet.GetRow(15)).GetCell(iDateIndex));

                string strWeekNo = GetCellValue(hsCell);
                int Number = 0;
                try
                {
                    // Any cell that is not a whole number, including a blank one, stops the read.
                    Number = Convert.ToInt32(strWeekNo);
                }
                catch
                {
                    return "订单数据所属周数读取错误，请确认订单格式!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                }
                // Week numbers are padded to two digits, so 7 becomes "07" and 12 stays "12".
                if (Number < 10)
                {
                    drNew["week_no"] = "0" + strWeekNo;
                }
                else
                {
                    drNew["week_no"] = strWeekNo;
                }

                hsCell = (HSSFCell)((hsSheet.GetRow(16)).GetCell(iDateIndex));
                // The serial number is converted to a date with FromOADate, and the weekday name
                // is then looked up by DayOfWeek.
                DateTime dtFormat = DateTime.FromOADate(Convert.ToInt32(GetCellValue(hsCell)));
                // In .NET format strings "/" stands for the culture's date separator, so any "-"
                // it produces is turned back into "/".
                drNew["day_value"] = dtFormat.ToString("yyyy/MM/dd").Replace('-', '/');
                drNew["week_value"] = this.strArrayWeekValue[(int)dtFormat.DayOfWeek];

                if (drNew["week_no"].ToString() == "" ||
                    drNew["day_value"].ToString() == "" ||
                    drNew["week_value"].ToString() == "")
                {
                    return "订单周数及日期查询错误，请确认订单格式!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                }

                dtWeekDate.Rows.Add(drNew);
            }

            return "";
        }

        //读取周排程单号(获取有效数据写入DataTable)
        public string ReadWeekSchedule(HSSFWorkbook hsWorkbook, int iSheetCount)
        {   
            // Builds one dtWeekSchedule row per vendor sheet from GetSupplierInfo and stops at the
            // first sheet whose header gives an error.
            dtWeekSchedule = new DataTable();
            dtWeekSchedule.TableName = "WeekSchedule";
            DataColumn c_se_no = new DataColumn("se_no", typeof(string));
            DataColumn c_su_no = new DataColumn("su_no", typeof(string));
            DataColumn c_ch_no = new DataColumn("ch_no", typeof(string));
            DataColumn c_su_contact = new DataColumn("su_contact", typeof(string));
            DataColumn c_su_tel = new DataColumn("su_tel", typeof(string));
            DataColumn c_su_fax = new DataColumn("su_fax", typeof(string));
            DataColumn c_su_mtel = new DataColumn("su_mtel", typeof(string));
            DataColumn c_su_addr = new DataColumn("su_addr", typeof(string));
            DataColumn c_su_mile = new DataColumn("su_mile", typeof(string));
            DataColumn c_se_date = new DataColumn("se_date", typeof(string));
            DataColumn c_se_addr = new DataColumn("se_addr", typeof(string));
            DataColumn c_se_contact = new DataColumn("se_contact", typeof(string));
            DataColumn c_se_tel = new DataColumn("se_tel", typeof(string));
            DataColumn c_se_mtel = new DataColumn("se_mtel", typeof(string));
            DataColumn c_se_fax = new DataColumn("se_fax", typeof(string));
            DataColumn c_se_mile = new DataColumn("se_mile", typeof(string));
            DataColumn c_wa_no = new DataColumn("wa_no", typeof(string));
            DataColumn c_se_week = new DataColumn("se_week", typeof(string));
            DataColumn c_rtd_sure = new DataColumn("rtd_sure", typeof(string));
            DataColumn c_is_print = new DataColumn("is_print", typeof(string));
            DataColumn c_su_pwd = new DataColumn("su_pwd", typeof(string));
            DataColumn c_iss_id = new DataColumn("iss_id", typeof(string));
            DataColumn c_vendor_id = new DataColumn("vendor_id", typeof(string)); 
            dtWeekSchedule.Columns.AddRange(new DataColumn[] { 
                c_se_no,c_su_no,c_ch_no,c_su_contact,
                c_su_tel,c_su_fax,c_su_mtel,c_su_addr,c_su_mile,c_se_date,c_se_addr,c_se_contact,c_se_tel,c_se_mtel,c_se_fax,
                c_se_mile,c_wa_no,c_se_week,c_rtd_sure,c_is_print,c_su_pwd,c_vendor_id,c_iss_id});

            for (int iSheetIndex = ISTARTSHEETINDEX; iSheetIndex < iSheetCount - IENDSHEETCOUNT; iSheetIndex++)
            {
                HSSFSheet hsSheet = (HSSFSheet)hsWorkbook.GetSheetAt(iSheetIndex);
                
                string[] strsuNo = this.GetSupplierInfo(hsSheet);
                // Slot 0 of the returned array carries the error text; an empty slot 0 means the
                // other slots are filled.
                if(strsuNo[0] != "")
                    return strsuNo[0];

                // Every row takes the week number of the first date column.
                string strsw = dtWeekDate.Rows[0]["week_no"].ToString();

                DataRow drNew = dtWeekSchedule.NewRow();
                // se_no is WR, followed by the server's four-digit year and that week number, and
                // is the same for every sheet of the file.
                drNew["se_no"] = "WR" + this.GetServerDateTime("YYYY") + strsw;
                // Slots 1 to 16 of the array line up by position with table columns 1 to 16 (su_no
                // through wa_no), so the array layout and the column order must change together;
                // the later fields are set by name.
                for (int k = 1; k <= 16; k++)
                    drNew[k] = strsuNo[k];
                drNew["se_week"] = strsw;
                drNew["rtd_sure"] = "N";
                drNew["is_print"] = strsuNo[19];
                drNew["su_pwd"] = strsuNo[20];
                drNew["vendor_id"] = strsuNo[21];
                drNew["iss_id"] = strsuNo[22];
                
                dtWeekSchedule.Rows.Add(drNew);
            }

            return "";
        }

        //获取供应链信息
        public string[] GetSupplierInfo(HSSFSheet hsSheet)
        {
            // Reads one vendor sheet's header into a 23-slot array. Slot 0 holds an error message
            // or is empty, slots 1 to 16 follow the dtWeekSchedule column order, slots 19 to 22
            // hold the print flag, vendor password, vendor id and issuer id, and slots 17 and 18
            // stay null. Each missing cell or failed lookup returns at once with slot 0 set.
            string[] strsuNo = new string[23];
            strsuNo[0] = "";

            //取得Excel抬头信息存至DataTable中
            //采购仓库(暂时使用用户信息厂区字段)
            string strFactoryId = this.GetFactoryId();
            if (string.IsNullOrEmpty(strFactoryId))
            {
                strsuNo[0] = "登录用户所属厂区信息查询错误!"; 
                return strsuNo;
            }

            //供应商代码
            HSSFCell hsCell = (HSSFCell)((hsSheet.GetRow(5)).GetCell(0));
            // The supplier code is the text after the colon in cell A6 (row 5, column 0).
            string str5_1 = this.SeparateByColon(GetCellValue(hsCell));
            if (str5_1 == "")
            {
                strsuNo[0] = "供应商代码查询错误，请确认订单格式!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                return strsuNo; 
            }
            strsuNo[1] = str5_1.Trim().ToUpper();

            //QAD采购单订单
            hsCell = (HSSFCell)((hsSheet.GetRow(7)).GetCell(0));
            // The order number is the text after the colon in cell A8, upper-cased.
            string str7_1 = this.SeparateByColon(GetCellValue(hsCell)).ToUpper();
            if (str7_1 == "")
            {
                strsuNo[0] = "采购单号查询错误，请确认订单格式!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                return strsuNo; 
            }
            strsuNo[2] = str7_1;

            string strsuSale = "", strsuTel = "", strsuFax = "", strsuMTel = "";
            string strsuAddr = "", strsuMile = "", strSuPrint = "", strSuPwd = "",strVendorId="";
            //供应商信息维护
            DataTable dtSupplier = this.QuerySupplierInfo(str5_1);
            if (dtSupplier != null && dtSupplier.Rows.Count > 0)
            {
                strsuSale = dtSupplier.Rows[0]["vendor_sale"].ToString();
                strsuTel = dtSupplier.Rows[0]["vendor_tel"].ToString();
                strsuFax = dtSupplier.Rows[0]["vendor_fax"].ToString();
                strsuMTel = dtSupplier.Rows[0]["vendor_mtel"].ToString();
                strsuAddr = dtSupplier.Rows[0]["vendor_addr"].ToString();
                strsuMile = dtSupplier.Rows[0]["vendor_mail"].ToString();
                strSuPrint = dtSupplier.Rows[0]["is_print"].ToString().Trim().ToUpper();
                strSuPwd = dtSupplier.Rows[0]["vendor_pwd"].ToString().Trim().ToUpper();
                strVendorId = dtSupplier.Rows[0]["vendor_id"].ToString().Trim();
            }
            else
            {
                strsuNo[0] = "供应商[" + str5_1 + "]信息查询错误，请确认供应商基本信息已维护!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                return strsuNo; 
            }
            strsuNo[3] = strsuSale;
            strsuNo[4] = strsuTel;
            strsuNo[5] = strsuFax;
            strsuNo[6] = strsuMTel;
            strsuNo[7] = strsuAddr;
            strsuNo[8] = strsuMile;
            strsuNo[19] = strSuPrint;
            strsuNo[20] = strSuPwd;
            strsuNo[21] = strVendorId;

            //下单日期
            hsCell = (HSSFCell)((hsSheet.GetRow(5)).GetCell(10));
            // The order date is in cell K6, read as an Excel serial number and stored as
            // yyyy/MM/dd.
            string str5_10 = GetCellValue(hsCell);
            if (str5_10 == "")
            {
                strsuNo[0] = "下单日期查询错误，请确认订单格式!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                return strsuNo; 
            }
            strsuNo[9] = DateTime.FromOADate(Convert.ToInt32(str5_10)).ToString("yyyy/MM/dd").Replace("-","/");

            //下单员
            hsCell = (HSSFCell)((hsSheet.GetRow(7)).GetCell(6));
            // The issuer name is the text after the colon in cell G8, and it is looked up by name
            // in sys_issuser.
            string str7_6 = this.SeparateByColon(GetCellValue(hsCell));
            if (str7_6 == "")
            {
                strsuNo[0] = "下单员信息查询错误，请确认订单格式!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                return strsuNo; 
            }

            string strIssAddr = "", strIssName = "", strIssTel = "", strIssMTel = "";
            string strIssFax = "", strIssMile = "",strIssId="";
            //供应商下单员维护
            DataTable dtIssue = this.QueryOrderInfo(str7_6);
            if (dtIssue != null && dtIssue.Rows.Count > 0)
            {
                strIssAddr = dtIssue.Rows[0]["iss_addr"].ToString();
                strIssName = dtIssue.Rows[0]["iss_name"].ToString();
                strIssTel = dtIssue.Rows[0]["iss_tel"].ToString(); 
                strIssMTel = dtIssue.Rows[0]["iss_mtel"].ToString();
                strIssFax = dtIssue.Rows[0]["iss_fax"].ToString();
                strIssMile = dtIssue.Rows[0]["iss_mail"].ToString();
                strIssId = dtIssue.Rows[0]["iss_id"].ToString();
            }
            else
            {
                strsuNo[0] = "订单员[" + str7_6 + "]信息查询错误，请确认订单员基本信息已维护!\r\nSheet Name:[" + hsSheet.SheetName + "]";
                return strsuNo; 
            }
            strsuNo[10] = strIssAddr;
            strsuNo[11] = strIssName;
            strsuNo[12] = strIssTel;
            strsuNo[13] = strIssMTel; 
            strsuNo[14] = strIssFax;
            strsuNo[15] = strIssMile;
            strsuNo[22] = strIssId;
            // Slot 16 becomes wa_no and holds the logged-in user's factory, not a value from the
            // sheet.
            strsuNo[16] = strFactoryId;
            
            return strsuNo;
        }

        //读取Excel中Cell数据
        public string GetCellValue(HSSFCell hsCell)
        {
            // Returns each supported cell type as text, and "" for a missing cell or any other
            // type. Numbers use double.ToString in the current culture, so 5 gives "5" rather than
            // "5.0".
            if (hsCell == null)
                return "";

            switch (hsCell.CellType)
            {
                case CellType.Numeric:
                    return hsCell.NumericCellValue.ToString();
                // A formula cell gives its cached result: text as text, otherwise as a number.
                case CellType.Formula:
                    if (hsCell.CachedFormulaResultType == CellType.String)
                        return hsCell.StringCellValue;
                    return hsCell.NumericCellValue.ToString();
                case CellType.String:
                    return hsCell.StringCellValue;
                case CellType.Boolean:
                    return hsCell.BooleanCellValue.ToString();
                default:
                    return "";
            }
        }
        //读取Excel中Cell数据
        public string GetTimeCellValue(HSSFCell hsCell)
        {
            // Turns a numeric time cell into HH:mm, so 0.375 gives 09:00; missing, non-numeric or
            // unconvertible cells give "".
            if (hsCell == null)
                return "";

            if (hsCell.CellType != CellType.Numeric)
                return "";
            // DateCellValue is turned into text and parsed back with Convert.ToDateTime, both
            // under the current culture, before being formatted.
            string strValue = hsCell.DateCellValue.ToString();
            DateTime dtValue;
            try
            {
                dtValue = Convert.ToDateTime(strValue);
                strValue = dtValue.ToString("HH:mm");
            }
            catch
            {
                return "";
            }

            if (strValue.Length > 1)
            {
                string strValueLast = strValue.Substring(strValue.Length - 1, 1);
                if (strValueLast == ":" || strValueLast == "：")
                    strValue=strValue.Substring(0, strValue.Length - 1);
            }
            return strValue;
        }

        //获取应用服务器日期时间
        public string GetServerDateTime(string flag)
        {
            // The server time is formatted once as yyyy/MM/dd HH:mm:ss, which is 19 characters,
            // and the flag picks a fixed slice of it.
            string strRes = _remotingProxy.GetServerTime().ToString("yyyy-MM-dd HH:mm:ss").Replace("-", "/");
     
            // Flag matching ignores case and spaces: YMD gives the first 10 characters, HMS the
            // time from position 11, YY the two-digit year, YYYY the four-digit year, and anything
            // else the whole string.
            switch (flag.ToUpper().Replace(" ", ""))
            {
                case "YMD":
                    return strRes.Substring(0, 10);
                case "HMS":
                    return strRes.Substring(11);
                case "YY":
                    return strRes.Substring(2,2); 
                case "YYYY":
                    return strRes.Substring(0, 4);
                default: //YYYY/MM/DD HH:mm:ss
                    return strRes;
            }
        }

        //从头部截取时间，如"4：00‐5：00"
        public string SeparateByColon(string src)
        {
            // Returns the text after the first colon, with full-width colons counted as colons.
            // Later colons are kept, so "X：A:1" gives "A:1", and text with no colon gives "". The
            // result is not trimmed.
            string split = ":"; string[] strArray = null;
            src=src.Replace("：", split);
            if (src.IndexOf(split) < 0)
                return "";
            
            strArray = src.Split(split.ToCharArray());
            if (strArray.Length > 2)
            {
                string strRes="";
                for (int i = 1; i < strArray.Length; i++)
                {
                    if (strRes == "")
                    {
                        strRes += strArray[i];
                    }
                    else
                        strRes += split + strArray[i];
                }
                return strRes;
            }
            else
                return strArray[1];
        }

        //截取符号 split，以前部(flag=0 00:00:00)或的后部(flag=1 xxx:00:00:00)
        public string Separater(string src, string split, int flag)
        {
            // With flag 0, returns the trimmed text before the first separator, or the whole input
            // when there is none. Any other flag returns what follows the separator, with later
            // separators rejoined, or "" when there is none. Split treats each character of split
            // as a separator, so a multi-character split breaks on any one of them.
            string[] strArray = null;
            if (src.IndexOf(split) < 0)
            {
                if (flag == 0)           
                    return src;
                else
                    return "";
            }

            strArray = src.Split(split.ToCharArray());
            if (flag == 0)            
                return strArray[0].Trim();

            if (strArray.Length > 2)
            {
                string strRes = "";
                for (int i = 1; i < strArray.Length; i++)
                {
                    if (strRes == "")
                    {
                        strRes += strArray[i];
                    }
                    else
                        strRes += split + strArray[i];
                }
                return strRes;
            }
            else
                return strArray[1];
        }
        //字符串是否为数字
        public bool IsNumeric(string src)
        {
            // Digits are accepted with an optional leading "-". A lone "-" is not a number, and
            // decimals such as "100.5" fail.
            if (src == "")
                return false;
            // Only one leading minus is stripped, so "--5" fails.
            if (src.Substring(0, 1) == "-")
                src = src.Substring(1);
            if (src == "")
                return false;
            // Each character is tested on its own against [0-9], so spaces, "+" and decimal or
            // group separators all fail.
            Regex reg = new Regex("[0-9]");
            int index = 0;
            while (index < src.Length)
            {
                if (reg.IsMatch(src.Substring(index, 1)) == false)
                {
                    return false;
                }
                index++;
            }
            return true;
        }

        //log初始化
        public string GetDateTimeFlag()
        {
            // Builds a separator line of 30 dashes, the local time in brackets, and then 255
            // dashes; the three-argument ListBoxItemAdd can add such a line before a message.
            int iLineA = 30;
            int iLineB = 255;

            StringBuilder sbFlag = new StringBuilder();
            sbFlag.Length = 0;
            for (int i = 0; i < iLineA; i++)
                sbFlag.Append("-");
        
            sbFlag.Append("[" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]");
            for (int i = 0; i < iLineB; i++)
                sbFlag.Append("-");

            return sbFlag.ToString();
        }

	    //添加标识行
        public void ListBoxItemAdd(ListBox lstInfo, string msg)
        {
            // DoEvents lets the form repaint during the long import. At 5000 items the item at
            // index 1 is removed before adding, so the list stays at 5000 and its first line stays
            // in place; selecting the last item scrolls it into view.
            System.Windows.Forms.Application.DoEvents();
            if(lstInfo.Items.Count==5000)                
                lstInfo.Items.RemoveAt(1);          
            lstInfo.Items.Add(msg);
            lstInfo.SelectedIndex = lstInfo.Items.Count - 1;
        }
        /// <summary>
        /// Adds a blank line (only when the list already has items), then the flag line, then msg
        /// if it is not empty, and applies the 5000-item cap after each add.
        /// </summary>
        public void ListBoxItemAdd(ListBox lstInfo, string msg, string dateTimeFlag)
        {
            System.Windows.Forms.Application.DoEvents();
            if (lstInfo.Items.Count == 5000)
                lstInfo.Items.RemoveAt(1);
            if (lstInfo.Items.Count > 0)
            {
                lstInfo.Items.Add("");
                if (lstInfo.Items.Count == 5000)
                    lstInfo.Items.RemoveAt(1);
            }
            lstInfo.Items.Add(dateTimeFlag);
            if (lstInfo.Items.Count == 5000)
                lstInfo.Items.RemoveAt(1);
            if (!string.IsNullOrEmpty(msg))
            {
                lstInfo.Items.Add(msg);
                if (lstInfo.Items.Count == 5000)
                    lstInfo.Items.RemoveAt(1);
            }

            lstInfo.SelectedIndex = lstInfo.Items.Count - 1;
        }

        //提示
        public void MessageShow(Panel plInfo, Label lblInfo, string msg, int flag)
        {
            // Flag 0 colours the panel red for errors, 1 colours it green for progress, and any
            // other value makes it transparent; CRLF or crlf in msg become line breaks.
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
                // The failure is shown in red once; if showing it fails the same way, it stops.
                if (msg != ex.Message)
                    MessageShow(plInfo, lblInfo, ex.Message, 0);
            }
        }

        //填充ComboBox
        public void FillComboBox(DataTable dt, ComboBox cmb)
        {
            // Clears the box even when dt is empty, then lists the trimmed first column of each
            // row.
            cmb.Items.Clear();
            cmb.Text = "";
            if (dt == null || dt.Rows.Count < 1)
                return;
            for (int i = 0; i < dt.Rows.Count; i++)
                cmb.Items.Add(dt.Rows[i][0].ToString().Trim());
        }

        //验证ComboBox中数据的合法性
        public void ValidateComboBox(ComboBox cmb)
        {
            // Keeps the typed text only if the items contain it exactly or in upper case, and then
            // stores it upper-cased and trimmed; anything else clears the box.
            string strValue = cmb.Text; 
            if (!(cmb.Items.Contains(strValue) || cmb.Items.Contains(strValue.ToUpper())))
                cmb.Text = "";
            else
                cmb.Text = strValue.ToUpper().Trim();
        }


        //根据当前供应商代码查询供应商信息
        public DataTable QuerySupplierInfo(string vendorCode)
        {
            // Returns the first enabled sys_vendor row for the code, with the code passed as a
            // query parameter rather than joined into the SQL text.
            StringBuilder sql = new StringBuilder(1024);
            sql.Remove(0, sql.Length);
            sql.Append("SELECT TOP 1 vendor_id,vendor_code,vendor_name,vendor_sale,vendor_tel");
            sql.Append(",vendor_fax,vendor_mtel,vendor_addr,vendor_mail,vendor_pwd,is_print,guid ");
            sql.Append(" FROM sys_vendor WHERE vendor_code=@vendorCode AND enabled='Y'");
            Hashtable param = new Hashtable(1);
            param.Add("@vendorCode", vendorCode);

            return _remotingProxy.GetDataTable(sql.ToString(), param);
        }

        //根据订单员查询订单员信息
        public DataTable QueryOrderInfo(string orderName)
        {
            // Returns the first enabled issuer whose name matches exactly.
            string sql = "SELECT TOP 1 iss_id,iss_addr,iss_name,iss_tel,iss_mtel,iss_fax,iss_mail,iss_no  FROM sys_issuser WHERE iss_name=@issName AND enabled='Y'";
            Hashtable param = new Hashtable(1);
            param.Add("@issName", orderName);

            return _remotingProxy.GetDataTable(sql,param);
        }

        //获取应用服务器日期
        public string GetApDateTime(int flag)
        {
            // SQL Server style 111 gives the server date as yyyy/mm/dd; any flag above 0 uses
            // style 108 for hh:mi:ss instead. Returns "" when no row comes back.
            string sql = "SELECT CONVERT(VARCHAR(10),GETDATE(),111) AS ap_datetime";
            if (flag > 0 )
            {
                sql = "SELECT CONVERT(VARCHAR(10),GETDATE(),108) AS ap_datetime";
            }
            DataTable dt = _remotingProxy.GetDataTable(sql);
            if (dt == null || dt.Rows.Count < 1)
                return "";
            else
                return dt.Rows[0]["ap_datetime"].ToString().Trim();
        }

        //查询零件ID
        public string QueryPartId(string partNo)
        {
            // Returns the part id of the first enabled part with this number, or empty when there
            // is none; a database null also comes back empty, which ReadDaySchedule treats as not
            // found.
            string sql = "SELECT TOP 1 part_id FROM sys_part WHERE part_no=@partNo AND enabled='Y'";
            Hashtable param = new Hashtable(1);
            param.Add("@partNo", partNo);
            Object obj = _remotingProxy.GetScalar(sql,param);
            if (obj == null)
                return string.Empty;
            else
                return obj.ToString();
        }

        //查询零件标准包装
        public int QueryPartSnp(string partId)
        {
            // default_box_qty is parsed as a double and truncated, so 12.0 gives 12. No row, a
            // database null or unparseable text gives -1, which the caller rejects along with
            // anything below 1.
            string sql = "SELECT TOP 1 default_box_qty FROM sys_part WHERE part_id=@partId AND enabled='Y'";
            Hashtable param = new Hashtable(1);
            param.Add("@partId", partId);
            Object obj = _remotingProxy.GetScalar(sql, param);
            if (obj == null)
                return -1;
            else
            {
                int iNum = 0;
                try
                {
                    iNum = (int)Convert.ToDouble(obj.ToString());
                }
                catch
                {
                    return -1;
                }

                return iNum;               
            }
        }

        //查询零件所属项目的的物料类型
        public string QueryItemId(string itemNo)
        {
            // type_name is compared with its spaces removed, to match the project text that
            // ReadDaySchedule also stripped of spaces.
            string sql = "SELECT TOP 1 type_id FROM sys_model_type WHERE REPLACE(type_name,' ','')=@item_no and enabled='Y'";
            Hashtable param = new Hashtable(1);
            param.Add("@item_no", itemNo);
            Object obj = _remotingProxy.GetScalar(sql,param);
            if (obj == null)           
                return "";
            else
                return obj.ToString();
        }

        //查询零件所属采购单号是否存在QAD中
        public bool ValidatePurNo(string purNo, string partNo)
        {
            // True only when this order number has a line for this part.
            string sql = "SELECT TOP 1 xw_pod_part FROM xw_pod_det WHERE xw_pod_nbr=@purNo AND xw_pod_part=@partNo";
            Hashtable param = new Hashtable(2);
            param.Add("@purNo", purNo);
            param.Add("@partNo", partNo);
            Object obj = _remotingProxy.GetScalar(sql, param);
            if (obj == null || obj == DBNull.Value)
                return false;

            return true;
        }

        //获取用户厂区ID
        public string GetFactoryId()
        {
            // Returns the factory of the logged-in user from sys_emp; GetSupplierInfo stores it as
            // wa_no.
            string sql = "SELECT TOP 1 factory_id FROM sys_emp WHERE emp_id=@userId AND enabled='Y'";
            Hashtable param = new Hashtable(1);
            param.Add("@userId", _remotingProxy.UserID.ToString());
            Object obj = _remotingProxy.GetScalar(sql,param);
            if (obj == null)
                return "";
            else
                return obj.ToString();
        }

        //生成单据号
        public string GetOrderNo()
        {
            // Returns a new SQL Server NEWID as text; DataSaveTransact takes one per vendor as
            // that vendor's weekly order number.
            Object obj = _remotingProxy.GetScalar("SELECT NEWID() AS OrderNo");
            if (obj == null)
                return "";
            else
                return obj.ToString();
        }

        //生成类型+前缀ID的单据号(日期:按年月日 ,仓库:按月, 其它类型:按日),该方法暂不可用
        public string GetOrderNo(string item, string prefix)
        {
            return "";
        }

        //周计划订单转换
        public string DataSaveTransact()
        {
            // Writes the parsed week in one transaction on a cloned proxy. For each vendor it
            // writes a g_buy_weekly header, history rows and current daily plan rows, the day-fact
            // totals and new stock cartons. Any exception rolls back everything and returns the
            // message, and "" means the data was committed.
            if (dtWeekSchedule == null || dtWeekSchedule.Rows.Count < 1)
            {
                return "周计划表头数据读取错误，请确认文件格式!";
            }
            if (dtDaySchedule == null || dtDaySchedule.Rows.Count < 1)
            {
                return "周计划表身数据读取错误，请确认文件格式!";
            }
            StringBuilder sql = new StringBuilder(1024);
            // All reads and writes below go through this clone, which holds the transaction until
            // Commit or Rollback.
            RemotingProxy _remProxy = (RemotingProxy)_remotingProxy.Clone(); //远程数据库访问事务处理
            _remProxy.BeginTrans();
            try
            {

                #region 表头数据
                string strDate = this.GetServerDateTime("YMD");
                sql.Remove(0, sql.Length);
                // Today's import sequence is the count of distinct iss_seq values for today plus
                // 10001, keeping the last three digits; with two imports already made today that
                // is 10003, giving "003".
                sql.Append("SELECT RIGHT(CAST(COUNT(DISTINCT iss_seq)+10001 AS VARCHAR(5)),3) FROM g_buy_weekly WHERE create_ymd=@create_ymd");
                Hashtable param = new Hashtable(1);
                param.Add("@create_ymd", strDate);
                string strSequence = _remProxy.GetScalar(sql.ToString(), param).ToString();

                if (string.IsNullOrEmpty(strSequence))
                {
                    _remProxy.Rollback();
                    _remProxy.Dispose();
                    _remProxy = null;
                    return "周计划单导入次序查询失败!";
                }
                // The final form is the date without slashes, a dash and the three digits, shared
                // by every row written in this call.
                strSequence = strDate.Replace("/", "") + "-" + strSequence;

                // Vendors already written in this call; a second sheet for the same vendor is
                // skipped.
                List<string> listVendor = new List<string>();   //已转换的供应商
                foreach (DataRow drWeek in dtWeekSchedule.Rows)
                {
                    string strOrderNo = this.GetOrderNo();
                    if (string.IsNullOrEmpty(strOrderNo))
                    {
                        _remProxy.Rollback();
                        _remProxy.Dispose();
                        _remProxy = null;
                        return "周计划单据号获取错误!";
                    }
                    string strWaNo = drWeek["wa_no"].ToString();
                    string strSuNo = drWeek["su_no"].ToString();
                    string strVendorId = drWeek["vendor_id"].ToString();
                    // Daily rows are matched to a header by vendor_id, so all of a vendor's daily
                    // rows go under its first header. Quotes are doubled so the vendor id cannot
                    // break the Select filter.
                    DataRow[] drData = dtDaySchedule.Select("vendor_id='" + strVendorId.Replace("'", "''") + "'");
                    // A sheet that produced no daily rows (is_print not "Y", or no quantities), or
                    // whose vendor already has its header, gets no g_buy_weekly header.
                    if (drData.Length < 1 || listVendor.Contains(strVendorId))
                        continue;
                    listVendor.Add(strVendorId);
                    List<string> listSql = new List<string>();          //组装Sql集合
                    List<Hashtable> listHash = new List<Hashtable>();   //组装参数集合(与Sql顺序一致)
                    sql.Remove(0,sql.Length);
                    // Header row for this vendor; factory_id comes from wa_no, which holds the
                    // user's factory.
                    sql.Append("INSERT INTO g_buy_weekly (order_no,weekly_no,buy_no,vendor_id,iss_id,iss_date,iss_seq,factory_id ");
                    sql.Append(",enabled,create_userid,update_userid) VALUES (@order_no,@weekly_no,@buy_no,@vendor_id,@iss_id,@iss_date ");
                    sql.Append(",@iss_seq,@factory_id,@enabled,@user_id,@user_id)");
                    param = new Hashtable(10);
                    param.Add("@order_no", strOrderNo);
                    param.Add("@weekly_no", drWeek["se_week"].ToString());
                    param.Add("@buy_no", drWeek["ch_no"].ToString());
                    param.Add("@vendor_id", strVendorId);
                    param.Add("@iss_id", drWeek["iss_id"].ToString());
                    param.Add("@iss_date", drWeek["se_date"].ToString());
                    param.Add("@iss_seq", strSequence);
                    param.Add("@factory_id", drWeek["wa_no"].ToString());
                    param.Add("@enabled", "Y");
                    param.Add("@user_id", _remProxy.UserID);
                    listSql.Add(sql.ToString());
                    listHash.Add(param);

                #endregion
                #region 表身数据
               
                    //插入此供应商的周日程单信息，更新g_day_buy表
                    foreach (DataRow drDay in drData)
                    {
                        // The same rows go first into g_ht_buy_day, which the delete below reads
                        // to find the dates and types this import covers.
                        sql.Remove(0, sql.Length);
                        sql.Append("INSERT INTO g_ht_buy_day (order_no,type_id,buy_no,vendor_id,se_date,se_time,part_id,qty,snp_qty ");
                        sql.Append(",carton_qty,iss_seq,factory_id,enabled,create_userid,update_userid) VALUES (@order_no ");
                        sql.Append(",@type_id,@buy_no,@vendor_id,@se_date,@se_time,@part_id,@qty,@snp_qty ");
                        sql.Append(",@carton_qty,@iss_seq,@factory_id,@enabled,@user_id,@user_id)");
                        param = new Hashtable(14);
                        param.Add("@order_no", strOrderNo);
                        param.Add("@type_id", drDay["type_id"].ToString());
                        param.Add("@buy_no", drDay["ch_no"].ToString());
                        param.Add("@vendor_id", strVendorId);
                        param.Add("@se_date", drDay["se_date"].ToString());
                        param.Add("@se_time", drDay["se_time"].ToString());
                        param.Add("@part_id", drDay["part_id"].ToString());
                        param.Add("@qty", drDay["qty"].ToString());
                        param.Add("@snp_qty", drDay["snp_qty"].ToString());
                        param.Add("@carton_qty", drDay["carton_qty"].ToString());
                        param.Add("@iss_seq", strSequence);
                        param.Add("@factory_id", strWaNo);
                        param.Add("@enabled", "Y");
                        param.Add("@user_id", _remProxy.UserID);
                        listSql.Add(sql.ToString());
                        listHash.Add(param);
                    }

                    //清空此供应商日计划单表数据
                    sql.Remove(0,sql.Length);
                    // This delete must come after the history inserts, whose rows its subqueries
                    // read, and before the new g_buy_day inserts, which it would otherwise remove.
                    // Earlier plan rows of this vendor for the covered dates and types are
                    // replaced, not added to.
                    sql.Append("DELETE g_buy_day WHERE vendor_id=@vendor_id AND se_date IN (SELECT DISTINCT se_date FROM g_ht_buy_day ");
                    sql.Append(" WHERE vendor_id=@vendor_id AND order_no=@order_no AND iss_seq=@iss_seq) AND type_id IN (SELECT DISTINCT ");
                    sql.Append(" type_id FROM g_ht_buy_day WHERE vendor_id=@vendor_id AND order_no=@order_no AND iss_seq=@iss_seq)");
                    param = new Hashtable(3);
                    param.Add("@vendor_id", strVendorId);
                    param.Add("@order_no", strOrderNo);
                    param.Add("@iss_seq", strSequence);
                    listSql.Add(sql.ToString());
                    listHash.Add(param);

                    //插入日排程数据
                    foreach (DataRow drDay in drData)
                    {
                        sql.Remove(0, sql.Length);
                        sql.Append("INSERT INTO g_buy_day (order_no,type_id,buy_no,vendor_id,se_date,se_time,part_id,qty,snp_qty ");
                        sql.Append(",carton_qty,iss_seq,factory_id,enabled,create_userid,update_userid) VALUES (@order_no ");
                        sql.Append(",@type_id,@buy_no,@vendor_id,@se_date,@se_time,@part_id,@qty,@snp_qty ");
                        sql.Append(",@carton_qty,@iss_seq,@factory_id,@enabled,@user_id,@user_id)");
                        param = new Hashtable(14);
                        param.Add("@order_no", strOrderNo);
                        param.Add("@type_id", drDay["type_id"].ToString());
                        param.Add("@buy_no", drDay["ch_no"].ToString());
                        param.Add("@vendor_id", strVendorId);
                        param.Add("@se_date", drDay["se_date"].ToString());
                        param.Add("@se_time", drDay["se_time"].ToString());
                        param.Add("@part_id", drDay["part_id"].ToString());
                        param.Add("@qty", drDay["qty"].ToString());
                        param.Add("@snp_qty", drDay["snp_qty"].ToString());
                        param.Add("@carton_qty", drDay["carton_qty"].ToString());
                        param.Add("@iss_seq", strSequence);
                        param.Add("@factory_id", strWaNo);
                        param.Add("@enabled", "Y");
                        param.Add("@user_id", _remProxy.UserID);
                        listSql.Add(sql.ToString());
                        listHash.Add(param);
                    }
                    // Runs this vendor's first batch inside the open transaction; the query below
                    // reads the rows it has just written.
                    _remProxy.ExecuteSqlTransaction(listSql, listHash);

                    #endregion
                    #region  零件数据转换

                    //获取每日有变化的日排程表数据
                    sql.Remove(0, sql.Length);
                    // Totals the vendor's new g_buy_day rows per type, date, part, SNP and order
                    // number; lot_no is the last six digits of the date.
                    sql.Append("SELECT type_id,se_date,part_id,RIGHT(REPLACE(se_date,'/',''),6) AS lot_no,SUM(qty) AS qty,buy_no ");
                    sql.Append(" ,(SELECT TOP 1 part_no FROM sys_part WHERE part_id=a.part_id) AS part_no ");
                    sql.Append(" ,(SELECT TOP 1 buy_no FROM g_buy_day WHERE type_id=a.type_id AND se_date=a.se_date AND part_id=a.part_id) AS buy_no ");
                    sql.Append(",snp_qty,SUM(carton_qty) AS carton_qty FROM g_buy_day AS a WHERE vendor_id=@vendor_id AND order_no=@order_no ");
                    sql.Append(" AND iss_seq=@iss_seq GROUP BY type_id,se_date,part_id,snp_qty,buy_no ORDER BY type_id,se_date,part_id");
                    param = new Hashtable(3);
                    param.Add("@vendor_id", strVendorId);
                    param.Add("@order_no", strOrderNo);
                    param.Add("@iss_seq", strSequence);

                    DataTable dtBuy = _remProxy.GetDataTable(sql.ToString(), param);
                    if (dtBuy == null || dtBuy.Rows.Count < 1)
                        continue;
                    listSql = new List<string>();          //组装Sql集合
                    listHash = new List<Hashtable>();   //组装参数集合(与Sql顺序一致)

                    foreach (DataRow drBuy in dtBuy.Rows)
                    {
                        int iSnpQty = Convert.ToInt32(drBuy["snp_qty"].ToString());
                        int iCarton = 0; //当前零件日计划所需卡板数
                        int iCartonMod = 0; //卡板非整卡零件数
                        int iNewQty = 0;
                        // The day order number is DR plus the date without slashes, matching
                        // day_order in ReadDaySchedule.
                        string strNewOrderNo = "DR" + drBuy["se_date"].ToString().Replace("/", "");
                        
                        //1.修改零件日计划表g_buy_day_fact
                        sql.Remove(0, sql.Length);
                        // Looks for the existing day-fact row for this type, date, part and
                        // vendor; the lookup runs before this vendor's second batch is executed.
                        sql.Append("SELECT TOP 1 qty,snp_qty,carton_qty,is_closed FROM g_buy_day_fact ");
                        sql.Append(" WHERE type_id=@type_id AND se_date=@se_date AND part_id=@part_id AND vendor_id=@vendor_id ");
                        param = new Hashtable(4);
                        param.Add("@type_id", drBuy["type_id"].ToString());
                        param.Add("@se_date", drBuy["se_date"].ToString());
                        param.Add("@part_id", drBuy["part_id"].ToString());
                        param.Add("@vendor_id", strVendorId);

                        DataTable dtBuyDay = _remProxy.GetDataTable(sql.ToString(), param);
                        if (dtBuyDay == null || dtBuyDay.Rows.Count < 1)   //新部件生成新单据
                        {
                            //计算一次
                            sql.Remove(0, sql.Length);
                            // A first posting gets the full total as both qty and diff_qty, status
                            // 0 and not closed; lot_no is yyMMdd, which is the date without
                            // slashes minus the century.
                            sql.Append("INSERT INTO g_buy_day_fact (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date,part_id ");
                            sql.Append(" ,lot_no,qty,snp_qty,carton_qty,diff_qty,status,is_closed,factory_id,enabled,create_userid,update_userid) ");
                            sql.Append(" VALUES (@order_no,@weekly_order_no,@type_id,@buy_no,@vendor_id,@se_date,@part_id ");
                            sql.Append(" ,@lot_no,@qty,@snp_qty,@carton_qty,@qty,@status,@is_closed,@factory_id,@enabled,@user_id,@user_id)");
                            param = new Hashtable(16);
                            param.Add("@order_no", strNewOrderNo);
                            param.Add("@weekly_order_no", strOrderNo);
                            param.Add("@type_id", drBuy["type_id"].ToString());
                            param.Add("@buy_no", drBuy["buy_no"].ToString());
                            param.Add("@vendor_id", strVendorId);
                            param.Add("@se_date", drBuy["se_date"].ToString());
                            param.Add("@part_id", drBuy["part_id"].ToString());
                            param.Add("@lot_no", drBuy["se_date"].ToString().Replace("/", "").Substring(2));
                            param.Add("@qty", drBuy["qty"].ToString());
                            param.Add("@snp_qty", drBuy["snp_qty"].ToString());
                            param.Add("@carton_qty", drBuy["carton_qty"].ToString());
                            param.Add("@status", "0");
                            param.Add("@is_closed", "N");
                            param.Add("@factory_id", strWaNo);
                            param.Add("@enabled", "Y");
                            param.Add("@user_id", _remProxy.UserID);
                            listSql.Add(sql.ToString());
                            listHash.Add(param);
                            iNewQty = Convert.ToInt32(drBuy["qty"].ToString());
                            // Example: 250 parts at SNP 100 gives 3 cartons with a remainder of
                            // 50. iSnpQty comes from snp_qty, which is at least 1 after
                            // ReadDaySchedule's checks.
                            iCarton = (int)Math.Ceiling(Convert.ToDouble(iNewQty) / iSnpQty);
                            iCartonMod = iNewQty % iSnpQty;
                        }
                        else
                        {
                            int iDayNew = Convert.ToInt32(drBuy["qty"].ToString());
                            int iDayFact = Convert.ToInt32(dtBuyDay.Rows[0]["qty"].ToString());
                            // Only growth creates cartons: with 300 already posted and 450 now,
                            // the difference is 150, so at an SNP of 100 two cartons (100 and 50)
                            // are added.
                            iNewQty = iDayNew - iDayFact;
                            if (iNewQty > 0) //修改部件总量及卡板数(iDayNew>=iDayFact)否则只计算差异数;考虑订单取消后再次上传数据需要计算差异数
                            {
                                sql.Remove(0, sql.Length);
                                sql.Append("UPDATE g_buy_day_fact SET qty=@qty,carton_qty=@carton_qty,diff_qty=@diff_qty ");
                                sql.Append(" WHERE type_id=@type_id AND se_date=@se_date AND part_id=@part_id AND vendor_id=@vendor_id ");
                                param = new Hashtable(7);
                                param.Add("@qty", drBuy["qty"].ToString());
                                param.Add("@carton_qty", drBuy["carton_qty"].ToString());
                                param.Add("@diff_qty", iNewQty.ToString());
                                param.Add("@type_id", drBuy["type_id"].ToString());
                                param.Add("@se_date", drBuy["se_date"].ToString());
                                param.Add("@part_id", drBuy["part_id"].ToString());
                                param.Add("@vendor_id", strVendorId);
                                listSql.Add(sql.ToString());
                                listHash.Add(param);
                                //卡板数计算
                                iCarton = (int)Math.Ceiling(Convert.ToDouble(iNewQty) / iSnpQty);
                                iCartonMod = iNewQty % iSnpQty;
                            }
                            else
                            {
                                // A zero or negative difference only records diff_qty; qty and the
                                // carton count stay as they are, and iCarton remains 0.
                                sql.Remove(0, sql.Length);
                                sql.Append("UPDATE g_buy_day_fact SET diff_qty=@diff_qty ");
                                sql.Append(" WHERE type_id=@type_id AND se_date=@se_date AND part_id=@part_id AND vendor_id=@vendor_id ");
                                param = new Hashtable(5);
                                param.Add("@diff_qty", iNewQty.ToString());
                                param.Add("@type_id", drBuy["type_id"].ToString());
                                param.Add("@se_date", drBuy["se_date"].ToString());
                                param.Add("@part_id", drBuy["part_id"].ToString());
                                param.Add("@vendor_id", strVendorId);
                                listSql.Add(sql.ToString());
                                listHash.Add(param);
                            }
                        }

                        //2.卡板数据已更改,需要生成新的卡板数据
                        if (iNewQty > 0 && iCarton>0)
                        {
                            //获取最大卡板号
                            sql.Remove(0, sql.Length);
                            // Numbering continues from the highest carton number for this date,
                            // type and part, taking its last three characters as the sequence and
                            // reusing its lot number; when there is none, numbering starts at 1
                            // and the lot is yyMMdd.
                            sql.Append("SELECT TOP 1 RIGHT(carton_no,3) AS carton_no,lot_no FROM sys_stock WHERE 1=1 ");
                            sql.Append(" AND se_date=@se_date AND type_id=@type_id AND part_id=@part_id  ORDER BY carton_no DESC");
                            param = new Hashtable(3);
                            param.Add("@type_id", drBuy["type_id"].ToString());
                            param.Add("@se_date", drBuy["se_date"].ToString());
                            param.Add("@part_id", drBuy["part_id"].ToString());
                            int iSeq = 0;
                            string strLotNo=string.Empty;
                            DataTable dtStock = _remProxy.GetDataTable(sql.ToString(), param);
                            if (dtStock == null || dtStock.Rows.Count < 1)
                                strLotNo = drBuy["se_date"].ToString().Replace("/", "").Substring(2);
                            else
                            {
                                iSeq = Convert.ToInt32(dtStock.Rows[0]["carton_no"].ToString());
                                strLotNo = dtStock.Rows[0]["lot_no"].ToString();
                            }


                            // Each carton holds the SNP except the last, which takes the remainder
                            // when there is one, so 250 at an SNP of 100 gives 100, 100 and 50.
                            for (int j = 1; j <= iCarton; j++)
                            {
                                iSeq++;
                                // part_no comes from the sys_part subquery in the totals query.
                                string strCartonNo = this.GetCartonNo(drBuy["part_no"].ToString(), strLotNo, iSeq);
                                string strCartonQty = iSnpQty.ToString();
                                if (j == iCarton && iCartonMod > 0)
                                    strCartonQty = iCartonMod.ToString();

                                // plan_qty is given the same value as qty.
                                sql.Remove(0, sql.Length);
                                sql.Append("INSERT INTO sys_stock (order_no,weekly_order_no,type_id,buy_no,vendor_id,se_date ");
                                sql.Append(" ,part_id,carton_no,lot_no,qty,snp_qty,plan_qty,status,iss_seq,group_no,factory_id,enabled,create_userid ");
                                sql.Append(" ,update_userid) VALUES (@order_no,@weekly_order_no,@type_id,@buy_no,@vendor_id,@se_date ");
                                sql.Append(" ,@part_id,@carton_no,@lot_no,@qty,@snp_qty,@qty,@status,@iss_seq,@group_no,@factory_id,@enabled,@user_id,@user_id)");

                                param = new Hashtable(17);
                                param.Add("@order_no", strNewOrderNo);
                                param.Add("@weekly_order_no", strOrderNo);
                                param.Add("@type_id", drBuy["type_id"].ToString());
                                param.Add("@buy_no", drBuy["buy_no"].ToString());
                                param.Add("@vendor_id", strVendorId);
                                param.Add("@se_date", drBuy["se_date"].ToString());
                                param.Add("@part_id", drBuy["part_id"].ToString());
                                param.Add("@carton_no", strCartonNo);
                                param.Add("@lot_no", strLotNo);
                                param.Add("@qty", strCartonQty);
                                param.Add("@snp_qty", iSnpQty.ToString());
                                param.Add("@status", "A");
                                param.Add("@iss_seq", strSequence);
                                param.Add("@group_no", "");
                                param.Add("@factory_id", strWaNo);
                                param.Add("@enabled", "Y");
                                param.Add("@user_id", _remProxy.UserID);
                                listSql.Add(sql.ToString());
                                listHash.Add(param);
                            }
                        }
                    }
                    // Second batch for this vendor: the day-fact inserts or updates and the stock
                    // cartons, run in the order they were listed.
                    _remProxy.ExecuteSqlTransaction(listSql, listHash);
                    #endregion
                }

                // The commit comes only after every vendor is written, so a failure for any one
                // vendor undoes all of them.
                _remProxy.Commit();
            }
            catch (Exception exp)
            {
                _remProxy.Rollback();
                return "周计划订单数据保存失败!\r\n" + exp.Message;
            }
            finally
            {
                // The early returns above have already disposed and cleared the clone, which this
                // check allows for.
                if (_remProxy != null)
                    _remProxy.Dispose();
                _remProxy = null;
            }
            return "";
        }

        //生成卡板号
        public string GetCartonNo(string partNo, string lotNo, int seq)
        {
            // Builds the carton number from the part number padded with zeros or cut to 18
            // characters, then the lot number, then the last three digits of the sequence. Part
            // AB12, lot L1 and sequence 7 give AB12 followed by 14 zeros, then L1 and 007, while
            // sequence 1000 gives 000.
            string strRtn = partNo + "000000000000000000";
            strRtn = strRtn.Substring(0, 18) + lotNo;
            string strSeq = "000" + seq.ToString();
            return strRtn + strSeq.Substring(strSeq.Length - 3);
        }
    }
}
