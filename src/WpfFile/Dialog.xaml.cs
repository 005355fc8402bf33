/*
 * Shows a message window whose look and text come from a private binding object. With no button
 * captions it opens modeless; otherwise it opens modal with one button per caption. The show
 * method fills the binding data, sizes the window and sets buttonOn, which Window_Closing reads to
 * refuse closing. A button click stores its Tag in select and allows closing again. The modeless
 * form returns at once and is closed later through showEnd, while the modal form returns the
 * clicked button's tag or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Drawing.Imaging;

namespace WpfFile
{
    /// <summary>
    /// Dialog.xaml の相互作用ロジック
    /// </summary>
    public partial class Dialog : Window {

        /// <summary>
        /// 0 makes Window_Closing cancel every close attempt; 1 lets the window close.
        /// </summary>
        private int buttonOn = 0;
        private int select { get; set; } = -1;

        public Dialog() {
            InitializeComponent();
        }
        public int show(string title, string message, IEnumerable<string> selections, string tint, bool sizeto,
                        Window owner = null, string r1 = "50", double wi = 600.0, double he = 300.0) {
            List<string> button = null;
            if (selections != null)
                button = selections.ToList();
            // Gives the string "True" when a tint is supplied and "False" for an empty tint, for
            // the acrylic binding.
            string acycolor = (tint != "").ToString();

            string sizeContent = "";
            if (sizeto) sizeContent = "WidthAndHeight";
            DataContext = new BindingData {
                fontWeight = MainWindow.FntWeight,
                acrylic = acycolor,
                tintColor = tint,
                title = title,
                message = message,
                buttons = button,
                r1Height = r1,
                SizeToContent = sizeContent
            };
            Width = wi;
            Height = he;
            buttonOn = 1;
            if (owner != null) Owner = owner;
            if (button == null) base.Show();
            else {
                // With two or more choices the user must pick one. A single button still lets the
                // window close from its frame, which leaves select at -1.
                if (button.Count > 1) buttonOn = 0;
                base.ShowDialog();
            }
            // A modeless dialog returns here at once, carrying whatever select already held, which
            // is -1 on a fresh instance.
            return select;
        }
        public void showEnd()
        {
            // Succeeds on the modeless path because show left buttonOn at 1 there.
            Visibility = Visibility.Collapsed;
            Close();
        }
        private void onbuttonclick(object sender, RoutedEventArgs e) {
            // Tag must hold a boxed int, otherwise this cast throws.
            select = (int)(e.OriginalSource as Button).Tag;
            buttonOn = 1;
            Close();
        }

        /// <summary>
        /// Hides Window.Show so that callers holding a Dialog go through show; a call made through
        /// a Window reference still reaches the base method.
        /// </summary>
        public new void Show() {
            throw new NotSupportedException("Please use 'show' method.");
        }
        public new void ShowDialog() {
            throw new NotSupportedException("Please use 'show' method.");
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Shows the end of a long message, modal or modeless, before the user reads it.
            ScrollViewer1.ScrollToEnd();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (buttonOn == 0) {
                e.Cancel = true;
            }
        }

        private class BindingData {
            public string fontWeight { get; set; }
            public string acrylic { get; set; }
            public string tintColor { get; set; }
            public string title { get; set; }
            public string message { get; set; }
            public List<string> buttons { get; set; }
            public string r1Height { get; set; }
            public string SizeToContent { get; set; }
        }
    }
}
