// Stand-in for Fluent.Ribbon (not served by any package registry): the controls of the ribbon as plain WPF controls
// that hold and return what is set and show their Header. Their look is in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Fluent
{
    /// <summary>
    /// The base of the ribbon's buttons: a button with a header, an icon and a size. A click runs its
    /// Click and Command; whether it also toggles is up to the derived button.
    /// </summary>
    public abstract class RibbonControl : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(RibbonControl), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(object), typeof(RibbonControl), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Size"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(RibbonControl));

        /// <summary>
        /// Sets the default style; disabled buttons still show their tool tip.
        /// </summary>
        static RibbonControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonControl), new FrameworkPropertyMetadata(typeof(RibbonControl)));
            ToolTipService.Attach(typeof(RibbonControl));
        }

        /// <summary>
        /// Gets or sets the header (the text shown).
        /// </summary>
        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public object Icon
        {
            get { return this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public RibbonControlSize Size
        {
            get { return (RibbonControlSize)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// A click does not toggle a plain button.
        /// </summary>
        protected override void OnToggle()
        {
        }
    }

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public class Button : RibbonControl
    {
    }

    /// <summary>
    /// A ribbon button that a click checks and unchecks.
    /// </summary>
    public class ToggleButton : RibbonControl
    {
        /// <summary>
        /// Toggles the button.
        /// </summary>
        protected override void OnToggle()
        {
            this.SetCurrentValue(IsCheckedProperty, this.IsChecked != true);
        }
    }

    /// <summary>
    /// A ribbon check box.
    /// </summary>
    public class CheckBox : ToggleButton
    {
        /// <summary>
        /// Sets the default style.
        /// </summary>
        static CheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckBox), new FrameworkPropertyMetadata(typeof(CheckBox)));
        }
    }

    /// <summary>
    /// A ribbon button that drops down a menu of its items (its XAML content); it is checked while the menu is open.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class DropDownButton : RibbonControl
    {
        /// <summary>
        /// The drop-down menu.
        /// </summary>
        private readonly ContextMenu menu = new ContextMenu { Placement = PlacementMode.Bottom };

        /// <summary>
        /// Creates a button with an empty menu.
        /// </summary>
        public DropDownButton()
        {
            this.menu.PlacementTarget = this;
            this.menu.Closed += (s, e) => this.SetCurrentValue(IsCheckedProperty, false);
            this.ContextMenu = this.menu;
        }

        /// <summary>
        /// Gets the menu items.
        /// </summary>
        public ItemCollection Items => this.menu.Items;

        /// <summary>
        /// A click opens the menu.
        /// </summary>
        protected override void OnToggle()
        {
            this.SetCurrentValue(IsCheckedProperty, true);
            this.menu.IsOpen = true;
        }
    }

    /// <summary>
    /// A ribbon menu item, with a description (e.g. the full path of a recent file).
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
        /// <summary>
        /// Identifies the <see cref="Description"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(MenuItem), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return (string)this.GetValue(DescriptionProperty); }
            set { this.SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// The items of a bound submenu are ribbon menu items too.
        /// </summary>
        /// <returns>A new ribbon menu item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItem();
        }
    }

    /// <summary>
    /// A ribbon combo box: a WPF combo box with a header before it.
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox
    {
        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = RibbonControl.HeaderProperty.AddOwner(typeof(ComboBox));

        /// <summary>
        /// Sets the default style.
        /// </summary>
        static ComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }
    }

    /// <summary>
    /// A ribbon text box: a WPF text box.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
    }
}
