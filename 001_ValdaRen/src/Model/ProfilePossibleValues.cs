using System.ComponentModel;

namespace ValdaRen.Model
{
    /// <summary>
    /// One choice of a Dropdown or Multiselect profile field, as offered for editing.
    /// </summary>
    public class ProfilePossibleValues : INotifyPropertyChanged
    {
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name of the profile field.
        /// </summary>
        public string ProfileField { get; set; }
        public string ProfileValue { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// True when more than one choice of the field can be selected.
        /// </summary>
        public bool IsMultiSelect { get; set; }

        public void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
