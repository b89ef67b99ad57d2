/*
 * Holds shared WPF layout values and menu helpers for the editor: fixed GridLength and Thickness
 * instances exposed through read-only properties, a table of indented widths, builders for
 * context-menu items, and lookups that climb from a clicked menu item back to the control the menu
 * was opened on. The lookup methods assume a fixed visual nesting and cast at every step, so any
 * other layout throws instead of returning null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Zalnovel.Generator.Editor
{
    public static class WpfHelper
    {
        /// <summary>
        /// Twenty-five widths, starting at 380 and dropping by 19 per index until index 20 reaches
        /// 0; indices 21 to 24 are also 0. For example, index 3 gives 2*162-1 = 323 = 380 - 3*19.
        /// </summary>
        private static readonly GridLength[] FMargins = new [] 
            { 
                        new GridLength(2 * 190), new GridLength(2 * 180f + 1), new GridLength(2 * 171),  new GridLength(2 * 162 - 1), new GridLength(2 * 152), new GridLength(2 * 142 + 1), new GridLength(2 * 133),  new GridLength(2 * 124 - 1),
                        new GridLength(2 * 114), new GridLength(2 * 104 + 1), new GridLength(2 *  95), new GridLength(2 *  86 - 1), new GridLength(2 *  76), new GridLength(2 *  66 + 1), new GridLength(2 *  57), new GridLength(2 *  48 - 1),
                        new GridLength(2 *  38), new GridLength(2 *  28 + 1), new GridLength(2 *  19), new GridLength(2 *  10 - 1), new GridLength(0f),   new GridLength(0f),   new GridLength(0f),   new GridLength(0f),     new GridLength(0)
                    };
        /// <summary>
        /// Any index outside 0 to 24 throws IndexOutOfRangeException rather than clamping.
        /// </summary>
        public static GridLength EditorMargin(int i)
        {
            return FMargins[i];
        }

        /// <summary>
        /// The sender must be a MenuItem, possibly nested in submenus; the loop climbs to the top
        /// item, whose Parent must be the ContextMenu. A TextBlock target yields its own Parent as
        /// T; any other target must be an Image, whose Parent is returned, and a mismatched type
        /// throws InvalidCastException.
        /// </summary>
        public static T QueryContextMenuSource<T>(object sender) where T : System.Windows.DependencyObject
        {
            var menuItem1 = sender as MenuItem;
            while (menuItem1.Parent is MenuItem) menuItem1 = (MenuItem)menuItem1.Parent;
            var contextMenu = (ContextMenu)menuItem1.Parent;
            var placementTarget = contextMenu.PlacementTarget;
            var textBlock = placementTarget as TextBlock;
            if (textBlock != null)
                return (T)textBlock.Parent;
            var image = (Image)placementTarget;
            var tBridge = (T)image.Parent;
            return tBridge;
        }

        /// <summary>
        /// Unlike QueryContextMenuSource, the target must be a TextBlock inside a Grid, and T is
        /// the Grid's Parent, one level higher.
        /// </summary>
        public static T QueryContextMenuSource2<T>(object sender) where T : System.Windows.DependencyObject
        {
            var menuItem1 = sender as MenuItem;
            while (menuItem1.Parent is MenuItem) menuItem1 = (MenuItem)menuItem1.Parent;
            var contextMenu = (ContextMenu)menuItem1.Parent;
            var textBlock = (TextBlock)contextMenu.PlacementTarget;
            var grid = (Grid)textBlock.Parent;
            var tBridge = (T)grid.Parent;
            return tBridge;
        }

        /// <summary>
        /// Same climb as the other lookups, but the TextBlock's direct Parent is cast to
        /// IAutoRefreshable.
        /// </summary>
        public static IAutoRefreshable QueryRefreshMenuSource(object sender)
        {
            var menuItem1 = sender as MenuItem;
            while (menuItem1.Parent is MenuItem) menuItem1 = (MenuItem)menuItem1.Parent;
            var contextMenu = (ContextMenu)menuItem1.Parent;
            var textBlock = (TextBlock)contextMenu.PlacementTarget;
            var ta = (IAutoRefreshable)textBlock.Parent;
            return ta;
        }

        public static void CreateMenuItem(ItemsControl parent, string name, RoutedEventHandler handler)
        {
            var item = new MenuItem();
            item.Header = name;
            item.Click += handler;
            parent.Items.Add(item);
        }


        /// <summary>
        /// The icon name has no extension; it resolves to a .png resource in the
        /// Zalnovel.Generator.Editor assembly.
        /// </summary>
        public static void CreateMenuItem(ItemsControl parent, string name, RoutedEventHandler handler, string icon)
        {
            var item = new MenuItem();
            item.Header = name;
            item.Icon = new Image { Source = new BitmapImage(new System.Uri("pack://application:,,,/Zalnovel.Generator.Editor;component/" + icon + ".png"))};
            item.Click += handler;
            parent.Items.Add(item);
        }

        /// <summary>
        /// 400 pixels, exactly twice HalfColumnWidth.
        /// </summary>
        private static readonly GridLength FColumnWidth = new GridLength(200d * 2);
        public static GridLength ColumnWidth
        {
            get { return FColumnWidth; }
        }

        private static readonly GridLength FHalfColumnWidth = new GridLength(200d);
        public static GridLength HalfColumnWidth
        {
            get { return FHalfColumnWidth; }
        }

        /// <summary>
        /// Equal to new GridLength(0), an absolute width of zero pixels.
        /// </summary>
        private static GridLength CreateZeroLength()
        {
            var x = new GridLength(0);
            return x;
        }

        private static readonly GridLength FZeroLength = CreateZeroLength();
        public static GridLength ZeroLength
        {
            get { return FZeroLength; }
        }

        /// <summary>
        /// Star sizing shares the space left after fixed-width columns; a single star column takes
        /// all of it.
        /// </summary>
        private static readonly GridLength FOneStar = new GridLength(1, GridUnitType.Star);
        public static GridLength OneStar
        {
            get { return FOneStar; }
        }

        private static readonly GridLength FMargin = new GridLength(24d);
        public static GridLength Margin
        {
            get { return FMargin; }
        }

        private static readonly GridLength FIconSize = new GridLength(16d);
        public static GridLength IconSize
        {
            get { return FIconSize; }
        }

        /// <summary>
        /// Thickness takes left, top, right, bottom, so this is only a 5-pixel left gap.
        /// </summary>
        private static readonly Thickness FRegKeyMargin = new Thickness(5d,0,0,0);
        public static Thickness RegKeyMargin
        {
            get { return FRegKeyMargin; }
        }

        /// <summary>
        /// One pixel on the left and right, none above or below.
        /// </summary>
        private static readonly Thickness FDescriptionMargin = new Thickness(1d, 0, 1, 0);
        public static Thickness DescriptionMargin
        {
            get { return FDescriptionMargin; }
        }

        private static readonly GridLength FFlagWidth = new GridLength(80d);
        public static GridLength FlagWidth
        {
            get { return FFlagWidth; }
        }
    }
}
