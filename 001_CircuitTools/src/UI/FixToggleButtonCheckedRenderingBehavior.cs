/*
 * Attached property that, when set true on a toggle button, paints its background with the system
 * highlight brush while it is checked and clears it otherwise. Turning it on subscribes to
 * Checked, Unchecked and Loaded and applies the current state at once. Turning it off unsubscribes
 * and clears the background.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CircuitTools
{
    /// <summary>
    /// Makes a toggle button whose content is an image show when it is checked: while active, the button's
    /// background follows IsChecked, set from code as well as by clicking.
    /// </summary>
    public static class FixToggleButtonCheckedRenderingBehavior
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.RegisterAttached(
            "IsActive", typeof(bool), typeof(FixToggleButtonCheckedRenderingBehavior), new PropertyMetadata(false, OnIsActiveChanged));

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on anything other than a toggle button does nothing.
            if (!(d is ToggleButton button))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                button.Checked += OnCheckedChanged;
                button.Unchecked += OnCheckedChanged;
                // Loaded reapplies the colour each time the button is loaded, not only when
                // IsChecked changes.
                button.Loaded += OnCheckedChanged;
                UpdateBackground(button);
            }
            else
            {
                button.Checked -= OnCheckedChanged;
                button.Unchecked -= OnCheckedChanged;
                button.Loaded -= OnCheckedChanged;
                // Clearing the local value, rather than setting a brush, lets the style's own
                // background return.
                button.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
            }
        }

        private static void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdateBackground((ToggleButton)sender);
        }

        private static void UpdateBackground(ToggleButton button)
        {
            // A null (indeterminate) state is treated as unchecked.
            if (button.IsChecked == true)
            {
                button.Background = SystemColors.HighlightBrush;
            }
            else
            {
                button.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
            }
        }
    }
}
