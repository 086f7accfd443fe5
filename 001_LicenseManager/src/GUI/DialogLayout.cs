using System.Drawing;
using System.Windows.Forms;

namespace LicenseManager.GUI
{
    /// <summary>
    /// Plain code layout of the small dialogs: rows in a table, the buttons right-aligned below.
    /// </summary>
    internal static class DialogLayout
    {
        public static TableLayoutPanel Table(int columns)
        {
            return new TableLayoutPanel { ColumnCount = columns, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(9) };
        }

        public static Label Label(string text, int maxWidth = 0)
        {
            return new Label { Text = text, AutoSize = true, MaximumSize = new Size(maxWidth, 0), Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 3) };
        }

        public static Button Button(string text, DialogResult result = DialogResult.None)
        {
            return new Button { Text = text, DialogResult = result, AutoSize = true, MinimumSize = new Size(80, 25) };
        }

        /// <summary>
        /// Adds the cells as the next row; a single cell spans all columns. Returns the row index.
        /// </summary>
        public static int AddRow(TableLayoutPanel table, params Control[] cells)
        {
            int row = table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            for (int i = 0; i < cells.Length; i++)
                table.Controls.Add(cells[i], i, row);
            if (cells.Length == 1)
                table.SetColumnSpan(cells[0], table.ColumnCount);
            return row;
        }

        /// <summary>
        /// Adds the button row and the table to the form. Without a size the form fits its content;
        /// with one it is resizable and the row stretchRow takes the extra height.
        /// </summary>
        public static void Finish(Form form, TableLayoutPanel table, Button accept, Button cancel, Size? size = null, int stretchRow = -1)
        {
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right, WrapContents = false };
            if (cancel != null)
                buttons.Controls.Add(cancel);
            buttons.Controls.Add(accept);
            AddRow(table, buttons);
            form.AcceptButton = accept;
            form.CancelButton = cancel ?? accept;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            if (size == null)
            {
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }
            else
            {
                table.AutoSize = false;
                table.Dock = DockStyle.Fill;
                table.RowStyles[stretchRow] = new RowStyle(SizeType.Percent, 100);
                form.ClientSize = size.Value;
            }
            form.Controls.Add(table);
        }
    }
}
