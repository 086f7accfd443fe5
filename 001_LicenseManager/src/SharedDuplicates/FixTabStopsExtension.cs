using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// A utility class to fix the TabStop of the UI controls.
    /// </summary>
    public static class FixTabStopsExtension
    {
        /// <summary>
        /// Assigns TabStops to all controls on a Form. This is necessary
        /// after instantiating tab controls.
        /// </summary>
        public static void FixTabStops(this Control control)
        {
            // Layout containers are checked before the generic branch because their visual order,
            // not the collection order, decides the tab order.
            if (control is TableLayoutPanel)
            {
                FixTabStopsExtension.AssignTableLayoutTabStops(control as TableLayoutPanel);
            }
            else if (control is FlowLayoutPanel)
            {
                FixTabStopsExtension.AssignFlowLayoutTabStops(control as FlowLayoutPanel);
            }
            else if (control is TabControl)
            {
                FixTabStopsExtension.AssignTabControlTabStops(control as TabControl);
            }
            else if (FixTabStopsExtension.IncludeChildControls(control))
            {
                // With one child there is nothing to order, so only recursion is needed and its
                // TabIndex is kept.
                if (control.Controls.Count > 1)
                {
                    int tabIndex = 0;
                    foreach (Control child in control.Controls)
                    {
                        child.TabIndex = tabIndex;
                        FixTabStops(child);
                        tabIndex++;
                    }
                }
                else if (control.Controls.Count == 1)
                {
                    FixTabStops(control.Controls[0]);
                }
            }
        }

        /// <summary>
        /// Determines if a control should be assigned sub-controls when FixTabStops() is called.
        /// </summary>
        private static bool IncludeChildControls(Control control)
        {
            // NumericUpDown is skipped because its inner parts are child controls too and must
            // keep their own order.
            return !(control is NumericUpDown);
        }

        /// <summary>
        /// Assigns sequential TabStops to all children of a TableLayoutPanel starting
        /// with the top rows's left column proceeding to the right and then in the next row.
        /// </summary>
        private static void AssignTableLayoutTabStops(this TableLayoutPanel tableLayout)
        {
            List<Control> tabControls = tableLayout.Controls.Cast<Control>().ToList();
            tabControls.Sort((Control controlA, Control controlB) =>
            {
                TableLayoutPanelCellPosition cellA = tableLayout.GetCellPosition(controlA);
                TableLayoutPanelCellPosition cellB = tableLayout.GetCellPosition(controlB);
                // Row comes first, then column, giving left-to-right then top-to-bottom order.
                // Example: (row 0, col 1) goes before (row 1, col 0).
                return (cellA.Row == cellB.Row) ? cellA.Column - cellB.Column : cellA.Row - cellB.Row;
            });
            int tabIndex = 0;
            foreach (Control tabControl in tabControls)
            {
                tabControl.TabIndex = tabIndex++;
                FixTabStops(tabControl);
            }
        }

        /// <summary>
        /// Assigns sequential TabStops to all children of a FlowLayoutPanel
        /// by iterating in Z-order up the panel.
        /// </summary>
        private static void AssignFlowLayoutTabStops(this FlowLayoutPanel flowLayout)
        {
            List<Control> tabControls = flowLayout.Controls.Cast<Control>().ToList();
            // For BottomUp and RightToLeft the collection order runs against the reading order, so
            // indices are handed out from Count-1 down to 0.
            bool isBiDirectional = flowLayout.FlowDirection == FlowDirection.BottomUp || flowLayout.FlowDirection == FlowDirection.RightToLeft;
            int tabIndex = isBiDirectional ? tabControls.Count - 1 : 0;
            foreach (Control tabControl in tabControls)
            {
                tabControl.TabIndex = tabIndex;
                tabIndex += isBiDirectional ? -1 : 1;
                FixTabStops(tabControl);
            }
        }

        /// <summary>
        /// Fix the Tab Stops on all Tab Pages.
        /// </summary>
        private static void AssignTabControlTabStops(this TabControl tabControl)
        {
            foreach (TabPage c in tabControl.TabPages)
            {
                FixTabStops(c);
            }
        }
    }
}
