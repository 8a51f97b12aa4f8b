using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Finding elements up and down the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest ancestor of the given type (the element itself not included); null when there is none. Elements
        /// outside the visual tree (text runs, pop-up contents) are followed through their logical parent.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// The descendants of the given type down to the given number of levels (int.MaxValue for all), depth first,
        /// found as they are enumerated.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent, int depth) where T : DependencyObject
        {
            if (depth <= 0 || !(parent is Visual || parent is Visual3D))
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }

                foreach (T descendant in child.FindVisualChildren<T>(depth - 1))
                {
                    yield return descendant;
                }
            }
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            DependencyObject parent = child is Visual || child is Visual3D ? VisualTreeHelper.GetParent(child) : null;
            return parent ?? LogicalTreeHelper.GetParent(child);
        }
    }
}
