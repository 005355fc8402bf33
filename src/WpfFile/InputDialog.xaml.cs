/*
 * Asks the user for text in a modal window and returns it split into lines. show fills the binding
 * data and controls, preselects the default text, then blocks in ShowDialog. Only a click on
 * Button1 copies the text box into inputText, so any other way of closing leaves it empty and show
 * returns null. Button3, shown only when requested through rename, strips spaces from the
 * file-name part of each line. strCount counts characters above code 255 as two and the rest as
 * one, so "aあ" gives 3.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Drawing.Imaging;


namespace WpfFile
{
    /// <summary>
    /// InputDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class InputDialog : Window
    {
        string inputText = "";
        
        public InputDialog()
        {
            InitializeComponent();
        }
        public int strCount(string str)
        {
            int result = 0;
            foreach (char c in str)
                if (c > 255)
                    result += 2;
                else
                    result++;
            return result;
        }
        public string[] show(string title, string message, string tint, string icon, string defText = "",
                             Visibility rename = Visibility.Collapsed, Window owner = null,
                             double wi = 450.0, double he = 250.0, string r1 = "36")
        {
            string acycolor = (tint != "").ToString();
            DataContext = new BindingData {
                fontWeight = MainWindow.FntWeight,
                acrylic = acycolor,
                tintColor = tint,
                title = title,
                r1Height = r1,
                icon = icon
            };

            InputDialog1.Width = wi;
            InputDialog1.Height = he;

            Label1.Content = message;
            TextBox1.Text = defText;
            Button3.Visibility = rename;
            
            if (defText != "")
            {
                // Selects the first line's name without its extension. For "report.txt" the last
                // '.' is at 6, so "report" is selected; for "a.b\nc.d" the backward search starts
                // at the newline and selects "a". With no dot the whole text is selected, and a
                // leading dot, as in ".config", gives an empty selection.
                int lin = defText.IndexOf("\n");
                int cnt = -1;
                if (lin == -1)
                    cnt = defText.LastIndexOf(".");
                else
                    cnt = defText.LastIndexOf(".", lin);
                if (cnt != -1)
                    TextBox1.Select(0, cnt);
                else
                    TextBox1.Select(0, TextBox1.Text.Length);
            }

            TextBox1.Focus();
            this.ShowDialog();
            string[] retString  = null;
            // Confirming with an empty box also yields null, the same as closing without Button1.
            if (inputText != "")
            {
                // Splitting on "\n" alone leaves any carriage returns inside the lines, which the
                // loop below removes.
                retString = inputText.Split(new string[] { "\n" }, StringSplitOptions.None);
                for (int n = 0; n < retString.Length; n++)
                {
                    //↓マルチ添字入力時の 0x0d0x0d の場合対策
                    retString[n] = retString[n].Replace("\x0d", "");
                }
            }
            return retString;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source is Button)
            {
                // Any other button routed to this handler closes the window without storing the
                // text.
                if ( ((Button)e.Source).Name == "Button1")
                {
                    inputText = TextBox1.Text;
                }
                this.Close();
            }
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            string[] sList= TextBox1.Text.Split('\n');
            string renStr = "";
            foreach (string str in sList)
            {
                // n is 0 when a line has no backslash, so the whole line is treated as the name.
                int n = str.LastIndexOf('\\') + 1;
                // Only the part after the last backslash changes: "C:\a b\x y×2.txt" becomes "C:\a
                // b\xyx2.txt", with both full-width and ASCII spaces removed.
                if (renStr == "")
                    renStr = str.Substring(0, n) + str.Substring(n).Replace("　", "").Replace(" ", "").Replace("×", "x");
                else
                    renStr = renStr + "\n"+str.Substring(0, n) + str.Substring(n).Replace("　", "").Replace(" ", "").Replace("×", "x");

            }
            TextBox1.Text = renStr;
        }

        private void TextBox1_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private class BindingData
        {
            public string fontWeight { get; set; }
            public string acrylic { get; set; }
            public string tintColor { get; set; }
            public string title { get; set; }
            public string wWidth { get; set; }
            public string wHeight { get; set; }
            public string r1Height { get; set; }
            public string icon { get; set; }
        }
    }
}
