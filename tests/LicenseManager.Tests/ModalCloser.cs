using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LicenseManager.Tests
{
    /// <summary> Runs code that may open modal windows, closes each one it sees and records their captions. </summary>
    public static class ModalCloser
    {
        public static List<string> Run(Action action)
        {
            var texts = new List<string>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    texts.Add(form.Text);
                    form.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return texts;
        }
    }
}
