/*
 * Starts the application: it loads the memory image for the protocol logic, sets autostart when
 * any command-line argument is given, and runs the main form. It also holds shared settings and
 * two in-memory text logs that other code appends to.
 */
using nec_code;
using System;
using System.Windows.Forms;

namespace Nec_Boss
{
    static class Program
    {
        public static int clientsPerIP = 1;
        public static string log="";
        public static string logf="";
        public static bool listening = false;
        public static bool IsLog = true;
        public static bool IsLogF = false;
        public static bool autostart = false;
        public static string status = "Stopped";// "Started","Listening"        
        /// <summary>
        /// Lines are added to logf only while IsLogF is set, each prefixed with the short local
        /// time.
        /// </summary>
        public static void AddLogF(string msg)
        {
            if (IsLogF)
            {
                lock (logf)
                {
                    logf = logf + DateTime.Now.ToShortTimeString() + ": " + msg + "\r\n";
                }
            }
        }
        public static void AddLog(string msg)
        {
            if (IsLog)
            {
                lock (log)
                {
                    log = log + msg + "\r\n";
                }
            }
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0) autostart = true;
            Logic.Init();            

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
