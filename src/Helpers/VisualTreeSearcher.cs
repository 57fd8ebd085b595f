/*
 * Finds elements in the visual tree of a WPF element.
 */
using System.Windows;
using System.Windows.Media;

namespace SetACL_Studio.Helpers
{
    public static class VisualTreeSearcher
    {
        /// <summary>
        /// Returns the first descendant of the given type, searching depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
