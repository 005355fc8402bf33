using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfPerformClick.Extensions {
    public static class TreeViewExtentions {
        /// <summary>
        /// A tree view's automation peer has no Invoke pattern, so the click is raised as the left
        /// button's down and up events on the tree view.
        /// </summary>
        public static void PerformClick(this TreeView self) {
            self.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent });
            self.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseUpEvent });
        }
    }
}
