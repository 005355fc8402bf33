using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace WpfPerformClick.Extensions {
    public static class TreeViewExtentions {
        /// <summary>
        /// Uses the automation Invoke pattern; throws if the peer does not provide it.
        /// </summary>
        public static void PerformClick(this TreeView self) =>
            (new TreeViewAutomationPeer(self).GetPattern(
                PatternInterface.Invoke) as IInvokeProvider).Invoke();
    }
}
