/*
 * Entry point that runs FrmMain as the application's window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace IPExtract
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FrmMain());
        }
    }
}
