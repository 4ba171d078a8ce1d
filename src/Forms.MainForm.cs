/*
 * Builds the import window and sends each chosen workbook to an importer, together with four
 * output controls that the importer fills and colours: the log list, the info panel, its label and
 * the result grid. Both importers share the RemotingProxy passed to the constructor. The
 * weekly-plan button builds a new ExcelTransact for every file. The requisition button reuses the
 * one ExcelImport created in the constructor. SelectFile returns an empty string when the dialog
 * is cancelled, and both handlers then do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ApServerProvider;

namespace Garravik.MES.Forms
{
    class MainForm : Form
    {
        private ListBox lstInfo = new ListBox();
        private Panel plInfo = new Panel();
        private Label lblInfo = new Label();
        private DataGridView dgvTest = new DataGridView();
        private RemotingProxy remotingProxy;
        private ExcelImport excelImport;

        public MainForm(RemotingProxy remotingProxy)
        {
            this.remotingProxy = remotingProxy;
            // Created once, so any state the requisition importer keeps lasts across every
            // requisition import made from this window.
            excelImport = new ExcelImport(remotingProxy);

            this.Text = "供应商周计划订单导入";
            this.Size = new Size(1000, 700);
            dgvTest.Dock = DockStyle.Fill;
            dgvTest.ReadOnly = true;
            lstInfo.Dock = DockStyle.Bottom;
            lstInfo.Height = 200;
            lblInfo.Dock = DockStyle.Fill;
            lblInfo.Font = new Font(lblInfo.Font.FontFamily, 12);
            plInfo.Dock = DockStyle.Top;
            plInfo.Height = 60;
            plInfo.Controls.Add(lblInfo);

            FlowLayoutPanel plCommand = new FlowLayoutPanel();
            plCommand.Dock = DockStyle.Top;
            plCommand.Height = 36;
            Button btnWeekly = new Button();
            btnWeekly.Text = "导入周计划";
            btnWeekly.AutoSize = true;
            btnWeekly.Click += new EventHandler(btnWeekly_Click);
            Button btnRequisition = new Button();
            btnRequisition.Text = "导入采购申请";
            btnRequisition.AutoSize = true;
            btnRequisition.Click += new EventHandler(btnRequisition_Click);
            plCommand.Controls.AddRange(new Control[] { btnWeekly, btnRequisition });

            // WinForms docks the last control in the collection first. So plCommand takes the top
            // edge, plInfo goes under it, lstInfo takes the bottom, and dgvTest, listed first,
            // fills the rest; reordering this array changes the layout.
            this.Controls.AddRange(new Control[] { dgvTest, lstInfo, plInfo, plCommand });
        }

        //周计划订单(.xls)
        private void btnWeekly_Click(object sender, EventArgs e)
        {
            string fileFullPath = SelectFile("周计划订单(*.xls)|*.xls");
            if (fileFullPath != "")
                ImportWeeklyPlan(fileFullPath);
        }

        //每个文件新建ExcelTransact
        internal void ImportWeeklyPlan(string fileFullPath)
        {
            // Internal so the tests can import a file without the dialog; they check that repeated
            // calls each use the week dates of their own file.
            new ExcelTransact(remotingProxy).ReadExcelFile(fileFullPath, lstInfo, plInfo, lblInfo, dgvTest);
        }

        //采购申请单(.xls, .xlsx)
        private void btnRequisition_Click(object sender, EventArgs e)
        {
            string fileFullPath = SelectFile("采购申请单(*.xls;*.xlsx)|*.xls;*.xlsx");
            if (fileFullPath != "")
                excelImport.ReadExcelFile(fileFullPath, lstInfo, plInfo, lblInfo, dgvTest);
        }

        private string SelectFile(string filter)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = filter;
                // The dialog is disposed before the method returns; a cancel or close yields "",
                // which the callers compare against.
                return ofd.ShowDialog(this) == DialogResult.OK ? ofd.FileName : "";
            }
        }
    }
}
