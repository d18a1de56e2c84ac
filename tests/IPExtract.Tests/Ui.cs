/*
 * Gives each WinForms test a fresh working folder holding interface/interface.ini and an empty ip
 * folder. It runs FrmMain and the test body on a dedicated STA thread and rethrows any failure on
 * the calling thread. Find and Field reach controls and private fields. WaitFor and Pump process
 * window messages while the test waits, so work marshalled back to the UI thread can land. Tests
 * run serially because the current directory and the form's static state are process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPExtract.Tests
{
    // WinForms tests run one at a time, each on its own UI thread, from a new working folder
    // that holds interface/interface.ini and ip/.
    static class Ui
    {
        public static void Run(string interfaceIni, Action<FrmMain> body)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "interface"));
            Directory.CreateDirectory(Path.Combine(folder, "ip"));
            File.WriteAllText(Path.Combine(folder, "interface", "interface.ini"), interfaceIni);
            // The current directory is shared by the whole process, which is why the tests must
            // not run in parallel.
            Directory.SetCurrentDirectory(folder);
            Exception error = null;
            // A dedicated thread gives the form an STA apartment, which WinForms and the clipboard
            // need, whatever thread the test runner uses.
            var thread = new Thread(() =>
            {
                try
                {
                    // The form is disposed after the body even if the body throws.
                    using (var form = new FrmMain())
                    {
                        form.Show();
                        body(form);
                    }
                }
                catch (Exception e)
                {
                    // An exception on this thread would not reach the test runner, so it is kept
                    // and rethrown after Join.
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw new Exception("UI test failed", error);
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls and takes the first match. No match gives an empty
            // array, so indexing throws IndexOutOfRangeException.
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static T Field<T>(object owner, string name)
        {
            // Looks only at private instance fields declared on the object's runtime type. A
            // missing name makes GetField return null and GetValue throw.
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        // Pumps the UI thread's messages until done() holds.
        public static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // After 15 seconds the failed assertion throws inside the test body, and Run
                // reports it.
                Assert.True(clock.ElapsedMilliseconds < 15000, "timed out");
                // DoEvents runs queued messages, including calls marshalled from worker threads,
                // so their effects appear while waiting.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // Pumps the UI thread's messages for a while, so that late work shows up.
        public static void Pump(int milliseconds)
        {
            var clock = Stopwatch.StartNew();
            // Always runs for the full time, even when nothing is pending.
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
