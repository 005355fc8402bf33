/*
 * Base for bindable classes: subclasses call notifyPropertyChanged from setters so bound views
 * re-read that property.
 */
using System.ComponentModel;

namespace WpfFile
{
    public abstract class NotifyHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void notifyPropertyChanged(string name)
        {
            // The null-conditional call skips raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
