// Stand-in for the Windows API Code Pack task dialog (Microsoft.WindowsAPICodePack.Dialogs), which
// is Windows-only: the members that GUIHelper/TaskDialogWrapper.cs uses, shown as a Windows Forms
// window so progress and message task dialogs also appear under Mono.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Show builds a modal Windows Forms window from the properties set beforehand. The icon goes
    /// on the left; beside it are the instruction, the text and the progress bar; below are the
    /// footer checkbox and one button per entry in Controls, and each button forwards its click to
    /// that entry's Click event. Progress values and Close calls made on other threads reach the
    /// window through BeginInvoke. The footer checkbox state is copied back when the window closes.
    /// </summary>
    public enum TaskDialogStandardIcon { None, Warning, Error, Information, Shield }

    public enum TaskDialogProgressBarState { Normal, Marquee }

    public class TaskDialogHyperlinkClickedEventArgs : EventArgs
    {
        public TaskDialogHyperlinkClickedEventArgs(string linkText) { LinkText = linkText; }

        public string LinkText { get; }
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(string name, string text) { Name = name; Text = text; }

        public string Name { get; }
        public string Text { get; }
        public bool Default { get; set; }

        public event EventHandler Click;

        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>
    /// Range, value and style of the dialog's progress bar; Value may be set from any thread while
    /// the dialog is shown.
    /// </summary>
    public class TaskDialogProgressBar
    {
        private int _value;
        internal readonly int Minimum;
        internal readonly int Maximum = 100;
        internal ProgressBar Bar;

        public TaskDialogProgressBar() { }

        public TaskDialogProgressBar(int minimum, int maximum, int value) { Minimum = minimum; Maximum = maximum; _value = value; }

        public TaskDialogProgressBarState State { get; set; }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                var bar = Bar;
                if (bar != null && bar.IsHandleCreated)
                    bar.BeginInvoke(new Action(() => bar.Value = value));
            }
        }
    }

    /// <summary>
    /// A modal dialog with caption, main instruction, text (with &lt;a href="..."&gt; links when
    /// HyperlinksEnabled), icon, progress bar, footer checkbox and command buttons.
    /// </summary>
    public class TaskDialog : IDisposable
    {
        private Form _form;
        private volatile bool _closeRequested;

        public string Caption { get; set; }
        public string InstructionText { get; set; }
        public string Text { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public bool Cancelable { get; set; }
        public bool HyperlinksEnabled { get; set; }
        public TaskDialogProgressBar ProgressBar { get; set; }
        public string FooterCheckBoxText { get; set; }
        public bool? FooterCheckBoxChecked { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }
        public List<TaskDialogButton> Controls { get; } = new List<TaskDialogButton>();

        public event EventHandler<TaskDialogHyperlinkClickedEventArgs> HyperlinkClick;
        public event EventHandler Opened;

        /// <summary>
        /// Shows the dialog modally and returns when it has closed.
        /// </summary>
        public void Show()
        {
            var form = _form = new Form
            {
                Text = Caption, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
                ControlBox = Cancelable, ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                StartPosition = FormStartPosition.CenterParent
            };
            var root = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Padding = new Padding(6) };
            var top = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            var body = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false };
            var bottom = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Anchor = AnchorStyles.Right };
            var icon = Icon switch { TaskDialogStandardIcon.Error => SystemIcons.Error, TaskDialogStandardIcon.Warning => SystemIcons.Warning,
                TaskDialogStandardIcon.Information => SystemIcons.Information, TaskDialogStandardIcon.Shield => SystemIcons.Shield, _ => null };
            if (icon != null)
                top.Controls.Add(new PictureBox { Image = icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
            if (InstructionText != null)
                body.Controls.Add(new Label { Text = InstructionText, AutoSize = true, MaximumSize = new Size(400, 0), Font = new Font(form.Font.FontFamily, 11f, FontStyle.Bold) });
            if (Text != null)
                body.Controls.Add(CreateTextLabel());
            if (ProgressBar != null)
            {
                ProgressBar.Bar = new ProgressBar
                {
                    Width = 400, Minimum = ProgressBar.Minimum, Maximum = ProgressBar.Maximum, Value = ProgressBar.Value,
                    Style = ProgressBar.State == TaskDialogProgressBarState.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous
                };
                body.Controls.Add(ProgressBar.Bar);
            }
            top.Controls.Add(body);
            CheckBox footer = null;
            if (FooterCheckBoxText != null)
                bottom.Controls.Add(footer = new CheckBox { Text = FooterCheckBoxText, AutoSize = true, Checked = FooterCheckBoxChecked ?? false });
            foreach (var taskDialogButton in Controls)
            {
                var button = new Button { Text = taskDialogButton.Text, Name = taskDialogButton.Name, AutoSize = true };
                button.Click += (sender, e) => taskDialogButton.RaiseClick();
                bottom.Controls.Add(button);
                if (taskDialogButton.Default)
                    form.AcceptButton = button;
            }
            root.Controls.Add(top);
            root.Controls.Add(bottom);
            form.Controls.Add(root);
            form.Shown += (sender, e) =>
            {
                (form.AcceptButton as Button)?.Focus();
                Opened?.Invoke(this, EventArgs.Empty);
                // A Close() that came before the window existed is carried out now.
                if (_closeRequested)
                    form.Close();
            };
            form.FormClosed += (sender, e) =>
            {
                FooterCheckBoxChecked = footer?.Checked ?? FooterCheckBoxChecked;
                if (ProgressBar != null)
                    ProgressBar.Bar = null;
            };
            // Show returns nothing here, unlike the Code Pack, whose Show returns a
            // TaskDialogResult, so callers learn which button was pressed only through the
            // buttons' Click events.
            form.ShowDialog(System.Windows.Forms.Control.FromHandle(OwnerWindowHandle));
        }

        /// <summary>
        /// Closes the dialog; called before the dialog is shown, it closes as soon as it appears.
        /// </summary>
        public void Close()
        {
            // The Code Pack's Close throws when the dialog is not showing; here it only sets the
            // flag, which the Shown handler checks later.
            _closeRequested = true;
            var form = _form;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke(new Action(form.Close));
        }

        public void Dispose()
        {
            _form?.Dispose();
        }

        private LinkLabel CreateTextLabel()
        {
            var label = new LinkLabel { AutoSize = true, MaximumSize = new Size(400, 0) };
            var links = new List<LinkLabel.Link>();
            var removed = 0;
            label.Text = !HyperlinksEnabled ? Text : Regex.Replace(Text, "<a href=\"(.*?)\">(.*?)</a>", match =>
            {
                links.Add(new LinkLabel.Link(match.Index - removed, match.Groups[2].Length, match.Groups[1].Value));
                removed += match.Length - match.Groups[2].Length;
                return match.Groups[2].Value;
            });
            label.Links.Clear();
            links.ForEach(link => label.Links.Add(link));
            label.LinkClicked += (sender, e) => HyperlinkClick?.Invoke(this, new TaskDialogHyperlinkClickedEventArgs((string)e.Link.LinkData));
            return label;
        }
    }
}
