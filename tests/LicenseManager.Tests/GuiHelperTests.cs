/*
 * These tests check that DialogSettings written to a throwaway registry subkey read back unchanged
 * and restore a form's bounds. They also check that TaskDialogWrapper's progress dialog ends with
 * AutoClosed when its ProgressHandle completes, both under a long show delay and with none.
 * Background tasks complete the handle while the dialog call blocks this thread, and the first
 * progress test repeats with a real parent handle and with IntPtr.Zero.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LicenseManager.GUIHelper;
using LicenseManager.Utils;
using Microsoft.Win32;
using Xunit;

namespace LicenseManager.Tests
{
    public class GuiHelperTests
    {
        [Fact]
        public void DialogSettingsSurviveRegistryRoundTrip()
        {
            // A new GUID per run keeps the subkey unique, and the finally deletes it under the
            // RegistryManager key path even if an assert fails.
            var subKey = "DialogSettings_Test_" + Guid.NewGuid().ToString("N");
            try
            {
                var unsaved = new DialogSettings();
                unsaved.ReadFromRegistry(subKey);
                Assert.Equal(0, unsaved.Width);
                // Before anything is saved, the read gives width 0 and the default column order 0,
                // 5, 6, 11.
                Assert.Equal(new[] { 0, 5, 6, 11 }, new[] { unsaved.dgvFoundLicensesColIndexUsable, unsaved.dgvFoundLicensesColIndexLicenseType,
                    unsaved.dgvFoundLicensesColIndexStatus, unsaved.dgvFoundLicensesColIndexBox });

                using (var form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(40, 30, 640, 480) })
                {
                    var saved = new DialogSettings { dgvFoundLicensesColWidthServer = 123, dgvFoundLicensesColIndexStatus_LM = 2 };
                    // Update takes the form's bounds (40, 30, 640, 480) into the settings before
                    // they are written.
                    saved.Update(form);
                    saved.WriteToRegistry(subKey);
                }
                var read = new DialogSettings();
                read.ReadFromRegistry(subKey);
                Assert.Equal(123, read.dgvFoundLicensesColWidthServer);
                Assert.Equal(2, read.dgvFoundLicensesColIndexStatus_LM);
                using (var form = new Form())
                {
                    // A fresh form with default bounds ends at 40, 30, 640, 480 only if the
                    // location and size were saved, read and applied.
                    read.ApplySettings(form);
                    read.ApplyLocationAndSize(form);
                    Assert.Equal(new Rectangle(40, 30, 640, 480), form.Bounds);
                }
            }
            finally
            {
                // KeyPath starts with HKEY_CURRENT_USER\, which is stripped so the rest can be
                // opened under Registry.CurrentUser. Passing false means a missing subkey does not
                // throw.
                var keyPath = new RegistryManager().KeyPath.Substring(@"HKEY_CURRENT_USER\".Length);
                Registry.CurrentUser.DeleteSubKeyTree(keyPath + @"\" + subKey, false);
            }
        }

        /// <summary>
        /// Shows a cancellable "Search" dialog that follows the given progress handle. delayMs is
        /// 5000 in the delayed test and 0 in the test without a delay.
        /// </summary>
        private static TaskDialogWrapper.VisionMessageDialogButton ShowSearchProgress(IntPtr parent, TaskDialogWrapper.ProgressHandle progress, int delayMs) =>
            TaskDialogWrapper.ShowVisionMessageDialog(parent, "Search", TaskDialogWrapper.TaskDialogIcon.None, null, null, "Cancel",
                null, null, null, null, null, null, progress, delayMs);

        [Fact]
        public void DelayedProgressDialogIsSkippedWhenTheWorkEndsInTime()
        {
            // On the parent form's own thread, as the licence searches call it, and with no parent.
            using (var parent = new Form())
            {
                foreach (IntPtr handle in new[] { parent.Handle, IntPtr.Zero })
                {
                    var progress = new TaskDialogWrapper.ProgressHandle(true);
                    // The work finishes after 100 ms, well within the 5000 ms delay.
                    var worker = Task.Run(async () => { await Task.Delay(100); progress.SetCompleted(); });
                    var watch = Stopwatch.StartNew();
                    Assert.Equal(TaskDialogWrapper.VisionMessageDialogButton.AutoClosed, ShowSearchProgress(handle, progress, 5000));
                    // A result within 2500 ms shows that the call returned on completion rather
                    // than waiting out the 5000 ms delay.
                    Assert.InRange(watch.ElapsedMilliseconds, 0, 2500);
                    Assert.True(worker.Wait(1000));
                }
            }
        }

        [Fact]
        public void ProgressDialogWithoutParentClosesWhenTheWorkEnds()
        {
            var progress = new TaskDialogWrapper.ProgressHandle(true);
            Task.Run(async () => { await Task.Delay(500); progress.SetCompleted(); });
            // Closes a dialog that is still open after five seconds.
            var closer = new Timer { Interval = 5000 };
            closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(form => form.Close());
            closer.Start();
            // The timer is disposed in finally so it cannot tick into later tests on this thread.
            try { Assert.Equal(TaskDialogWrapper.VisionMessageDialogButton.AutoClosed, ShowSearchProgress(IntPtr.Zero, progress, 0)); }
            finally { closer.Dispose(); }
        }
    }
}
