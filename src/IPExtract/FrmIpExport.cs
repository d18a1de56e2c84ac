/*
 * Exports the rows of a list view passed in by the caller to a new UTF-8 text file, writing one
 * IP:port line per row while a progress bar counts the rows. Loading the form starts a background
 * thread. That thread copies the items through Invoke, writes the file, then shows a completion
 * message and reveals the close button. The system close command is swallowed, so that button is
 * the only way the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using ListViewEx;

namespace IPExtract
{
    public class FrmIpExport : Form
    {
        /// <summary>
        /// Each constructor overwrites this with the newest instance.
        /// </summary>
        public static FrmIpExport frmIpExport = null;
        private ListViewEx.ListViewEx lvwViewEx;
        int proMax = 0;
        int proMin = 0;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lbResult;
        private System.Windows.Forms.Button btnClose;
        public FrmIpExport(ListViewEx.ListViewEx lvwViewEx)
        {
            InitializeComponent();
            this.lvwViewEx = lvwViewEx;
            frmIpExport = this;
        }
        Thread WorkThread;
        protected override void WndProc(ref Message m)
        {
            // 0x0112 is WM_SYSCOMMAND and 0xF060 is SC_CLOSE; dropping this message stops the
            // system close command, so the export cannot be closed midway.
            if (m.Msg == 0x0112 && (int)m.WParam == 0xf060)
            {
                return;
            }
            base.WndProc(ref m);
        }
        private void FrmIpExport_Load(object sender, EventArgs e)
        {
            btnClose.Visible = false;
            // The bar runs from 0 to the row count and Work adds 1 per row, so it ends full; with
            // no rows, Minimum and Maximum are both 0.
            proMax = lvwViewEx.Items.Count;
            progressBar1.Minimum = proMin;
            progressBar1.Maximum = proMax;
            WorkThread = new Thread(new ThreadStart(Work));
            WorkThread.IsBackground = true;
            WorkThread.Start();
        }

        void Work()
        {
            // The sortable "u" pattern, with colons and the trailing Z removed, gives a name of
            // the date, a space and hhmmss. The path is relative to the current directory, and
            // FileMode.Create does not create folders, so the ip folder must already exist there.
            string path = "ip/ip" + DateTime.Now.ToString("u").Replace(":", "").Replace("Z", "") + ".txt";
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
    

            // Work runs on a background thread, so the list, the progress bar, the label and the
            // button are reached through Invoke, on the thread that owns them.
            ListViewItem[] items = (ListViewItem[])this.Invoke(new Func<ListViewItem[]>(() => lvwViewEx.Items.Cast<ListViewItem>().ToArray()));
            foreach (ListViewItem lvi in items)
            {
                // Column 0 holds the row number, column 1 the IP and column 2 the port, as filled
                // in by the main form.
                sw.WriteLine(lvi.SubItems[1].Text+":"+ lvi.SubItems[2].Text);
                this.Invoke(new MethodInvoker(() => progressBar1.Value += 1));
            }
           
            sw.Flush();

            // Closing the writer flushes any remaining text and also closes the underlying stream.
            sw.Close();
            fs.Close();

            this.Invoke(new MethodInvoker(() =>
            {
                lbResult.Text = "导出完成！文件保存在：本软件根目录下的IP文件夹内";
                btnClose.Visible = true;
            }));
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lbResult = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(44, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 21);
            this.label1.TabIndex = 0;
            this.label1.Text = "导出进度：";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(48, 61);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(491, 23);
            this.progressBar1.Step = 1;
            this.progressBar1.TabIndex = 1;
            // 
            // lbResult
            // 
            this.lbResult.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbResult.Location = new System.Drawing.Point(44, 128);
            this.lbResult.Name = "lbResult";
            this.lbResult.Size = new System.Drawing.Size(495, 21);
            this.lbResult.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(210, 181);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(132, 58);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "确定";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FrmIpExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 258);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lbResult);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "FrmIpExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "导出所有IP";
            this.Load += new System.EventHandler(this.FrmIpExport_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
