using System;
using System.Windows.Forms;

namespace UPC2
{
    public static class Program
    {
        /// <summary>
        /// The configuration (upc.conf, configs\, upc.log) lives in the current directory; the protocol and tool
        /// plug-ins are found beside the program.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain(Environment.CurrentDirectory));
        }
    }
}
