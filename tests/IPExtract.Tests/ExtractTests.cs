/*
 * Runs FrmMain's extraction end to end against a local web site started from stubs/proxysite.py.
 * One site process is shared by the whole test class. Each test writes the page URLs into
 * interface.ini through Ui.Run, clicks the extract button, and pumps messages until rows appear.
 * It then checks the list, the count label and the log, or, for failing pages, that nothing is
 * added and nothing escapes unhandled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace IPExtract.Tests
{
    // Starts the stand-in proxy-list site (stubs/proxysite.py) on a free port for these tests.
    public sealed class StandInSite : IDisposable
    {
        /// <summary>
        /// The port is picked when the fixture is built and passed to the script as its only
        /// argument.
        /// </summary>
        public readonly int Port = FreePort();
        readonly Process site;

        public StandInSite()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the first folder that holds the script. At
            // the file-system root GetDirectoryName returns null, so Path.Combine throws rather
            // than looping forever.
            while (!File.Exists(Path.Combine(dir, "stubs", "proxysite.py")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            site = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "proxysite.py") + "\" " + Port) { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read and discarded asynchronously, so the server is never stalled
            // by a full pipe.
            site.ErrorDataReceived += (s, e) => { };
            site.BeginErrorReadLine();
            // Tries to connect until the server listens: up to 100 failures are retried 100 ms
            // apart. On the 101st failure the filter is false and the SocketException escapes, so
            // the fixture fails after about 10 seconds.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException) when (tries < 100)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick a free port. Stopping the listener releases it, so the
            // caller can bind it or, as the failure test does, rely on nothing listening there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Runs once, after the last test of the class, ending the server process.
            site.Kill();
        }
    }

    /// <summary>
    /// The class fixture creates one StandInSite before the first test here and disposes it after
    /// the last.
    /// </summary>
    public class ExtractTests : IClassFixture<StandInSite>
    {
        // The rows of stubs/proxies.csv, in the list's column order from IP to verify time.
        static readonly string[] Proxies =
        {
            "203.0.113.10|8080|北京|高匿|HTTP|26-12-13 10:21",
            "203.0.113.11|3128|上海|透明|HTTPS|26-12-13 10:25",
            "198.51.100.7|80|广东 深圳|高匿|HTTP|26-12-13 10:31",
        };
        readonly string page;

        public ExtractTests(StandInSite site)
        {
            page = "http://127.0.0.1:" + site.Port + "/";
        }

        [Fact]
        public void ExtractFillsListLogAndCountFromBothSites()
        {
            // Of the three URLs, only two are expected to give rows: six rows means each of the
            // three proxies appears twice.
            Ui.Run(page + "xici/nn/\n" + page + "kuaidaili/free/inha/\n" + page + "other/\n", form =>
            {
                var list = Ui.Find<ListView>(form, "lvwIpExtract");
                // A second click must end with the same six rows numbered from 1 again, which
                // fails if a new extraction appends to the old rows.
                for (int click = 0; click < 2; click++)
                {
                    Ui.Find<Button>(form, "btnExtract").PerformClick();
                    Ui.WaitFor(() => list.Items.Count == 6);
                    // Keeps pumping after the count is reached, so late extra rows or log lines
                    // would still break the assertions.
                    Ui.Pump(1000);
                    var rows = list.Items.Cast<ListViewItem>().ToList();
                    // Numbers must run 1 to 6 in list order. The other columns are compared
                    // sorted, since the order in which the two pages' rows arrive is not fixed.
                    Assert.Equal(Enumerable.Range(1, 6).Select(n => n.ToString()), rows.Select(r => r.Text));
                    Assert.Equal(Proxies.Concat(Proxies).OrderBy(p => p),
                        rows.Select(r => string.Join("|", r.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))).OrderBy(p => p));
                    Assert.Equal("共计：6个", Ui.Find<Label>(form, "lbIpCount").Text);
                    // Every row needs exactly one success log line with its ip:port. On the second
                    // pass this also requires that the first pass's success lines are gone.
                    Assert.Equal(rows.Select(r => "成功提取IP：" + r.SubItems[1].Text + ":" + r.SubItems[2].Text).OrderBy(l => l),
                        Ui.Find<RichTextBox>(form, "txtLog").Lines.Where(l => l.StartsWith("成功提取IP：")).OrderBy(l => l));
                }
            });
        }

        [Fact]
        public void FailedPagesAddNoRowAndLeaveTheProgramRunning()
        {
            // A port freed just now has no listener, so this request gets no HTTP response at all.
            string closed = "http://127.0.0.1:" + StandInSite.FreePort() + "/";
            Exception thrown = null;
            // Records an exception that reaches no handler on any thread, such as an extraction
            // worker, instead of letting it go unseen.
            UnhandledExceptionEventHandler record = (s, e) => thrown = (Exception)e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += record;
            // The first URL requests a path on the site that is not a list page, the second hits
            // the closed port, and only the third should add its three rows.
            Ui.Run(page + "missing#xici\n" + closed + "kuaidaili/\n" + page + "kuaidaili/free/inha/\n", form =>
            {
                var list = Ui.Find<ListView>(form, "lvwIpExtract");
                Ui.Find<Button>(form, "btnExtract").PerformClick();
                Ui.WaitFor(() => list.Items.Count == 3);
                Ui.Pump(1000);
                Assert.Equal(3, list.Items.Count);
            });
            // The handler is removed before asserting, so it cannot outlive this test.
            AppDomain.CurrentDomain.UnhandledException -= record;
            Assert.Null(thrown);
        }
    }
}
