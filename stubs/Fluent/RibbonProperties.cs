// Stand-in for Fluent.Ribbon (not served by any package registry): the size types, attached properties, services
// and interfaces of the ribbon controls; they hold and return what is set.
using System;
using System.Windows;

namespace Fluent
{
    /// <summary>
    /// The sizes of a ribbon control.
    /// </summary>
    public enum RibbonControlSize
    {
        /// <summary>Icon only.</summary>
        Small,

        /// <summary>Icon and header side by side.</summary>
        Middle,

        /// <summary>Large icon above the header.</summary>
        Large
    }

    /// <summary>
    /// The sizes a ribbon control takes as its group gets narrower.
    /// </summary>
    public struct RibbonControlSizeDefinition
    {
        /// <summary>
        /// Creates a size definition.
        /// </summary>
        /// <param name="large">The size in a wide group.</param>
        /// <param name="middle">The size in a narrower group.</param>
        /// <param name="small">The size in the narrowest group.</param>
        public RibbonControlSizeDefinition(RibbonControlSize large, RibbonControlSize middle, RibbonControlSize small)
        {
            this.Large = large;
            this.Middle = middle;
            this.Small = small;
        }

        /// <summary>Gets the size in a wide group.</summary>
        public RibbonControlSize Large { get; }

        /// <summary>Gets the size in a narrower group.</summary>
        public RibbonControlSize Middle { get; }

        /// <summary>Gets the size in the narrowest group.</summary>
        public RibbonControlSize Small { get; }
    }

    /// <summary>
    /// The size properties shared by the ribbon controls.
    /// </summary>
    public static class RibbonProperties
    {
        /// <summary>
        /// Identifies the size of a ribbon control (Large by default).
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached(
            "Size", typeof(RibbonControlSize), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(RibbonControlSize.Large, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Identifies the size definition of a ribbon control.
        /// </summary>
        public static readonly DependencyProperty SizeDefinitionProperty = DependencyProperty.RegisterAttached(
            "SizeDefinition", typeof(RibbonControlSizeDefinition), typeof(RibbonProperties),
            new FrameworkPropertyMetadata(new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Middle, RibbonControlSize.Small)));
    }

    /// <summary>
    /// The key tips (keyboard access keys) of ribbon controls.
    /// </summary>
    public static class KeyTip
    {
        /// <summary>
        /// Identifies the keys of a control's key tip.
        /// </summary>
        public static readonly DependencyProperty KeysProperty = DependencyProperty.RegisterAttached(
            "Keys", typeof(string), typeof(KeyTip), new FrameworkPropertyMetadata(null));
    }

    /// <summary>
    /// Context menus of ribbon controls.
    /// </summary>
    public static class ContextMenuService
    {
        /// <summary>
        /// Makes the controls of a type show their context menu also when disabled.
        /// </summary>
        /// <param name="type">The control type.</param>
        public static void Attach(Type type)
        {
            System.Windows.Controls.ContextMenuService.ShowOnDisabledProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(true));
        }
    }

    /// <summary>
    /// Tool tips of ribbon controls.
    /// </summary>
    public static class ToolTipService
    {
        /// <summary>
        /// Makes the controls of a type show their tool tip also when disabled.
        /// </summary>
        /// <param name="type">The control type.</param>
        public static void Attach(Type type)
        {
            System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(true));
        }
    }

    /// <summary>
    /// A control with a header.
    /// </summary>
    public interface IHeaderedControl
    {
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        object Header { get; set; }
    }

    /// <summary>
    /// A control of the ribbon, with an icon and a size.
    /// </summary>
    public interface IRibbonControl : IHeaderedControl
    {
        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        object Icon { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        RibbonControlSize Size { get; set; }
    }

    /// <summary>
    /// A control reached through a key tip.
    /// </summary>
    public interface IKeyTipedControl
    {
        /// <summary>
        /// Runs the control, as its key tip was pressed.
        /// </summary>
        void OnKeyTipPressed();

        /// <summary>
        /// Leaves the control, as the key tip navigation went back.
        /// </summary>
        void OnKeyTipBack();
    }
}
