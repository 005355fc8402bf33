/*
 * Holds one row of a file list for WPF binding: the name cut into three parts, a size or folder
 * marker, an attribute string, a two-line date, a folder icon and text colors. Three constructors
 * build a row from a directory path, from a FileInfo, or from a raw name, size, attributes and
 * date. The last two can mark a matched span of the name through ind and flen. File rows compare
 * their formatted size with the static OldData, so a run of equal sizes built one after another is
 * painted red. Color and SizeColor switch to dark green while IsSelected is true, and change
 * events let bound views repaint.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Shell;

namespace WpfFile
{
    public class ListViewData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance and kept across lists until reassigned. It holds the first row
        /// of the current run of equal sizes, so the last file row built affects the next file's
        /// comparison.
        /// </summary>
        public static ListViewData OldData;

        public const string FILE_COLOR = "Black";
        public const string HIDE_COLOR = "Gray";
        public const string SAME_COLOR = "red";

        private const string FOLDER = "< d i r >";
        private const string FOLDER_COLOR = "Purple";
        private const string REPARS = "< REPAR >";
        private const string REPARS_COLOR = "Navy";

        public System.Windows.Media.Imaging.BitmapSource Image { get; set; }
        public string Name { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        private string dirsize = "";
        /// <summary>
        /// Notifies only on an actual change, so a later assignment refreshes the bound cell.
        /// </summary>
        public string DirSize {
            get
            {
                return dirsize;
            }
            set
            {
                if(dirsize != value)
                {
                    dirsize = value;
                    NotifyPropertyChanged("DirSize");
                }
            }
        }
        public string Attr { get; set; }
        private string sdate = "";
        public string Date {
            get
            {
                return sdate;
            }
            set
            {
                if (sdate != value)
                {
                    sdate = value;
                    NotifyPropertyChanged("Date");
                }
            }
        }
        public String FontWeight
        {
            get
            {
                return MainWindow.FntWeight;
            }
        }
        private string color { get; set; }
        /// <summary>
        /// The stored color survives selection; the getter substitutes SelectColor, so clearing
        /// IsSelected brings the original color back.
        /// </summary>
        public String Color
        {
            get
            {
                string newColor = color;
                if (isSelected) newColor = SelectColor;
                return newColor;
            }
            set
            {
                color = value;
                NotifyPropertyChanged("Color");
            }
        }
        private string sizecolor { get; set; }

        public String SizeColor
        {
            get
            {
                string newColor = sizecolor;
                if (isSelected) newColor = SelectColor;
                return newColor;
            }
            set
            {
                if (sizecolor != value)
                {
                    sizecolor = value;
                    NotifyPropertyChanged("SizeColor");
                }
            }
        }
        private const string SelectColor = "darkgreen";
        bool isSelected;

        /// <summary>
        /// Color and SizeColor are both computed from this flag, so both are announced when it
        /// flips.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged("Color");
                    NotifyPropertyChanged("SizeColor");
                }
            }
        }
        /// <summary>
        /// Returns an empty string rather than null when no name is set.
        /// </summary>
        public override string ToString()
        {
            return Name??"";
        }
        
        public ListViewData(string dirpath)
        {
            DirectoryInfo di = new DirectoryInfo(dirpath);
            Name = di.Name;
            // Splits the name at half its length: "abcde" gives "ab" and "cde", while a
            // one-character name stays whole in Name1. Underscores are doubled, the form WPF
            // access text uses to show a literal underscore.
            int n = Name.Length / 2;
            if (n > 0)
            {
                Name1 = Name.Substring(0, n).Replace("_", "__");
                Name2  = "";
                Name3 = Name.Substring(n).Replace("_", "__");
            }
            else
            {
                Name1 = Name.Replace("_", "__");
                Name2 = "";
                Name3 = "";
            }

            // A reparse point, such as a junction, shows "< REPAR >" in navy instead of the folder
            // marker.
            if ((di.Attributes & FileAttributes.ReparsePoint) == 0)
            {
                DirSize = FOLDER;
                Color = FOLDER_COLOR;
            }
            else
            {
                DirSize = REPARS;
                Color = REPARS_COLOR;
            }
            // Reads the backing field that Color just set, so the marker uses the same color as
            // the name.
            SizeColor = color;
            Image = MainWindow.GetFolder();

            Attr = GetAttrStr(di.Attributes);
            // In this custom format '/' and ':' take the current culture's separators, and the
            // newline puts the time on a second line.
            Date = di.LastWriteTime.ToString("yyyy/MM/dd\nHH:mm:ss");
        }

        public ListViewData(FileInfo fi, int ind = -1, int flen = 0)
        {
            Name = fi.Name;
            if (ind == -1)
            {
                int n = Name.Length / 2;
                if (n > 0)
                {
                    Name1 = Name.Substring(0, n).Replace("_", "__");
                    Name2 = "";
                    Name3 = Name.Substring(n).Replace("_", "__");
                }
                else
                {
                    Name1 = Name.Replace("_", "__");
                    Name2 = "";
                    Name3 = "";
                }
            }
            else
            {
                // ind and flen mark the matched span, which Name2 shows unchanged: "report.txt"
                // with ind 2 and flen 3 gives "re", "por" and "t.txt". The span must lie inside
                // the name, or Substring throws.
                if (ind == 0)
                    Name1 = "";
                else
                    Name1 = Name.Substring(0, ind).Replace("_", "__");
                Name2 = Name.Substring(ind, flen);
                if (Name.Length > ind + flen)
                    Name3 = Name.Substring(ind + flen).Replace("_", "__");
                else
                    Name3 = "";
            }

            Color = GetAttrColor(fi.Attributes);

            // For example, 1234567 becomes "1,234,567", using the current culture's group
            // separator.
            DirSize = fi.Length.ToString("#,0");
            // Trace: file A of 1,024 bytes becomes OldData. File B of 1,024 turns both rows red,
            // and OldData stays A. File C of 2,048 keeps its name color and replaces OldData.
            // Folder rows never touch OldData, so files on either side of a folder can still be
            // paired.
            if (OldData != null)
            {
                if (OldData.DirSize == DirSize)
                {
                    SizeColor = SAME_COLOR;
                    OldData.SizeColor = SAME_COLOR;
                }
                else
                {
                    SizeColor = color;
                    OldData = this;
                }
            }
            else
            {
                SizeColor = color;
                OldData = this;
            }

            Attr = GetAttrStr(fi.Attributes);
            Date = fi.LastWriteTime.ToString("yyyy/MM/dd\nHH:mm:ss");
        }
        
        /// <summary>
        /// Builds a row from values already known, with no file-system access; the date string is
        /// used exactly as given.
        /// </summary>
        public ListViewData(string name, long size, FileAttributes attr, string date, int ind = -1, int flen = 0)
        {
            Name = name;
            if (ind == -1)
            {
                int n = name.Length / 2;
                if (n > 0)
                {
                    Name1 = Name.Substring(0, n).Replace("_", "__");
                    Name2 = "";
                    Name3 = Name.Substring(n).Replace("_", "__");
                }
                else
                {
                    Name1 = Name.Replace("_", "__");
                    Name2 = "";
                    Name3 = "";
                }
            }
            else
            {
                if (ind == 0)
                    Name1 = "";
                else
                    Name1 = name.Substring(0, ind).Replace("_", "__");
                Name2 = name.Substring(ind, flen);
                if (name.Length > ind + flen)
                    Name3 = name.Substring(ind + flen).Replace("_", "__");
                else
                    Name3 = "";

            }

            // Only rows flagged as directories get the folder icon; file rows built here or from a
            // FileInfo leave Image null.
            if ((attr & FileAttributes.Directory) != 0)
            {
                if ((attr & FileAttributes.ReparsePoint) == 0)
                {
                    DirSize = FOLDER;
                    Color = FOLDER_COLOR;
                }
                else
                {
                    DirSize = REPARS;
                    Color = REPARS_COLOR;
                }
                // Goes through Color's getter, but IsSelected is still false during construction,
                // so this equals the name color.
                SizeColor = Color;
                Image = MainWindow.GetFolder();
            }
            else
            {
                DirSize = size.ToString("#,0");
                Color = GetAttrColor(attr);
                if (OldData != null)
                {
                    if (OldData.DirSize == DirSize)
                    {
                        SizeColor = SAME_COLOR;
                        OldData.SizeColor = SAME_COLOR;
                    }
                    else
                    {
                        SizeColor = color;
                        OldData = this;
                    }
                }
                else
                {
                    SizeColor = color;
                    OldData = this;
                }
            }
            Attr = GetAttrStr(attr);
            Date = date;
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Builds a space followed by five flag letters in the order H, R, S, A, P, with a dot for
        /// each absent flag; hidden plus archive gives " H..A.".
        /// </summary>
        public static string GetAttrStr(FileAttributes attr)
        {
            string retStr = " ";
            if ((attr & FileAttributes.Hidden) != 0)
                retStr += "H";
            else
                retStr += ".";
            if ((attr & FileAttributes.ReadOnly) != 0)
                retStr += "R";
            else
                retStr += ".";
            if ((attr & FileAttributes.System) != 0)
                retStr += "S";
            else
                retStr += ".";
            if ((attr & FileAttributes.Archive) != 0)
                retStr += "A";
            else
                retStr += ".";
            if ((attr & FileAttributes.ReparsePoint) != 0)
                retStr += "P";
            else
                retStr += ".";
            return retStr;
        }

        /// <summary>
        /// Picks one color by priority: reparse point first, then directory, then hidden, otherwise
        /// black. A hidden junction is therefore navy.
        /// </summary>
        public static string GetAttrColor(FileAttributes attr)
        {
            string txtColr = "";
            if ((attr & FileAttributes.ReparsePoint) != 0)
                txtColr = REPARS_COLOR;
            else if ((attr & FileAttributes.Directory) != 0)
                txtColr = FOLDER_COLOR;
            else if ((attr & FileAttributes.Hidden) != 0)
                txtColr = HIDE_COLOR;
            else
                txtColr = FILE_COLOR;

            return txtColr;
        }
    }
}
