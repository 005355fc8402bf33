/*
 * Runs a file search under a folder and lists the hits in a grid. show fills the bindings and
 * resets the dialog; the Search button or Enter in the second box clears the results, runs
 * win32.GetSearchData on a background task that fills dgDatas, then rebinds the grid and updates
 * the status label. The static SearchRunning flag coordinates a running task with stop requests
 * from a second press or from closing. Opening a row hands its folder and file name to
 * MainWindow.setPath.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WpfFile
{
    /// <summary>
    /// SearchDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchDialog : Window
    {
        /// <summary>
        /// Set as DataContext by show; acrylic holds "True" or "False" as text.
        /// </summary>
        private class BindingData
        {
            public string fontWeight { get; set; }
            public string acrylic { get; set; }
            public string tintColor { get; set; }
            public string title { get; set; }
            public string icon { get; set; }
        }
        ObservableCollection<SearchData> dgDatas = new ObservableCollection<SearchData>();
        /// <summary>
        /// Shared by the UI thread and the search task: 1 while a search runs, -1 to ask it to
        /// stop, 0 when it has finished; being static, every dialog sees the same value.
        /// </summary>
        public static volatile int SearchRunning = 0;
        public bool Running = true;
        public SearchDialog()
        {

            InitializeComponent();
        }

        //入力された情報を表示してSearchDialogを表示する
        public void show(string title, string tint, string txt1)
        {
            // A non-empty tint turns acrylic on.
            string acrylic = (tint != "").ToString();
            this.DataContext = new BindingData() { fontWeight = MainWindow.FntWeight, acrylic = acrylic, tintColor = tint, title = title, icon = "resources/search.png" };
            this.TextBox1.Text = txt1;
            this.TextBox2.Text = "";
            Running = true;

            this.Show();
            setLength();
            this.DataGrid1.Items.Clear();
            this.TextBox2.Focus();
            if (MainWindow.SearchTip)
            {
                this.DataGrid1.ToolTip = "行をDoubleClickまたはEnterキーを押すとそのフォルダを表示します。";
                this.Button1.ToolTip = "検索を終了します";
                this.TextBox1.ToolTip = "検索するフォルダを入力します";
                this.TextBox2.ToolTip = "検索するファイル(一部)を入力します";

            }
            // Search stays disabled until both text boxes hold text, as checked in the KeyUp
            // handlers.
            this.Button3.IsEnabled = false;
        }

        //「検索」ボタン
        private async void Button3_Click(object sender, RoutedEventArgs e)
        {
            int s = searchBefore();
            if (s == -1) return;
            if (s == 0)
            {
                SearchRunning = 1;
                dgDatas.Clear();
                // The grid is unbound while the task fills dgDatas off the UI thread and is bound
                // again in searchAfter.
                this.DataGrid1.ItemsSource = null;
                var txt1 = TextBox1.Text;
                var txt2 = TextBox2.Text.ToLower();
                await Task.Run(() =>
                {
                    win32.GetSearchData(dgDatas, txt1, txt2);
                    // Clearing the flag here also releases the wait loop in searchBefore when a
                    // stop was requested.
                    SearchRunning = 0;
                });
            }
            // Runs after a finished search and after a stop alike, showing whatever dgDatas holds.
            searchAfter(dgDatas);
        }

        //検索中に実行する処理
        private int searchBefore()
        {
            // Returns -1 for empty search text, 1 when it stopped a running search, 0 when a new
            // search may start.
            if (this.TextBox2.Text == "") return -1;
            if (SearchRunning == 1)
            {
                // Blocks the calling thread, polling every 50 ms, until the search task resets the
                // flag.
                SearchRunning = -1;
                while (SearchRunning == -1) Thread.Sleep(50);
                this.Label1.Content = "中止しました";
                return 1;
            }
            else
            {
                this.Button3.Content = "Stop";
                this.Label1.Content = "検索中です";
                return 0;
            }
        }

        //検索終了後に実行する処理
        private int searchAfter(ObservableCollection<SearchData> dgDatas)
        {
            this.Label1.Content = dgDatas.Count.ToString() + "件　検索しました";
            this.DataGrid1.ItemsSource = dgDatas;
            setLength();
            this.Button1.IsEnabled = true;
            this.Button3.Content = "Search";
            this.Button3.IsEnabled = true;
            return 0;
        }

        //TextBox１のキーを離したとき
        private void TextBox1_KeyUp(object sender, KeyEventArgs e)
        {
            this.Button3.IsEnabled = (TextBox1.Text != "" && TextBox2.Text != "") ;
        }

        //TextBox２のキーを離したとき
        private async void TextBox2_KeyUp(object sender, KeyEventArgs e)
        {
            this.Button3.IsEnabled = (TextBox1.Text != "" && TextBox2.Text != "") ;
            if (e.Key == Key.Enter)
            {
                // Enter follows the same path as the Search button.
                int s = searchBefore();
                if (s == -1) return;
                if (s == 0)
                {
                    SearchRunning = 1;
                    dgDatas.Clear();
                    this.DataGrid1.ItemsSource = null;
                    var txt1 = TextBox1.Text;
                    var txt2 = TextBox2.Text.ToLower();
                    await Task.Run(() =>
                    {
                        win32.GetSearchData(dgDatas, txt1, txt2);
                        SearchRunning = 0;
                    });
                }
                searchAfter(dgDatas);
            }
        }

        //ラベルとTextBoxの幅の調整
        private void setLength()
        {
            
                // With an 800-pixel window, w is 495, so TextBox2 becomes 475, the name column 495
                // and Label1 705.
                var w = this.Width-305 ;
                TextBox2.Width = w - 20;
                NameColumn.Width = w;

                this.Label1.Width = w + 210;

        }

        //ウィンドウサイズ変更時の処理
        private void SearchDialog1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.setLength();
        }

        //「終了」ボタン
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //dgのエントリーをダブルクリック
        private void DataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            setMainPath();
        }

        //dgでエンターキーを押した時
        private void DataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                setMainPath();
            }
            // Any C key is marked handled, so the grid never gets it; only with Ctrl are the
            // selected names copied, one per line with a trailing newline.
            if(e.Key == Key.C)
            {
                e.Handled = true;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    //Ctrl+Cが押された
                    if (this.DataGrid1.SelectedItems != null)
                    {
                        string s = "";
                        foreach (SearchData sd in this.DataGrid1.SelectedItems)
                        {
                            s = s + sd.Name + "\n";
                            
                        }
                        Clipboard.SetDataObject(s);
                    }
                }
            }
        }

        //フォルダをカレントにしてウィンドウを戻す
        private void setMainPath()
        {
            if (DataGrid1.SelectedItem == null) return;
            var dt = (SearchData)DataGrid1.SelectedItem ; //Selected

            // Splits at the last backslash, keeping it on the folder part: "C:\dir\a.txt" gives
            // "C:\dir\" and "a.txt"; a name with no backslash gives an empty folder and the whole
            // name as file.
            var ind = dt.Name.LastIndexOf("\\");
            var path1 = dt.Name.Substring(0, ind+1);
            var file1 = dt.Name.Substring(ind + 1);
            MainWindow.setPath(path1, file1);
        }

        private void SearchDialog1_Closed(object sender, EventArgs e)
        {
            // Sets the stop request so a search still running sees -1.
            SearchRunning = -1;
            Running = false;
        }
    }

}
