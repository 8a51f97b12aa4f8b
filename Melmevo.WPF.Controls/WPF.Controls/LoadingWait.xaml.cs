namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A small spinning ring that shows a value is still being worked out; the caller hides it once the value is there.
    /// </summary>
    public partial class LoadingWait
    {
        public LoadingWait()
        {
            // Builds the ring from the control's XAML before it can be shown.
            this.InitializeComponent();
        }
    }
}
