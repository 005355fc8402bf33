/*
 * Main window of a two-pane file manager: one folder tree per logical drive, a grid listing the
 * selected folder, a combo box of visited and marked folders, a log box and a status line. The
 * constructor reads settings from an INI file beside the executable, and initWindow, run when the
 * content first renders, builds the drive buttons, history, menus and the first listing through
 * setPath. Navigation passes from setPath or a tree selection into getTreeList, which takes list
 * data from win32.GetListViewData and puts it in the grid unless SetPathing is still set. Static
 * flags shared by the handlers (SelectNode, SetPathing, bTreeList, ThreadWorking) coordinate
 * navigation, the refresh timer and background file work; each file operation calls StopWorking
 * before it claims ThreadWorking with 1. On close, settings and history go back into the same INI
 * file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Reflection;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Interop;

namespace WpfFile
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Read only through GetExeIcon, which also requires a fixed drive. Loaded from the ExeIcon
        /// key (default "true") and written back on close as "True" or "False", which the
        /// lower-case comparison in loadSettings reads back the same way.
        /// </summary>
        private static bool getExeIcon = false;             // exeファイルのアイコンを個別取得する/しない
        /// <summary>
        /// Passed to every dialog this window opens. A non-empty value also sets the acrylic
        /// binding property to "true" in loadSettings.
        /// </summary>
        private static string TintColor = "";               // アクリル透明色(""のときアクリルを使用しない)
        /// <summary>
        /// Read from the FontWeight key (default "Bold"), bound through BindingData.fontWeight and
        /// written back on close.
        /// </summary>
        public static string FntWeight;                     // 文字の太さ(Normal/Bold)

        /// <summary>
        /// Only loaded from and saved to the SearchTip key in this window; any value other than
        /// "true", ignoring case, gives false.
        /// </summary>
        public static bool SearchTip = false;               // 検索ツール起動中はtrue

        /// <summary>
        /// Most handlers build the working folder from SelectNode.Path, adding a trailing
        /// backslash, so it must be set before any grid or menu handler runs; setPath, getTreeList
        /// and the drive switches assign it.
        /// </summary>
        public static TreeNode SelectNode = null;   // TreeView選択中のノード
        /// <summary>
        /// One collection per drive, each holding a single root node. TreeView1.ItemsSource is
        /// switched between these, and a drive is found by comparing d[0].Path with the first three
        /// characters of a path, such as "D:\".
        /// </summary>
        private static List<ObservableCollection<TreeNode>> driveNodes = new List<ObservableCollection<TreeNode>>();    // ドライブごとのTreeNode一式

        /// <summary>
        /// Captured at the end of initWindow so the static setPath(path, name) can focus the grid
        /// without an instance.
        /// </summary>
        private static DataGrid stGrid = null;              // 初期DataGrid

        /// <summary>
        /// Set by a tree mouse-down or by execItem so that the following getTreeList runs the
        /// listing on a worker task; getTreeList always clears it, so any other selection lists
        /// synchronously.
        /// </summary>
        public static bool bTreeList = false;               // trueはTreeViewのクリックから

        /// <summary>
        /// Cancellation protocol for background work: an operation calls StopWorking, sets 1 while
        /// it works, and resets to 0 when done; workers poll for -1 and stop early. volatile makes
        /// the polls see writes from other threads.
        /// </summary>
        public static volatile int ThreadWorking = 0;       // 0:処理無し、1:処理中、-1:中止
        /// <summary>
        /// While true, TreeViewItem_Selected ignores selections and getTreeList keeps the current
        /// grid and combo box. Callers set it just before calling setPath, which clears it when it
        /// reaches the target or ends the walk.
        /// </summary>
        private static volatile bool SetPathing = false;    // 処理中はtrue
        /// <summary>
        /// Consumed and cleared by getTreeList after one use, so it affects only the next listing.
        /// </summary>
        private static string setName = "";                 // setPathで指定のパスに行ったとき選択するフォルダ・ファイル名(最後が\はフォルダ)
        /// <summary>
        /// Holds a column's SortMemberPath after a sort; it drives setSortmark, the insert
        /// positions in checkDir and the GridSort key. "Date" is shown descending and every other
        /// column ascending.
        /// </summary>
        private static string gridSort = "";                // DataGridのソート項目 Name,DirSize,Attr,Date ""
        /// <summary>
        /// The INI default is 3, which sets both bits.
        /// </summary>
        private int timerDetail;                            // 数字以下のフォルダ＋ファイルのタイマ更新は、
                                                            // +1:ファイルのサイズ、日付をタイマ更新、+2:操作中もタイマ更新
        private ProgressDialog startUp;                     // 起動中にキーなどブロック

        /// <summary>
        /// Applied to both GridSplitters and subtracted in the grid column width formula of
        /// Window_SizeChanged.
        /// </summary>
        private int spliterLength = 12;                     // Splitterの太さ(タッチ操作で反応するよう調整)
        /// <summary>
        /// Upper bound for both the History01.. keys read in initWindow and the combo entries saved
        /// in Window_Closed.
        /// </summary>
        private int historyCount = 20;                      // 変更履歴の内の記録数
        /// <summary>
        /// Limits the Mark01.. keys read in setMenu2CopyMove and, minus one, the combo entries
        /// added to the copy and move menus.
        /// </summary>
        private int copymoveCount = 10;                     // コピーなどのメニューの記録数

        /// <summary>
        /// The same instance is put on marked combo entries, and ComboBox1_MouseRightButtonUp tells
        /// those entries apart by comparing Source with it by reference, so it must not be replaced
        /// after startup.
        /// </summary>
        private static BitmapImage Folder;                  // フォルダアイコン

        /// <summary>
        /// Kept so Menu_Find can bring a running search back to the front instead of opening a
        /// second one.
        /// </summary>
        private SearchDialog seDialog = null;               // 検索ダイアログ

        /// <summary>
        /// checkDir sets 1 for its whole run and ignores ticks that arrive meanwhile; when it sees
        /// -1 between entries, it resets to 0 and stops.
        /// </summary>
        private int timer1Runing = 0;                       // 1の時のみタイマ実行
        /// <summary>
        /// Shared by the periodic checkDir timer (3000 ms) and the one-shot watcher timer (100 ms);
        /// the watcher handlers wait until it is null before creating theirs.
        /// </summary>
        private DispatcherTimer timer1 = null;              // タイマ更新用

        /// <summary>
        /// When non-null, its Path follows each navigation; when null at startup, initWindow may
        /// start timer refresh from the UseTimer key instead.
        /// </summary>
        private FileSystemWatcher fWatcher = null;          // 監視クラス

        /// <summary>
        /// Replaced by the UseTimer value. Example: with 500, a folder where win32.GetDirs plus
        /// win32.GetFiles gives 550 is left alone by checkDir.
        /// </summary>
        private int TimerDirsFiles = 500;                   // フォルダやファイル数がこれ以上なら更新しない
        /// <summary>
        /// Index 0 is a name to remove from the grid and index 1 a name to add, "" meaning none;
        /// the watcher handlers fill it and watcher_Dispatch reads it.
        /// </summary>
        private string[] changeOldNew = new string[2];
        /// <summary>
        /// The filter text last applied with Enter in TextBox1; a listing is redone only when the
        /// text differs, and watcher_Dispatch filters added files with it.
        /// </summary>
        private string oldTextBox1 = "";
        /// <summary>
        /// Detached while addComboBox inserts and selects a new first entry, so that selection does
        /// not navigate again, and attached again afterwards.
        /// </summary>
        private SelectionChangedEventHandler ComboHandler = null;
        /// <summary>
        /// Reset and counted by setMenu2CopyMove for each Mark folder that gets menu items.
        /// </summary>
        private int markNum;                                // 履歴コピー／移動のFavoriteの数

        /// <summary>
        /// Opened in append mode by loadSettings when DebugLog is "true"; setTextBox3 writes each
        /// log line to it as well.
        /// </summary>
        private System.IO.StreamWriter debugLog = null;     // デバグ時ログファイル
        /// <summary>
        /// Caret rectangle of TextBox4, refreshed when sizes change; setTextBox4 scrolls to its
        /// right edge after moving the caret to the end.
        /// </summary>
        private Rect rectText4;

        /// <summary>
        /// A dialog kept open across calls: getTreeList opens its own only when this is null, so a
        /// listing started from Menu_Refresh shows one dialog, not two.
        /// </summary>
        private ProgressDialog pgDialog = null;

        /// <summary>
        /// double.MinValue in X means no drag is pending; mouse and touch down set it, while
        /// release, leave, a started drag and a drop reset it.
        /// </summary>
        private Point startPoint = new Point(double.MinValue, double.MinValue);

        /// <summary>
        /// DataContext built once in loadSettings. Only leftWidth and bottomHeight raise change
        /// notifications, so only those two can be changed later and still reach the bound layout.
        /// </summary>
        private class BindingData : NotifyHelper
        {
            // プロパティ
            /// <summary>
            ///  Fontの太さ
            /// </summary>
            public string fontWeight { get; set; }

            /// <summary>
            /// アクリル透明色
            /// </summary>
            public string tintColor { get; set; }

            /// <summary>
            /// アクリル透明色
            /// </summary>
            public string acrylic { get; set; }

            /// <summary>
            /// プロジェクト内でバインドされているプロパティ -- Column0
            /// </summary>
            public string leftWidth
            {
                // Plain backing field; the setter below stores first and then announces the
                // change.
                get { return _leftWidth; }
                set
                {
                    _leftWidth = value;
                    notifyPropertyChanged("leftWidth");
                }
            }
            private string _leftWidth = "";

            /// <summary>
            /// プロジェクト内でバインドされているプロパティ -- Row3
            /// </summary>
            public string bottomHeight
            {
                // Same pattern as leftWidth, for the bottom row height.
                get { return _bottomHeight; }
                set
                {
                    _bottomHeight = value;
                    notifyPropertyChanged("bottomHeight");
                }
            }
            private string _bottomHeight = "";

            /// <summary>
            /// Splitterの太さ
            /// </summary>
            public string spliterLength { get; set; }
        }

        public static bool GetExeIcon(string dr)
        {
            // Example: with ExeIcon on, "C:\" on a fixed disk returns true, while a removable or
            // network drive returns false; with it off, no drive is checked at all.
            if (!getExeIcon)
                return false;

            // DriveInfo takes the drive letter or root from dr; only its type is looked at.
            DriveInfo info = new DriveInfo(dr);
            if (info.DriveType != DriveType.Fixed)
                return false;

            return getExeIcon;
        }

        private void loadSettings()
        {
            // Example: C:\Tools\WpfFile.exe gives C:\Tools\WpfFile.ini; the same derivation is
            // repeated wherever the INI is read or written.
            string iniPath = System.Reflection.Assembly.GetEntryAssembly().Location.Replace(".exe", ".ini");
            // One buffer of 1024 characters is reused by every read; each call overwrites it, so
            // each value is copied out with ToString before the next read.
            StringBuilder RetVal = new StringBuilder(1024);

            try
            {
                // An empty tint leaves acrylic at "false"; any text switches it on and becomes
                // TintColor.
                win32.GetPrivateProfileString("WpfFile", "Window_TintColor", "", RetVal, 1024, iniPath);
                string acrylic = "false";
                if (RetVal.ToString() != "")
                {
                    TintColor = RetVal.ToString();
                    acrylic = "true";
                }

                // Width and height stay strings because they go straight into the bound
                // properties; defaults are 200 and 100.
                win32.GetPrivateProfileString("WpfFile", "LeftWidth", "200", RetVal, 1024, iniPath);
                string leftWidth = RetVal.ToString();

                win32.GetPrivateProfileString("WpfFile", "BottomHeight", "100", RetVal, 1024, iniPath);
                string bottomHeight = RetVal.ToString();

                win32.GetPrivateProfileString("WpfFile", "FontWeight", "Bold", RetVal, 1024, iniPath);
                FntWeight = RetVal.ToString();

                // Set before the startup dialog and window sizes so the window binds its font,
                // colors and splitter sizes from the start.
                this.DataContext = new BindingData
                {
                    fontWeight = FntWeight,
                    acrylic = acrylic,
                    tintColor = TintColor,
                    leftWidth = leftWidth,
                    bottomHeight = bottomHeight,
                };

                // Any non-empty StartUp value shows a progress dialog that blocks input until
                // initWindow closes it; Window_Closed writes "true" again whenever this dialog
                // existed, so the choice persists.
                win32.GetPrivateProfileString("WpfFile", "StartUp", "", RetVal, 1024, iniPath);
                if (RetVal.ToString() != "")
                {
                    startUp = new ProgressDialog();
                    startUp.show("", "起動中です。。。", TintColor, "./Resources/refresh.png", leftWidth, bottomHeight, "25", 400, 150);
                }

                // The space-separated default list is handed to win32.IconNone as read.
                win32.GetPrivateProfileString("WpfFile", "IconNone", "none tmp ", RetVal, 1024, iniPath);  // アイコンなしファイルの拡張子
                win32.IconNone = RetVal.ToString();

                win32.GetPrivateProfileString("WpfFile", "Window_Width", "", RetVal, 1024, iniPath);        // ウィンドウサイズ Width
                if (RetVal.ToString() != "")
                {
                    // Double.Parse uses the current culture, matching how Window_Closed formats
                    // the same values with ToString.
                    this.Width = Double.Parse(RetVal.ToString());
                }

                win32.GetPrivateProfileString("WpfFile", "Window_Height", "", RetVal, 1024, iniPath);       // ウィンドウサイズ Height
                if (RetVal.ToString() != "")
                { 
                    this.Height = Double.Parse(RetVal.ToString());
                }

                win32.GetPrivateProfileString("WpfFile", "Window_Left", "", RetVal, 1024, iniPath);         // ウィンドウサイズ Left
                if (RetVal.ToString() != "")
                { 
                    this.Left = Double.Parse(RetVal.ToString());
                }

                win32.GetPrivateProfileString("WpfFile", "Window_Top", "", RetVal, 1024, iniPath);          // ウィンドウサイズ Top
                if (RetVal.ToString() != "")
                { 
                    this.Top = Double.Parse(RetVal.ToString());
                }

                win32.GetPrivateProfileString("WpfFile", "ExeIcon", "true", RetVal, 1024, iniPath);         // exeファイルのアイコンを個別取得する/しない
                if (RetVal.ToString() != "")
                { 
                    // Any value other than "true", ignoring case, turns individual exe icons off.
                    getExeIcon = RetVal.ToString().ToLower() == "true";
                }

                win32.GetPrivateProfileString("WpfFile", "GridSort", "", RetVal, 1024, iniPath);            // DataGridのソート項目
                if (RetVal.ToString() != "")
                {
                    gridSort = RetVal.ToString();
                }

                win32.GetPrivateProfileString("WpfFile", "DebugLog", "", RetVal, 1024, iniPath);            // デバグ時ログファイル
                if (RetVal.ToString().ToLower() == "true")
                {   // 起動中でもログファイルを取り合いしないように
                    int count = 0;
                    while (true)
                    {
                        // With DebugLog on, each instance takes the first free numbered log
                        // beside the INI. WpfFile.ini leads to WpfFile0.log, then WpfFile1.log
                        // if that one is locked, and so on. Logging stays off when the log
                        // cannot be created, as in a folder that is not writable.
                        string logPath = iniPath.Replace(".ini", count.ToString() + ".log");
                        try
                        {
                            // Opened with append true, so an existing log of that number keeps its
                            // earlier contents.
                            debugLog = new System.IO.StreamWriter(logPath, true);
                            break;
                        }
                        catch (Exception)
                        {
                            // A failed open of a file that does not exist means it cannot be
                            // created, so the search ends with logging off; a failed open of an
                            // existing file moves on to the next number.
                            if (!File.Exists(logPath))
                                break;
                        }
                        count++;
                    }
                }


                win32.GetPrivateProfileString("WpfFile", "StringComparison", "5", RetVal, 1024, iniPath);   // 文字比較をStringComparisonにする
                if (RetVal.ToString() != "")
                {
                    // The number is cast to the StringComparison enumeration, where the default 5
                    // is OrdinalIgnoreCase; a value that is not an integer throws into the catch
                    // below.
                    win32.Ordinal = (StringComparison)Int32.Parse(RetVal.ToString());
                }

                win32.GetPrivateProfileString("WpfFile", "TimerDetail", "3", RetVal, 1024, iniPath);         // タイマ更新の詳細
                if (RetVal.ToString() != "")
                { 
                    // Example: 1 refreshes file details only while idle, 2 runs during operations
                    // without detail updates, 3 does both.
                    timerDetail = Int32.Parse(RetVal.ToString());
                }

                win32.GetPrivateProfileString("WpfFile", "SearchTip", "true", RetVal, 1024, iniPath);
                SearchTip = RetVal.ToString().ToLower() == "true";

                win32.GetPrivateProfileString("WpfFile", "SpriterLength", "12", RetVal, 1024, iniPath);      // スプリッタ太さ
                // These three are parsed without an empty check; a value that is not an integer
                // throws, the catch reports it, and the remaining fields keep their defaults.
                spliterLength = Int32.Parse(RetVal.ToString());
                win32.GetPrivateProfileString("WpfFile", "HistoryCount", "20", RetVal, 1024, iniPath);       // 変更履歴記録数
                historyCount = Int32.Parse(RetVal.ToString());
                win32.GetPrivateProfileString("WpfFile", "SendCount", "10", RetVal, 1024, iniPath);          // コピーなどメニュー記録数
                copymoveCount = Int32.Parse(RetVal.ToString());
            }
            catch (Exception e)
            {
                // Shown once for the first bad value; keys read before it keep their loaded
                // values.
                MessageBox.Show(iniPath + "ファイルの設定が異常です。\n" + e.Message,
                           "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public MainWindow()
        {
            // Settings are loaded after InitializeComponent because they set the DataContext and
            // window bounds on the created window.
            InitializeComponent();

            loadSettings();

            ProgressBar1.IsIndeterminate = false;
            // The shared folder icon is created once here; the static GetFolder returns it to
            // other code and returns null before this runs.
            Folder = new BitmapImage(new Uri("resources/folder.png", UriKind.Relative));
            // 起動時に変なメッセージが出る
            TextBox1.Text = "";
            TextBox2.Text = "0";
            TextBox3.Text = "";
        }

        public static BitmapImage GetFolder()
        {
            return Folder;
        }

        // 起動処理
        private void initWindow()
        {
            // The window stays disabled while drives, history and the first listing are built, and
            // is enabled again even if that fails.
            IsEnabled = false;
            string iniPath = System.Reflection.Assembly.GetEntryAssembly().Location.Replace(".exe", ".ini");
            StringBuilder RetVal = new StringBuilder(1024);

            try
            {
                StackPanel1.Children.Clear();
                // Drives for which win32.GetIconSource returns null get neither a button nor a
                // tree.
                foreach (string dr in Environment.GetLogicalDrives())
                {
                    BitmapSource src = win32.GetIconSource(dr, 1);
                    if (src != null)
                    {
                        StackPanel sp = new StackPanel
                        {
                            Orientation = Orientation.Vertical,
                            Width = 48,
                            Tag = dr,
                        };

                        var img = new Image
                        {
                            Width = 32,
                            Height = 20,
                            Source = src,
                            Name = dr.Substring(0, 1),
                            Tag = dr,
                        };
                        // Both the image and its label call Controls_MouseUp; the label's Tag
                        // points at the image so the handler can read the drive from img.Tag
                        // either way.
                        img.MouseUp += Controls_MouseUp;
                        sp.Children.Add(img);

                        Label text = new Label
                        {
                            Content = dr,
                            FontSize = 12,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Tag = img,
                        };
                        text.MouseUp += Controls_MouseUp;
                        sp.Children.Add(text);

                        StackPanel1.Children.Add(sp);

                        TreeNode node = new TreeNode(dr, dr, "Black", src, null);
                        var drvNode = new ObservableCollection<TreeNode>();
                        drvNode.Add(node);
                        // Each drive gets its own collection so TreeView1 can show one drive at a
                        // time by swapping ItemsSource.
                        driveNodes.Add(drvNode);
                    }
                }

                string initPath = "";
                ObservableCollection<TreeNode> nodes = null;

                // 履歴のディレクトリをComboBoxに登録
                for (int i = 1; i <= historyCount; i++)
                {
                    // The "0#" format gives two digits: 1 reads History01 and 12 reads History12.
                    // Reading stops at the first empty key.
                    win32.GetPrivateProfileString("WpfFile", "History" + i.ToString("0#"), "", RetVal, 1024, iniPath);
                    string history = RetVal.ToString();
                    if (history == "")
                        break;

                    // Folders that no longer exist are skipped but do not end the loop.
                    if (Directory.Exists(history))
                    {
                        bool dup = false;
                        // Duplicates are found by reading the earlier keys again from the INI, so
                        // only the first occurrence of a path is added.
                        for (int j = 1; j < i; j++)
                        {   // 履歴の被りを除外
                            win32.GetPrivateProfileString("WpfFile", "History" + j.ToString("0#"), "", RetVal, 1024, iniPath);
                            dup = history == RetVal.ToString();
                            if (dup)
                                break;
                        }
                        if (!dup)
                        {
                            // Example: "D:\Work\" gives "D:\", which is matched against each drive
                            // root; the first valid history entry becomes the start folder.
                            string drive = history.Substring(0, 3);
                            // 履歴のドライブのアイコンを取得
                            foreach (var d in driveNodes)
                            {
                                if (d[0].Path == drive)
                                {
                                    DirectoryInfo dinfo = new DirectoryInfo(history);
                                    // With init true, addComboBox appends in INI order and leaves
                                    // the selection handler and menus alone.
                                    addComboBox(dinfo.FullName, d[0].Icon, true);
                                    if (initPath == "")
                                    {
                                        initPath = history;
                                        nodes = d;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                // The menus are built after the history so setMenu2CopyMove can add the combo
                // entries, and the SendTo menus are filled once here.
                setMenu2CopyMove();
                setSendMenu(Menu0_Send);
                setSendMenu(Menu2_Send);

                // 起動時のパスがない場合はCドライブをComboBoxに登録
                if (initPath == "")
                {
                    // Without any usable history the start folder falls back to the C drive root.
                    initPath = "C:\\";
                    // ドライブのアイコンを取得
                    foreach (var d in driveNodes)
                    {
                        if (d[0].Path == initPath)
                        {
                            addComboBox(initPath, d[0].Icon, true);
                            nodes = d;
                            break;
                        }
                    }
                }



                // TreeViewの表示とComboBoxをリスト
                TreeView1.ItemsSource = nodes;

                // bTreeList false makes the first listing run synchronously, and SetPathing true
                // lets setPath walk the tree before the grid is replaced.
                bTreeList = false;
                SetPathing = true;
                setPath(initPath, nodes, false);

                if (startUp != null)
                    startUp.close();

                // Taken after the first listing so setTextBox4 has a caret rectangle to scroll to.
                rectText4 = TextBox4.GetRectFromCharacterIndex(TextBox4.CaretIndex);
            }
            catch (Exception e)
            {
                if (startUp != null)
                    startUp.close();

                // Startup errors go to the log box and to a dialog, and the window is still
                // enabled below.
                setTextBox3(e.Message + "\n");
                TextBox3.ScrollToEnd();
                showDialog("エラー", e.Message);
            }
            IsEnabled = true;

            // Applies the GridSort loaded from the INI to the column headers.
            setSortmark();

            DataGrid1.Focus();

            if (fWatcher != null)
            {
                try
                {
                    // Enabling can throw, for example for a path that no longer exists; the
                    // watcher is then left disabled and the error logged.
                    fWatcher.EnableRaisingEvents = true;
                    setTextBox3("watch " + fWatcher.Path + "\n");
                }
                catch (Exception e)
                {
                    fWatcher.EnableRaisingEvents = false;
                    setTextBox3(e.Message + "\n");
                }
                TextBox3.ScrollToEnd();
            }
            else
            {
                // 監視はなんで頻繁に起きちゃうの
                win32.GetPrivateProfileString("WpfFile", "UseTimer", "", RetVal, 1024, iniPath);
                if (fWatcher == null && RetVal.ToString() != "")
                {
                    // The UseTimer value is the item threshold; an empty value leaves timer
                    // refresh off. A value that is not an integer throws here.
                    TimerDirsFiles = Int32.Parse(RetVal.ToString());
                    timer1 = new DispatcherTimer();
                    timer1.Tick += new EventHandler(checkDir);
                    // checkDir runs every three seconds on the UI dispatcher.
                    timer1.Interval = TimeSpan.FromMilliseconds(3000);
                    timer1.Start();
                }
            }
            if (stGrid == null)
                stGrid = DataGrid1;
        }

        // 起動時のソート項目の見出しを立てる
        private void setSortmark()
        {
            // An empty gridSort leaves the headers as they are; otherwise every column is cleared
            // first so only one shows a direction.
            if (gridSort != "")
            {
                foreach (var col in DataGrid1.Columns)
                {
                    col.SortDirection = null;
                    if (col.SortMemberPath == gridSort)
                    {
                        // 降順で終わりのみNewestで、残り＋Nameは昇順
                        if (gridSort != "Date")
                            col.SortDirection = ListSortDirection.Ascending;
                        else
                            col.SortDirection = ListSortDirection.Descending;
                    }
                }
            }
        }

        // タイマ更新でファイル・フォルダを更新する
        private void checkDir(object sender, EventArgs e)
        {
            // Reconciles the current grid with the folder on disk without a full reload: rows that
            // vanished are removed, file details are refreshed when bit 1 is set, and new folders
            // and files are inserted at the position the current sort gives them.
            if (DataGrid1.ItemsSource == null)
                return;

            // With bit 2 only a running setPath or an earlier tick blocks the refresh; without it,
            // background work with ThreadWorking at 1 blocks it too.
            if ((timerDetail & 2) != 0)
            {   // TimerDetailで、操作中もタイマ更新
                if (SetPathing || timer1Runing == 1)
                    return;
            }
            else
            {
                if (SetPathing || timer1Runing == 1 || ThreadWorking == 1)
                    return;
            }
            // Large folders are skipped so a tick stays short.
            if (win32.GetDirs() + win32.GetFiles() > TimerDirsFiles)
                return;

            string path = SelectNode.Path;
            if (!path.EndsWith(@"\"))
                path += @"\";

            // Only fixed drives are refreshed, so removable and network drives are not polled
            // every three seconds.
            DriveInfo info = new DriveInfo(path.Substring(0, 3));
            if (info.DriveType != DriveType.Fixed)
                return;

            timer1Runing = 1;

            var listDirs = new List<string>();
            var listFiles = new List<string>();

            // The grid source must be an ObservableCollection of ListViewData, as getTreeList and
            // the sort handler set it.
            var dtgrid = (ObservableCollection<ListViewData>)DataGrid1.ItemsSource;
            // An empty list is checked too, so that entries created in an empty folder appear.
            {
                long sizes = 0;
                // Walking from the end lets RemoveAt drop rows without shifting rows still to be
                // visited, and Insert(0) keeps both name lists in grid order.
                for (int i = dtgrid.Count - 1; i >= 0; i--)
                {   // 消えているものは削除、フォルダはok
                    var litem = dtgrid[i];
                    // A DirSize that begins with '<' marks a folder row, the same test used
                    // throughout this window.
                    if (litem.DirSize[0] == '<')
                    {
                        if (!Directory.Exists(path + litem.Name))
                            dtgrid.RemoveAt(i);
                        else
                            listDirs.Insert(0, litem.Name);
                    }
                    else
                    {
                        if (!File.Exists(path + litem.Name))
                            dtgrid.RemoveAt(i);
                        else
                        {
                            listFiles.Insert(0, litem.Name);
                            // Bit 1 re-reads attributes, size and date of each remaining file;
                            // sizes is summed only in that case and otherwise stays 0.
                            if ((timerDetail & 1) != 0)
                            {
                                var finfo = new FileInfo(path + litem.Name);
                                litem.Attr = ListViewData.GetAttrStr(finfo.Attributes);
                                litem.DirSize = finfo.Length.ToString("#,0");
                                litem.Date = finfo.LastWriteTime.ToString("yyyy/MM/dd\nHH:mm:ss");
                                sizes += finfo.Length;
                            }
                        }
                    }
                    // The loop can be cut short when timer1Runing is set to -1, which stops the
                    // timer refresh without touching the rest of the list.
                    if (timer1Runing == -1)
                    {
                        timer1Runing = 0;
                        return;
                    }
                }

                // Folder rows come first, so index listDirs.Count is the first file row. Adjacent
                // files with equal size text are both colored SAME_COLOR, e.g. sizes 10, 10, 20
                // color rows one and two as same and the third as a normal file.
                if (listFiles.Count > 0)
                {   // DirSize表示は見直して更新
                    dtgrid[listDirs.Count].SizeColor = ListViewData.FILE_COLOR;
                    for (int i = listDirs.Count + 1; i < dtgrid.Count; i++)
                    {
                        if (dtgrid[i - 1].DirSize == dtgrid[i].DirSize)
                        {
                            dtgrid[i - 1].SizeColor = dtgrid[i].SizeColor = ListViewData.SAME_COLOR;
                        }
                        else
                        {
                            dtgrid[i].SizeColor = ListViewData.FILE_COLOR;
                        }
                    }
                }

                // 追加されたもの挿入
                int oldDirFile = listDirs.Count;                                    // フォルダ数（追加したフォルダも数える）
                int oldFiles = listFiles.Count;                                     // 更新前リストのファイル数
                try
                {
                    foreach (string dir in Directory.EnumerateDirectories(path))
                    {
                        // EnumerateDirectories returns full paths; the text after the last
                        // backslash is compared with the grid names.
                        string name = dir.Substring(dir.LastIndexOf(@"\") + 1);
                        int newDir = 0;                                         // フォルダ
                        // A found name is removed from listDirs so each existing row matches only
                        // once; a folder with no match is new.
                        for (int i = 0; i < listDirs.Count; i++)
                        {
                            //見つからないものは追加
                            if (name == listDirs[i])
                            {
                                listDirs.RemoveAt(i);
                                newDir = 1;
                                break;
                            }
                        }
                        if (newDir == 0)
                        {
                            var litem = new ListViewData(dir);
                            // Default position is the end of the folder block, so a new folder
                            // never lands among the files.
                            int seek = oldDirFile;
                            switch (gridSort)
                            {

                                // DirSize, Attr and Date compare the displayed strings; Date uses
                                // greater-than because dates are listed newest first.
                                case "DirSize":
                                    for (int i = 0; i < oldDirFile; i++)
                                    {
                                        if (String.Compare(litem.DirSize, dtgrid[i].DirSize) < 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                                case "Attr":
                                    for (int i = 0; i < oldDirFile; i++)
                                    {
                                        if (String.Compare(litem.Attr, dtgrid[i].Attr) < 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                                case "Date":
                                    for (int i = 0; i < oldDirFile; i++)
                                    {
                                        if (String.Compare(litem.Date, dtgrid[i].Date) > 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                                default:
                                    // Example: folders "a" and "c" with a new "b" sorted by name
                                    // stop at index 1, giving a, b, c.
                                    for (int i = 0; i < oldDirFile; i++)
                                    {
                                        if (String.Compare(litem.Name, dtgrid[i].Name, win32.Ordinal) < 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                            }
                            dtgrid.Insert(seek, litem);
                            // The folder block grows, so later folders are sorted among the new
                            // ones too and files are still placed after the last folder.
                            oldDirFile++;
                        }

                        if (timer1Runing == -1)
                        {
                            timer1Runing = 0;
                            return;
                        }
                    }

                    ListViewData.OldData = null;
                    foreach (string fname in Directory.EnumerateFiles(path))
                    {
                        string name = fname.Substring(fname.LastIndexOf(@"\") + 1);
                        int tindex = -1;
                        int tlength = 0;
                        // With a filter in TextBox1, only names that contain it are added. tindex
                        // and tlength mark the matched part of the name for display. Like a folder
                        // load, the check ignores case.
                        if (TextBox1.Text != "")
                        {
                            // Example: filter "Rep" keeps "monthly_report.txt" with tindex 8 and
                            // tlength 3.
                            tindex = name.ToLower().IndexOf(TextBox1.Text.ToLower());
                            if (tindex == -1)
                                continue;

                            tlength = TextBox1.Text.Length;
                        }


                        int newFile = 0;                                        // ファイル
                        // The same one-time matching as for folders: names still in the list are
                        // existing rows, others are new.
                        for (int i = 0; i < listFiles.Count; i++)
                        {
                            if (name == listFiles[i])
                            {
                                listFiles.RemoveAt(i);
                                newFile = 1;
                                break;
                            }
                        }
                        if (newFile == 0)
                        {
                            var finfo = new FileInfo(fname);
                            var litem = new ListViewData(finfo, tindex, tlength);
                            // Default position is the end of the grid, which is also used when no
                            // row compares greater.
                            int seek = dtgrid.Count;
                            ListViewData.OldData = null;
                            switch (gridSort)
                            {

                                case "DirSize":
                                    for (int i = oldDirFile; i < dtgrid.Count; i++)
                                    {
                                        ListViewData.OldData = dtgrid[i];
                                        // Sizes are compared as numbers after removing the
                                        // grouping commas, e.g. "1,234,567" becomes 1234567, since
                                        // the text would sort 9 after 10.
                                        if (finfo.Length < Int64.Parse(dtgrid[i].DirSize.Replace(",", "")))
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                                case "Attr":
                                    for (int i = oldDirFile; i < dtgrid.Count; i++)
                                    {
                                        ListViewData.OldData = dtgrid[i];
                                        if (String.Compare(litem.Attr, dtgrid[i].Attr) < 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                                case "Date":
                                    for (int i = oldDirFile; i < dtgrid.Count; i++)
                                    {
                                        ListViewData.OldData = dtgrid[i];
                                        if (String.Compare(litem.Date, dtgrid[i].Date) > 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                                default:
                                    for (int i = oldDirFile; i < dtgrid.Count; i++)
                                    {
                                        ListViewData.OldData = dtgrid[i];
                                        if (String.Compare(litem.Name, dtgrid[i].Name, win32.Ordinal) < 0)
                                        {
                                            seek = i;
                                            break;
                                        }
                                    }
                                    break;
                            }
                            // Only newly inserted files get an icon lookup here; existing rows
                            // keep theirs.
                            litem.Image = win32.GetIconSource(fname, 0);
                            dtgrid.Insert(seek, litem);
                        }
                        if (timer1Runing == -1)
                        {
                            timer1Runing = 0;
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Passes the folder count with the new folders, the file count taken before new
                // files were inserted, and the summed sizes of existing files.
                setTextBox4(oldDirFile, oldFiles, sizes);
            }

            timer1Runing = 0;
        }

        // 監視の設定
        private void setWatcher(string path)
        {
            // Creates a watcher on path for entries directly in it; the caller enables events.
            // Created and Deleted go through watcher_Changed and Renamed through watcher_Renamed.
            fWatcher = new FileSystemWatcher();
            fWatcher.Path = path;
            fWatcher.Filter = "";
            fWatcher.IncludeSubdirectories = false;
            fWatcher.NotifyFilter = NotifyFilters.FileName
                                   | NotifyFilters.DirectoryName
                                   | NotifyFilters.LastWrite
                                   | NotifyFilters.LastAccess;

            fWatcher.Created += (object sender, FileSystemEventArgs eventArgs) => {
                watcher_Changed(sender, eventArgs);
            };
            fWatcher.Deleted += (object sender, FileSystemEventArgs eventArgs) => {
                watcher_Changed(sender, eventArgs);
            };
            fWatcher.Renamed += (object sender, RenamedEventArgs eventArgs) => {
                watcher_Renamed(sender, eventArgs);
            };
        }
        // メインスレッドで処理
        private void watcher_Dispatch(object sender, EventArgs e)
        {
            // Applies the change recorded in changeOldNew to the grid: the first row with the old
            // name is removed, then the new name is inserted among folders or files. A rename from
            // "a.txt" to "b.txt" removes a.txt and adds b.txt.
            ListViewData.OldData = null;
            var dtgrid = (ObservableCollection<ListViewData>)DataGrid1.ItemsSource;
            if (changeOldNew[0] != "")
            { 
                for (int i = 0; i < dtgrid.Count; i++)
                {   // 削除
                    if (dtgrid[i].Name == changeOldNew[0])
                    {
                        dtgrid.RemoveAt(i);
                        break;
                    }
                }
            }
            if (changeOldNew[1] != "")
            {   // 追加
                // Counts the leading folder rows so a new folder goes into range 0..count and a
                // new file after it.
                int oldDirFile = 0;
                foreach (var d in dtgrid)
                {
                    if (d.DirSize[0] != '<')
                        break;
                    oldDirFile++;
                }
                string path = SelectNode.Path;
                if (!path.EndsWith(@"\"))
                    path += @"\";
                string name = path + changeOldNew[1];
                ListViewData.OldData = null;
                if (Directory.Exists(name))
                {
                    var litem = new ListViewData(name);
                    win32.InsertList(dtgrid, litem, 0, oldDirFile);
                }
                else
                {
                    int tindex = -1;
                    if (oldTextBox1 != "")
                    {
                        // Unlike a folder load, this filter test is case-sensitive and uses the
                        // last applied filter text; a non-matching file is not added.
                        tindex = changeOldNew[1].IndexOf(oldTextBox1);
                        if (tindex == -1)
                            return;
                    }
                    ListViewData.OldData = null;
                    var litem = new ListViewData(new FileInfo(name), tindex, oldTextBox1.Length);
                    win32.InsertList(dtgrid, litem, oldDirFile, dtgrid.Count);
                }
            }
            // Stopping and clearing timer1 makes this a one-shot dispatch and lets the watcher
            // handlers, which wait for null, schedule the next change.
            timer1.Stop();
            timer1 = null;
        }
        // 監視イベント
        private void watcher_Changed(Object source, FileSystemEventArgs e)
        {
            // Other change types leave the recorded pair as it was and still schedule a dispatch.
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:    // 追加
                    changeOldNew[0] = "";
                    changeOldNew[1] = e.Name;
                    break;
                case WatcherChangeTypes.Deleted:    // 削除
                    changeOldNew[0] = e.Name;
                    changeOldNew[1] = "";
                    break;
                default:
                    break;
            }
            // Waits, polling every 100 ms, until the previous dispatch has run and cleared timer1,
            // so changes are applied one at a time.
            while (timer1 != null)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The grid is updated 100 ms later from the timer's tick rather than in this handler.
            timer1 = new DispatcherTimer();
            timer1.Tick += new EventHandler(watcher_Dispatch);
            timer1.Interval = TimeSpan.FromMilliseconds(100);
            timer1.Start();
        }

        private void watcher_Renamed(Object source, RenamedEventArgs e)
        {
            // A rename records both names so watcher_Dispatch removes the old row and inserts the
            // new one.
            changeOldNew[0] = e.OldName;
            changeOldNew[1] = e.Name;

            while (timer1 != null)
            {
                System.Threading.Thread.Sleep(100);
            }
            timer1 = new DispatcherTimer();
            timer1.Tick += new EventHandler(watcher_Dispatch);
            timer1.Interval = TimeSpan.FromMilliseconds(100);
            timer1.Start();
        }

        // TreeViewで選択したパスの一覧を取得
        public async void getTreeList(string path, TreeNode node)
        {
            // Lists path into the grid. The node's child collection and the lower-cased filter
            // text are passed to win32.GetListViewData.
            ProgressBar1.IsIndeterminate = true;
            TextBox4.Text = path + " ...";

            ObservableCollection<TreeNode> nodes = null;
            if (node != null)
                nodes = node.Nodes;
            string txt = TextBox1.Text.ToLower();

            bool bDialog = false;
            // A dialog left open by the caller in pgDialog is reused; only a dialog opened here is
            // closed at the end.
            if (pgDialog == null)
            {
                pgDialog = new ProgressDialog();
                pgDialog.Owner = this;
                pgDialog.show("処理中", "取得しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);
                bDialog = true;
            }
            int iret;
            // A tree click runs the listing on a worker task so the window keeps drawing; other
            // callers run it on the UI thread, which keeps the order of their following steps.
            if (bTreeList)
            {
                if (txt == "")
                    iret = await Task.Run(() => win32.GetListViewData(path, nodes));
                else
                    iret = await Task.Run(() => win32.GetListViewData(path, nodes, txt));
            }
            else
            {   // 検索ダイアログの選択で表示
                if (txt == "")
                    iret = win32.GetListViewData(path, nodes);
                else
                    iret = win32.GetListViewData(path, nodes, txt);
            }
            // A result of -1 skips every update; 1 also replaces the node's children with
            // win32.GetNodes().
            if (iret != -1)
            {
                if (iret == 1)
                    node.Nodes = win32.GetNodes();

                SelectNode = node;
                // While SetPathing is set, the grid and combo box are left as they are; setPath
                // clears it before selecting the target node.
                if (!SetPathing)
                {
                    var res = win32.GetListViewData();
                    DataGrid1.ItemsSource = res;
                    if (res.Count > 0)
                    {
                        DataGrid1.SelectedIndex = -1;
                        // With setName, the row of that name is marked and selected; the view is
                        // first scrolled to the end so ScrollIntoView brings the row back from
                        // below to the top edge.
                        if (setName != "")
                        {
                            int index = 0;
                            foreach (var l in res)
                            {
                                if (l.Name == setName)
                                {
                                    l.IsSelected = true;
                                    break;
                                }
                                index++;
                            }
                            DataGrid1.SelectedIndex = index;
                            setName = "";
                            // Child 0 of a DataGrid with its default template is a Border, a
                            // Decorator whose Child is the ScrollViewer.
                            var decorator = VisualTreeHelper.GetChild(DataGrid1, 0) as Decorator;
                            if (decorator != null)
                            {
                                var scrollViewer = decorator.Child as ScrollViewer;
                                if (scrollViewer != null)
                                    scrollViewer.ScrollToEnd();
                            }
                            DataGrid1.ScrollIntoView(DataGrid1.SelectedItem);
                        }
                        else
                        {
                            var decorator = VisualTreeHelper.GetChild(DataGrid1, 0) as Decorator;
                            if (decorator != null)
                            {
                                var scrollViewer = decorator.Child as ScrollViewer;
                                if (scrollViewer != null)
                                    scrollViewer.ScrollToTop();
                            }
                        }
                        setSortmark();
                    }
                    // Puts the listed folder at the top of the combo box with its drive icon and
                    // rebuilds the copy and move menus.
                    addComboBox(path, null);
                }

                if (fWatcher != null)
                {
                    setWatcher(path); // パスを再設定
                }
            }

            // Reset after every listing so the next one defaults to synchronous.
            bTreeList = false;

            // Default arguments of -1 pass the status line with no counts of its own.
            setTextBox4();

            if (bDialog)
            {
                pgDialog.close();
                pgDialog = null;
            }

            ProgressBar1.IsIndeterminate = false;
        }

        // 何かのイベントで処理すると思うが、なんとなく使わない
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            initWindow();
        }

        private void TreeView1_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void TreeView1_LayoutUpdated(object sender, EventArgs e)
        {

        }

        // 溜まっているメッセージを処理する
        private static void DoEvents()
        {
            // Pushes a nested frame and ends it from a Background-priority callback, so every
            // pending message of higher priority, such as input, layout and rendering, is handled
            // before this returns.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(
                delegate (Object obj)
                {
                    ((DispatcherFrame)obj).Continue = false;
                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }

        // バック処理の中止
        public static void StopWorking()
        {
            // Keeps asking the background work to stop. It returns only after the worker has set
            // ThreadWorking back to 0, so callers can then claim it by setting it to 1. On the UI
            // thread, messages are processed while waiting, because an operation that awaits its
            // worker sets ThreadWorking back to 0 there.
            while (ThreadWorking != 0)
            {
                ThreadWorking = -1;     // 中止させる
                if (Application.Current.Dispatcher.CheckAccess())
                    DoEvents();
                // Polls every 50 ms until the worker has reset the flag.
                System.Threading.Thread.Sleep(50);
            }
        }

        // WindowSizeに応じたサイズ調整
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: Width 1000, combo width 400 and splitter 12 give 310 + (1000 - 400 - 597) -
            // 12 + 12 = 313 for the name column; results of 100 or less are ignored.
            double newWidth = 310 + (this.Width - ComboBox1.ActualWidth - 597) - spliterLength + 12;
            GridSplitter2.Height = spliterLength;
            GridSplitter1.Width = spliterLength;
            if (newWidth > 100)
                GC1.Width = new DataGridLength(newWidth);
            // Example: Width 1000 gives 540 + 400 = 940 for TextBox4.
            newWidth = 540 + (this.Width - 600);
            if (newWidth > 100)
                TextBox4.Width = newWidth;

            // The caret rectangle changes with the width, so it is taken again for setTextBox4.
            rectText4 = TextBox4.GetRectFromCharacterIndex(TextBox4.CaretIndex);
        }

        private void ComboBox1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same name column formula as in Window_SizeChanged, run when the combo box changes
            // width.
            double newWidth = 310 + (this.Width - ComboBox1.ActualWidth - 597) - spliterLength + 12;
            if (newWidth > 100)
                GC1.Width = new DataGridLength(newWidth);

            rectText4 = TextBox4.GetRectFromCharacterIndex(TextBox4.CaretIndex);
        }

        // Windowクローズ
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // 最終状態を保存
                string logEnv = "";
                // DebugLog is written back as "true" only when a log was open, so a run whose log
                // could not be opened switches logging off for the next start.
                if (debugLog != null)
                {
                    debugLog.Close();
                    logEnv = "true";
                }

                string iniPath = System.Reflection.Assembly.GetEntryAssembly().Location.Replace(".exe", ".ini");
                if (startUp == null)
                    win32.WritePrivateProfileString("WpfFile", "StartUp", "", iniPath);
                else
                    win32.WritePrivateProfileString("WpfFile", "StartUp", "true", iniPath);
                win32.WritePrivateProfileString("WpfFile", "Window_TintColor", TintColor, iniPath);
                win32.WritePrivateProfileString("WpfFile", "DebugLog", logEnv, iniPath);
                win32.WritePrivateProfileString("WpfFile", "IconNone", win32.IconNone, iniPath);
                win32.WritePrivateProfileString("WpfFile", "Window_Width", this.Width.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "Window_Height", this.Height.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "Window_Left", this.Left.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "Window_Top", this.Top.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "FontWeight", FntWeight, iniPath);
                // The live grid sizes are saved, so the next start restores the splitter positions
                // the user left.
                win32.WritePrivateProfileString("WpfFile", "LeftWidth", Col0.Width.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "BottomHeight", Row3.Height.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "GridSort", gridSort, iniPath);
                win32.WritePrivateProfileString("WpfFile", "ExeIcon", getExeIcon.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "StringComparison", ((int)win32.Ordinal).ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "TimerDetail", timerDetail.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "SearchTip", SearchTip.ToString(), iniPath);
                win32.WritePrivateProfileString("WpfFile", "SpriterLength", spliterLength.ToString(), iniPath);  // スプリッタ太さ
                win32.WritePrivateProfileString("WpfFile", "HistoryCount", historyCount.ToString(), iniPath);    // 変更履歴記録数
                win32.WritePrivateProfileString("WpfFile", "SendCount", copymoveCount.ToString(), iniPath);      // コピーメニュー記録数

                // 履歴のComboBoxを保存
                int i = 1;
                // Entries are saved in display order, skipping folders that no longer exist, and
                // at most historyCount of them as History01 onward.
                foreach (StackPanel item in ComboBox1.Items)
                {
                    string path = item.Tag.ToString();
                    if (Directory.Exists(path))
                    {
                        win32.WritePrivateProfileString("WpfFile", "History" + i.ToString("0#"), path, iniPath);
                        if (i == historyCount)
                            break;
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                setTextBox3(ex.Message + "\n");
                TextBox3.ScrollToEnd();
                showDialog("エラー", ex.Message);
            }

            // The search dialog would otherwise stay open after the main window closes.
            if (seDialog != null)
                seDialog.Close();

            // 監視クラスを破棄
            if (fWatcher != null)
            {
                // Events are switched off before Dispose so no handler runs during teardown.
                fWatcher.EnableRaisingEvents = false;
                fWatcher.Dispose();
                fWatcher = null;
            }
            // タイマークラスを破棄
            if (timer1 != null)
            {
                timer1.Stop();
            }
        }

        private void TreeView1_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void TreeView1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Makes the listing caused by this click run on a worker task in getTreeList.
            bTreeList = true;
        }

        private void TreeView1_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        // TreeView上でFn
        private void TreeView1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)    // 検索
            {
                Menu_Find();
            }
        }

        // ドライブアイコンのクリックでドライブを移動
        private void Controls_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Sender is either the drive image or its label, whose Tag holds the image; the drive
            // root is always read from img.Tag.
            string path = "";
            Image img = null;
            if (sender is Image)
                img = (Image)sender;
            else
                img = (Image)((Label)sender).Tag;
                
            path = img.Tag.ToString();
            string currPath = SelectNode.Path;
            if (!currPath.EndsWith(@"\"))
                currPath += @"\";

            // Clicking the drive already shown does nothing but refocus the window.
            if (!currPath.StartsWith(path))
            {   // Pathが変わるときはTreeViewのDrivesを移動
                ProgressDialog pg = new ProgressDialog();
                pg.Owner = this;
                pg.show("処理中", "取得しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);
               
                ObservableCollection<TreeNode> nodes = null;
                // The old node is deselected and DoEvents lets that settle before the tree source
                // changes.
                SelectNode.IsSelected = false;
                DoEvents();
                foreach (var d in driveNodes)
                {
                    if (d[0].Path == path)
                    {
                        // もしMarkを選択した場合はドライブに置き換える
                        for (int j = 1; j < ComboBox1.Items.Count; j++)
                        {
                            StackPanel item = (StackPanel)ComboBox1.Items[j];
                            if (item.Tag.ToString().StartsWith(path))
                            {
                                path = item.Tag.ToString();
                                break;
                            }
                        }

                        TreeView1.ItemsSource = d;
                        SelectNode = d[0];
                        DoEvents();
                        nodes = d;
                        break;
                    }
                }
                // SetPathing must be set before setPath so no half-finished selection replaces the
                // grid.
                SetPathing = true;
                setPath(path, nodes, false);
                pg.close();
            }
            this.Focus();
        }

        private void ComboBox1_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Moves the right-clicked entry: entries carrying the shared Folder icon go to the
            // end, others to just before the first such entry.
            ComboBox combo = (ComboBox)e.Source;
            // MouseDownはItemがnullのため使用できず？
            combo.IsEnabled = false;
            if (combo.SelectedItem != null)
            {
                StackPanel stPanel = (StackPanel)combo.SelectedItem;
                if (stPanel == null)
                    return;
                combo.Items.Remove(stPanel);
                if (((Image)stPanel.Children[0]).Source == Folder)
                {   // 履歴は最後に
                    ComboBox1.Items.Add(stPanel);
                }
                else
                {   // 履歴以外は履歴の最初に
                    int i = 0;
                    foreach (var sp in ComboBox1.Items)
                    {
                        if (((Image)((StackPanel)sp).Children[0]).Source == Folder)
                            break;
                        i++;
                    }
                    combo.Items.Insert(i, stPanel);
                }
            }
            combo.IsEnabled = true;
        }

        // Dropdownで移動/リフレッシュ移動
        private void ComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Navigates to the chosen entry. Only the combo box itself as source counts, since
            // selection events of inner elements also reach here.
            if (e.Source is ComboBox)
            {
                ProgressDialog pg = new ProgressDialog();
                pg.Owner = this;
                pg.show("処理中", "移動しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);
                ComboBox combo = (ComboBox)e.Source;
                combo.IsEnabled = false;

                if (combo.SelectedItem != null)
                {
                    StackPanel stPanel = (StackPanel)combo.SelectedItem;
                    if (stPanel == null)
                        return;

                    string curPath = SelectNode.Path;
                    if (!curPath.EndsWith(@"\"))
                        curPath += @"\";

                    string path = stPanel.Tag.ToString();
                    try
                    {
                        // Choosing the entry already shown does nothing.
                        if (path != curPath)
                        {   // 違えばComboBox1.SelectedIndexを変更しない限り走ってこない
                            SelectNode.IsSelected = false;
                            DoEvents();

                            // ドライブが違う
                            if (path[0] != curPath[0])
                            {
                                foreach (var d in driveNodes)
                                {
                                    if (path.StartsWith(d[0].Path))
                                    {
                                        TreeView1.ItemsSource = d;
                                        SelectNode = d[0];
                                        DoEvents();
                                        break;
                                    }
                                }
                            }
                            var drives = (ObservableCollection<TreeNode>)TreeView1.ItemsSource;

                            // The timer is stopped so checkDir does not touch the grid while
                            // setPath replaces it.
                            if (timer1 != null)
                                timer1.Stop();

                            SetPathing = true;
                            // getNode true also reloads the children of nodes already loaded, so
                            // the tree reflects changes made since it was last shown.
                            setPath(path, drives, true);

                            if (timer1 != null)
                                timer1.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        setTextBox3(ex.Message + "\n");
                        TextBox3.ScrollToEnd();
                        showDialog("エラー", ex.Message);
                    }
                }
                combo.IsEnabled = true;

                pg.close();
            }
        }

        // フォルダ・ファイル名指定でパスを定める
        public static void setPath(string path, string name)
        {
            // Opens path and selects name there; the name is used by the next getTreeList.
            // Example: setPath(@"C:\A\", "b.txt") lists C:\A\ with b.txt selected.
            setName = name;
            // The drive collection is picked by the first three characters, so path must start
            // with a drive root such as "C:\".
            string drive = path.Substring(0, 3);
            SetPathing = true;
            foreach (var d in driveNodes)
            {
                if (d[0].Path == drive)
                {
                    setPath(path, d, false);
                    break;
                }
            }
            stGrid.Focus();
        }

        // TreeViewでのパス設定
        public static void setPath(string path, ObservableCollection<TreeNode> nodes, bool getNode)
        {
            // Walks one tree level at a time. Path must end with a backslash, because node paths
            // get one added before comparing; that also stops "C:\A\" from counting as an ancestor
            // of "C:\AB\".
            foreach (var node in nodes)
            {
                string pNode = node.Path;
                if (!pNode.EndsWith(@"\"))
                    pNode += @"\";

                if (path == pNode)
                {
                    // SetPathing is cleared before IsSelected is set, so TreeViewItem_Selected
                    // acts on this selection and getTreeList replaces the grid.
                    SetPathing = false;
                    ThreadWorking = 0;
                    node.IsSelected = true;
                    node.Nodes = win32.getNodes(node);
                    SelectNode = node;
                    // Example: "C:\" has length 3, so a drive root is always opened.
                    if (path.Length == 3) // Driveでは強制的に開く
                        node.IsExpanded = true;
                }
                else if (path.StartsWith(pNode))                               // 上位フォルダのみ展開
                {   // ここのnode.Nodesはクリックで取得しているのでパフォーマンスNG
                    var newNode = win32.getNodes(node);
                    // The collection is replaced only when a different one comes back, which keeps
                    // the view from rebuilding needlessly.
                    if (node.Nodes != newNode)
                        node.Nodes = newNode;
                    node.IsExpanded = true;
                    setPath(path, node.Nodes, getNode);
                }
                else if (getNode && node.Nodes != null)
                {   // 編集などでTreeNodeを更新
                    var newNode = win32.getNodes(node);
                    if (node.Nodes != newNode)
                        node.Nodes = newNode;
                }
            }
            // A target that is no longer in the tree, such as a deleted folder, ends the walk too.
            SetPathing = false;
        }

        // ComboBox1にアイコンと文字をリスト
        private void addComboBox(string path, ImageSource src, bool init = false, bool mark = false)
        {
            // During startup entries are appended in history order without removing duplicates or
            // touching the handler.
            if (!init)
            {
                if (ComboHandler == null)
                {
                    ComboHandler = new SelectionChangedEventHandler(ComboBox1_SelectionChanged);
                }
                else
                    ComboBox1.SelectionChanged -= ComboHandler;

                // A later visit to the same path first removes the old entry, so each path appears
                // once.
                foreach (StackPanel stPanel in ComboBox1.Items)
                {
                    if (stPanel.Tag.ToString() == path)
                    {
                        ComboBox1.Items.Remove(stPanel);
                        break;
                    }
                }
            }
            StackPanel sp = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Tag = path,
            };
            if (src == null)
            {
                // Without an icon, the drive root icon is used, e.g. "D:\Work\" uses "D:\".
                string drive = path;
                if (path.Length > 3)
                    drive = drive.Substring(0, 3);
                src = win32.GetIconSource(drive, 1);
            }
            var img = new Image
            {
                Width = 32,
                Height = 32,
                Source = src,
            };
            if (mark)
                img.Source = Folder;

            sp.Children.Add(img);
            sp.Children.Add(new Label
            {
                Content = path,
            });
            sp.Tag = path;
            // The new entry goes to the top and is selected with the handler detached, so that
            // selection does not navigate; after the handler is attached again, the menus are
            // rebuilt from the new order.
            if (init)
                ComboBox1.Items.Add(sp);
            else if (!SetPathing)
            {
                ComboBox1.Items.Insert(0, sp);
                ComboBox1.SelectedIndex = 0;
                ComboBox1.SelectionChanged += ComboHandler;
                setMenu2CopyMove();
            }
            if (fWatcher != null)
            {
                // Events are stopped before Path is changed and started again; a failure leaves
                // the watcher off.
                fWatcher.EnableRaisingEvents = false;
                fWatcher.Path = path;
                try
                {
                    fWatcher.EnableRaisingEvents = true;
                    setTextBox3("watch " + fWatcher.Path + "\n");
                    TextBox3.ScrollToEnd();
                }
                catch (Exception)
                {
                    fWatcher.EnableRaisingEvents = false;
                }
            }
        }

        // Favorite付きのMENU作成
        private void setMenu2CopyMove()
        {
            // Rebuilds the copy and move submenus of both menus: first the Mark folders from the
            // INI, then the combo box entries after the current one.
            Menu0_Copy.Items.Clear();
            Menu0_Move.Items.Clear();
            Menu2_Copy.Items.Clear();
            Menu2_Move.Items.Clear();
            var folder2 = new BitmapImage(new Uri("resources/folder2.png", UriKind.Relative));
            // INIファイル希望の数 20を超えるとダメ
            string iniPath = System.Reflection.Assembly.GetEntryAssembly().Location.Replace(".exe", ".ini");
            StringBuilder RetVal = new StringBuilder(1024);
            markNum = 0;
            // Reading stops at the first empty MarkNN key; folders that no longer exist are
            // skipped, and duplicates are found by reading the earlier keys again.
            for (int i = 1; i <= copymoveCount; i++)
            {
                win32.GetPrivateProfileString("WpfFile", "Mark" + i.ToString("0#"), "", RetVal, 1024, iniPath);
                string mark = RetVal.ToString();
                if (mark == "")
                    break;

                if (Directory.Exists(mark))
                {
                    bool dup = false;
                    for (int j = 1; j < i; j++)
                    {   // Markの被りを除外
                        win32.GetPrivateProfileString("WpfFile", "Mark" + j.ToString("0#"), "", RetVal, 1024, iniPath);
                        dup = mark == RetVal.ToString();
                        if (dup)
                            break;
                    }
                    if (!dup)
                    {
                        string menu = mark;
                        string toolmenu = null;
                        // Example: a 60-character path is shown as ".." plus its last 50
                        // characters, with the full path as tooltip.
                        if (mark.Length > 50)
                        {
                            menu = ".." + mark.Substring(mark.Length - 50);
                            toolmenu = mark;
                        }
                        // コピー
                        var img1 = new Image
                        {
                            Width = 32,
                            Height = 32,
                            Source = folder2,
                        };
                        // Every menu item carries its target folder in Tag, which
                        // MenuItemCopy_Click and MenuItemMove_Click pass on as the destination.
                        var mi1 = new MenuItem
                        {
                            Height = 32,
                            Header = menu,
                            Tag = mark,
                            ToolTip = toolmenu,
                            Icon = img1,
                            Foreground = new SolidColorBrush(Colors.Green),
                        };
                        mi1.Click += new RoutedEventHandler(MenuItemCopy_Click);
                        Menu2_Copy.Items.Add(mi1);

                        // 移動
                        var img3 = new Image
                        {
                            Width = 32,
                            Height = 32,
                            Source = folder2,
                        };
                        var mi3 = new MenuItem
                        {
                            Height = 32,
                            Header = menu,
                            Tag = mark,
                            ToolTip = toolmenu,
                            Icon = img3,
                            Foreground = new SolidColorBrush(Colors.Green),
                        };
                        mi3.Click += new RoutedEventHandler(MenuItemMove_Click);
                        Menu2_Move.Items.Add(mi3);

                        // メニュー2。上部ツールメニュー
                        // コピー
                        var img0 = new Image
                        {
                            Width = 32,
                            Height = 32,
                            Source = folder2,
                        };
                        var mi0 = new MenuItem
                        {
                            Height = 32,
                            Header = menu,
                            Tag = mark,
                            ToolTip = toolmenu,
                            Icon = img0,
                            Foreground = new SolidColorBrush(Colors.Green),
                        };
                        mi0.Click += new RoutedEventHandler(MenuItemCopy_Click);
                        Menu0_Copy.Items.Add(mi0);

                        // 移動
                        var img2 = new Image
                        {
                            Width = 32,
                            Height = 32,
                            Source = folder2,
                        };
                        var mi2 = new MenuItem
                        {
                            Height = 32,
                            Header = menu,
                            Tag = mark,
                            ToolTip = toolmenu,
                            Icon = img2,
                            Foreground = new SolidColorBrush(Colors.Green),
                        };
                        mi2.Click += new RoutedEventHandler(MenuItemMove_Click);
                        Menu0_Move.Items.Add(mi2);
                        markNum++;
                    }
                }
            }

            // Starts at index 1, skipping the folder now shown at index 0.
            for (int i = 1; i < ComboBox1.Items.Count; i++)
            {
                string path = ((StackPanel)ComboBox1.Items[i]).Tag.ToString();
                string menu = path;
                string toolmenu = null;
                if (path.Length > 50)
                {
                    menu = ".." + path.Substring(path.Length - 50);
                    toolmenu = path;
                }
                // コピー
                var img1 = new Image
                {
                    Width = 32,
                    Height = 32,
                    Source = Folder,
                };
                var mi1 = new MenuItem
                {
                    Height = 32,
                    Header = menu,
                    Tag = path,
                    ToolTip = toolmenu,
                    Icon = img1
                };
                mi1.Click += new RoutedEventHandler(MenuItemCopy_Click);
                Menu2_Copy.Items.Add(mi1);

                // 移動
                var img3 = new Image
                {
                    Width = 32,
                    Height = 32,
                    Source = Folder,
                };
                var mi3 = new MenuItem
                {
                    Height = 32,
                    Header = menu,
                    Tag = path,
                    ToolTip = toolmenu,
                    Icon = img3
                };
                mi3.Click += new RoutedEventHandler(MenuItemMove_Click);
                Menu2_Move.Items.Add(mi3);

                // メニュー2。上部ツールメニュー
                var img0 = new Image
                {
                    Width = 32,
                    Height = 32,
                    Source = Folder,
                };
                var mi0 = new MenuItem
                {
                    Height = 32,
                    Header = menu,
                    Tag = path,
                    ToolTip = toolmenu,
                    Icon = img0,
                };
                mi0.Click += new RoutedEventHandler(MenuItemCopy_Click);
                Menu0_Copy.Items.Add(mi0);

                // 移動
                var img2 = new Image
                {
                    Width = 32,
                    Height = 32,
                    Source = Folder,
                };
                var mi2 = new MenuItem
                {
                    Height = 32,
                    Header = menu,
                    Tag = path,
                    ToolTip = toolmenu,
                    Icon = img2,
                };
                mi2.Click += new RoutedEventHandler(MenuItemMove_Click);
                Menu0_Move.Items.Add(mi2);

                // Example: with copymoveCount 10, entries 1 to 9 are added, nine in all.
                if (i == copymoveCount - 1)
                    break;
            }
        }

        // ダブルクリックでフォルダに移動(ファイルは使用しない)
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only folder rows react: the matching child node is selected, which lists it through
            // the tree selection handler.
            if (e.Source is ListViewItem)
            {
                var data = (ListViewData)((ListViewItem)e.Source).Content;
                if (data.DirSize[0] != '<')
                    return;

                SelectNode.IsSelected = false;
                foreach (var dir in SelectNode.Nodes)
                {
                    if (dir.Name == data.Name)
                    {
                        dir.IsSelected = true;
                        return;
                    }
                }
            }
        }

        // Folderの展開　最初しか取得しないのでRefresh必要
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
        }

        // TreeNodeをFolderの選択で取得
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // The Selected event bubbles through nested items, so only the item that raised it is
            // handled.
            if (e.Source is TreeViewItem)
            {
                TreeViewItem tvi = e.Source as TreeViewItem;
                tvi.BringIntoView();
                var node = (TreeNode)tvi.DataContext;
                // Selections made while SetPathing is set are ignored here; setPath clears it
                // before selecting its target.
                if (node.IsSelected && !SetPathing)
                {
                    string path = node.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";
                    TextBox4.Text = path + " ...";
                    setTextBox3("cd " + path + "\n");
                    getTreeList(path, node);
                    TextBox3.ScrollToEnd();
                }
            }
        }

        // TextBox3にログメッセージ
        private void setTextBox3(string log)
        {
            // ログファイルにも出力
            if (debugLog != null)
            {
                // Flushed after every line so the log survives a crash.
                debugLog.Write(log);
                debugLog.Flush();
            }

            // The whole text is rebuilt on each append, so the box grows for the life of the
            // window.
            var sb = new StringBuilder(TextBox3.Text);
            sb.Append(log);
            TextBox3.Text = sb.ToString();
        }

        // TextBox4(パス フォルダ数 ファイル数 合計サイズ 例: C:\a\ 10 0 2M)
        private void setTextBox4(int dirs = -1, int files = -1, long sizes = -1)
        {
            // Moving the caret to the end and scrolling to rectText4.Right keeps the end of a long
            // status line visible.
            TextBox4.Text = win32.GetTextBox4(dirs, files, sizes);
            TextBox4.CaretIndex = TextBox4.Text.Length;
            TextBox4.ScrollToHorizontalOffset(rectText4.Right);
        }

        public static string getGridSort()
        {
            return gridSort;
        }

        // ListView sort
        private async void DataGrid1_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorts the grid itself: WPF sorting is cancelled with Handled, and a new list is
            // built on a worker task with the win32 insert helpers.
            var sortDir = e.Column.SortDirection;
            // Any running background work is stopped and then claimed, so the worker below can be
            // cancelled the same way.
            StopWorking();                              // 操作中なら中止させる
            ThreadWorking = 1;
            e.Handled = true;

            // The toggled direction is replaced in each known column case: Date is always
            // descending and the others always ascending.
            if (sortDir == ListSortDirection.Ascending)
                sortDir = ListSortDirection.Descending;
            else
                sortDir = ListSortDirection.Ascending;
            var org = (ObservableCollection<ListViewData>)DataGrid1.ItemsSource;
            ListViewData.OldData = null;
            string col = e.Column.SortMemberPath;
            ProgressBar1.IsIndeterminate = true;

            var dst = await Task.Run(()=> 
            {
                var litems = new ObservableCollection<ListViewData>();
                int startIndex = 0;
                switch (col)
                {
                    case "Name":
                        sortDir = ListSortDirection.Ascending;
                        foreach (var li in org)
                        {
                            // Folders are inserted into range 0..startIndex and files into
                            // startIndex..Count, so folders stay ahead of files.
                            if (li.DirSize[0] == '<')               // dirsはstartIndexにInsert
                            {
                                win32.InsertList(litems, li, 0, startIndex, sortDir == ListSortDirection.Ascending);
                                startIndex++;
                            }
                            else
                            {
                                win32.InsertList(litems, li, startIndex, litems.Count, sortDir == ListSortDirection.Ascending);
                            }
                            if (ThreadWorking == -1)
                                break;
                        }
                        break;
                    case "DirSize":
                        sortDir = ListSortDirection.Ascending;
                        foreach (var li in org)
                        {
                            // For DirSize, folders are passed the whole current range and files
                            // start at startIndex.
                            if (li.DirSize[0] == '<')   // Insert後にdirsのみstartIndexにInsert
                            {
                                win32.InsertListDir(litems, li, 0, litems.Count, sortDir == ListSortDirection.Ascending);
                                startIndex++;
                            }
                            else
                            {
                                win32.InsertListSize(litems, li, startIndex, litems.Count, sortDir == ListSortDirection.Ascending);
                            }
                            if (ThreadWorking == -1)
                                break;
                        }
                        break;
                    case "Attr":
                        sortDir = ListSortDirection.Ascending;
                        foreach (var li in org)
                        {
                            if (li.DirSize[0] == '<')
                            {
                                win32.InsertListAttr(litems, li, 0, startIndex, sortDir == ListSortDirection.Ascending);
                                startIndex++;
                            }
                            else
                            {
                                win32.InsertListAttr(litems, li, startIndex, litems.Count, sortDir == ListSortDirection.Ascending);
                            }
                            if (ThreadWorking == -1)
                                break;
                        }
                        break;
                    case "Date":
                        sortDir = ListSortDirection.Descending;
                        foreach (var li in org)
                        {
                            if (li.DirSize[0] == '<')
                            {
                                win32.InsertListDate(litems, li, 0, startIndex, sortDir == ListSortDirection.Ascending);
                                startIndex++;
                            }
                            else
                            {
                                win32.InsertListDate(litems, li, startIndex, litems.Count, sortDir == ListSortDirection.Ascending);
                            }
                            if (ThreadWorking == -1)
                                break;
                        }
                        break;
                    default:
                        litems = null;
                        break;
                }
                return litems;
            });

            // If another operation stopped this one meanwhile, ThreadWorking is no longer 1 and
            // the built list is dropped; an unknown column gives null and leaves the grid as is.
            if (ThreadWorking == 1)
            {
                if (dst != null)
                {
                    DataGrid1.ItemsSource = dst;
                    // The new sort is remembered so checkDir inserts new entries at matching
                    // positions.
                    gridSort = col;
                    setSortmark();
                }
            }
            ProgressBar1.IsIndeterminate = false;
            ThreadWorking = 0;
        }

        // Double clickでfile実行
        private void DataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is DataGrid)
            {
                execItem((DataGrid)e.Source);
            }
        }

        // キー入力:未使用
        private void DataGrid1_KeyUp(object sender, KeyEventArgs e)
        {

        }

        // キー入力:未使用
        private void DataGrid1_KeyDown(object sender, KeyEventArgs e)
        {

        }

        // キー入力:Preview中で判定する
        private void DataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the preview stage so Enter runs the current row instead of the grid
            // moving to the next row.
            if (e.Key == Key.Return)
            {   // DataGrid上で実行
                e.Handled = true;
                if (e.Source is DataGrid)
                {
                    execItem((DataGrid)e.Source);
                }
            }
            else if (e.Key == Key.C)
            {   // CaptlerのCtrl+A Ctrl+CでDataGridを動かしたくない
                e.Handled = true;
            }

            switch (e.Key)
            {
                case Key.F2:                                // F2 名前を変更
                    this.Menu_Rename();
                    break;
                case Key.F3:                                // F3 検索フォルダ・ファイル
                    this.Menu_Find();
                    break;
                case Key.F5:                                // F5 再表示
                    this.Menu_Refresh(true);
                    break;
                case Key.Delete:                            // Delete(ShiftでDelメニューを無視する) 削除
                    this.Menu_Del();
                    break;
                // Ctrl is checked from the keyboard state, so either Ctrl key together with N
                // copies the name.
                case Key.N:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        this.Menu_NameCopy();               // Ctrl-N 名前クリップ
                    break;
                case Key.F4:
                    break;
                default:
                    break;
            }
        }

        // ファイル(フォルダ)を実行
        private void execItem(DataGrid dt)
        {
            // Acts on the current row: a folder is opened in the tree, a file is started.
            var item = (ListViewData)dt.CurrentItem;
            if (item != null)
            {
                if (item.DirSize[0] == '<')
                {
                    bTreeList = true;
                    string path = SelectNode.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";

                    // A folder already deleted on disk makes the current node be selected again,
                    // which lists the folder afresh.
                    if (!Directory.Exists(path + item.Name))
                    {   // タイマ更新で消えていたら、フォルダとTreeNodeとComboで最新化
                        SelectNode.IsSelected = false;
                        SelectNode.IsSelected = true;
                        return;
                    }

                    SelectNode.IsSelected = false;
                    // Children are loaded first when the node was never expanded, so the loop
                    // below can find the folder.
                    if (SelectNode.Nodes == null)
                        SelectNode.Nodes = win32.getNodes(SelectNode);
                    SelectNode.IsExpanded = true;
                    foreach (var node in SelectNode.Nodes)
                    {
                        // Child paths have no trailing backslash, e.g. "C:\A\" + "B" gives
                        // "C:\A\B".
                        if (node.Path == path + item.Name)
                        {
                            node.IsSelected = true;
                            break;
                        }
                    }
                }
                else
                {
                    string path = SelectNode.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";

                    if (!File.Exists(path + item.Name))
                    {   // タイマ更新で消えていたら、フォルダとTreeNodeとComboで最新化
                        Menu_Refresh(false);
                        return;
                    }
                    // The program starts with the file's folder as working directory, which is set
                    // back to C:\ afterwards even when starting fails.
                    Directory.SetCurrentDirectory(path);
                    setTextBox3("exec " + path + item.Name + "\n");
                    try
                    {
                        Process.Start(path + item.Name);
                    }
                    catch (Exception ex)
                    {
                        setTextBox3(ex.Message + "\n");
                    }
                    finally
                    {
                        Directory.SetCurrentDirectory(@"C:\");
                    }
                    TextBox3.ScrollToEnd();
                }
                dt.Focus();
            }
        }

        // 文字が変わったらFilter収集
        private async void TextBox1_KeyUp(object sender, KeyEventArgs e)
        {
            var keyData = e.Key;
            if (keyData == Key.Return)
            {   // 毎文字Filterは時間がかかるのでenterのみとする
                // Only Enter applies the filter, and only when the text differs from the last
                // applied one.
                if (oldTextBox1 != TextBox1.Text)
                {
                    ProgressBar1.IsIndeterminate = true;

                    string path = SelectNode.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";

                    ProgressDialog pg = new ProgressDialog();
                    pg.Owner = this;
                    pg.show("処理中", "取得しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);

                    string txt = TextBox1.Text.ToLower();
                    // The listing runs on a worker task with the lower-cased filter text.
                    int iret = await Task.Run(() => win32.GetListViewData(path, SelectNode.Nodes, txt));

                    pg.close();
                    if (iret != -1)
                    {
                        if (iret == 1)
                            SelectNode.Nodes = win32.GetNodes();
                        DataGrid1.ItemsSource = win32.GetListViewData();
                        setTextBox4();

                        // Updated only after a successful listing, so a failed one is retried on
                        // the next Enter.
                        oldTextBox1 = TextBox1.Text;    // timerチェックで再作成しないように
                    }

                    ProgressBar1.IsIndeterminate = false;
                }
            }
        }

        //マウス移動
        private void DataGrid1_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is DataGrid)
            {
                var dataGrid = sender as DataGrid;
                //読み込んだPOINTクラスの値(==検査個所)をXYに格納
                Point point = e.GetPosition(dataGrid);
                // Finds the WrapPanel under the mouse pointer, if any.
                var wrap = GetDataGridElement<WrapPanel>(dataGrid, point); //その座標にあるオブジェクトを返す
                if (wrap != null)
                {
                    try
                    {   // 列幅が短いときに名前をTooltip
                        // The first child is expected to be a Label whose Tag holds the full name;
                        // anything else is ignored by the catch.
                        var label = (Label)wrap.Children[0];
                        wrap.ToolTip = label.Tag.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // 指定可視要素の親要素から対象の型の要素を検索して返す
        private T GetDataGridElement<T>(DataGrid dataGrid, Point point)
        {
            // Returns default(T), null for classes, when nothing is hit or no ancestor is a T.
            T parent = default(T);
            //判別しながら親要素を辿って、最初に見つかった親要素を返す
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(dataGrid, point);
            if (!(hitTestResult is null))
            {
                // Walks from the hit element up the visual parents and stops at the first T.
                for (DependencyObject target = hitTestResult.VisualHit; target != null; target = VisualTreeHelper.GetParent(target))
                {
                    if (target is T)
                    {
                        // The cast goes through object because a generic T cannot be cast from
                        // DependencyObject directly.
                        parent = (T)(object)target;
                        break;
                    }
                }
            }
            return parent;
        }
    
        // ListViewItemのCheckedごとに行われる 文字の色や太さはXAML参照
        private void DataGrid1_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (sender is DataGrid)
            {
                var items = (sender as DataGrid).SelectedItems;
                int count = items.Count;

                // The selected count shows in TextBox2 and switches the item menus of both menus
                // on or off.
                TextBox2.Text = count.ToString();

                Menu2_Send.IsEnabled = Menu2_NameCopy.IsEnabled = Menu2_Info.IsEnabled = count > 0;

                bool flg = count > 0;
                Menu2_Rename.IsEnabled = flg;
                Menu2_Move.IsEnabled = flg;
                Menu2_Copy.IsEnabled = flg;
                Menu2_Del.IsEnabled = flg;
                Menu2_Check.IsEnabled = flg;

                string path = SelectNode.Path;
                if (!path.EndsWith(@"\"))
                    path += @"\";
                // Up is enabled only below a drive root: "C:\" has length 3, "C:\A\" has 5.
                Menu2_Up.IsEnabled = path.Length > 3;

                Menu0_Info.IsEnabled = Menu0_NameCopy.IsEnabled = Menu0_Send.IsEnabled = count > 0;

                Menu0_Rename.IsEnabled = flg;
                Menu0_Move.IsEnabled = flg;
                Menu0_Copy.IsEnabled = flg;
                Menu0_Del.IsEnabled = flg;
                Menu0_Check.IsEnabled = flg;

                Menu0_Up.IsEnabled = path.Length > 3;

                // Headerを矢印付きにするにはDataGridSortingEventArgsで変更が必要
                if (gridSort != "")
                {
                    foreach (var col in DataGrid1.Columns)
                    {
                        if (col.SortMemberPath == gridSort)
                        {
                            // 降順で終わりのみNewestで、残り＋Nameは昇順
                            if (gridSort != "Date")
                                col.SortDirection = ListSortDirection.Ascending;
                            else
                                col.SortDirection = ListSortDirection.Descending;
                            break;
                        }
                    }
                }
                // 取得選択をすべて解除
                foreach (var item in DataGrid1.Items)
                {
                    ((ListViewData)item).IsSelected = false;
                }
                // 選択行を選択状態に
                foreach (var item in DataGrid1.SelectedItems)
                {
                    ((ListViewData)item).IsSelected = true;
                }
            }
        }

        // Menu
        private void DataMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the item's header text, so a header must match its case string
            // exactly; changing a header or its shortcut text in the XAML disconnects the item.
            MenuItem mi = (MenuItem)sender;
            var item = mi.Header.ToString();
            switch (item)
            {
                default:
                    break;
                // 最新化　Refresh
                case "最新化(_F) F5":
                    this.Menu_Refresh(true);
                    break;
                // 上へ　Up
                case "上へ(_U)":
                    this.Menu_Up();
                    break;
                // 名前をコピー　Copy Name
                case "名前をコピー(_N) Ctrl+N":
                    this.Menu_NameCopy();
                    break;
                // すべて選択 Check all
                case "すべて選択(_A) Ctrl+A":
                    this.Menu_Check();
                    break;
                // フォルダ・ファイル検索
                case "フォルダ・ファイル検索(_O) F3":
                    this.Menu_Find();
                    break;
                // フォルダ作成、新規作成　New folder, file
                case "フォルダ作成(_M)":
                    this.Menu_Folder();
                    break;
                // 削除　Delete
                case "削除(_K) Del":
                    this.Menu_Del();
                    break;
                // 名前の変更　Rename
                case "名前の変更(_R) F2":
                    this.Menu_Rename();
                    break;
                // ここに展開
                case "すべて解凍削除(_E)":
                    this.Menu_Extract();
                    break;
                // プロパティ
                case "プロパティ(_I)":
                    // The item name is passed so Menu_Info can tell the tree menu's Menu1_Info
                    // apart from the grid menus.
                    this.Menu_Info(mi.Name);
                    break;
                // 変更履歴
                case "変更履歴(_A)":
                    this.Menu_About();
                    break;
                // ここでDos窓
                case "ここからDOS窓(_D)":
                    this.Menu_Dos();
                    break;
            }
        }

        // ZipのAuto解凍
        private async void Menu_Extract()
        {
            // Extracts every entry of every zip in the current folder into that folder and then
            // sends the zips to the recycle bin.
            string path = SelectNode.Path;
            if (!path.EndsWith(@"\"))
                path += @"\";

            // 操作前に確認
            int cnt = 0;
            string mess = "";
            foreach (var f in Directory.EnumerateFiles(path, @"*.zip"))
            {
                string fname = f.Substring(f.LastIndexOf(@"\") + 1);
                // Only the first 20 names are listed in the confirmation, but cnt counts them all.
                if (cnt < 20)
                    mess += fname + "\n";
                cnt++;
            }
            var dialog = new Dialog();
            if (cnt == 0)
            {
                dialog.show("エラー", "zipファイルがありません", new List<string>() { " OK " }, TintColor, true, null, "50", 600, 300);
                dialog.Close();
                return;
            }
            string mes = path + "の以下のファイル " + cnt.ToString() + " を解凍して削除しますか\n" + mess;
            // Index 0 is the first button, so only Yes goes on.
            int iret = dialog.show("確認", mes, new List<string>() { " Yes ", " N o " }, TintColor, true, this, "50", 600, 300);
            dialog.Close();
            if (iret == 0)
            {
                ProgressBar1.IsIndeterminate = true;
                ThreadWorking = 1;
                setTextBox3("extract " + path + "\n");
                TextBox3.ScrollToEnd();

                string errmes = await Task.Run(()=> 
                {
                    string err = "";
                    try
                    {
                        var flist = new List<string>();
                        // Example: "C:\Pics\" gives base name "Pics", and entries become
                        // Pics0001.jpg, Pics0002.png and so on.
                        string name = path;
                        name = name.Substring(0, name.Length - 1);
                        int seek = name.LastIndexOf(@"\");
                        name = name.Substring(seek+1);
                        // Numbering runs across all zips, so entries from different archives never
                        // take the same name.
                        int num = 1;
                        foreach (string file in Directory.EnumerateFiles(path, @"*.zip"))
                        {
                            using (var f = System.IO.Compression.ZipFile.OpenRead(file))
                            {
                                foreach (System.IO.Compression.ZipArchiveEntry f2 in f.Entries)
                                {
                                    string ext = "";
                                    seek = f2.Name.LastIndexOf(".");
                                    if (seek != -1)
                                        ext = f2.Name.Substring(seek);
                                    System.IO.Compression.ZipFileExtensions.
                                        ExtractToFile(f2, path + name + num.ToString("0000") + ext, true);
                                    num++;
                                }
                            }
                            flist.Add(file);
                        }
                        // Zips are deleted only after all of them were extracted; an exception
                        // skips the deletion and its message is returned.
                        foreach (var fname in flist)
                        {   // ここでのファイル名リストのためDelSelectItems()を利用しない
                            FileSystem.DeleteFile(fname, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        }
                    }
                    catch (Exception e)
                    {
                        err = e.Message;
                    }
                    return err;
                });

                ThreadWorking = 0;
                ProgressBar1.IsIndeterminate = false;
                if (errmes != "")
                    showDialog("エラー", errmes); // 64文字以上パスはエラーになる

                // もし現在パスだったら
                Menu_Refresh(false);
            }
        }

        // ここでCMD.EXE
        private void Menu_Dos()
        {
            Process p = new Process();
            // Opens cmd.exe in the current folder.
            p.StartInfo.FileName = @"C:\WINDOWS\System32\cmd.exe";
            string path = SelectNode.Path;
            if (!path.EndsWith(@"\"))
                path += @"\";
            p.StartInfo.WorkingDirectory = path;
            p.StartInfo.UseShellExecute = false;
            p.Start();
        }

        // Refreshに移動, getNodeはTreeNode更新(Treeクリック/ComboBox移動/操作時)
        private async void Menu_Refresh(bool getNode)
        {
            // Reloads the current folder: background work and the timer are stopped, the current
            // node is deselected, and setPath selects it again from its drive root.
            ProgressBar1.IsIndeterminate = true;
            StopWorking();                                  // 操作中なら中止させる

            if (timer1 != null)
                timer1.Stop();

            string path = SelectNode.Path;
            SelectNode.IsSelected = false;
            if (!path.EndsWith(@"\"))
                path += @"\";
            ObservableCollection<TreeNode> nodes = null;
            // Picks the drive collection whose root Name begins the path.
            foreach (var d in driveNodes)
            {
                if (path.StartsWith(d[0].Name))
                {
                    nodes = d;
                    break;
                }
            }

            // Stored in pgDialog so the listing started by setPath reuses this dialog.
            pgDialog = new ProgressDialog();
            pgDialog.Owner = this;
            pgDialog.show("処理中", "取得しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);

            // setPath runs on a worker task; SetPathing is set first so nothing replaces the grid
            // before the target is reached.
            await Task.Run(()=>
            {
                bTreeList = false;
                SetPathing = true;
                setPath(path, nodes, getNode);
            });
            TextBox3.ScrollToEnd();
            setSortmark();

            if (pgDialog != null)
            {
                pgDialog.close();
                pgDialog = null;
            }

            if (timer1 != null)
                timer1.Start();

            ProgressBar1.IsIndeterminate = false;
            // Focus is taken back once everything else has finished.
            Focus();                                            // 他タスク終了後Focusをきれないよう
        }

        // Up上に移動
        private async void Menu_Up()
        {
            string path = SelectNode.Path;
            // Directory.GetParent returns null for a drive root such as "C:\", so nothing happens
            // there.
            var pdir = Directory.GetParent(path);
            if (pdir == null)                                       // もともとドライブが起動時
                return;

            if (path.Length > 3)
            {
                ProgressBar1.IsIndeterminate = true;
                StopWorking();                                      // 操作中なら中止させる
                if (timer1 != null)
                    timer1.Stop();

                SelectNode.IsSelected = false;
                if (!path.EndsWith(@"\"))
                    path += @"\";

                ObservableCollection<TreeNode> nodes = null;
                foreach (var d in driveNodes)
                {
                    if (path.StartsWith(d[0].Name))
                    {
                        nodes = d;
                        break;
                    }
                }
                var pg = new ProgressDialog();
                pg.Owner = this;
                pg.show("処理中", "取得しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);

                // Example: "C:\A\B\" gives stI at the backslash before B, so selItem is "B" and
                // path becomes "C:\A\".
                int stI = path.LastIndexOf(@"\", path.Length - 2);
                string selItem = path.Substring(stI + 1);
                selItem = selItem.Replace(@"\", "");
                path = path.Substring(0, stI + 1);

                await Task.Run(() =>
                {
                    bTreeList = false;
                    SetPathing = true;
                    setPath(path, nodes, false);
                });
                TextBox3.ScrollToEnd();
                pg.close();
                setSortmark();

                // Cleared here because StopWorking above waited for 0 and nothing else claimed it.
                ThreadWorking = 0;
                addComboBox(path, null);

                if (timer1 != null)
                    timer1.Start();

                ProgressBar1.IsIndeterminate = false;

                // The folder just left is selected and scrolled into view in the parent's listing.
                foreach (var litem in ((ObservableCollection<ListViewData>)DataGrid1.ItemsSource))
                {
                    if (litem.Name == selItem)
                    {
                        DataGrid1.SelectedItem = litem;
                        DataGrid1.ScrollIntoView(litem);
                        break;
                    }
                }
            }
            Focus();
        }

        // NameをCopy
        private void Menu_NameCopy()
        {
            // listのfocusedのアイテムのNameをclipに入れる
            if (DataGrid1.Items.Count > 0 && DataGrid1.SelectedItems.Count > 0)
            {
                // Copies the full path of the first entry in SelectedItems.
                var data = (ListViewData)DataGrid1.SelectedItems[0];
                string path = SelectNode.Path;
                if (!path.EndsWith(@"\"))
                    path += @"\";
                System.Windows.Clipboard.SetDataObject(path + data.Name);
            }
        }

        // すべて指定
        private void Menu_Check()
        {
            if (DataGrid1.Items.Count > 0)
            {
                // Select all goes through the grid, whose SelectedCellsChanged handler then sets
                // the IsSelected flags.
                DataGrid1.SelectAll();
                DataGrid1.UpdateLayout();
            }
        }

        // フォルダ作成 "フォルダ作成(_M)"
        private async void Menu_Folder()
        {
            InputDialog inpDialog = new InputDialog();
            // The dialog returns the entered names as an array, or null when cancelled.
            string[] inps = inpDialog.show("フォルダ作成", "作成するフォルダ名を入力してください",
                                        TintColor, "./Resources/folderi.png", "",
                                        Visibility.Collapsed, null, 450, 250, "36");
            inpDialog.Close();
            if (inps != null)
            {
                ProgressBar1.IsIndeterminate = true;
                StopWorking();                                  // 操作中なら中止させる
                ThreadWorking = 1;

                string path = SelectNode.Path;
                if (!path.EndsWith(@"\"))
                    path += @"\";
                string log = await Task.Run(() => 
                {
                    string mess = "";
                    try
                    {
                        foreach (var inp in inps)
                        {
                            // Names that already exist as a file or folder are skipped without a
                            // message.
                            if (!File.Exists(path + inp) && !Directory.Exists(path + inp))
                            {
                                mess += "mkdir " + path + inp + "\n";
                                Directory.CreateDirectory(path + inp);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Log lines end with newlines and an error message follows a tab, so
                        // splitting on the tab gives one part on success and two when an error
                        // stopped the loop, e.g. "mkdir C:\A\x\n\tAccess denied".
                        mess += "\t" + e.Message;
                    }
                    return mess;
                });
                ThreadWorking = 0;
                string[] buf = log.Split('\t');
                if (buf.Length == 1)
                {
                    setTextBox3(buf[0]);
                }
                else
                {
                    setTextBox3(log.Replace("\t", "\n"));
                    showDialog("エラー", buf[1]);
                }
                TextBox3.ScrollToEnd();
                Menu_Refresh(false);

                ProgressBar1.IsIndeterminate = false;
            }
        }

        // "削除(_K) Del"
        private async void Menu_Del()
        {
            // 選択されているファイルをごみ箱へ移動する
            if (DataGrid1.SelectedItems != null)
            {
                int count = 0;
                var dirs = new List<string>();
                var files = new List<string>();
                string list = "";
                // Rows are taken in grid order from the IsSelected flags.
                foreach (ListViewData item in DataGrid1.Items)
                {   // リストの最初から対象アイテムを探す
                    if (item.IsSelected)
                    {
                        string path = SelectNode.Path;
                        if (!path.EndsWith(@"\"))
                            path += @"\";
                        path += item.Name;
                        if (item.DirSize[0] == '<')
                            dirs.Add(path);
                        else
                            files.Add(path);

                        count++;
                        // Paths of the first 19 selected items are listed, and "..." follows once
                        // the count passes 20.
                        if (count < 20)
                        {
                            list = list + path + "\n";
                        }
                    }
                }
                if (count == 0)
                    return;
                if (count > 20)
                    list += "...\n";

                // 操作前に確認
                string mes = "以下のフォルダ " + dirs.Count.ToString() + " ファイル " + files.Count.ToString() + " を削除します\n" + list;
                var dialog = new Dialog();
                var ret = dialog.show("確認", mes, new List<string>() { " Yes ", " N o " }, TintColor, true, this, "50", 600, 300);
                dialog.Close();

                if (ret == 0)
                {
                    ProgressBar1.IsIndeterminate = true;

                    var pg = new ProgressDialog();
                    pg.Owner = this;
                    pg.show("処理中", "削除しています。。。", TintColor, "./Resources/dell.png", "", "", "25", 400, 150);

                    StopWorking();
                    ThreadWorking = 1;

                    string log = await Task.Run(() => {
                        // 削除を考える
                        string mess = "";
                        try
                        {
                            int curr = 1;
                            int total = dirs.Count + files.Count;
                            // Folders go to the recycle bin before files; the first exception
                            // stops the rest.
                            foreach (var item in dirs)
                            {   // 対象のフォルダ削除
                                mess += "delete " + item + "\n";
                                FileSystem.DeleteDirectory(item, UIOption.OnlyErrorDialogs,
                                                         RecycleOption.SendToRecycleBin,
                                                         UICancelOption.DoNothing);
                                // Progress text is updated for each item from the worker task.
                                pg.SetMess("削除しています " + curr.ToString() + "/" + total.ToString()) ;
                                curr++;
                            }
                            foreach (var item in files)
                            {   // 対象のファイル削除
                                mess += "delete " + item + "\n";
                                FileSystem.DeleteFile(item, UIOption.OnlyErrorDialogs,
                                                      RecycleOption.SendToRecycleBin,
                                                      UICancelOption.DoNothing);
                                pg.SetMess("削除しています " + curr.ToString() + "/" + total.ToString());
                                curr++;
                            }
                        }
                        catch (Exception e)
                        {
                            mess += "\t" + e.Message;
                        }
                        return mess;
                    });
                    pg.close();
                    ProgressBar1.IsIndeterminate = false;
                    ThreadWorking = 0;
                    string[] buf = log.Split('\t');
                    if (buf.Length == 1)
                    {
                        setTextBox3(buf[0]);
                    }
                    else
                    {
                        setTextBox3(log.Replace("\t", "") + "\n");
                        showDialog("エラー", buf[1]); // 64文字以上パスはエラーになる
                    }
                    TextBox3.ScrollToEnd();
                    Menu_Refresh(false);
                }
                ProgressBar1.IsIndeterminate = false;
            }
        }

        // フォルダの検索
        private void Menu_Find()
        {
            if (seDialog != null && seDialog.Running)
            {
                seDialog.Focus();
                return;
            }

            if (seDialog == null ||
                (seDialog != null && !seDialog.Running))
            {
                seDialog = new SearchDialog();
                seDialog.show("検索", TintColor, SelectNode.Path);
            }
        }

        // ファイルの名前変更
        private async void Menu_Rename()
        {
            // 選択されているフォルダ・ファイルの名前を変更する
            if (DataGrid1.SelectedItems != null)
            {
                string itNames = "";
                // Sized from SelectedItems but filled from the IsSelected flags in grid order; j
                // counts the names found.
                string[] org = new string[DataGrid1.SelectedItems.Count];
                int j = 0;
                foreach (ListViewData item in DataGrid1.Items)
                {   // リストの最初から対象アイテムを探す
                    if (item.IsSelected)
                    {
                        itNames += item.Name + "\n";
                        org[j++] = item.Name;
                    }
                }
                if (j == 0)
                    return;
                // 入力ダイアログを使って、名前の変更
                InputDialog inpDialog = new InputDialog();
                string[] inps = inpDialog.show("名前の変更", "変更するフォルダ名ファイル名を入力してください", 
                                                TintColor,"./Resources/fname.png", itNames,
                                                Visibility.Visible, null, 450, 250, "36");
                inpDialog.Close();
                if (inps != null)
                {
                    // New names pair with old names by position; fewer lines than selected items
                    // are refused.
                    if (inps.Length < DataGrid1.SelectedItems.Count)
                    {
                        showDialog("エラー", "変更する項目が足りません");
                        return;
                    }
                    ProgressBar1.IsIndeterminate = true;
                    StopWorking();
                    ThreadWorking = 1;
                    string log = await Task.Run(()=> 
                    {
                        string mess = "";
                        try
                        {
                            string path = SelectNode.Path;
                            if (!path.EndsWith(@"\"))
                                path += @"\";

                            for (int i = 0; i < org.Length; i++)
                            {
                                // Example: old "a.txt","b.txt" with new "a.txt","c.txt" renames
                                // only b.txt to c.txt.
                                if (org[i] != inps[i])
                                {
                                    mess += "rename " + path + org[i] + " " + path + inps[i] + "\n";
                                    // Folders and files need different move calls, decided by
                                    // whether the old name is a folder.
                                    if (Directory.Exists(path + org[i]))
                                    {
                                        Directory.Move(path + org[i], path + inps[i]);
                                    }
                                    else
                                    {
                                        File.Move(path + org[i], path + inps[i]);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            mess +="\t" + e.Message;
                        }
                        return mess;
                    });

                    ThreadWorking = 0;
                    string[] buf = log.Split('\t');
                    if (buf.Length == 1)
                    {
                        setTextBox3(buf[0]);
                    }
                    else
                    {
                        setTextBox3(log.Replace("\t", "") + "\n");
                        showDialog("エラー", buf[1]);
                    }
                    TextBox3.ScrollToEnd();
                    Menu_Refresh(false);
                    ProgressBar1.IsIndeterminate = false;
                }
            }
        }

        // Copy
        private void MenuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem)
            {
                if (DataGrid1.SelectedItems != null)
                { 
                     // The menu item's Tag holds the destination folder.
                     string path = ((MenuItem)e.Source).Tag.ToString();
                     Menu_CopyMove(path, "コピー");
                }
            }
        }

        // Move
        private void MenuItemMove_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem)
            {
                if (DataGrid1.SelectedItems != null)
                {
                    string path = ((MenuItem)e.Source).Tag.ToString();
                    Menu_CopyMove(path, "移動");
                }
            }
        }

        // Copy/Move共通 コピーダイアログ対応
        private async void Menu_CopyMove(string send, string mode)
        {
            // キャンセルないからここで上書き確認
            string[] org = new string[DataGrid1.SelectedItems.Count];
            int i = 0;
            int iret = -1;
            int[] opts = new int[org.Length];
            bool bGet = false;        // フォルダがあった場合はリストアップの更新が必要
            foreach (ListViewData item in DataGrid1.SelectedItems)
            {   // 要素のdata.Indexは使用しない
                bool flg = false;
                // Any folder in the selection makes the final refresh reload tree nodes as well.
                if (item.DirSize[0] == '<')
                {
                    flg = Directory.Exists(send + item.Name);
                    bGet = true;
                }
                else
                    flg = File.Exists(send + item.Name);
                if (flg)
                {   // 送り先に同じファイル・フォルダがあったら以下から変更
                    // Only the first conflict asks; its answer of 0 Overwrite, 1 Copy or 2 Cancel
                    // applies to every later conflict, and rows without a conflict keep 0.
                    if (iret == -1)
                    {   // Overwrite/Copy/Cancel
                        var dialog = new Dialog();
                        iret = dialog.show("問い合わせ", "送り先に同じフォルダまたはファイルがあります\n上書きしますか(Overwrite)/別名(コピー＋)しますか(Copy)/この操作をキャンセルしますか(Cancel)\n"
                                                    + send + item.Name, new List<string>() { "Overwrite", "Copy", "Cancel" }, TintColor, true, null, "50", 600, 300);
                        dialog.Close();
                    }
                    opts[i] = iret;
                }
                org[i++] = item.Name;
            }
            // Cancel ends the whole operation before anything is copied or moved.
            if (iret == 2)
                return;

            ProgressBar1.IsIndeterminate = true;
            StopWorking();
            ThreadWorking = 1;

            string path = SelectNode.Path;
            if (!path.EndsWith(@"\"))
                path += @"\";

            var pg = new ProgressDialog();
            pg.Owner = this;
            string img = "./Resources/moved.png";
            if (mode == "コピー")
                img = "./Resources/down.png";
            pg.show(mode, mode + "しています。。。", TintColor, img, "", "", "25", 400, 150);
            string log = await Task.Run(() => 
            {
                // フォルダ(ファイル)名変更でコピー
                string mess = "";
                try
                {
                    for (i = 0; i < org.Length; i++)
                    {
                        string name = org[i];
                        // Copy+ prefixes the mode text to the name, e.g. the copy mode text plus
                        // "a.txt", so nothing existing is overwritten.
                        if (opts[i] == 1)                                   // Copy+
                            name = mode + org[i];

                        if (mode == "コピー")
                            mess += "copy " + path + org[i] + " " + send + name + "\n";
                        else
                            mess += "move " + path + org[i] + " " + send + name + "\n";

                        pg.SetMess(mode + "しています " + (i+1).ToString() + "/" + org.Length.ToString());
                        // Folders are copied or moved with overwrite on, merging into an existing
                        // folder of the same name.
                        if (Directory.Exists(path + org[i]))
                        {   // サイズは関係ないので単純にすべて上書きコピー
                            if (mode == "コピー")
                                FileSystem.CopyDirectory(path + org[i], send + name, true);
                            else
                                FileSystem.MoveDirectory(path + org[i], send + name, true);
                        }
                        else
                        {
                            // For Overwrite the existing file is deleted first, after clearing
                            // read-only, since File.Move cannot replace a file.
                            if (opts[i] == 0 && File.Exists(send + name))           //Overwrite
                            {   // Overwriteならここで消す
                                if ((File.GetAttributes(send + name) & FileAttributes.ReadOnly) != 0)
                                    File.SetAttributes(send + name, FileAttributes.Normal);     // ReadonlyはCopyできないもよう
                                File.Delete(send + name);
                            }
                            if (mode == "コピー")
                                File.Copy(path + org[i], send + name, true);
                            else
                                File.Move(path + org[i], send + name);
                        }
                    }
                }
                catch (Exception e)
                {
                    mess += "\t" + e.Message;
                }
                return mess;
            });
            pg.close();
            ThreadWorking = 0;
            string[] buf = log.Split('\t');
            if (buf.Length == 1)
            {
                setTextBox3(buf[0]);
            }
            else
            {
                setTextBox3(log.Replace("\t", "") + "\n");
                showDialog("エラー", buf[1]);
            }
            TextBox3.ScrollToEnd();
            Menu_Refresh(bGet);
            ProgressBar1.IsIndeterminate = false;
        }

        // プロパティ表示
        private void Menu_Info(string name)
        {
            // The tree menu shows the properties of the current folder; every other caller shows
            // one properties sheet per selected item.
            if (name == "Menu1_Info")
            {
                string path = SelectNode.Path;
                // The shell's SHObjectProperties with SHOP_FILEPATH opens the properties sheet for
                // a path; false means it failed.
                var result = win32.SHObjectProperties(IntPtr.Zero,
                    win32.SHOP_FILEPATH, path, String.Empty);
                if (result == false)
                {
                    showDialog("エラー", path + "プロパティ取得に失敗しました");
                    return;
                }
            }
            else
            {
                if (DataGrid1.SelectedItems != null)
                {
                    foreach (ListViewData item in DataGrid1.SelectedItems)
                    {
                        string path = SelectNode.Path;
                        if (!path.EndsWith(@"\"))
                            path += @"\";
                        path += item.Name;
                        var result = win32.SHObjectProperties(IntPtr.Zero,
                            win32.SHOP_FILEPATH, path, String.Empty);
                        if (result == false)
                        {
                            showDialog("エラー", path + "プロパティ取得に失敗しました");
                        }
                    }
                }
            }
        }
        // バージョン情報
        private void Menu_About()
        {
            // Fixed text shown as is; nothing in it is read back.
            string aboutText =
                "2020/04/24 基本機能を実装\r\n" +
                "2020/04/27 初期化のエラーを回避、DataGrid, TreeViewのメニュー処理\r\n" +
                "2020/04/28 ダイアログの拡充、DataGridソート機能の拡充、iniファイルを使用\r\n" +
                "2020/04/29 ComboBox移動の見直し？、経過ダイアログの充実\r\n" +
                "2020/04/30 プロジェクトを作り直し、TreeNode取得の見直し、32bit外す\r\n" +
                "2020/05/01 FileSystemWatcherはダメ、タイマ監視を追加\r\n" +
                "2020/05/02 SetPathを作り直し\r\n" +
                "2020/05/03 Dialogアイコンを個別、Drag&Dropを実装\r\n" +
                "           タイマ監視のDirチェックを見直し\r\n" +
                "2020/05/04 string.CompareをNTFSのOrdinalIgnoreCaseとする\r\n" +
                "           すべて解凍削除を実装\r\n" +
                "2020/05/05 DataGrid同じSizeは赤くする、選択行はすべて選択色に\r\n" +
                "           UseTimer以下のときチェック、Renameはパスなし\r\n" +
                "2020/05/06 FontWeightをメニューにも、名前をコピーCtrl+Nを実装\r\n" +
                "           DataGridの文字位置を調整\r\n" +
                "2020/05/07 DataGrid表示修正、入力ダイアログの修正\r\n" +
                "2020/05/08 最新化のバグ修正、他へのDragを実装\r\n" +
                "2020/05/10 現在パス取得を修正、再表示でTreeViewを更新するよう修正\r\n" +
                "           DataGridのNameの改行間隔の修正、タイマ更新のDirSize表示の修正\r\n" +
                "           ButtonをFluentWPFで丸くする\r\n" +
                "2020/05/12 TreeViewクリックの修正、メニューをタイトルに追加\r\n" +
                "           タッチパネルのDragに対応\r\n" +
                "2020/05/13 別タスク終了後Focusがきれる？、削除のバグとDialog表示を修正\r\n" +
                "           送る(sendTo)をbat対応、最新化の見直し\r\n" +
                "2020/05/14 タイマ更新のDirSize色を修正、最新化の更新条件の見直し\r\n" +
                "2020/05/15 取得後DataGridを先頭に、DialogもFontWeihtを反映\r\n" +
                "           最新化のDataGrid更新が行われなかったのを修正\r\n" +
                "2020/05/16 履歴コピー／移動の上部にMarkを追加、ファイル、フォルダ検索を追加\r\n" +
                "2020/05/17 メニューMarkの色を変更、ファイル、フォルダ検索を修正\r\n" +
                "2020/05/19 検索のAsync中止を確認、DataGridのCtrl+Cバグ退治\r\n" +
                "2020/05/19 Dialogの大きさを変更、移動などのエラーメッセージ表示を修正\r\n" +
                "           アイコン表示の拡張子判定を修正\r\n" +
                "2020/05/21 Drag後のRefeshを追加、タイマ更新のファイル・フォルダの挿入を見直し\r\n" +
                "2020/05/22 Spitterの太さをiniで変更可能とする\r\n" +
                "           copymoveCount, historyCountを追加\r\n" +
                "2020/05/23 SendToやExecをパスに半角スペースがあった場合も対応\r\n" +
                "2020/05/26 上へでDataGridのパス選択して表示する\r\n" +
                "           HDD以外はアイコン取得は必ず拡張子で行う\r\n" +
                "           Drop処理を別タスクに\r\n" +
                "2020/05/27 logファイル名に数字をつけて多重起動してもログファイルを取り合いさせない\r\n" +
                "\r\n" +
                "iniファイル\r\n" +
                "Window_TintColor    アクリル透明色(\"\"のときアクリルを使用しない)\r\n" +
                "Window_FontWeight   文字の太さ(Normal/Bold)\r\n" +
                "IconNone            アイコンなしファイルの拡張子(指定を増やすと動作が早くなる)\r\n" +
                "getExeIcon          exeファイルのアイコンを個別取得する/しない(しないにすると動作は早くなる)\r\n" +
                "UseTimer            数字以下のフォルダ＋ファイルの時タイマ更新(\"\"のときタイマ更新しない)\r\n" +
                "TimerDetail         +1:ファイルのサイズ、日付をタイマ更新、+2:操作中もタイマ更新\r\n" +
                "MarkXX              起動時に履歴コピー／移動の上部に追加するフォルダ\r\n" +
                "Splitter            Splitterの太さ(タッチ操作で反応するよう調整)\r\n" +
                "(その他)            終了時の状態、起動時読み込んで設定する\r\n";
            Dialog dialog = new Dialog();
            dialog.show("変更履歴", aboutText, new List<string>() { " O K " }, TintColor, false, this, "35", 600, 300);
            dialog.Close();
        }

        // 通常表示のダイアログは上部に変なメッセージ
        private void showDialog(string title, string mes, string r1 = "50")
        {
            // Every dialog has a single OK button and the window as owner; r1 is passed through
            // unchanged.
            Dialog dialog = new Dialog();
            dialog.show(title, mes, new List<string>() { " O K " }, TintColor, true, this, r1, 600, 300);
            dialog.Close();
        }

        // Sendメニュー作成
        private void setSendMenu(MenuItem mi)
        {
            // Fills a menu from the user's SendTo folder with its .lnk, .exe and .bat entries; the
            // checks are case-sensitive, so ".LNK" is not matched.
            var dir = new DirectoryInfo(Environment.GetFolderPath(System.Environment.SpecialFolder.SendTo));
            foreach (FileInfo f in dir.GetFiles())
            {
                if (f.Name != @"Desktop.ini")
                { 
                    if (f.Name.EndsWith(@".lnk") || f.Name.EndsWith(@".exe") || f.Name.EndsWith(@".bat"))
                    {
                        var img = new Image();
                        img.Source = win32.GetIconSource(f.FullName, 0);
                        var mi2 = new MenuItem
                        {
                            Height = 32,
                            Header = f.Name.Replace(@".lnk", ""),
                            Tag = f.FullName,
                            Icon = img
                        };
                        mi2.Click += new RoutedEventHandler(MenuItemSend_Click);
                        mi.Items.Add(mi2);
                    }
                }
            }
        }

        // Send
        private void MenuItemSend_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is MenuItem)
            {
                if (DataGrid1.SelectedItems != null)
                {
                    // Each selected item is sent as its own call with a quoted full path, e.g.
                    // "C:\My Docs\a.txt"; the first failure logs and stops the rest.
                    string exePath = ((MenuItem)e.Source).Tag.ToString();
                    string path = SelectNode.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";

                    try
                    {
                        foreach (ListViewData item in DataGrid1.SelectedItems)
                        {   // bat対応
                            setTextBox3("exec " + exePath + " " + path + item.Name + "\n");
                            // スペースを含むパスは引用符で囲む
                            if (!exePath.EndsWith(".bat"))
                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = exePath,
                                    WorkingDirectory = Path.GetDirectoryName(path),
                                    Arguments = "\"" + path + item.Name + "\"",
                                });
                            else                                      // UseShellExecuteをfalse、CreateNoWindowをtrueと両方指定
                                Process.Start(new ProcessStartInfo
                                {
                                    FileName = exePath,
                                    Arguments = "\"" + path + item.Name + "\"",
                                    CreateNoWindow = true,
                                    UseShellExecute = false,
                                });
                        }
                    }
                    catch (Exception ex)
                    {
                        setTextBox3(ex.Message + "\n");
                    }
                    TextBox3.ScrollToEnd();

                }
            }
        }

        // Drag Enter
        private void DataGrid1_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {   // ファイルでDragしてくる
                // Only file drops are accepted, and they show as a copy.
                e.Effects = System.Windows.DragDropEffects.Copy;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        // Drag当たり判定
        private async void DataGrid1_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // A drop ends any pending drag start from this grid.
            startPoint = new Point(double.MinValue, double.MinValue);
            var files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop, false);
            var dirs = new List<string>();
            var fils = new List<string>();
            try
            {
                string path = SelectNode.Path;
                if (!path.EndsWith(@"\"))
                    path += @"\";
                foreach (string file in files)
                {
                    if (file != null)
                    {
                        if (Directory.Exists(file))
                            dirs.Add(file);
                        else if (File.Exists(file))
                            fils.Add(file);
                        // If any dropped item already sits in the current folder, the whole drop
                        // is ignored; this also covers dragging from the grid onto itself.
                        if (file.Substring(0, file.LastIndexOf(@"\") + 1) == path)
                        {   // 現在パスと同じはいらない
                            return;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                setTextBox3(error.Message + "\n");
                TextBox3.ScrollToEnd();
                return;
            }
            if (dirs.Count + fils.Count > 0)
            {
                var dialog = new Dialog();
                string mes = "以下のフォルダとファイルをコピー(Copy)移動(Move)しますか、中止しますか(Cancel)？\n";
                int cnt = 0;
                // The first 19 paths are listed and each further one adds a dot.
                foreach (var f in dirs)
                {
                    cnt++;
                    if (cnt < 20)
                    {
                        mes += f + "\n";
                    }
                    else
                        mes += ".";
                }
                foreach (var f in fils)
                {
                    cnt++;
                    if (cnt < 20)
                    {
                        mes += f + "\n";
                    }
                    else
                        mes += ".";
                }
                // Button index 0 is Copy, 1 is Move; 2, Cancel, matches neither branch, so nothing
                // is copied.
                int ret = dialog.show("確認", mes, new List<string>() { " Copy ", " Move ", " Cancel " }, TintColor, true, this, "50", 600, 300);

                string currPath = SelectNode.Path;
                if (!currPath.EndsWith(@"\"))
                    currPath += @"\";

                // The timer is stopped and the grid disabled while files arrive, so checkDir and
                // user input do not touch the list meanwhile.
                if (timer1 != null)
                    timer1.Stop();
                DataGrid1.IsEnabled = false;

                pgDialog = new ProgressDialog();
                pgDialog.Owner = this;
                pgDialog.show("処理中", "コピー/移動しています。。。", TintColor, "./Resources/refresh.png", "", "", "25", 400, 150);
                string emes = await Task.Run(() => {
                    // Pathが同じの場合テストしていない(不要のはず)
                    string err = "";
                    try
                    {
                        if (ret == 0)
                        {   // Copy
                            foreach (var f in dirs)
                            {
                                int tind = f.LastIndexOf(@"\");
                                // f.Substring(tind) keeps the leading backslash of the name, which
                                // is added to the current folder path.
                                FileSystem.CopyDirectory(f, currPath + f.Substring(tind), UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
                            }
                            foreach (var f in fils)
                            {
                                int tind = f.LastIndexOf(@"\");
                                FileSystem.CopyFile(f, currPath + f.Substring(tind), UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
                            }
                        }
                        else if (ret == 1)
                        {   // Move
                            foreach (var f in dirs)
                            {
                                int tind = f.LastIndexOf(@"\");
                                FileSystem.MoveDirectory(f, currPath + f.Substring(tind), UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
                            }
                            foreach (var f in fils)
                            {
                                int tind = f.LastIndexOf(@"\");
                                FileSystem.MoveFile(f, currPath + f.Substring(tind), UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        err = ex.Message;
                    }
                    return err;
                });

                pgDialog.close();
                pgDialog = null;
                if (timer1 != null)
                    timer1.Start();
                DataGrid1.IsEnabled = true;

                if (emes != "")
                {
                    setTextBox3(emes + "\n");
                    TextBox3.ScrollToEnd();
                    showDialog("エラー", emes);
                    return;
                }

                // On success the folder is reloaded to show the new entries; errors return before
                // that.
                Menu_Refresh(false);
            }
        }

        // 左ボタンを押したままマウスを移動したとき
        // マウスドラッグでエクスプローラからのドロップと同じDragができる => Copy tool
        private void DataGrid1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // このマウスアップと次のマウスダウンの間にユーザーが4ピクセル移動した場合、ドラッグ操作が開始されます
            if (e.LeftButton == MouseButtonState.Pressed  && startPoint.X != double.MinValue)
            {   // BeginドラッグをしたあとのMovePreviewでDrag
                // Positions are taken relative to the window, the same as in the mouse-down
                // handler.
                Point mousePosition = e.GetPosition(null);
                Vector diff = startPoint - mousePosition;

                // Both axes must pass the system minimum; e.g. with a minimum of 4 pixels, moving
                // 10 right and 2 down starts no drag.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    string path = SelectNode.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";
                    DataGrid dGrid = sender as DataGrid;
                    var files = new List<string>();
                    // The dragged items come from the IsSelected flags kept by
                    // DataGrid1_SelectedCellsChanged.
                    foreach (ListViewData item in DataGrid1.ItemsSource)
                    {
                        if (item.IsSelected)
                            files.Add(path + item.Name);
                    }
                    if (files.Count > 0)
                    {
                        DataObject data = new DataObject(DataFormats.FileDrop,
                            files.ToArray());
                        // DoDragDrop blocks until the drop ends; the start point is then reset so
                        // one press starts only one drag.
                        DragDrop.DoDragDrop(dGrid, data, DragDropEffects.Copy);
                    }
                    startPoint = new Point(double.MinValue, double.MinValue);
                }
            }
        }

        private void DataGrid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Remembers where the left button went down; a later move past the minimum distance
            // starts a drag.
            startPoint = e.GetPosition(null);
        }

        private void DataGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button cancels a drag that has not started.
            startPoint = new Point(double.MinValue, double.MinValue);
        }

        // WM_TOUCHDOWNのタッチDragでファイル移動
        private void DataGrid1_TouchDown(object sender, TouchEventArgs e)
        {
            TouchPoint point = e.GetTouchPoint(null);
            // Touch uses the same start point and the same sentinel as the mouse.
            startPoint.X = point.Position.X;
            startPoint.Y = point.Position.Y;
        }

        // WM_TOUCHMOVEへのタッチDrag
        private void DataGrid1_TouchMove(object sender, TouchEventArgs e)
        {
            TouchPoint point = e.GetTouchPoint(null);
            // Same distance check as the mouse handler, with absolute values taken by hand.
            if (startPoint.X != double.MinValue)
            { 
                double x = startPoint.X - point.Position.X;
                if (x < 0) x =-x;
                double y = startPoint.Y - point.Position.Y;
                if (y < 0) y = -y;
                if (x > SystemParameters.MinimumHorizontalDragDistance &&
                        y > SystemParameters.MinimumVerticalDragDistance)
                {
                    string path = SelectNode.Path;
                    if (!path.EndsWith(@"\"))
                        path += @"\";
                    DataGrid dGrid = sender as DataGrid;
                    var files = new List<string>();
                    foreach (ListViewData item in DataGrid1.ItemsSource)
                    {
                        if (item.IsSelected)
                            files.Add(path + item.Name);
                    }
                    // マウスのドラッグ_描画エリア(DataGrid)からアイテムをドラッグ＆Drop
                    if (files.Count > 0)
                    {   // ファイル名の配列で渡す
                        DataObject data = new DataObject(DataFormats.FileDrop,
                            files.ToArray());
                        DragDrop.DoDragDrop(dGrid, data, DragDropEffects.Copy);
                    }
                    startPoint = new Point(double.MinValue, double.MinValue);
                }
            }
        }

        private void DataGrid1_TouchLeave(object sender, TouchEventArgs e)
        {
            // A touch leaving the grid cancels a drag that has not started.
            startPoint = new Point(double.MinValue, double.MinValue);
        }
    }
}
