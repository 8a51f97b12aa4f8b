using System.Windows;
using System.Windows.Controls;

namespace CircuitTools.Layouts
{
    public partial class Session : UserControl, ILayout
    {
        /// <summary>
        /// This layout keeps no splitter positions, so all ILayout members are empty and never
        /// touch stored settings.
        /// </summary>
        public Session()
        {
            InitializeComponent();
        }

        //Called when loading the application
        public void SetInitialSize(Size CanvasSize)
        {
        }

        //This method saves the customised positions of the grids so the layout can be loaded next time the user uses the software
        public void SaveGridSettings(Size CanvasSize)
        {
        }

        //Called before resizing (on size change starting)
        public void PrepareForResize(Size CanvasSize)
        {
        }

        //Called after resizing (on size change completed)
        public void UpdateAfterResize(Size CanvasSize)
        {
        }

        /// <summary>
        /// No stored layout exists, so there is nothing to restore.
        /// </summary>
        public void RestoreDefaultLayout(Size CanvasSize)
        {
        }
    }
}
