/*
 * Shows a modeless message window that closes only through code. show builds the binding object,
 * sets position and size, and opens the window. SetMess then updates the bound message while the
 * window stays open. The Closing handler cancels every close attempt until close clears the flag.
 * show must run before SetMess, because bind is created there.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WpfFile
{
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// Only mess raises change notification, so the other properties are read once when
        /// DataContext is set.
        /// </summary>
        private class BindingData : NotifyHelper
        {
            public string fontWeight { get; set; }
            public string acrylic { get; set; }
            public string tintColor { get; set; }
            public string r1Height { get; set; }
            public string icon { get; set; }

            private string _mess;
            public string mess
            {
                get { return _mess; }
                set
                {
                    _mess = value;
                    notifyPropertyChanged("mess");
                }
            }

        }
        private BindingData bind ;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists from OnSourceInitialized on, so the style change is made
            // here.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // 取得
            int style = win32.GetWindowLong(hwnd, win32.GWL_STYLE);
            // システムボタン非表示
            style &= ~win32.WS_SYSMENU;
            // 新しいスタイルを反映
            win32.SetWindowLong(hwnd, win32.GWL_STYLE, style);


        }

        public void show(string title, string mes, string tint,string icon,
            string left="", string top="", string r1 = "25", double wi=400, double he=150)
        {
            // Gives the string "True" or "False". For example, a tint of "" gives "False".
            string acry = (tint != "").ToString();
            bind = new BindingData {
                fontWeight = MainWindow.FntWeight,
                acrylic = acry,
                tintColor = tint,
                r1Height = r1,
                mess = mes,
                icon = icon
            };              
            if (left != "")
            {
                Left = double.Parse(left);
            }
            if (top != "")
            {
                // The value is shifted down 100: a top of "200" gives a Top of 300.
                Top = double.Parse(top) + 100 ;
            }
            DataContext = bind;

            ProgressDialog1.Width = wi;
            ProgressDialog1.Height = he;
            ProgressDialog1.Title = title;

            // Show returns at once, so the caller keeps running and later calls SetMess or close.
            this.Show();
        }
        public void SetMess(string mes)
        {
            bind.mess = mes;
        }

        public void close()
        {
            // Clearing the flag first lets the Closing handler allow this close.
            closeCancel = false;
            this.Close();
        }

        /// <summary>
        /// True by default, so closes not started by close are cancelled.
        /// </summary>
        private bool closeCancel = true;
        private void ProgressDialog1_Closing(object sender, CancelEventArgs e)
        {
            // 閉じるボタンを押して
            e.Cancel = closeCancel;
        }
    }
}
