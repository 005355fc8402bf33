/*
 * Finds a named element by FindName, returning null if the name is missing or the element is
 * another type.
 */
using System.Windows;

namespace WpfPerformClick.Extensions {
    public static class FrameworkElementExtensions {
        /// <summary> Find FrameworkElement by name </summary>
        public static T FindByName<T>(this FrameworkElement self, string name)
            where T : FrameworkElement
                => self.FindName(name) as T;
    }
}
