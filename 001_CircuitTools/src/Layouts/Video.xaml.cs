/*
 * Implements ILayout for a control whose sizing, saving, resize and restore methods are all empty,
 * so calls to them change no sizes and persist nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace CircuitTools.Layouts
{
    public partial class Video : UserControl, ILayout
    {
        public Video()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Empty handler, so loading the control applies no sizing here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //Called when loading the application
        public void SetInitialSize(Size CanvasSize)
        {
        }

        public void SaveGridSettings(Size CanvasSize)
        {
        }

        public void PrepareForResize(Size CanvasSize)
        {
        }

        public void UpdateAfterResize(Size CanvasSize)
        {
        }

        public void RestoreDefaultLayout(Size CanvasSize)
        {
        }
    }
}
