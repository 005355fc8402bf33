/*
 * Models one folder node for a bound tree, with change notification on its name, color, children,
 * expansion and selection. Toggling expansion also switches between closed and open folder images.
 * One constructor joins a parent path and a name into Path with a closed-folder icon and no
 * children; the other takes path, icon and child collection as given. ToString returns Path.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace WpfFile
{
    public class TreeNode : System.ComponentModel.INotifyPropertyChanged
    {
        public string Path;

        public override string ToString()
        {
            return Path;
        }
        public TreeNode(string _path, string _name, string _color)
        {
            // Adds a separator only when missing: ("C:", "Users") and ("C:\", "Users") both give
            // Path "C:\Users"; Nodes starts null and the closed folder icon is used.
            if (!(_path.EndsWith("\\"))) { _path = _path + "\\"; }
            this.Path = _path + _name;
            this.Name = _name;
            this.Color = _color;
            this.Nodes = null;
            this.Icon = new BitmapImage(new Uri("resources/folder.png", UriKind.Relative));
        }
        public TreeNode(string _path, string _name, string _color, BitmapSource img, ObservableCollection<TreeNode> nodes)
        {
            // Unlike the first constructor, the path is stored as given, not joined with the name.
            this.Path = _path;
            this.Name = _name;
            this.Color = _color;
            this.Nodes = nodes;
            this.Icon = img;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Raises no notification itself; IsExpanded announces changes to it.
        /// </summary>
        public BitmapSource Icon { get; set; }

        private ObservableCollection<TreeNode> nodes;

        public ObservableCollection<TreeNode> Nodes
        {
            get
            {
                return nodes;
            }
            set
            {
                // Each setter here and below raises PropertyChanged only when the value really
                // changes, so assigning the same value again is silent.
                if (value != nodes)
                {
                    nodes = value;
                    NotifyPropertyChanged("Nodes");
                }
            }
        }

        private string color = "";
        public string Color
        {
            get
            {
                return color;
            }
            set
            {
                if (value != color)
                {
                    color = value;
                    NotifyPropertyChanged("Color");
                }
            }
        }

        private string name = "";
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private bool isExpanded;

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                    // Only names longer than three characters swap between the open and closed
                    // folder icons; a three-character name such as "C:\" keeps the icon it was
                    // given.
                    if (this.name.Length > 3)
                    {
                        if (this.IsExpanded)
                        {
                            this.Icon = new BitmapImage(new Uri("resources/folder2.png", UriKind.Relative));
                        }
                        else
                        {
                            this.Icon = new BitmapImage(new Uri("resources/folder.png", UriKind.Relative));
                        }
                    }
                    // Icon is notified even when it was not replaced.
                    NotifyPropertyChanged("Icon");

                }
            }
        }

        private bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
    }
}
