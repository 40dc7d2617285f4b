/*
 * Program entry point: enables visual styles and runs the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace AnalyzeMemory
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
