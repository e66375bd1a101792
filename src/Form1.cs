using Nec_Boss;
using System;
using System.Windows.Forms;

namespace nec_code
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            checkBoxLog.Checked = Program.IsLog;
            checkBoxLogF.Checked = Program.IsLogF;
            if (Program.autostart) AsynchronousSocketListener.StartListening();
            timer1_Tick(sender, e);
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            if (Program.listening)
                AsynchronousSocketListener.StopListening();
            else
                AsynchronousSocketListener.StartListening();
            timer1_Tick(sender, e);
        }

        private void checkBoxLog_CheckedChanged(object sender, EventArgs e)
        {
            Program.IsLog = checkBoxLog.Checked;
        }

        private void checkBoxLogF_CheckedChanged(object sender, EventArgs e)
        {
            Program.IsLogF = checkBoxLogF.Checked;
        }

        // status and logs from Program
        private void timer1_Tick(object sender, EventArgs e)
        {
            labelStatus.Text = Program.status;
            buttonStart.Text = Program.listening ? "Stop" : "Start";
            ShowLog(textBoxLog, Program.log);
            ShowLog(textBoxLogF, Program.logf);
        }

        private static void ShowLog(TextBox box, string text)
        {
            if (box.Text == text) return;
            box.Text = text;
            box.SelectionStart = text.Length;
            box.ScrollToCaret();
        }
    }
}
