using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using Fluent;

namespace CircuitTools
{
    /// <summary>
    /// Represents repeat button that represents large, small or middle size ribbon button
    /// </summary>
    [ContentProperty("Header")]
    public class RibbonRepeatButton : RepeatButton, IRibbonControl, IHeaderedControl, IKeyTipedControl
    {
        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            RibbonControl.IconProperty.AddOwner(typeof(RibbonRepeatButton), new UIPropertyMetadata(null, OnIconChanged));

        /// <summary>
        /// Identifies the <see cref="LargeIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(
            "LargeIcon", typeof(object), typeof(RibbonRepeatButton), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="Size"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(RibbonRepeatButton));

        /// <summary>
        /// Identifies the <see cref="SizeDefinition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(RibbonRepeatButton));

        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(RibbonRepeatButton), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the <see cref="KeyTip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty KeyTipProperty = Fluent.KeyTip.KeysProperty.AddOwner(typeof(RibbonRepeatButton));

        /// <summary>
        /// Static constructor
        /// </summary>
        static RibbonRepeatButton()
        {
            var type = typeof(RibbonRepeatButton);
            // Makes the theme look up a style keyed by RibbonRepeatButton instead of the one
            // inherited from RepeatButton.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));

            // add to type table
            ContextMenuService.Attach(type);
            ToolTipService.Attach(type);

            // not very well documented, but it is necessary to decide correct style
            // which changes based on context (Ribbon, Ribbon.Toolbar, Ribbon.Menu and Menu)
            FrameworkElement.StyleProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(null, OnCoerceStyle));
        }

        /// <summary>
        /// It is necessary to decide correct style
        /// which changes based on context (Ribbon, Ribbon.Toolbar, Ribbon.Menu and Menu)
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="basevalue">Base value</param>
        /// <returns>Coerce value</returns>
        private static object OnCoerceStyle(DependencyObject d, object basevalue)
        {
            // A Style that was set explicitly or supplied by the context passes through unchanged.
            // Only a missing style is filled in.
            if (basevalue == null)
            {
                // The callback is registered on this type's metadata, so d is a RibbonRepeatButton
                // here. TryFindResource searches upward from this button, so the style it finds
                // depends on where the button sits. If nothing is found, the result is null and
                // the style stays unset.
                basevalue = (d as FrameworkElement).TryFindResource(typeof(RibbonRepeatButton));
            }

            return basevalue;
        }

        /// <summary>
        /// Gets or sets icon
        /// </summary>
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Occurs when icon property changed
        /// </summary>
        /// <param name="d">The object in which the property was changed</param>
        /// <param name="e">The arguments of the event</param>
        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = d as RibbonRepeatButton;
            // An icon that is a FrameworkElement becomes a logical child of the button, so
            // resource lookup and property inheritance reach it. The old element is removed first,
            // so a replaced icon never stays parented here. Values that are not elements skip both
            // steps.
            var oldElement = e.OldValue as FrameworkElement;
            if (oldElement != null)
            {
                button.RemoveLogicalChild(oldElement);
            }

            var newElement = e.NewValue as FrameworkElement;
            if (newElement != null)
            {
                button.AddLogicalChild(newElement);
            }
        }

        /// <summary>
        /// Gets or sets large icon
        /// </summary>
        public object LargeIcon
        {
            get { return GetValue(LargeIconProperty); }
            set { SetValue(LargeIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of RibbonButton
        /// </summary>
        public RibbonControlSize Size
        {
            get { return (RibbonControlSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets SizeDefinition of RibbonButton
        /// </summary>
        public RibbonControlSizeDefinition SizeDefinition
        {
            get { return (RibbonControlSizeDefinition)GetValue(SizeDefinitionProperty); }
            set { SetValue(SizeDefinitionProperty, value); }
        }

        /// <summary>
        /// Gets or sets header
        /// </summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets key tip
        /// </summary>
        public string KeyTip
        {
            get { return (string)GetValue(KeyTipProperty); }
            set { SetValue(KeyTipProperty, value); }
        }

        #region IKeyTipedControl Members

        /// <summary>
        /// Called when key tip is pressed
        /// </summary>
        public void OnKeyTipPressed()
        {
            // A key tip acts as one click: OnClick raises Click and runs the Command once, with no
            // repeating.
            OnClick();
        }

        /// <summary>
        /// Called when key tip back is pressed
        /// </summary>
        public void OnKeyTipBack()
        {
        }
        #endregion
    }
}
