/*
 * Wraps Win32 calls for INI files, shell icons, window styles, property sheets and directory
 * enumeration, and builds the data a file-browser view shows. The GetListViewData overloads list
 * one folder with FindFirstFileEx/FindNextFile. They keep folders sorted by name at the front and
 * files after them in the grid's sort order. If MainWindow.ThreadWorking is still 1 at the end,
 * they publish the result into the static get* fields. GetListViewData(), GetNodes, CheckNode,
 * GetTextBox4 and GetSizes then read that snapshot, so one listing must complete before they are
 * called. The loops poll MainWindow.ThreadWorking or SearchDialog.SearchRunning, where -1 means
 * stop, and GetIconSource caches icons per extension in a static dictionary.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.ConstrainedExecution;
using System.IO;
using Microsoft.VisualBasic;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media;

namespace WpfFile
{
    /// <summary>
    /// Holds only static members and nested interop types, so its state is shared by every caller
    /// in the process.
    /// </summary>
    public class win32
    {
        //ini-----------------
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString")]
        public static extern UInt32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);
        [DllImport("kernel32.dll")]
        public static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpstring, string lpFileName);

        //icon-----------------
        public const int SHGFI_LARGEICON = 0x000000000;
        public const int SHGFI_SMALLICON        = 0x000000001;
        public const int SHGFI_USEFILEATTRIBUTES = 0x000000010;
        public const int SHGFI_OVERLAYINDEX = 0x000000040;
        public const int SHGFI_ICON = 0x000000100;
        public const int SHGFI_SYSICONINDEX = 0x000004000;
        public const int SHGFI_TYPENAME = 0x000000400;

        //titlebar--------------
        public const int GWL_STYLE = -16;
        public const int WS_SYSMENU = 0x00080000;
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Object-type values for SHObjectProperties. SHOP_FILEPATH means pszObjectName is a file
        /// or folder path.
        /// </summary>
        public const uint SHOP_PRINTERNAME = 0x00000001;
        public const uint SHOP_FILEPATH = 0x00000002;
        public const uint SHOP_VOLUMEGUID = 0x00000004;

        /// <summary>
        /// Managed mirror of the native SHFILEINFO that SHGetFileInfo fills. The fixed string sizes
        /// set how many characters are marshaled for each name field.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Returns nonzero on success. With SHGFI_ICON the caller owns the returned hIcon and must
        /// free it with DestroyIcon, which GetIconBitmap does.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("shell32.dll")]
        public static extern int FindExecutable(string lpFile, string lpDirectory,StringBuilder lpResult);


        /// <summary>
        /// Returns a SafeFindFileHandle that is invalid when the search cannot start, for example
        /// on a missing or inaccessible folder. The Basic info level leaves cAlternateFileName
        /// empty, and LargeFetch asks for a larger enumeration buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern SafeFindFileHandle FindFirstFileEx(string lpFileName,
            FINDEX_INFO_LEVELS fInfoLevelId,
            out WIN32_FIND_DATA lpFindFileData,
            FINDEX_SEARCH_OPS fSearchOp,
            IntPtr lpSearchFilter,
            FIND_FIRST_EX dwAdditionalFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, BestFitMapping = false)]
        internal static extern bool FindNextFile(SafeFindFileHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Called only from SafeFindFileHandle.ReleaseHandle. The reliability contract declares
        /// that it does not corrupt state, which allows it to run during handle release.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [DllImport("kernel32.dll")]
        internal static extern bool FindClose(IntPtr handle);

        /// <summary>
        /// Field order and sizes must match the native WIN32_FIND_DATA exactly, since it is
        /// marshaled sequentially. Reordering or retyping a field shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), BestFitMapping(false)]
        internal struct WIN32_FIND_DATA {
            public FileAttributes dwFileAttributes;
            public FILE_TIME ftCreationTime;
            public FILE_TIME ftLastAccessTime;
            public FILE_TIME ftLastWriteTime;
            /// <summary>
            /// The file size is split into two 32-bit halves: size = nFileSizeHigh * 2^32 +
            /// nFileSizeLow. For example, high 1 and low 5 give 4,294,967,301 bytes.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;

            /// <summary>
            /// The enumeration returns "." and ".." for the folder itself and its parent. Every
            /// loop skips them, and GetSearchData would otherwise recurse into the same folder
            /// without end.
            /// </summary>
            internal bool IsRelative { get { return (cFileName == "." || cFileName == ".."); } }
            internal bool IsFile { get { return ((dwFileAttributes & FileAttributes.Directory) == 0); } }
            internal bool IsDirectory { get { return ((dwFileAttributes & FileAttributes.Directory) != 0); } }
            /// <summary>
            /// ToTicks rebuilds the 64-bit FILETIME value, counted in 100 ns units since 1601 UTC,
            /// which FromFileTimeUtc turns into a UTC DateTime.
            /// </summary>
            internal DateTime ToCreationTimeUtc { get { return DateTime.FromFileTimeUtc(ftCreationTime.ToTicks()); } }
            internal DateTime ToLastAccessTimeUtc { get { return DateTime.FromFileTimeUtc(ftLastAccessTime.ToTicks()); } }
            internal DateTime ToLastWriteTimeUtc { get { return DateTime.FromFileTimeUtc(ftLastWriteTime.ToTicks()); } }

            public override string ToString() {
                return cFileName;
            }
        }
        /// <summary>
        /// Matches the native FILETIME layout of two 32-bit halves, low part first.
        /// </summary>
        internal struct FILE_TIME {
            internal uint ftTimeLow;
            internal uint ftTimeHigh;

            /// <summary>
            /// Splits a 64-bit file time. For example, 0x0000000500000007 gives ftTimeLow 7 and
            /// ftTimeHigh 5.
            /// </summary>
            public FILE_TIME(long fileTime) {
                ftTimeLow = (uint)fileTime;
                ftTimeHigh = (uint)(fileTime >> 32);
            }

            public long ToTicks() {
                // Reassembles the halves. ftTimeLow is unsigned, so adding it never sign-extends,
                // and high 5 with low 7 gives 0x0000000500000007 back.
                return ((long)ftTimeHigh << 32) + ftTimeLow;
            }
        }
        /// <summary>
        /// Owns the search handle: base(true) means it releases the handle itself. Zero or -1,
        /// which FindFirstFileEx returns on failure, counts as invalid, and Dispose runs
        /// ReleaseHandle, which calls FindClose.
        /// </summary>
        internal sealed class SafeFindFileHandle : SafeHandleZeroOrMinusOneIsInvalid {
            internal SafeFindFileHandle() : base(true) { }
            protected override bool ReleaseHandle() {
                return FindClose(handle);
            }
        }
        /// <summary>
        /// These enums are passed straight to native code, so their numeric values must stay as
        /// they are.
        /// </summary>
        internal enum FINDEX_INFO_LEVELS {
            Standard = 0,
            Basic = 1
        }
        internal enum FINDEX_SEARCH_OPS {
            SearchNameMatch = 0,
            SearchLimitToDirectories = 1,
            SearchLimitToDevices = 2
        }
        internal enum FIND_FIRST_EX {
            CaseSensitive = 0x01,
            LargeFetch = 0x02
        }

        //properties--------------
        [DllImport("shell32.dll")]
        public static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType,
        [MarshalAs(UnmanagedType.LPWStr)] string pszObjectName,
        [MarshalAs(UnmanagedType.LPWStr)] string pszPropertyPage);

        //-------------------
        public static string IconNone = "none tmp bak ";
        /// <summary>
        /// Extension-to-icon cache shared by all GetIconSource calls. Each cached BitmapSource is
        /// reused for every file with that extension. Entries for exe and lnk are never added,
        /// since those icons differ per file.
        /// </summary>
        private static Dictionary<string, BitmapSource> IconExt = new Dictionary<string, BitmapSource>();

        /// <summary>
        /// The comparison for every name, attribute and date sort here. It ignores case, so "a.txt"
        /// sorts before "B.txt".
        /// </summary>
        public static StringComparison Ordinal = StringComparison.OrdinalIgnoreCase;
        /// <summary>
        /// The enumeration loops sleep 10 ms when their count modulo this value is 99, which is
        /// about once per 100 items.
        /// </summary>
        private const int SleepCount = 100;

        /// <summary>
        /// Copies a shell icon into a BitmapSource, then frees the icon and the GDI bitmap made
        /// from it, as the source keeps its own pixels.
        /// </summary>
        private static BitmapSource GetIconBitmap(IntPtr hIcon)
        {
            IntPtr hBitmap = System.Drawing.Icon.FromHandle(hIcon).ToBitmap().GetHbitmap();
            // Int32Rect.Empty takes the whole bitmap. The BitmapSource holds its own copy of the
            // pixels, which is why the GDI bitmap can be deleted right after.
            BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            DestroyIcon(hIcon);
            return source;
        }

        /// <summary>
        /// Returns an icon for a path. Drive roots are queried by their own path, and other files
        /// by their lower-cased extension through the cache. exe and lnk files may get their own
        /// per-file icon, and unknown extensions fall back to the shared "none" icon. It returns
        /// null when a drive query fails.
        /// </summary>
        public static BitmapSource GetIconSource(string file, int normal = 1)
        {
            BitmapSource source = null;
            SHFILEINFO shinfo = new SHFILEINFO();

            // Paths of three characters or fewer, such as "C:\", are treated as drives. They are
            // queried by path, are not cached, and give null if the shell returns nothing.
            if (file.Length <= 3)
            {
                //drive
                if (SHGetFileInfo(file, 0, out shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON) != IntPtr.Zero)
                {
                    source = GetIconBitmap(shinfo.hIcon);
                }
                return source;
            }

            string ext = "none";
            // The extension is the text after the last dot in the whole string. For example,
            // "C:\a\Report.PDF" gives "pdf", and with no dot after position 0 it stays "none".
            int dot = file.LastIndexOf(".");
            if (dot > 0)
            {
                ext = file.Substring(dot + 1).ToLower();
            }
            // IconNone is a space-separated list of extensions that share the generic "none" icon.
            // Only a whole entry matches, so "mp" is not found in "tmp ". Overlong extensions are
            // folded into the same entry.
            if ((" " + IconNone).IndexOf(" " + ext + " ") != -1 || ext.Length > 16)
            {
                ext = "none";
            }

            // A cache hit skips the shell call entirely.
            if (IconExt.ContainsKey(ext))
            {
                source = IconExt[ext];
            }
            else
            {
                // Each pass tries the current extension. If the shell has no icon for it, the
                // extension is appended to IconNone so later calls map it straight to "none", and
                // the loop tries again with "none", reusing a cached "none" icon if one exists.
                while (true)
                {
                    // exe and lnk files carry their own icons, so the per-file small icon is used
                    // when MainWindow.GetExeIcon allows it for the path's first two characters
                    // (the drive, e.g. "C:"). Otherwise the generic extension icon is used, and
                    // neither result is cached.
                    if (ext == "exe" || ext == "lnk")
                    {
                        bool useExt = true;
                        if (MainWindow.GetExeIcon(file.Substring(0, 2)) && SHGetFileInfo(file, 0, out shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_SMALLICON) != IntPtr.Zero)
                        {
                            useExt = false;
                        }
                        if (useExt)
                        {
                            SHGetFileInfo("*." + ext, 0, out shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES);
                        }
                        source = GetIconBitmap(shinfo.hIcon);
                        break;
                    }
                    if (SHGetFileInfo("*." + ext, 0, out shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES) != IntPtr.Zero)
                    {
                        source = GetIconBitmap(shinfo.hIcon);
                        // Once 1000 extensions are cached, new extensions are fetched from the
                        // shell on every call instead of being stored.
                        if (IconExt.Count < 1000)
                        {
                            IconExt.Add(ext, source);
                        }
                        break;
                    }
                    IconNone += ext + " ";
                    if (IconExt.ContainsKey(ext))
                    {
                        source = IconExt[ext];
                        break;
                    }
                    ext = "none";
                }
            }
            return source;
        }

        /// <summary>
        /// Snapshot of the last completed folder listing. The GetListViewData overloads write it
        /// only when not cancelled, and GetTextBox4 can overwrite the counts. getListViewData holds
        /// getDirs folder entries first, then the files.
        /// </summary>
        private static string getPath="";
        private static ObservableCollection<ListViewData> getListViewData = null;
        private static int getDirs = 0;
        private static int getFiles = 0;
        private static long getSizes = 0;

        /// <summary>
        /// Returns true when the tree's child list no longer matches the folder block of the
        /// snapshot: nodes is null, the count differs from getDirs, or a name or colour differs at
        /// the same index. For example, nodes [A,B] against snapshot folders [A,C] returns true at
        /// index 1.
        /// </summary>
        public static bool CheckNode(ObservableCollection<TreeNode> nodes)
        {
            bool rebuild = (nodes == null);

            if (nodes != null)
            {
                if (nodes.Count == getDirs)
                {
                    for (int i = 0; i < getDirs; i++)
                    {
                        if (nodes[i].Name != getListViewData[i].Name || nodes[i].Color != getListViewData[i].Color)
                        {
                            rebuild = true;
                            break;
                        }
                    }
                }
                else
                {
                    rebuild = true;
                }
            }
            return rebuild;
        }
        /// <summary>
        /// Builds tree nodes from the snapshot's leading entries and stops at the first entry whose
        /// DirSize does not start with '&lt;'. Because folders sit ahead of files, this takes
        /// exactly the folder block.
        /// </summary>
        public static ObservableCollection<TreeNode> GetNodes()
        {
            ObservableCollection<TreeNode> nodes = new ObservableCollection<TreeNode>();
            foreach (ListViewData data in getListViewData)
            {
                if( data.DirSize[0] != '<') break;

                nodes.Add(new TreeNode(getPath, data.Name, data.Color));
            }
            return nodes;
        }
        /// <summary>
        /// With no arguments, it formats the current snapshot. Passing dirs also stores files and
        /// sizes, so passing only dirs stores -1 in both. For example, path "C:\work\", 3 folders,
        /// 10 files and 2500 bytes give "C:\work\ 3 10 2K".
        /// </summary>
        public static string GetTextBox4(int dirs=-1,int files=-1,long sizes=-1)
        {
            if (dirs != -1)
            {
                getDirs = dirs;
                getFiles = files;
                getSizes = sizes;
            }

            return GetPath() + " " + getDirs.ToString() + " " + getFiles.ToString() + " " + GetSizes();
        }

        /// <summary>
        /// Fills missing images lazily on each call: folders get MainWindow.GetFolder(), and files
        /// get a shell icon for getPath + Name (getPath already ends in "\"). Entries that already
        /// have an image are left alone, so only the first call pays for icon lookups.
        /// </summary>
        public static ObservableCollection<ListViewData> GetListViewData()
        {
            foreach (ListViewData data in getListViewData)
            {
                if (data.Image == null)
                {
                    if (data.DirSize[0] == '<')
                    {
                        //imagesource
                        data.Image =  MainWindow.GetFolder();
                    }
                    else
                    {
                        data.Image = win32.GetIconSource(getPath + data.Name, 1);
                    }
                }
            }
            return getListViewData;
        }
        public static int GetDirs()
        {
            return getDirs;
        }
        public static int GetFiles()
        {
            return getFiles;
        }
        /// <summary>
        /// Uses decimal units with integer division, so values are truncated. For example, 999
        /// gives "999", 1,500 gives "1K", and 1,999,999 gives "1M".
        /// </summary>
        public static string GetSizes()
        {
            string str = "";
            if (getSizes < 1000L)
            {
                str = getSizes.ToString();
            }
            else if (getSizes < 1000000L)
            {
                str = (getSizes / 1000L).ToString() + "K";
            }
            else if (getSizes < 1000000000L)
            {
                str = (getSizes / 1000000L).ToString() + "M";
            }
            else if (getSizes < 1000000000000L)
            {
                str = (getSizes / 1000000000L).ToString() + "G";
            }
            else
            {
                str = (getSizes / 1000000000000L).ToString() + "T";
            }
            return str;
        }
        /// <summary>
        /// Inserts before the first node whose name sorts after data's, which keeps an ascending
        /// list ascending. If ThreadWorking becomes -1 during the scan, the node is appended at the
        /// end instead.
        /// </summary>
        public static void InsertNode(ObservableCollection<TreeNode> lst, TreeNode data)
        {
            int i;
            for (i=0;i<lst.Count;++i)
            {
                if (string.Compare(lst[i].Name, data.Name, Ordinal) > 0  )
                {
                    lst.Insert(i, data);
                    return;
                }
                if(MainWindow.ThreadWorking == -1)
                {
                    break;
                }
            }
            lst.Add(data);
        }
        /// <summary>
        /// Searches only indices [start, end), so callers keep folders in [0, dirs) and files in
        /// [dirs, Count) apart. With direct true, data goes before the first greater name
        /// (ascending). With direct false, it goes before the first name that is not greater:
        /// inserting c into [b,a] gives [c,b,a]. With no match, or on cancel, it goes at end.
        /// </summary>
        public static void InsertList(ObservableCollection<ListViewData> lst, ListViewData data, int start, int end,bool direct=true)
        {
            if (lst.Count == 0)
            {
                lst.Add(data);
                return;
            }
            int i;
            for (i = start; i < end; ++i)
            {
                if ( (string.Compare(lst[i].Name, data.Name, Ordinal) > 0 )==direct )
                {
                    lst.Insert(i, data);
                    return;
                }
                if (MainWindow.ThreadWorking == -1)//reload
                {
                    break;
                }
            }
            lst.Insert(end, data);
        }
        /// <summary>
        /// Same scheme as InsertList, but DirSize is compared as text. Under ordinal text order
        /// "10" sorts before "9".
        /// </summary>
        public static void InsertListDir(ObservableCollection<ListViewData> lst, ListViewData data, int start, int end, bool direct = true)
        {
            if (lst.Count == 0)
            {
                lst.Add(data);
                return;
            }
            int i;
            for (i = start; i < end; ++i)
            {
                if ( (string.Compare(lst[i].DirSize, data.DirSize, Ordinal) > 0) == direct)
                {
                    lst.Insert(i, data);
                    return;
                }
                if (MainWindow.ThreadWorking == -1)//reload
                {
                    break;
                }
            }
            lst.Insert(end, data);
        }
        /// <summary>
        /// Strips thousands separators and compares numerically, so "1,024" (1024) sorts after
        /// "999". long.Parse throws if a compared DirSize holds anything other than digits and
        /// commas, so callers pass only the file range.
        /// </summary>
        public static void InsertListSize(ObservableCollection<ListViewData> lst, ListViewData data, int start, int end, bool direct = true)
        {
            if (lst.Count == 0)
            {
                lst.Add(data);
                return;
            }
            int i;
            for (i = start; i < end; ++i)
            {
                if ( (long.Parse(lst[i].DirSize.Replace(",","")) > long.Parse(data.DirSize.Replace(",", ""))) == direct)
                {
                    lst.Insert(i, data);
                    return;
                }
                if (MainWindow.ThreadWorking == -1)//reload
                {
                    break;
                }
            }
            lst.Insert(end, data);
        }
        /// <summary>
        /// Same scheme as InsertList, ordered by the Attr text.
        /// </summary>
        public static void InsertListAttr(ObservableCollection<ListViewData> lst, ListViewData data, int start, int end, bool direct = true)
        {
            if (lst.Count == 0)
            {
                lst.Add(data);
                return;
            }
            int i;
            for (i = start; i < end; ++i)
            {
                if ((string.Compare(lst[i].Attr, data.Attr, Ordinal) > 0 )== direct)
                {
                    lst.Insert(i, data);
                    return;
                }
                if (MainWindow.ThreadWorking == -1)//reload
                {
                    break;
                }
            }
            lst.Insert(end, data);
        }
        /// <summary>
        /// Dates are compared as text. The "yyyy/MM/dd\nHH:mm:ss" format makes text order match
        /// time order, and callers pass direct false to put the newest first.
        /// </summary>
        public static void InsertListDate(ObservableCollection<ListViewData> lst, ListViewData data, int start, int end, bool direct = true)
        {
            if (lst.Count == 0)
            {
                lst.Add(data);
                return;
            }
            int i;
            for (i = start; i < end; ++i)
            {
                if ((string.Compare(lst[i].Date, data.Date, Ordinal) > 0) == direct)
                {
                    lst.Insert(i, data);
                    return;
                }
                if (MainWindow.ThreadWorking == -1)//reload
                {
                    break;
                }
            }
            lst.Insert(end, data);
        }
        public static string GetPath()
        {
            return getPath;
        }

        /// <summary>
        /// Lists the subfolders of node.Path into a new name-sorted collection. It reuses an
        /// existing child TreeNode when its name matches, so that object keeps its state, and
        /// creates a new node otherwise. ThreadWorking is 1 while it runs and 0 afterwards.
        /// </summary>
        public static ObservableCollection<TreeNode> getNodes( TreeNode node)
            {
            string  path = node.Path;
            if(!path.EndsWith("\\"))
            {
                path += "\\";
            }

            ObservableCollection<TreeNode> before = node.Nodes;
            if(before ==null)
            {
                before = new ObservableCollection<TreeNode>();
            }

            ObservableCollection<TreeNode> after = new ObservableCollection<TreeNode>();

            int no = 0;
            MainWindow.ThreadWorking = 1;
            // Any exception ends the enumeration quietly, and after is returned holding whatever
            // was collected before it.
            try
            {
                WIN32_FIND_DATA lpFindFileData;
                SafeFindFileHandle FileHandle = FindFirstFileEx(path + "*.*",
                    FINDEX_INFO_LEVELS.Basic,
                    out lpFindFileData,
                    FINDEX_SEARCH_OPS.SearchNameMatch,
                    IntPtr.Zero,
                    FIND_FIRST_EX.LargeFetch);
                try
                {
                    if (!FileHandle.IsInvalid)
                    {
                        do
                        {
                            if (lpFindFileData.IsRelative)
                                continue;

                            if ((lpFindFileData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                TreeNode newnode = null;
                                // The search resumes just after the previous match. When the old
                                // children are in the same order as the enumeration, the scan is
                                // linear overall. A child lying before that point is not found,
                                // and a new node is made for it.
                                for (int i = no; i < before.Count; ++i)
                                {
                                    if (before[i].Name == lpFindFileData.cFileName)
                                    {
                                        newnode = before[i];
                                        no = i + 1;
                                        break;
                                    }
                                }
                                if(newnode == null)
                                {
                                    newnode = new TreeNode(path + lpFindFileData.cFileName,lpFindFileData.cFileName,ListViewData.GetAttrColor(lpFindFileData.dwFileAttributes), MainWindow.GetFolder(), null);
                                }

                                // Fast path: a name sorting after the last one is appended.
                                // Otherwise it goes before the first greater name. A name equal to
                                // an existing one, ignoring case, is not added at all.
                                if( after.Count == 0 || string.Compare(after[after.Count-1].Name, newnode.Name, Ordinal) < 0)
                                {
                                    after.Add(newnode);
                                }
                                else
                                {
                                    for (int i= 0; i < after.Count; ++i)
                                    {
                                        if (string.Compare(after[i].Name, newnode.Name, Ordinal) > 0)
                                        {
                                            after.Insert(i, newnode);
                                            break;
                                        }
                                    }
                                }

                            }
                            // Pauses 10 ms whenever after.Count modulo 100 is 99.
                            if (after.Count % SleepCount == 99)
                            {
                                System.Threading.Thread.Sleep(10);//表示が遅くなるよね
                            }
                            // Another thread sets ThreadWorking to -1 to cancel. The partial list
                            // is still returned.
                            if (MainWindow.ThreadWorking == -1)
                            {
                                break;
                            }

                        } while (FindNextFile(FileHandle, out lpFindFileData));
                    }
                }
                finally
                {
                    // Dispose closes the search through FindClose, even when the loop exits early
                    // or throws.
                    if (FileHandle != null) FileHandle.Dispose();
                }
            }
            catch (Exception)
            {
            }

            // Clears the flag to 0 even after a cancellation set it to -1.
            MainWindow.ThreadWorking = 0;
            return after;
        }


        /// <summary>
        /// Returns 1 if the tree's children need rebuilding (or nodes is null), 0 if they still
        /// match, and -1 if cancelled. fileFilter is compared with the lower-cased name, so it must
        /// be lower case. An empty filter keeps every file, while folders are never filtered.
        /// Skipped files are not counted in files or sizes.
        /// </summary>
        public static int GetListViewData(string path,ObservableCollection<TreeNode> nodes,String fileFilter)
        {
            MainWindow.StopWorking();

            // ThreadWorking 1 marks a listing in progress. If another thread sets it to -1, the
            // loop breaks and the result is discarded at the end.
            MainWindow.ThreadWorking = 1;
            int dirs = 0;
            int files = 0;
            Int64 sizes = 0;

            ObservableCollection<ListViewData> before = new ObservableCollection<ListViewData>();//途中表示用

            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            // change starts at 1 when no tree is given, so the positional checks below are
            // skipped.
            int change = 0;
            if (nodes == null)
                change = 1;

            try
            {
                //生成された瞬間のみ->途中表示開始
                ListViewData.OldData = null;

                WIN32_FIND_DATA lpFindFileData;
                SafeFindFileHandle FileHandle = FindFirstFileEx(path + "*.*",
                    FINDEX_INFO_LEVELS.Basic,
                    out lpFindFileData,
                    FINDEX_SEARCH_OPS.SearchNameMatch,
                    IntPtr.Zero,
                    FIND_FIRST_EX.LargeFetch);

                try
                {
                    if (!FileHandle.IsInvalid)
                    {
                        do
                        {
                            if (lpFindFileData.IsRelative)
                                continue;

                            if ((lpFindFileData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                // Folders get size 0 and a filter start of -1, with the last-write
                                // time shown in local time on two lines.
                                ListViewData data =new ListViewData(lpFindFileData.cFileName, 0, lpFindFileData.dwFileAttributes, lpFindFileData.ToLastWriteTimeUtc.ToLocalTime().ToString("yyyy/MM/dd\nHH:mm:ss"),-1,0);

                                // Folders are inserted by name into [0, dirs) only, ahead of every
                                // file.
                                InsertList(before, data , 0, dirs);
 
                                //NodeView
                                if (change == 0)
                                {
                                    // Positional comparison works because folders are inserted in
                                    // name order at indices below dirs. A different folder count
                                    // is caught after the enumeration.
                                    if (nodes.Count > dirs)
                                    {
                                        if (nodes[dirs].Name != lpFindFileData.cFileName)
                                        {
                                            change = 1;
                                        }
                                    }
                                }
                                dirs++;
                            }
                            else
                            {
                                int fileStart = -1;
                                if (fileFilter != "")
                                {
                                    // fileStart is the match position in the lower-cased name. It
                                    // is passed with the filter length into ListViewData.
                                    fileStart = lpFindFileData.cFileName.ToLower().IndexOf(fileFilter);
                                    if (fileStart == -1)
                                        continue;
                                }
                                // For example, high 2 and low 10 give 2 * 4,294,967,296 + 10 =
                                // 8,589,934,602 bytes.
                                Int64 filesize = lpFindFileData.nFileSizeLow;
                                if (lpFindFileData.nFileSizeHigh > 0)
                                { 
                                    filesize += (Int64)lpFindFileData.nFileSizeHigh * (Int64)Math.Pow(2, 32);
                                }
                                sizes += filesize;

                                ListViewData data =new ListViewData(lpFindFileData.cFileName, filesize, lpFindFileData.dwFileAttributes, lpFindFileData.ToLastWriteTimeUtc.ToLocalTime().ToString("yyyy/MM/dd\nHH:mm:ss"),fileStart,fileFilter.Length);

                                // The grid's sort column picks the comparer for the file block
                                // [dirs, Count). Date sorts newest first, and an unknown or null
                                // column sorts by name.
                                string sort = MainWindow.getGridSort();
                                if (sort != null)
                                {
                                    switch (sort)
                                    {
                                        case "DirSize":
                                            InsertListSize(before, data, dirs, before.Count);
                                            break;
                                        case "Attr":
                                            InsertListAttr(before, data, dirs, before.Count);
                                            break;
                                        case "Date":
                                            InsertListDate(before, data, dirs, before.Count,false);
                                            break;
                                        default:
                                            InsertList(before, data, dirs, before.Count);
                                            break;
                                    }
                                }
                                else
                                { 
                                    InsertList(before, data , dirs, before.Count);
                                }
                                files++;
                            }
                            // Pauses 10 ms whenever the list size modulo 100 is 99.
                            if( before.Count % SleepCount == 99)
                            {
                                System.Threading.Thread.Sleep(10);//表示が遅くなるよね
                            }
                            if(MainWindow.ThreadWorking == -1)
                            {
                                break;
                            }

                        } while (FindNextFile(FileHandle, out lpFindFileData));
                    }
                }
                finally
                {
                    if (FileHandle != null) FileHandle.Dispose();
                }
            }
            catch (Exception)
            {
            }
            // A folder added after the last node, or a last node whose folder is gone.
            if (change == 0 && nodes.Count != dirs)
                change = 1;
            // Only a run still marked 1 publishes its results. A cancelled run returns -1 and
            // leaves the previous snapshot in place.
            if (MainWindow.ThreadWorking == 1)
            {
                getPath = path;
                getDirs = dirs;
                getFiles = files;
                getSizes = sizes;

                getListViewData = before;
            }
            else
            {
                change = -1;
            }
            MainWindow.ThreadWorking = 0;

            return change;
        }

        /// <summary>
        /// A running count across all searches and recursion levels, used only to pace the sleeps.
        /// It is never reset.
        /// </summary>
        private static int searchCount = 0;
        /// <summary>
        /// Walks path depth-first and adds each file whose lower-cased full path contains
        /// fileFilter. Folder names in the path can therefore match, and an empty filter matches
        /// every file. It returns -1 once SearchDialog.SearchRunning is -1. That value propagates
        /// up because each level stores the recursive result in ret and checks it on its next
        /// iteration.
        /// </summary>
        public static int GetSearchData(ObservableCollection<SearchData> sdData, string path, string fileFilter)
        {
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            int ret = 0;
            try
            {
                WIN32_FIND_DATA lpFindFileData;
                SafeFindFileHandle FileHandle = FindFirstFileEx(path + "*.*",
                    FINDEX_INFO_LEVELS.Basic,
                    out lpFindFileData,
                    FINDEX_SEARCH_OPS.SearchNameMatch,
                    IntPtr.Zero,
                    FIND_FIRST_EX.LargeFetch);

                try
                {
                    if (!FileHandle.IsInvalid)
                    {
                        do
                        {
                            // Cancellation is checked before each entry, including the first.
                            if (SearchDialog.SearchRunning==-1)
                            {
                                ret = -1;
                            }
                            if (ret == -1) 
                            {
                                break;
                            }
 
                            if (lpFindFileData.IsRelative) continue;

                            string filename = path + lpFindFileData.cFileName;
                            if ((lpFindFileData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                // The subfolder's result replaces ret, so a -1 from any depth
                                // stops this level too. A folder that cannot be opened just
                                // contributes nothing.
                                ret = GetSearchData(sdData,filename, fileFilter);
                            }
                            else
                            {
                                // fileStart indexes into the full path, not just the file name.
                                int fileStart = filename.ToLower().IndexOf(fileFilter);
                                if (fileStart == -1)
                                    continue;
                                Int64 filesize = lpFindFileData.nFileSizeLow;
                                if (lpFindFileData.nFileSizeHigh > 0)
                                {
                                    filesize += (Int64)lpFindFileData.nFileSizeHigh * (Int64)Math.Pow(2, 32);
                                }

                                // Search results show the date on one line, with a space in place
                                // of the list view's line break.
                                SearchData data = new SearchData(filename, fileStart, fileFilter.Length, filesize,ListViewData.GetAttrStr(lpFindFileData.dwFileAttributes), lpFindFileData.ToLastWriteTimeUtc.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));

                                sdData.Add(data);
                            }
                            if (searchCount % SleepCount == 99)
                            {
                                System.Threading.Thread.Sleep(10);//表示が遅くなるよね
                            }
                            searchCount++;
                        } while (FindNextFile(FileHandle, out lpFindFileData));
                    }
                }
                finally
                {
                    if (FileHandle != null) FileHandle.Dispose();
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }
        /// <summary>
        /// Same flow and return codes (1 rebuild, 0 unchanged, -1 cancelled) as the filtered
        /// overload, but without a filter. Every file is listed and counted, with a filter start of
        /// -1.
        /// </summary>
        public static int GetListViewData(string path, ObservableCollection<TreeNode> nodes)
        {
            MainWindow.StopWorking();

            MainWindow.ThreadWorking = 1;

            int dirs = 0;
            int files = 0;
            Int64 sizes = 0;
            int change = 0;
            if (nodes == null)
                change = 1;

            ObservableCollection<ListViewData> before = new ObservableCollection<ListViewData>();//途中表示用

            if (path.EndsWith("\\")==false)
            {
                path += "\\";
            }

            try
            {
                //生成された瞬間のみ->途中表示開始
                ListViewData.OldData = null;

                WIN32_FIND_DATA lpFindFileData;
                SafeFindFileHandle FileHandle = FindFirstFileEx(path + "*.*",
                    FINDEX_INFO_LEVELS.Basic,
                    out lpFindFileData,
                    FINDEX_SEARCH_OPS.SearchNameMatch,
                    IntPtr.Zero,
                    FIND_FIRST_EX.LargeFetch);

                try
                {
                    if (!FileHandle.IsInvalid)
                    {
                        do
                        {
                            if (lpFindFileData.IsRelative)//相対表示は無視
                                continue;

                            if ((lpFindFileData.dwFileAttributes & FileAttributes.Directory) != 0)//ディレクトリ
                            {
                                {
                                    ListViewData data =new ListViewData(lpFindFileData.cFileName, 0, lpFindFileData.dwFileAttributes, 
                                        lpFindFileData.ToLastWriteTimeUtc.ToLocalTime().ToString("yyyy/MM/dd\nHH:mm:ss"),-1,0);

                                    InsertList(before, data , 0, dirs);

                                    //NodeView
                                    if (change == 0)
                                    {
                                        // Folders arrive in enumeration order and are compared by
                                        // position with the existing nodes. The first name
                                        // mismatch marks the tree as changed.
                                        if (nodes.Count > dirs)
                                        {
                                            if (nodes[dirs].Name != lpFindFileData.cFileName)
                                            {
                                                change = 1;
                                            }
                                        }
                                    }
                                    dirs++;
                                }
                            }
                            else
                            {
                                Int64 filesize = lpFindFileData.nFileSizeLow;
                                if (lpFindFileData.nFileSizeHigh > 0)
                                {
                                    filesize += (Int64)lpFindFileData.nFileSizeHigh * (Int64)Math.Pow(2, 32);
                                }
                                sizes += filesize;

                                ListViewData data =new ListViewData(lpFindFileData.cFileName, filesize, lpFindFileData.dwFileAttributes, lpFindFileData.ToLastWriteTimeUtc.ToLocalTime().ToString("yyyy/MM/dd\nHH:mm:ss"),-1,0);

                                string sort = MainWindow.getGridSort();
                                if (sort != null)
                                {
                                    switch (sort)
                                    {
                                        case "DirSize":
                                            // dirs + files equals before.Count here, because every
                                            // entry added so far was either a folder or a file.
                                            InsertListSize(before, data, dirs, dirs+files);
                                            break;
                                        case "Attr":
                                            InsertListAttr(before, data, dirs, dirs + files);
                                            break;
                                        case "Date":
                                            InsertListDate(before, data, dirs, dirs + files, false);
                                            break;
                                        default:
                                            InsertList(before, data, dirs, dirs + files);
                                            break;
                                    }
                                 }
                                else
                                {
                                    InsertList(before, data , dirs, dirs + files);
                                }
                                files++;
                            }
                            if( before.Count % SleepCount == 99)
                            {
                                System.Threading.Thread.Sleep(10);//表示が遅くなるよね
                            }
                            if(MainWindow.ThreadWorking == -1)//reload
                            {
                                break;
                            }

                        } while (FindNextFile(FileHandle, out lpFindFileData));
                    }
                }
                finally
                {
                    if (FileHandle != null) FileHandle.Dispose();
                }
            }
            catch (Exception)
            {
            }
            // Catches a folder added after the last node, or a node whose folder no longer exists,
            // which the positional check cannot see.
            if (change == 0 && nodes.Count != dirs)
                change = 1;
            // Publishes path, counts, total size and list only when the run was not cancelled.
            // Otherwise it returns -1 and keeps the old snapshot.
            if (MainWindow.ThreadWorking == 1)
            {
                getPath = path;
                getDirs = dirs;
                getFiles = files;
                getSizes = sizes;

                getListViewData = before;
            }
            else
            {
                change = -1;
            }
            // Clears the flag whether the run finished or was cancelled.
            MainWindow.ThreadWorking = 0;

            return change;
        }
    }
}
