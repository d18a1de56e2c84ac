/*
 * Main window that reads source URLs from interface/interface.ini at load. The extract button
 * starts one background thread, which launches a scraper thread for each URL half a second apart
 * and picks the scraper by a marker string in the URL. Each scraper downloads its page with
 * HttpHelpers and pulls table columns with HtmlAgilityPack XPath. It hands every row to the UI
 * thread through Invoke, where IpAddfunction numbers the row with the shared ALLDATANUM counter
 * and appends it to the list view and the log. Rows can be copied one at a time or exported
 * through FrmIpExport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using HttpCodeLib;
using HtmlAgilityPack;
using IPExtract;
using System.Runtime.InteropServices;
using ListViewEx;

namespace IPExtract
{
    public class FrmMain : Form
    {
        /// <summary>
        /// Win32 WM_VSCROLL message and scroll-bar codes, passed to SendMessage to scroll the list
        /// view.
        /// </summary>
        public const int WM_VSCROLL = 0x0115;
        public const int SB_LINEDOWN = 1;
        public const int SB_PAGEDOWN = 3;
        public const int SB_BOTTOM = 7;
        private const int MAXLINES = 500;
        [DllImport("User32.dll")]
        static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        /// <summary>
        /// Filled by FrmMain_Load with blank lines dropped, so it is null until the form has
        /// loaded.
        /// </summary>
        List<string> ipinterface;
        /// <summary>
        /// Changed only on the UI thread, in btnExtract_Click and IpAddfunction; the scraper
        /// threads reach it only through Invoke.
        /// </summary>
        static int ALLDATANUM = 0;   //一键提取时的总提取数
        /// <summary>
        /// Every started scraper thread is added here, and the list grows across extract runs.
        /// </summary>
        List<Thread> ThreadList;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RichTextBox txtLog;
        private System.Windows.Forms.Button btnExtract;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Label lbIpCount;
        private ListViewEx.ListViewEx lvwIpExtract;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ContextMenuStrip dMenu;
        private System.Windows.Forms.ToolStripMenuItem btnCopy;
        private System.Windows.Forms.ToolStripMenuItem btnExportIp;
        public FrmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the list, the log and the numbering, then leaves all network work to a background
        /// thread so the window stays responsive.
        /// </summary>
        private void btnExtract_Click(object sender, EventArgs e)
        {
            txtLog.Clear();
            lvwIpExtract.Items.Clear();
            ALLDATANUM = 0;   //置零
            txtLog.AppendText("正在统计接口...\n");
            txtLog.AppendText("接口统计完成,共" + ipinterface.Count + "个\n");
            txtLog.AppendText("正在进行提取...\n");
            Thread OnekeyThreadStart = new Thread(new ThreadStart(WorkThreadStart));
            OnekeyThreadStart.IsBackground = true;
            OnekeyThreadStart.Start();
        }

        /// <summary>
        /// Runs off the UI thread, so the pauses between launches do not freeze the window. URLs
        /// that contain neither marker string are skipped without a log line.
        /// </summary>
        void WorkThreadStart()
        {

            Thread t;
            foreach (string inter in ipinterface)
            {
                if (inter.Contains("xici"))
                {
                    t = new Thread(new ParameterizedThreadStart(GetIpsForXici));
                }
                else if (inter.Contains("kuaidaili"))
                {
                    t = new Thread(new ParameterizedThreadStart(GetIpsForKuaidaili));
                }
                else
                {
                    t = null;
                }
                if (t == null)
                {
                    continue;
                }
                t.IsBackground = true;
                t.Start(inter);
                ThreadList.Add(t);
                // Spaces the launches half a second apart, so with 4 URLs the last scraper starts
                // about 1.5 s after the first.
                Thread.Sleep(500);


            }

        }

        /// <summary>
        /// Each XPath returns one column across all tbody rows, so index i in every collection
        /// belongs to the same row: td[1] is the IP, td[2] the port, td[3] the anonymity, td[4] the
        /// type, td[6] the location and td[8] the validation time.
        /// </summary>
        void GetIpsForKuaidaili(object inter)
        {
            LogAdd _logadd = new LogAdd(TxtLogAdd);
            IpAdd _ipadd = new IpAdd(IpAddfunction);
            HttpHelpers hp = new HttpHelpers();
            HttpResults hr = new HttpResults();
            HttpItems hi = new HttpItems();
            hi.URL = inter.ToString();
            hi.Method = "GET";
            hi.Accept = "*/*";
            hi.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            hr = hp.GetHtml(hi);
            HtmlAgilityPack.HtmlDocument hcc = new HtmlAgilityPack.HtmlDocument();
            hcc.LoadHtml(hr.Html);
            HtmlNodeCollection ips = hcc.DocumentNode.SelectNodes("//tbody/tr/td[1]");
            HtmlNodeCollection ports = hcc.DocumentNode.SelectNodes("//tbody/tr/td[2]");
            HtmlNodeCollection addresses = hcc.DocumentNode.SelectNodes("//tbody/tr/td[6]");
            HtmlNodeCollection anonymities = hcc.DocumentNode.SelectNodes("//tbody/tr/td[3]");
            HtmlNodeCollection types = hcc.DocumentNode.SelectNodes("//tbody/tr/td[4]");
            HtmlNodeCollection validateTimes = hcc.DocumentNode.SelectNodes("//tbody/tr/td[8]");
            // If the page has no matching rows, the method returns without logging. The loop also
            // assumes every column list has the same count as ips.
            if (ips == null)
            {
                return;
            }
            for (int i = 0; i < ips.Count(); i++)
            {
                var ip = new IpModel();
                ip.Ip = ips[i].InnerText;
                ip.Port = ports[i].InnerText;
                ip.Address = addresses[i].InnerText;
                ip.Anonymity = anonymities[i].InnerText;
                ip.Type = types[i].InnerText;
                ip.ValidateTime = validateTimes[i].InnerText;
                // Invoke waits until the UI thread has added the row, so rows from one page are
                // numbered in page order. Rows from scrapers running at the same time may
                // interleave.
                this.Invoke(_ipadd, ip);
                this.Invoke(_logadd, "成功提取IP：" + ips[i].InnerText + ":" + ports[i].InnerText);
            }

        }

        /// <summary>
        /// Same flow as GetIpsForKuaidaili, but it sends a Referer and a browser UserAgent. It
        /// selects rows whose class attribute is empty or 'odd', which leaves out rows with no
        /// class attribute. Here the IP is in column 3 and the validation time in column 10, and
        /// the location text is trimmed.
        /// </summary>
        void GetIpsForXici(object inter)
        {
            LogAdd _logadd = new LogAdd(TxtLogAdd);
            IpAdd _ipadd = new IpAdd(IpAddfunction);
            HttpHelpers hp = new HttpHelpers();
            HttpResults hr = new HttpResults();
            HttpItems hi = new HttpItems();
            hi.URL = inter.ToString();
            hi.Referer = "http://www.xici.net.co/";
            hi.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.63 Safari/537.36";
            hr = hp.GetHtml(hi);
            HtmlAgilityPack.HtmlDocument hcc = new HtmlAgilityPack.HtmlDocument();
            hcc.LoadHtml(hr.Html);
            HtmlNodeCollection ips = hcc.DocumentNode.SelectNodes("//tr[@class='' or @class='odd']/td[3]");
            HtmlNodeCollection ports = hcc.DocumentNode.SelectNodes("//tr[@class='' or @class='odd']/td[4]");
            HtmlNodeCollection addresses = hcc.DocumentNode.SelectNodes("//tr[@class='' or @class='odd']/td[5]");
            HtmlNodeCollection anonymities = hcc.DocumentNode.SelectNodes("//tr[@class='' or @class='odd']/td[6]");
            HtmlNodeCollection types = hcc.DocumentNode.SelectNodes("//tr[@class='' or @class='odd']/td[7]");
            HtmlNodeCollection validateTimes = hcc.DocumentNode.SelectNodes("//tr[@class='' or @class='odd']/td[10]");
            // A page without matching rows ends the thread without logging.
            if (ips == null)
            {
                return;
            }
            for (int i = 0; i < ips.Count(); i++)
            {
                var ip = new IpModel();
                ip.Ip = ips[i].InnerText;
                ip.Port = ports[i].InnerText;
                ip.Address = addresses[i].InnerText.Trim();
                ip.Anonymity = anonymities[i].InnerText;
                ip.Type = types[i].InnerText;
                ip.ValidateTime = validateTimes[i].InnerText;
                this.Invoke(_ipadd, ip);
                this.Invoke(_logadd, "成功提取IP：" + ips[i].InnerText + ":" + ports[i].InnerText);
            }

        }

        /// <summary>
        /// Concrete delegate types that Control.Invoke needs in order to run the log and row
        /// callbacks on the UI thread.
        /// </summary>
        private delegate void LogAdd(string str);
        private delegate void IpAdd(IpModel ip);
        private delegate void ValidateAdd(string str);

        /// <summary>
        /// Must run on the UI thread; each append raises txtLog_TextChanged, which trims and
        /// scrolls the log.
        /// </summary>
        void TxtLogAdd(string str)
        {
            txtLog.AppendText(str + "\n");
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. The counter is increased first, so the first row
        /// is numbered 1. The order of the subitems sets the columns that FrmIpExport and
        /// btnCopy_Click read, with 1 for the IP and 2 for the port.
        /// </summary>
        void IpAddfunction(IpModel ip)
        {
            ALLDATANUM += 1;
            ListViewItem lvi = new ListViewItem();
            lvi.Text = ALLDATANUM.ToString();//编号
            lvi.SubItems.Add(ip.Ip);//IP
            lvi.SubItems.Add(ip.Port);//端口
            lvi.SubItems.Add(ip.Address);//位置
            lvi.SubItems.Add(ip.Anonymity);//是否匿名
            lvi.SubItems.Add(ip.Type);//类型
            lvi.SubItems.Add(ip.ValidateTime);//验证时间
            lvwIpExtract.Items.Add(lvi);
            lbIpCount.Text = "共计：" + ALLDATANUM + "个";
            // Scrolls the list one line down for each added row, so new rows keep coming into
            // view.
            SendMessage(lvwIpExtract.Handle, WM_VSCROLL, SB_LINEDOWN, 0);
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            ipinterface = new List<string>();
            ThreadList = new List<Thread>();
            // The path is relative to the current directory; if the file is missing, ReadAllLines
            // throws and the URL list stays empty.
            string[] _interface = File.ReadAllLines("interface/interface.ini");
            foreach (string str in _interface)
            {
                // Only empty lines are skipped. A line of spaces is kept but matches no marker, so
                // no thread starts for it.
                if (!string.IsNullOrEmpty(str))
                {
                    ipinterface.Add(str);
                }
            }
        }

        private void txtLog_TextChanged(object sender, EventArgs e)
        {
            // Only the last MAXLINES lines of the log are kept. For example, with 503 lines,
            // firstIndex is 3 and the text before line 3 is cut, so the last line keeps its
            // line break. Setting Text raises TextChanged again, but the count is then 500, so
            // the trim does not repeat. It also moves the caret to the start, so the caret is put
            // back at the end for ScrollToCaret to keep the newest line in view.
            if (txtLog.Lines.Length > MAXLINES)
            {
                int firstIndex = txtLog.Lines.Length - MAXLINES;
                txtLog.Text = txtLog.Text.Substring(txtLog.GetFirstCharIndexFromLine(firstIndex));
                txtLog.SelectionStart = txtLog.TextLength;
            }

            txtLog.ScrollToCaret();
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            // The context menu opens only when a right click hits an item, and MultiSelect is off,
            // so index 0 is the single selected row.
            ListViewItem lvi = lvwIpExtract.SelectedItems[0];
            Clipboard.SetDataObject(lvi.SubItems[1].Text + ":" + lvi.SubItems[2].Text);
            MessageBox.Show("IP已成功复制到剪贴板", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void lvwIpExtract_MouseUp(object sender, MouseEventArgs e)
        {
            //判断是不是右键
            if (e.Button == MouseButtons.Right)
            {
                //判断你点的是不是一个节点
                //获取你点的那个节点
                ListViewItem checkn = lvwIpExtract.GetItemAt(e.X, e.Y);
                if (checkn != null)
                {
                    // e.X and e.Y are in list-view coordinates; they are mapped to the screen and
                    // back to form coordinates because the menu is shown relative to the form.
                    System.Drawing.Point ClickPoint = this.PointToClient(lvwIpExtract.PointToScreen(new System.Drawing.Point(e.X, e.Y)));
                    dMenu.Show(this, ClickPoint);
                }

            }
        }

        private void btnExportIp_Click(object sender, EventArgs e)
        {
            FrmIpExport fe = new FrmIpExport(lvwIpExtract);
            // ShowDialog blocks until the export form is closed by its own button after the file
            // is written.
            fe.ShowDialog(this);
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // Reuses the menu handler, which ignores its sender and arguments.
            btnExportIp_Click(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLog = new System.Windows.Forms.RichTextBox();
            this.btnExtract = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.lbIpCount = new System.Windows.Forms.Label();
            this.dMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.btnExportIp = new System.Windows.Forms.ToolStripMenuItem();
            this.lvwIpExtract = new ListViewEx.ListViewEx();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.dMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "已提取IP:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(778, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 12);
            this.label3.TabIndex = 3;
            this.label3.Text = "运行日志:";
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(780, 34);
            this.txtLog.Name = "txtLog";
            this.txtLog.Size = new System.Drawing.Size(272, 371);
            this.txtLog.TabIndex = 4;
            this.txtLog.Text = "";
            this.txtLog.TextChanged += new System.EventHandler(this.txtLog_TextChanged);
            // 
            // btnExtract
            // 
            this.btnExtract.Location = new System.Drawing.Point(780, 426);
            this.btnExtract.Name = "btnExtract";
            this.btnExtract.Size = new System.Drawing.Size(272, 55);
            this.btnExtract.TabIndex = 5;
            this.btnExtract.Text = "一键提取";
            this.btnExtract.UseVisualStyleBackColor = true;
            this.btnExtract.Click += new System.EventHandler(this.btnExtract_Click);
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(780, 502);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(272, 55);
            this.btnExport.TabIndex = 5;
            this.btnExport.Text = "一键导出";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // lbIpCount
            // 
            this.lbIpCount.AutoSize = true;
            this.lbIpCount.Location = new System.Drawing.Point(10, 571);
            this.lbIpCount.Name = "lbIpCount";
            this.lbIpCount.Size = new System.Drawing.Size(59, 12);
            this.lbIpCount.TabIndex = 6;
            this.lbIpCount.Text = "共计：0个";
            // 
            // dMenu
            // 
            this.dMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCopy,
            this.btnExportIp});
            this.dMenu.Name = "dMenu";
            this.dMenu.Size = new System.Drawing.Size(184, 48);
            // 
            // btnCopy
            // 
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(183, 22);
            this.btnCopy.Text = "复制本条IP到剪贴板";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnExportIp
            // 
            this.btnExportIp.Name = "btnExportIp";
            this.btnExportIp.Size = new System.Drawing.Size(183, 22);
            this.btnExportIp.Text = "导出所有IP";
            this.btnExportIp.Click += new System.EventHandler(this.btnExportIp_Click);
            // 
            // lvwIpExtract
            // 
            this.lvwIpExtract.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6});
            this.lvwIpExtract.FullRowSelect = true;
            this.lvwIpExtract.GridLines = true;
            this.lvwIpExtract.HoverSelection = true;
            this.lvwIpExtract.Location = new System.Drawing.Point(12, 34);
            this.lvwIpExtract.MultiSelect = false;
            this.lvwIpExtract.Name = "lvwIpExtract";
            this.lvwIpExtract.Size = new System.Drawing.Size(752, 523);
            this.lvwIpExtract.TabIndex = 7;
            this.lvwIpExtract.UseCompatibleStateImageBehavior = false;
            this.lvwIpExtract.View = System.Windows.Forms.View.Details;
            this.lvwIpExtract.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvwIpExtract_MouseUp);
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "编号";
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "IP";
            this.columnHeader1.Width = 152;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "端口";
            this.columnHeader2.Width = 79;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "位置";
            this.columnHeader3.Width = 137;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "是否匿名";
            this.columnHeader4.Width = 76;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "类型";
            this.columnHeader5.Width = 66;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "验证时间";
            this.columnHeader6.Width = 181;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 592);
            this.Controls.Add(this.lvwIpExtract);
            this.Controls.Add(this.lbIpCount);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnExtract);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "星河高效IP提取工具 QQ123456789 本软件提取IP均为存活IP";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.dMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
