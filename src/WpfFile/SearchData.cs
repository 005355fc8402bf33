/*
 * Holds one search result as ready-to-display strings: the full name split into the text before,
 * inside and after the matched span, the size with digit grouping, and the font weight copied from
 * MainWindow when the object is built.
 */
namespace WpfFile
{
    public class SearchData : System.ComponentModel.INotifyPropertyChanged
    {
        public SearchData(string name, int ind,int len, long size, string attr, string date)
        {
            this.Name = name;
            // ind and len must lie within name or Substring throws; for "abcdef" with ind 2 and
            // len 2 the parts are "ab", "cd" and "ef", and a match reaching the end leaves Name3
            // empty.
            this.Name1 = name.Substring(0, ind);
            this.Name2 = name.Substring(ind,len);
            if(ind + len < name.Length)
            {
                this.Name3 = name.Substring(ind + len);
            }
            else
            {
                this.Name3 = "";
            }
            this.Size = size.ToString("#,0");
            this.Attr = attr;
            this.Date = date;
            this.FontWeight = MainWindow.FntWeight;
        }
        public string Name { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string FontWeight { get; set; }
        public string Size { get; set; }
        public string Attr { get; set; }
        public string Date { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }
}
