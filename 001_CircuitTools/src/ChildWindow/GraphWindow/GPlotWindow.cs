using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Melmevo.WPF.Controls;
using Melmevo.DataSource;
using System.Windows;
using System.Runtime.InteropServices;
using Melmevo.Utilities.Win;
using Melmevo.Utilities;
using Fluent;
using System.Diagnostics.CodeAnalysis;
using Melmevo.DataTypes;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for GPlotWindow.xaml
    /// </summary>
    internal class GPlotWindow : ChildWindow, IDisposable
    {
        GraphControl chartControl = new GraphControl(ChartTypes.GPlot);

        public override event EventHandler ChildWindowMouseDown;
        public event EventHandler MouseEnterChart;
        public event EventHandler MouseLeaveChart;
        public event EventHandler MouseLeftButtonUpChart;

        public GPlotWindow(RibbonTabItem ribbon) : base(ribbon)
        {
            Title = (string)Application.Current.Resources["G-G Plot"];
            chartControl.DataContext = this;

            // Event handler used to set mouse focus to the GPlotWindow
            chartControl.GraphMouseDown += (a, b) =>
            {
                chartControl.chart.Focus();

                if (ChildWindowMouseDown != null)
                    ChildWindowMouseDown(this, new EventArgs());
            };
            
            // Event handler used to set cursor position on other graphs in order
            // to represent the position on all windows
            chartControl.MoveGraphCursor += (object sender, MoveGraphCursorEventArgs e) =>
            {
                GraphCursorMoved(e);
            };

            // Evenet handler used to set mouse focus to the GPlotWindow
            chartControl.MouseEnterChart += (a, b) =>
            {
                chartControl.chart.Focus();

                if(MouseEnterChart != null)
                    MouseEnterChart(this, new System.EventArgs());
            };
            chartControl.MouseLeftButtonUpChart += (a, b) =>
            {
                if (MouseLeftButtonUpChart != null)
                    MouseLeftButtonUpChart(this, new System.EventArgs());
            };
            chartControl.MouseLeaveChart += (a, b) =>
            {
                if (MouseLeaveChart != null)
                    MouseLeaveChart(this, new System.EventArgs());
            };

            // Event handler used to re-focus on the chart
            this.GotFocus += (a, b) =>
                {
                    chartControl.chart.Focus();
                };

            InitialiseGraphWindow(chartControl);
        }

        private void InitialiseGraphWindow(GraphControl theChart)
        {
            // Set content of child window to the graph control
            theContent.Children.Add(theChart);
            ChildContent = theChart;

            // Add buttons for the window
            AddWindowButtons();

            // Handle any key pressed events
            this.KeyDown += (object sender, System.Windows.Input.KeyEventArgs e) =>
            {
                chartControl.CheckKeyPressed(ref e);
            };
        }

        /// <summary>
        /// Add zoom buttons for the graph window.
        /// </summary>
        private void AddWindowButtons()
        {
            System.Windows.Controls.Button zoomIn = CreateButton("zoomIn", "ZoomIn", "GraphWindow");
            ButtonPanel.Children.Add(zoomIn);
            zoomIn.Click += (a, b) => { ChartZoom(ChartZoomDirections.In); };

            System.Windows.Controls.Button zoomOut = CreateButton("zoomOut", "ZoomOut", "GraphWindow");
            ButtonPanel.Children.Add(zoomOut);
            zoomOut.Click += (a, b) => { ChartZoom(ChartZoomDirections.Out); };

            System.Windows.Controls.Button zoomFull = CreateButton("Fullzoom", "ZoomFull", "GraphWindow");
            ButtonPanel.Children.Add(zoomFull);
            zoomFull.Click += (a, b) => { ChartZoom(ChartZoomDirections.Full); };
        }

        /// <summary>
        /// Zooms the chart in the specified direction.
        /// </summary>
        public void ChartZoom(ChartZoomDirections direction)
        {
            chartControl.ChartZoom(direction, System.Windows.Input.ModifierKeys.None);
        }

        public void ChartScroll(ChartScrollDirections direction, System.Windows.Input.ModifierKeys modifiers)
        {
            chartControl.ChartScroll(direction, modifiers);
        }

        public override void GraphCursorChanged(DataInUse data, bool scrubbing)
        {
        }

        public override void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange)
        {
            chartControl.SessionDataChanged(newSessionInfos, updateAll, showSplitIndexRange);
        }
        public override void NoRunsDisplaying()
        {
            chartControl.NoRunsDisplaying();
        }
        public override void FileNameChanged(FileNameChangedEventArgs e)
        {            
        }

        public void SetCursorPositionOnGraphCursorMove(Point p)
        {
        }


        /// <summary>
        /// Prints the current contents of the window.
        /// </summary>
        public override void Print(bool all)
        {
            chartControl.Print();
        }

        /// <summary>
        /// Exports the current contents of the window.
        /// </summary>
        public override void Export(bool all)
        {
            chartControl.Export();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    chartControl?.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
