/*
 * Implements the layout interface with no sizing behavior. Every method leaves the control
 * unchanged, so the resize and persistence calls used for the other layouts are accepted here and
 * have no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace CircuitTools.Layouts
{
    /// <summary>
    /// Interaction logic for GPlot.xaml
    /// </summary>
    public partial class GPlot : UserControl, ILayout
    {
        #region Constructors

        public GPlot()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Public Methods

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
		#endregion Public Methods
	}
}
