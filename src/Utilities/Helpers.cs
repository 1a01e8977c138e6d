using System.Windows;
using System.Windows.Media;

namespace acServerManager.Utilities
{
    public static class Helpers
    {
        /// <summary>
        /// The nearest ancestor of type T in the visual tree, or null when there is none.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
