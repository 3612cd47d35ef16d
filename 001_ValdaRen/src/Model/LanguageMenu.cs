using System.ComponentModel;

namespace ValdaRen.Model
{
    /// <summary>
    /// One language in the language list.
    /// </summary>
    public class LanguageMenu : INotifyPropertyChanged
    {
        private bool isHighlightSelectedItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public string languageName { get; set; }

        /// <summary>
        /// True for the language currently chosen.
        /// </summary>
        public bool IsHighlightSelectedItem
        {
            get { return isHighlightSelectedItem; }
            set { isHighlightSelectedItem = value; RaisePropertyChanged("IsHighlightSelectedItem"); }
        }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
