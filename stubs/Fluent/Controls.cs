// Stand-in for Fluent.Ribbon (not served by any package registry): the controls of the ribbon as plain WPF controls
// that hold and return what is set and show their Header and Icon (LargeIcon when Large). Their look is in
// Themes/Generic.xaml.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fluent
{
    /// <summary>
    /// The base of the ribbon's buttons: a button with a header, an icon, a large icon and a size. A click runs its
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
        /// Identifies the <see cref="LargeIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(
            nameof(LargeIcon), typeof(object), typeof(RibbonControl), new PropertyMetadata(null));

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
        /// Gets or sets the icon: an image source, an image path or an element.
        /// </summary>
        public object Icon
        {
            get { return this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon shown when <see cref="Size"/> is Large.
        /// </summary>
        public object LargeIcon
        {
            get { return this.GetValue(LargeIconProperty); }
            set { this.SetValue(LargeIconProperty, value); }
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
    /// A ribbon button that a click checks and unchecks. Buttons sharing a <see cref="GroupName"/> (within one window or
    /// menu) are a single choice: checking one unchecks the others, and a click leaves a checked one checked.
    /// </summary>
    public class ToggleButton : RibbonControl
    {
        /// <summary>
        /// Identifies the <see cref="GroupName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
            nameof(GroupName), typeof(string), typeof(ToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the name of the single-choice group.
        /// </summary>
        public string GroupName
        {
            get { return (string)this.GetValue(GroupNameProperty); }
            set { this.SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// Unchecks the other members of an element's group: the elements with the same group name in its logical tree.
        /// </summary>
        /// <param name="element">The element just checked.</param>
        /// <param name="groupName">Its group name; nothing is done when empty.</param>
        internal static void UncheckGroup(DependencyObject element, string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            DependencyObject root = element;
            while (LogicalTreeHelper.GetParent(root) is DependencyObject parent)
            {
                root = parent;
            }

            Uncheck(root, element, groupName);
        }

        /// <summary>
        /// Toggles the button, but leaves a checked member of a group checked.
        /// </summary>
        protected override void OnToggle()
        {
            if (string.IsNullOrEmpty(this.GroupName) || this.IsChecked != true)
            {
                this.SetCurrentValue(IsCheckedProperty, this.IsChecked != true);
            }
        }

        /// <summary>
        /// Unchecks the other members of the group.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UncheckGroup(this, this.GroupName);
        }

        /// <summary>
        /// Unchecks the group's members in a logical subtree, except one.
        /// </summary>
        /// <param name="node">The subtree.</param>
        /// <param name="except">The member to leave checked.</param>
        /// <param name="groupName">The group name.</param>
        private static void Uncheck(DependencyObject node, DependencyObject except, string groupName)
        {
            if (node != except && Equals(node.GetValue(GroupNameProperty), groupName))
            {
                if (node is System.Windows.Controls.Primitives.ToggleButton button)
                {
                    button.SetCurrentValue(IsCheckedProperty, false);
                }
                else if (node is System.Windows.Controls.MenuItem menuItem)
                {
                    menuItem.SetCurrentValue(System.Windows.Controls.MenuItem.IsCheckedProperty, false);
                }
            }

            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                if (child is DependencyObject childNode)
                {
                    Uncheck(childNode, except, groupName);
                }
            }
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
    /// A ribbon radio button: a click checks it, and checking it unchecks the others of its group.
    /// </summary>
    public class RadioButton : ToggleButton
    {
        /// <summary>
        /// Sets the default style.
        /// </summary>
        static RadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioButton), new FrameworkPropertyMetadata(typeof(RadioButton)));
        }

        /// <summary>
        /// A click checks the button.
        /// </summary>
        protected override void OnToggle()
        {
            this.SetCurrentValue(IsCheckedProperty, true);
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
    /// A ribbon menu item, with a description (e.g. the full path of a recent file) and, like the ribbon toggle
    /// buttons, a single-choice <see cref="GroupName"/>.
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
        /// <summary>
        /// Identifies the <see cref="Description"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(MenuItem), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="GroupName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty = ToggleButton.GroupNameProperty.AddOwner(typeof(MenuItem));

        /// <summary>
        /// Identifies the <see cref="LargeIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeIconProperty = RibbonControl.LargeIconProperty.AddOwner(typeof(MenuItem));

        /// <summary>
        /// Identifies the <see cref="Size"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(MenuItem));

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return (string)this.GetValue(DescriptionProperty); }
            set { this.SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the single-choice group.
        /// </summary>
        public string GroupName
        {
            get { return (string)this.GetValue(GroupNameProperty); }
            set { this.SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the large icon.
        /// </summary>
        public object LargeIcon
        {
            get { return this.GetValue(LargeIconProperty); }
            set { this.SetValue(LargeIconProperty, value); }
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
        /// Unchecks the other members of the group.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            ToggleButton.UncheckGroup(this, this.GroupName);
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
    /// A ribbon combo box: a WPF combo box with a header and an icon before it.
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox
    {
        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = RibbonControl.HeaderProperty.AddOwner(typeof(ComboBox));

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = RibbonControl.IconProperty.AddOwner(typeof(ComboBox));

        /// <summary>
        /// Identifies the <see cref="LargeIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeIconProperty = RibbonControl.LargeIconProperty.AddOwner(typeof(ComboBox));

        /// <summary>
        /// Identifies the <see cref="Size"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(ComboBox));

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

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public object Icon
        {
            get { return this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the large icon.
        /// </summary>
        public object LargeIcon
        {
            get { return this.GetValue(LargeIconProperty); }
            set { this.SetValue(LargeIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public RibbonControlSize Size
        {
            get { return (RibbonControlSize)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }
    }

    /// <summary>
    /// A ribbon text box: a WPF text box with a header and an icon before it.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Identifies the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = RibbonControl.HeaderProperty.AddOwner(typeof(TextBox));

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = RibbonControl.IconProperty.AddOwner(typeof(TextBox));

        /// <summary>
        /// Identifies the <see cref="LargeIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LargeIconProperty = RibbonControl.LargeIconProperty.AddOwner(typeof(TextBox));

        /// <summary>
        /// Identifies the <see cref="Size"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(TextBox));

        /// <summary>
        /// Sets the default style.
        /// </summary>
        static TextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBox), new FrameworkPropertyMetadata(typeof(TextBox)));
        }

        /// <summary>
        /// Gets or sets the header.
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
        /// Gets or sets the large icon.
        /// </summary>
        public object LargeIcon
        {
            get { return this.GetValue(LargeIconProperty); }
            set { this.SetValue(LargeIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public RibbonControlSize Size
        {
            get { return (RibbonControlSize)this.GetValue(SizeProperty); }
            set { this.SetValue(SizeProperty, value); }
        }
    }

    /// <summary>
    /// Turns a control's Icon, LargeIcon and Size into what its template shows: the large icon when Large (if any),
    /// else the icon; an image source or path becomes a 16-pixel (32 when Large) image.
    /// </summary>
    internal sealed class IconConverter : IMultiValueConverter
    {
        /// <summary>
        /// Chooses and makes the icon to show.
        /// </summary>
        /// <param name="values">Icon, LargeIcon and Size.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>The element to show, or null.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isLarge = values[2] is RibbonControlSize size && size == RibbonControlSize.Large;
            object icon = isLarge && values[1] != null && values[1] != DependencyProperty.UnsetValue ? values[1] : values[0];
            if (icon is string path && path.Length > 0)
            {
                icon = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            }

            double side = isLarge ? 32 : 16;
            return icon is ImageSource source ? new Image { Source = source, Width = side, Height = side } : icon as UIElement;
        }

        /// <summary>
        /// Not supported: the icon is shown only.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Nothing.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
