using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace CircuitTools
{
    /// <summary>
    /// Manages the status progress/state.
    /// </summary>
    public static class Progress
    {
        #region Variables

        /// <summary>
        /// Used as a stack: the last element is the innermost, current status.
        /// </summary>
        private static List<ProgressStatus> progressStack;
        private static MainWindow window;

        private static Timer timer;

        /// <summary>
        /// Gets or sets the window.
        /// </summary>
        /// <value>
        /// The window.
        /// </value>
        public static MainWindow Window
        {
            set
            {
                window = value;
            }
        }

        #endregion

        static Progress()
        {
             progressStack = new List<ProgressStatus>();
             window = null;
             // When the stack empties, the window is reset 100 ms later, not at once. A pop
             // followed quickly by a push therefore never hides and reshows the status panel.
             timer = new Timer(100);
             timer.Elapsed += timer_Elapsed;
        }

        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the window is only touched through the
            // dispatcher. ContextIdle lets pending UI work run first.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The timer auto-resets, so it is stopped here to make the reset happen once.
                timer.Stop();
                ConfigureWindow();
            }), DispatcherPriority.ContextIdle);
        }

        #region Static Methods

        /// <summary>
        /// Gets the current status.
        /// </summary>
        public static string CurrentStatus
        {
            get
            {
                if (progressStack.Count > 0)
                {
                    return progressStack[progressStack.Count - 1].Text;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Forces the progress.
        /// </summary>
        /// <param name="percentComplete">The percent complete.</param>
        public static void ForceProgress(double percentComplete)
        {
            if (progressStack.Count > 0)
            {
                ProgressStatus ps = progressStack[progressStack.Count - 1];

                // The forced value is drawn at once, because the stack is not empty. It is then
                // cleared to -1, so later updates fall back to the segment counts.
                ps.PercentComplete = percentComplete;

                CheckStackStatus();

                ps.PercentComplete = -1;
            }
        }

        /// <summary>
        /// Ticks this instance of the Progress bar.
        /// </summary>
        public static void Tick()
        {
            if (progressStack.Count > 0)
            {
                ProgressStatus ps = progressStack[progressStack.Count - 1];

                // A status pushed without segments has SegmentsTotal -1 and cannot be ticked.
                if (ps.SegmentsTotal != -1)
                {
                    ps.SegmentsComplete++;
                }
                else
                {
                    throw new Exception("Attempted to tick progress whilst current ProgressStatus has an invalid SegmentsComplete value. (Progress.Tick)");
                }

                CheckStackStatus();
            }
            else
            {
                throw new Exception("Attempted to tick progress whilst no ProgressStatus objects in stack. (Progress.Tick)");
            }
        }

        /// <summary>
        /// Set new text for the status, leaving other values unchanged
        /// </summary>
        /// <param name="newText">new status text to set</param>
        public static void UpdateStatusString(string newText)
        {
            // An empty string and -1 mean "leave unchanged". Because of this, these methods can
            // never set the text to empty or a value to -1.
            UpdateStatus(newText, -1, -1);
        }

        /// <summary>
        /// Set new total segments value for the status, leaving other values unchanged
        /// </summary>
        /// <param name="segmentsTotal">new Segments Total value</param>
        public static void UpdateStatusSegmentsTotal(int segmentsTotal)
        {
            UpdateStatus(string.Empty, segmentsTotal, -1);
        }

        /// <summary>
        /// Set new weighting value for the status, leaving other values unchanged
        /// </summary>
        /// <param name="weighting">new weighting value</param>
        public static void UpdateStatusWeighting(int weighting)
        {
            UpdateStatus(string.Empty, -1, weighting);
        }

        /// <summary>
        /// Sets a new status text, leaving other values unchanged.
        /// </summary>
        /// <param name="newText">The new status text value.</param>
        /// <param name="segmentsTotal">The total number of segments for the progress bar.</param>
        /// <param name="weighting">The weighting value to assume for the next status to be pushed.</param>
        public static void UpdateStatus(string newText, int segmentsTotal, int weighting)
        {
            if (progressStack.Count > 0)
            {
                ProgressStatus ps = progressStack[progressStack.Count - 1];

                if (segmentsTotal != -1)
                {
                    ps.SegmentsTotal = segmentsTotal;
                }

                if (newText != string.Empty)
                {
                    ps.Text = newText;
                }

                if (weighting != -1)
                {
                    ps.Weighting = weighting;
                }

                CheckStackStatus();
            }
            else
            {
                throw new Exception("Attempted to update Progress whilst no ProgressStatus objects in stack. (Progress.UpdateProgressStatus)");
            }
        }

        /// <summary>
        /// Pushes a new status onto the stack with no sub-status steps and a default weighting.
        /// </summary>
        /// <param name="text">The status text.</param>
        public static void PushStatus(string text)
        {
            // -1 segments means this status has no sub-steps of its own.
            PushStatus(text, -1, 1);
        }

        /// <summary>
        /// Pushes a new status onto the stack with no sub-status steps and a default weighting.
        /// </summary>
        /// <param name="text">The status text.</param>
        /// <param name="uiEnabled">If enabled, disables the UI until this status is popped from the STack.</param>
        public static void PushStatus(string text, bool uiEnabled)
        {
            PushStatus(text, -1, 1, uiEnabled);
        }

        /// <summary>
        /// Pushes a new status onto the stack with sub-status steps and a specified weighting.
        /// </summary>
        /// <param name="text">The status text.</param>
        /// <param name="segmentsTotal">The number of sub-status steps which will be the end of this segment.</param>
        public static void PushStatus(string text, int segmentsTotal)
        {
            PushStatus(text, segmentsTotal, 1);
        }

        /// <summary>
        /// Pushes a new status onto the stack with sub-status steps and a specified weighting.
        /// </summary>
        /// <param name="text">The status text.</param>
        /// <param name="segmentsTotal">The number of sub-status steps which will be the end of this segment.</param>
        /// <param name="weighting">The weighting compared to the text of the next status pushed.</param>
        public static void PushStatus(string text, int segmentsTotal, int weighting)
        {
            // Overloads without uiEnabled pass false. ConfigureWindow disables the UI while any
            // status in the stack has UIEnabled false.
            PushStatus(text, segmentsTotal, weighting, false);
        }

        /// <summary>
        /// Pushes a new status onto the stack with sub-status steps and a specified weighting.
        /// </summary>
        /// <param name="text">The status text.</param>
        /// <param name="segmentsTotal">The number of sub-status steps which will be the end of this segment.</param>
        /// <param name="weighting">The weighting compared to the text of the next status pushed.</param>
        /// /// <param name="uiEnabled">If enabled, disables the UI until this status is popped from the STack.</param>
        public static void PushStatus(string text, int segmentsTotal, int weighting, bool uiEnabled)
        {
            ProgressStatus ps = new ProgressStatus(text, segmentsTotal, weighting, uiEnabled);

            progressStack.Add(ps);
            CheckStackStatus();
        }

        /// <summary>
        /// Pops the topmost status from the stack with the debug specified.
        /// </summary>
        /// <param name="debugText">The debug text.</param>
        public static void PopStatus(string debugText)
        {
            int count = progressStack.Count;

            // A status is popped only when the top status text matches debugText. Otherwise the
            // stack is left as it is and only the display is refreshed.
            if (count > 0 && progressStack[count - 1].Text == debugText)
            {
                // Store the current topmost's weighting value
                int lastWeight = progressStack[count - 1].Weighting;

                // Remove the topmost ProgressStatus
                progressStack.RemoveAt(count - 1);

                count--;

                // Tick the overall progress one segment
                if (count > 0 && progressStack[count - 1].SegmentsTotal != -1)
                {
                    // The parent advances by the popped child's weighting, so a child with
                    // weighting 3 counts as 3 of the parent's segments.
                    progressStack[count - 1].SegmentsComplete += lastWeight;
                }
            }

            CheckStackStatus();
        }

        /// <summary>
        /// Clears the stack of all status values and resets the window.
        /// </summary>
        public static void ClearStack()
        {
            progressStack.Clear();
            CheckStackStatus();
        }

        #region Private Methods

        /// <summary>
        /// Checks the stack status and adjusts the UI accordingly.
        /// </summary>
        private static void CheckStackStatus()
        {
            // Stopping first cancels a pending reset from an earlier empty stack, so it cannot
            // hide a status that was pushed since.
            timer.Stop();

            if (progressStack.Count == 0)
            {
                timer.Start();
            }
            else
            {
                ConfigureWindow();
            }
        }

        private static void ConfigureWindow()
        {
            string statusText = string.Empty;
            double newBarValue = 0;

            bool builtStatus;

            if (progressStack.Count > 0)
            {
                builtStatus = true;
                // Weight is the share of the bar that one unit of the current level is worth. Each
                // level adds its fraction times that weight, then divides the weight among its
                // segments. For example, outer 1 of 4 and inner 1 of 2, both weighted 1, give 0.25
                // + 0.5 × 0.25 = 0.375.
                double weight = 1;
                statusText = string.Empty;

                foreach (ProgressStatus ps in progressStack)
                {
                    statusText += ps.Text;

                    if (progressStack.IndexOf(ps) != progressStack.Count - 1)
                    {
                        statusText += " - ";
                    }

                    // Levels with neither segments nor a percentage are skipped and leave the
                    // weight unchanged.
                    if (ps.SegmentsTotal > 0 || ps.PercentComplete != -1)
                    {
                        weight *= ps.Weighting;

                        if (ps.PercentComplete != -1)
                        {
                            newBarValue += ps.PercentComplete * weight;
                        }
                        else
                        {
                            // The cast avoids integer division, which would give 0 until the level
                            // is complete.
                            newBarValue += ((double)ps.SegmentsComplete / ps.SegmentsTotal) * weight;
                        }

                        weight /= ps.SegmentsTotal;
                    }
                }
            }
            else
            {
                builtStatus = false;
            }

            // Window must be assigned before any status call reaches this point.
            window.progressBar.Value = newBarValue;
            window.progressStatus.Text = statusText;

            UIElement mainLayoutControl = (UIElement)window.Content;

            // If all the currently running operations allow the UI to be enabled
            if (progressStack.Aggregate(true, (enabled, next) => enabled &= next.UIEnabled))
            {
                if (!mainLayoutControl.IsEnabled) { mainLayoutControl.IsEnabled = true; }
                window.Cursor = Cursors.Arrow;
            }
            else
            {
                if (mainLayoutControl.IsEnabled) { mainLayoutControl.IsEnabled = false; }
                window.Cursor = Cursors.Wait;
            }

            // The status panel is hidden only when the stack is empty.
            window.StatusPanel.Visibility = builtStatus ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        #endregion
    }
}
