/*
 * Draws a progress spinner as a pale full circle with a darker arc that turns in fixed angular
 * steps. A WinForms timer only wakes the control up, while a stopwatch measures the real time that
 * passed, so the arc advances by as many whole steps as fit into that time and the remainder
 * carries over to the next tick. The timer runs only while the control is visible and Animate is
 * true. This is checked again whenever visibility, the handle or Animate changes.
 */
using LicenseManager.GUIHelper;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// A simple progress indicator.
    /// </summary>
    public class ProgressSpinner : Control
    {
        private Timer mTimer;
        private Stopwatch mStopWatch = new Stopwatch();
        private ScaleDPI mScaleDPI;
        private int mMaxWidth;
        private bool mAnimate = true;
        /// <summary>
        /// Paired with mDegreePerStep: the AnimationSteps setter recomputes both together, e.g. 32
        /// steps give 11.25 degrees per step.
        /// </summary>
        private int mAnimationSteps = 32;
        private int mAnimationIdx = 0;
        /// <summary>
        /// Milliseconds left over from earlier ticks that did not add up to a whole step.
        /// </summary>
        private float mElapsedCarryMs;
        private float mDegreePerStep = 360 / 32.0f;

        /// <summary>
        /// Gets or sets the duration of one revolution, i.e. until all animation steps (see AnimationSteps) have been completed.
        /// </summary>
        public float SpinSeconds { get; set; } = 500 / 1000.0f; // half a second

        /// <summary>
        /// Gets or sets the arc length of the active element in degree.
        /// </summary>
        public float ArcLength { get; set; } = 120; // degree

        /// <summary>
        /// Gets or sets the width of the arc.
        /// </summary>
        public float ArcWidth { get; set; } = 3; // 3px

        /// <summary>
        /// Creates a new ProgressSpinner.
        /// </summary>
        public ProgressSpinner()
        {
            // With UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer, OnPaint draws the
            // whole control into a buffer. SupportsTransparentBackColor is what allows the
            // transparent BackColor set below.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            // Hiding the control stops the timer and showing it starts the timer again, so hidden
            // spinners do not keep ticking.
            VisibleChanged += (sender, e) => { UpdateAnimationState(); };
            mTimer = new Timer();
            mTimer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Gets or sets the number of animation steps per revolution.
        /// </summary>
        public int AnimationSteps
        {
            get
            {
                return mAnimationSteps;
            }
            set
            {
                if (mAnimationSteps != value)
                {
                    mAnimationSteps = value;
                    mDegreePerStep = 360 / (float)mAnimationSteps;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the control should animate or stay still.
        /// </summary>
        public bool Animate
        {
            get
            {
                return mAnimate;
            }
            set
            {
                if (mAnimate != value)
                {
                    mAnimate = value;
                    UpdateAnimationState();
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum width of the spinner.
        /// </summary>
        public int MaxWidth
        {
            get
            {
                return mMaxWidth;
            }
            set
            {
                if (mMaxWidth != value)
                {
                    mMaxWidth = value;
                    Invalidate();
                }
            }
        }

        /// <inheritdoc cref="Control.OnHandleCreated(EventArgs)"/>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateAnimationState();
        }

        /// <inheritdoc cref="Control.Dispose(bool)"/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mTimer?.Stop();
                mTimer?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <inheritdoc cref="Control.OnPaint(PaintEventArgs)"/>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Created from the first paint's Graphics and then reused for every later paint.
            mScaleDPI = mScaleDPI ?? new ScaleDPI(e.Graphics);
            float diameterMax = ClientRectangle.Width - Padding.Horizontal;
            float heightMax = ClientRectangle.Height - Padding.Vertical;
            // The diameter is the smallest of the client width, the client height (both minus
            // padding) and the DPI-scaled MaxWidth when it is positive. For example, a 100x40
            // client with no padding and MaxWidth 0 gives 40.
            if (MaxWidth > 0)
            {
                diameterMax = Math.Min(mScaleDPI.ScaleX(MaxWidth), diameterMax);
                heightMax = Math.Min(mScaleDPI.ScaleY(MaxWidth), heightMax);
            }
            float diameter = Math.Min(diameterMax, heightMax);
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float penWidth = mScaleDPI.ScaleX(ArcWidth);
            // The rectangle is centred and inset by half the pen width plus one pixel, so the
            // stroke, which is centred on the path, stays inside the diameter. With diameter 40
            // and pen 3, it starts 1.5 px in and is 36x36.
            RectangleF ellipseRect = new RectangleF
            {
                Location = new PointF(ClientRectangle.Location.X + ClientRectangle.Width * 0.5f - diameter * 0.5f + penWidth * 0.5f, ClientRectangle.Location.Y + ClientRectangle.Height * 0.5f - diameter * 0.5f + penWidth * 0.5f),
                Size = new SizeF(diameter - penWidth - 1, diameter - penWidth - 1)
            };
            if (ellipseRect.Width <= 0 || ellipseRect.Height <= 0 || penWidth <= 0)
            {
                return; // early exit, nothing to draw
            }
            using Pen pen = new Pen(Color.FromArgb(162, 196, 228), penWidth);
            e.Graphics.DrawEllipse(pen, ellipseRect);
            // Step 5 of 32 gives 56.25 degrees. DrawArc measures this clockwise from the x-axis.
            float startAngle = mDegreePerStep * mAnimationIdx;
            using Pen activePen = new Pen(Color.FromArgb(55, 127, 196), penWidth);
            e.Graphics.DrawArc(activePen, ellipseRect, startAngle, ArcLength);
        }

        private float GetStepDurationMs()
        {
            // The defaults of 0.5 s and 32 steps give 15.625 ms per step.
            return SpinSeconds * 1000.0f / mAnimationSteps;
        }

        private void UpdateAnimationState()
        {
            bool timerState = Visible && mAnimate;
            if (mTimer.Enabled && !timerState)
            {
                mTimer.Enabled = false;
            }
            else if (!mTimer.Enabled & timerState)
            {
                // The interval is truncated to whole milliseconds, e.g. 15. Actual progress comes
                // from the stopwatch, not from counting ticks.
                mTimer.Interval = (int)GetStepDurationMs();
                mTimer.Enabled = true;
                mTimer.Start();
                // The stopwatch is restarted here so that time spent while stopped is not counted
                // as animation progress.
                mStopWatch.Reset();
                mStopWatch.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            float elapsed = mStopWatch.ElapsedMilliseconds + mElapsedCarryMs;
            float stepDuration = GetStepDurationMs();
            bool invalidate = false;
            // Example with 15.625 ms steps: a 3 ms carry plus 31 ms measured gives 34. That is two
            // steps, leaving 2.75 ms to carry. The index wraps to 0 when it reaches
            // mAnimationSteps.
            while (elapsed > stepDuration)
            {
                invalidate = true;
                mAnimationIdx++;
                mAnimationIdx = mAnimationIdx >= mAnimationSteps ? 0 : mAnimationIdx;
                elapsed -= stepDuration;
            }
            // If no whole step has passed, the stopwatch keeps running, so the time builds up
            // until a later tick.
            if (invalidate)
            {
                // The leftover part of a step is carried over to the next tick.
                mStopWatch.Restart();
                mElapsedCarryMs = elapsed;
                Invalidate();
            }
        }
    }
}
