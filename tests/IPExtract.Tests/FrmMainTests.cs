/*
 * Checks single FrmMain features through its controls, each in a fresh form and folder from
 * Ui.Run. The features are counting the interface lines, trimming the log, copying a selected row
 * through the right-click menu, and exporting the rows to a file under a progress dialog. Rows are
 * added straight to the list, so no site is needed.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace IPExtract.Tests
{
    public class FrmMainTests
    {
        /// <summary>
        /// Builds a row in list column order: number, IP, port, then fixed location, anonymity,
        /// type and time.
        /// </summary>
        static ListViewItem Row(int number, string ip, string port)
        {
            return new ListViewItem(new[] { number.ToString(), ip, port, "北京", "高匿", "HTTP", "26-12-13 10:21" });
        }

        [Fact]
        public void StartReadsTheNonBlankInterfaceLines()
        {
            // The blank middle line makes the expected count 2, not 3.
            Ui.Run("http://127.0.0.1/a\n\nhttp://127.0.0.1/b\n", form =>
            {
                Ui.Find<Button>(form, "btnExtract").PerformClick();
                Assert.Contains("接口统计完成,共2个", Ui.Find<RichTextBox>(form, "txtLog").Lines);
            });
        }

        [Fact]
        public void LogKeepsItsLast500Lines()
        {
            Ui.Run("", form =>
            {
                var log = Ui.Find<RichTextBox>(form, "txtLog");
                for (int i = 1; i <= 600; i++)
                {
                    log.AppendText("line " + i + "\n");
                }
                // The trailing "\n" leaves an empty last line, so only non-empty lines are
                // compared with the numbered text.
                string[] lines = log.Lines.Where(l => l != "").ToArray();
                Assert.Equal(500, log.Lines.Length);
                Assert.Equal(Enumerable.Range(601 - lines.Length, lines.Length).Select(i => "line " + i), lines);
            });
        }

        [Fact]
        public void RightClickOnARowCopiesItsIpAndPort()
        {
            Ui.Run("", form =>
            {
                var list = Ui.Find<ListView>(form, "lvwIpExtract");
                list.Items.Add(Row(1, "203.0.113.10", "8080"));
                list.Items.Add(Row(2, "203.0.113.11", "3128"));
                list.Items[1].Selected = true;
                // The menu is a private field, so it is read through reflection.
                var menu = Ui.Field<ContextMenuStrip>(form, "dMenu");
                var row = list.Items[1].Bounds;
                // OnMouseUp is protected, so reflection raises a right-button release 5 pixels
                // inside the second row's bounds, as a real right-click would.
                typeof(Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Right, 1, row.X + 5, row.Y + 5, 0) });
                Assert.True(menu.Visible);
                // This timer ticks on this UI thread during any modal loop the copy starts, and
                // each tick closes every open form titled 提示.
                var closeMessageBox = new Timer { Interval = 200 };
                closeMessageBox.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Text == "提示").ToList())
                    {
                        open.Close();
                    }
                };
                closeMessageBox.Start();
                menu.Items["btnCopy"].PerformClick();
                closeMessageBox.Stop();
                // The clipboard must hold the selected second row's ip:port, not the first row's.
                // Reading it needs the STA thread Ui.Run provides.
                Assert.Equal("203.0.113.11:3128", Clipboard.GetText());
            });
        }

        [Fact]
        public void ExportWritesEveryRowUnderAProgressDialog()
        {
            Ui.Run("", form =>
            {
                var list = Ui.Find<ListView>(form, "lvwIpExtract");
                list.Items.Add(Row(1, "203.0.113.10", "8080"));
                list.Items.Add(Row(2, "198.51.100.7", "80"));
                // A value of -1 means the timer never saw the finished dialog.
                int barValue = -1, barMaximum = -1;
                var closeWhenDone = new Timer { Interval = 100 };
                // Polls the dialog through its static field. A visible close button is taken as
                // the end of the export, so the bar is read then, just before closing.
                closeWhenDone.Tick += (s, e) =>
                {
                    var dialog = FrmIpExport.frmIpExport;
                    var close = dialog == null ? null : Ui.Find<Button>(dialog, "btnClose");
                    if (close != null && close.Visible)
                    {
                        var bar = Ui.Find<ProgressBar>(dialog, "progressBar1");
                        barValue = bar.Value;
                        barMaximum = bar.Maximum;
                        close.PerformClick();
                    }
                };
                closeWhenDone.Start();
                // With the cross-thread check on, the export's worker must reach the dialog's
                // controls through their own thread, and must leave the check on.
                Control.CheckForIllegalCrossThreadCalls = true;
                // The assertions below need this call to return only after the timer has closed
                // the dialog, so the export dialog must run modally on this thread.
                Ui.Find<Button>(form, "btnExport").PerformClick();
                closeWhenDone.Stop();
                Assert.True(Control.CheckForIllegalCrossThreadCalls);
                // Both values are 2 because two rows were exported, so the bar ends full.
                Assert.Equal(2, barValue);
                Assert.Equal(2, barMaximum);
                // Ui.Run starts with an empty ip folder, so the export must create exactly one
                // file, with one ip:port line per row in list order.
                string file = Directory.GetFiles("ip", "ip*.txt").Single();
                Assert.Equal(new[] { "203.0.113.10:8080", "198.51.100.7:80" }, File.ReadAllLines(file));
            });
        }
    }
}
