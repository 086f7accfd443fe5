/*
 * Throttles repeated password attempts by disabling the dialog's OK button for a delay that
 * doubles with each counted try. The try count and a "delay finished" flag are kept in process
 * environment variables, so they carry over to later dialogs in the same process. A subclass must
 * call InitializeBase with its button, label and key first. IncreaseNumberTries then raises the
 * count and restarts the delay, while a one-second timer counts down on the label and re-enables
 * the button when time is up.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LicenseManager.GUI
{
    public class FormWithPasswordTimerDialog : Form
    {
        private readonly Timer _theTimer;
        private Button _okButton;
        private Label _readyInLabel;
        private string _environmentalKey;
        private string _environmentalClearedKey;
        private string _isCleared;
        private bool _startUp;

        private int NumberTries { get; set; }
        private int Duration { get; set; }
        private int WaitingTime { get; set; }

        public FormWithPasswordTimerDialog()
        {
            _theTimer = new Timer();
            _startUp = true;
        }

        public void InitializeBase(Button okbutton, Label readyInLabel, string environmentalkey)
        {
            _okButton = okbutton;
            _readyInLabel = readyInLabel;
            _environmentalKey = environmentalkey;
            // Set to "1" when a delay runs to its end, which lets a newly opened dialog skip a
            // wait already served.
            _environmentalClearedKey = environmentalkey + "_ISCLEARED";

            _theTimer.Tick += timer_Tick;
            _theTimer.Interval = 1000;
            string res = Environment.GetEnvironmentVariable(_environmentalKey);
            _isCleared = Environment.GetEnvironmentVariable(_environmentalClearedKey);
            if (res == null)
            {
                Environment.SetEnvironmentVariable(_environmentalKey, "0");
                NumberTries = 0;
            }
            else
            {
                // int.Parse throws if the variable holds anything other than an integer.
                NumberTries = int.Parse(res);
            }

            _readyInLabel.Visible = false;
            StartTimer();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            Duration += 1000;
            _readyInLabel.Visible = true;
            // Duration is advanced before the label is written, so with WaitingTime 6000 the label
            // shows 5, then 4, down to 0.
            _readyInLabel.Text = String.Format(SharedResources.Properties.Resources.LabelNextTry, (WaitingTime - Duration) / 1000);
            if (Duration < WaitingTime) return;
            _readyInLabel.Visible = false;
            _okButton.Enabled = true;
            _theTimer.Stop();
            Environment.SetEnvironmentVariable(_environmentalClearedKey, "1");
        }

        private void StartTimer()
        {
            // A delay already served before this dialog opened is not imposed again, and the flag
            // is consumed so the next try is throttled as usual.
            if (_isCleared == "1" && _startUp)
            {
                Environment.SetEnvironmentVariable(_environmentalClearedKey, "0");
                _startUp = false;
                return;
            }

            _startUp = false;
            Duration = 0;
            // With 3 tries this is 3000 * 2^1 = 6000 ms and with 4 tries 12000 ms; at 2 tries or
            // fewer no wait starts.
            WaitingTime = (int)(3000 * Math.Pow(2, NumberTries - 2));
            Environment.SetEnvironmentVariable(_environmentalKey, NumberTries.ToString());
            if (NumberTries <= 2) return;
            _theTimer.Start();
            _okButton.Enabled = false;
            Environment.SetEnvironmentVariable(_environmentalClearedKey, "0");
        }

        public void ResetNumberTries()
        {
            Environment.SetEnvironmentVariable(_environmentalKey, "0");
            Environment.SetEnvironmentVariable(_environmentalClearedKey, "0");
        }

        public void IncreaseNumberTries()
        {
            NumberTries++;
            StartTimer();
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormWithPasswordTimerDialog));
            this.SuspendLayout();
            // 
            // Dialog
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormWithPasswordTimerDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
    }
}
