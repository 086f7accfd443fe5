/*
 * Shows a Windows API Code Pack task dialog with up to four buttons, an optional footer checkbox,
 * hyperlink callbacks and an optional progress bar driven by a ProgressHandle.
 * ShowVisionMessageDialog can wait for a delay first and skip the dialog entirely if the work
 * finishes in that time. ShowVisionMessageDialogInternal builds the dialog and subscribes progress
 * handlers. It shows the dialog on the parent's UI thread and, once the dialog has closed,
 * unsubscribes them and copies the checkbox state into the WrappedBool. The button clicked, or
 * AutoClosed when progress completion closes the dialog, is returned.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.WindowsAPICodePack.Dialogs;

using LicenseManager.GUI;

namespace LicenseManager.GUIHelper
{
	public static class TaskDialogWrapper
	{
		#region Types

		public enum VisionMessageDialogButton
		{
			Canceled,
			FirstButton,
			SecondButton,
			ThirdButton,
			FourthButton,
			AutoClosed,
		}

		public enum TaskDialogIcon
		{
			None,
			Shield,
			Information,
			Error,
			Warning,
		}

		public class ProgressHandle : IProgress<int>
		{
			int _mValue = 0;

			bool mComplete = false;

			readonly public bool AutoClose;

			/// <summary>
			/// A null value makes the handle indeterminate, which is shown as a marquee bar.
			/// </summary>
			readonly public int? MaxValue;

			public event EventHandler<int> ValueChanged;

			public event EventHandler Completed;

			public ProgressHandle(bool autoClose)
			{
				AutoClose = autoClose;
			}

			public ProgressHandle(bool autoClose, int maxValue) : this(autoClose)
			{
				MaxValue = maxValue;
			}

			public bool IsComplete => mComplete;

			public bool IsIndeterminate => (!MaxValue.HasValue) ? true : false;

			public int Value
			{
				get { return _mValue; }
				private set
				{
					// Repeated reports of the same value raise no event; for example, Report(5)
					// called twice raises ValueChanged once.
					if (_mValue != value)
					{
						_mValue = value;
						ValueChanged?.Invoke(this, _mValue);
					}
				}
			}

			public void Report(int value)
			{
				Value = value;
			}

			public void SetCompleted()
			{
				// The flag is set before the event is raised, so handlers and later callers see
				// IsComplete as true. Each call raises Completed again.
				mComplete = true;
				Completed?.Invoke(this, EventArgs.Empty);
			}
		}

		#endregion Types

		#region Functions

		public static VisionMessageDialogButton ShowVisionMessageDialog(IntPtr parentHandle, string caption, TaskDialogIcon icon, string mainInstruction, string supplementalExplanation,
			string firstButtonText, string secondButtonText, string thirdButtonText, string fourthButtonText, WrappedBool ignoreInFuture, string ignoreInFutureText, Action<string> onHyperlinkClicked = null,
			ProgressHandle progressHandle = null, int delayProgressDisplayMs = 0)
		{
			if (delayProgressDisplayMs > 0 && progressHandle != null)
			{
				using (CancellationTokenSource cts = new CancellationTokenSource())
				{
					var tcs = new TaskCompletionSource<int>();
					EventHandler onCompleted = (sender, e) =>
					{
						// Completed may fire on a worker thread, and maybe more than once; the result
						// is set right there, as the calling thread is blocked below.
						tcs.TrySetResult(0);
					};
					progressHandle.Completed += onCompleted;

					Task delayTask = Task.Delay(delayProgressDisplayMs, cts.Token);

					// This blocks the calling thread until the delay ends or completion arrives.
					// The IsCompleted check treats a completion that lands as the delay finishes
					// as finished. For example, a 500 ms delay with completion at 200 ms returns
					// AutoClosed and shows no dialog.
					if (Task.WhenAny(delayTask, tcs.Task).Result == delayTask && !tcs.Task.IsCompleted)
					{
						progressHandle.Completed -= onCompleted;
						cts.Cancel();

						return ShowVisionMessageDialogInternal(parentHandle, caption, icon, mainInstruction, supplementalExplanation, firstButtonText,
							secondButtonText, thirdButtonText, fourthButtonText, ignoreInFuture, ignoreInFutureText, onHyperlinkClicked, progressHandle);
					}
					else
					{
						progressHandle.Completed -= onCompleted;
						return VisionMessageDialogButton.AutoClosed;
					}
				}
			}
			else
			{
				return ShowVisionMessageDialogInternal(parentHandle, caption, icon, mainInstruction, supplementalExplanation, firstButtonText,
					secondButtonText, thirdButtonText, fourthButtonText, ignoreInFuture, ignoreInFutureText, onHyperlinkClicked, progressHandle);
			}
		}

		static VisionMessageDialogButton ShowVisionMessageDialogInternal(IntPtr parentHandle, string caption, TaskDialogIcon icon, string mainInstruction, string supplementalExplanation,
			string firstButtonText, string secondButtonText, string thirdButtonText, string fourthButtonText, WrappedBool ignoreInFuture, string ignoreInFutureText, Action<string> onHyperlinkClicked = null,
			ProgressHandle progressHandle = null)
		{
			using (TaskDialog taskDialog = new TaskDialog())
			{
				// Closing with Escape or the title-bar button is allowed through Cancelable and
				// leaves this value unchanged.
				VisionMessageDialogButton result = VisionMessageDialogButton.Canceled;
				taskDialog.Caption = caption;
				// Empty strings are passed as null so that no empty instruction or text area is
				// set.
				taskDialog.InstructionText = (!string.IsNullOrEmpty(mainInstruction)) ? mainInstruction : null;
				taskDialog.Icon = ConvertIcon(icon);
				taskDialog.Text = (!string.IsNullOrEmpty(supplementalExplanation)) ? supplementalExplanation : null;
				taskDialog.Cancelable = true;

				if (onHyperlinkClicked != null)
				{
					taskDialog.HyperlinksEnabled = true;
					taskDialog.HyperlinkClick += (sender, e) =>
					{
						onHyperlinkClicked(e.LinkText);
					};
				}

				Control parentControl = Control.FromHandle(parentHandle);

				// The handlers are kept in variables so they can be removed from the handle after
				// the dialog closes. onCompleted stays null without AutoClose, and removing null
				// is a no-op.
				EventHandler<int> onValueChanged = null;
				EventHandler onCompleted = null;

				if (progressHandle != null)
				{
					if (progressHandle.IsIndeterminate)
					{
						taskDialog.ProgressBar = new TaskDialogProgressBar
						{
							State = TaskDialogProgressBarState.Marquee
						};
					}
					else
					{
						// The bar's range runs from 0 to MaxValue and starts at whatever value the
						// handle already holds.
						taskDialog.ProgressBar = new TaskDialogProgressBar(0, progressHandle.MaxValue.Value, progressHandle.Value)
						{
							State = TaskDialogProgressBarState.Normal
						};
					}

					onValueChanged = (sender, value) =>
					{
						if (taskDialog != null && taskDialog.ProgressBar != null)
						{
							taskDialog.ProgressBar.Value = value;
						}
					};
					progressHandle.ValueChanged += onValueChanged;

					if (progressHandle.AutoClose)
					{
						onCompleted = (sender, e) =>
						{
							// Close must run on the UI thread that shows the dialog, so it is
							// marshalled through the parent control; without one, the dialog
							// shows on the calling thread and is closed directly.
							Action close = () =>
							{
								result = VisionMessageDialogButton.AutoClosed;
								taskDialog?.Close();
							};
							if (parentControl != null) parentControl.Invoke(close); else close();
						};
						progressHandle.Completed += onCompleted;
					}
				}

				if (ignoreInFuture != null)
				{
					taskDialog.FooterCheckBoxText = ignoreInFutureText;
				}

				taskDialog.OwnerWindowHandle = parentHandle;

				Action<string, string, VisionMessageDialogButton> addButton = (buttonText, buttonName, buttonResult) =>
					{
						if (!string.IsNullOrEmpty(buttonText))
						{
							// Only the first non-empty button becomes the default. For example, an
							// empty first text and a set second text make the second button the
							// default.
							bool defaultButtonFound = taskDialog.Controls.Any(ctrl =>
								{
									return (ctrl is TaskDialogButton existingButton && existingButton.Default);
								});

							TaskDialogButton button = new TaskDialogButton(buttonName, buttonText)
							{
								Default = !defaultButtonFound
							};

							// The result is recorded before Close so that it is in place when Show
							// returns.
							button.Click += (sender, e) =>
								{
									result = buttonResult;
									taskDialog.Close();
								};

							taskDialog.Controls.Add(button);
						}
					};

				addButton(firstButtonText, "mFirstButton", VisionMessageDialogButton.FirstButton);
				addButton(secondButtonText, "mSecondButton", VisionMessageDialogButton.SecondButton);
				addButton(thirdButtonText, "mThirdButton", VisionMessageDialogButton.ThirdButton);
				addButton(fourthButtonText, "mFourthButton", VisionMessageDialogButton.FourthButton);

				taskDialog.Opened += taskDialog_Opened;

				// A handle that already completed with AutoClose would never raise Completed to
				// the new handler, so the dialog would stay open. Instead the method returns
				// AutoClosed without showing anything.
				if (progressHandle == null || !progressHandle.AutoClose || !progressHandle.IsComplete)
				{
					DisplayDialogSynchronized(taskDialog, parentControl);
				}
				else
				{
					result = VisionMessageDialogButton.AutoClosed;
				}

				if (progressHandle != null)
				{
					progressHandle.ValueChanged -= onValueChanged;
					progressHandle.Completed -= onCompleted;
				}

				if (ignoreInFuture != null)
				{
					// An unset checkbox state counts as not checked.
					ignoreInFuture.BoolValue = (taskDialog.FooterCheckBoxChecked != null) ? (bool)taskDialog.FooterCheckBoxChecked : false;
				}

				return result;
			}
		}

		/// <summary>
		/// Each value is set again to itself once the dialog has opened, so the stored icon,
		/// instruction and text are applied once more to the visible window.
		/// </summary>
		static void taskDialog_Opened(object sender, EventArgs e)
		{
			TaskDialog current = (TaskDialog)sender;
			current.Icon = current.Icon;
			current.InstructionText = current.InstructionText;
			current.Text = current.Text;
		}

		static void DisplayDialogSynchronized(TaskDialog taskDialog, Control parent)
		{
			// The call re-enters itself on the parent's UI thread, where InvokeRequired is false.
			// Invoke blocks until the modal Show returns, that is, until the dialog closes.
			if (parent != null && parent.InvokeRequired)
			{
				Action action = () =>
				{
					DisplayDialogSynchronized(taskDialog, parent);
				};

				parent.Invoke(action);
			}
			else
			{
				taskDialog.Show();
			}
		}
		/// <summary>
		/// Maps the local icon enum to the library's icon; any value outside the five listed throws
		/// ArgumentException.
		/// </summary>
		static TaskDialogStandardIcon ConvertIcon(TaskDialogIcon icon)
		{
			switch (icon)
			{
				case TaskDialogIcon.Error: return TaskDialogStandardIcon.Error;
				case TaskDialogIcon.Warning: return TaskDialogStandardIcon.Warning;
				case TaskDialogIcon.Information: return TaskDialogStandardIcon.Information;
				case TaskDialogIcon.Shield: return TaskDialogStandardIcon.Shield;
				case TaskDialogIcon.None: return TaskDialogStandardIcon.None;
				default: throw new ArgumentException("Cannot convert icon for TaskDialog.");
			}
		}

		#endregion Functions
	}
}
