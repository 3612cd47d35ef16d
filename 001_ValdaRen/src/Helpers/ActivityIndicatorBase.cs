namespace ValdaRen.Helpers
{
    using System.ComponentModel;

    /// <summary>
    /// Bindable loading state for screens. Each setter raises PropertyChanged even when the value
    /// is unchanged.
    /// </summary>
    internal class ActivityIndicatorBase : INotifyPropertyChanged
    {
        private bool isLoading;

        private bool isEnabled;

        private bool isDataListEmpty;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }

            set
            {
                this.isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        public bool IsDataListEmpty
        {
            get
            {
                return this.isDataListEmpty;
            }

            set
            {
                this.isDataListEmpty = value;
                this.RaisePropertyChanged("IsDataListEmpty");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached. propName must match the property name exactly
        /// for bindings to refresh; called from a property's setter without it, it is that
        /// property's name.
        /// </summary>
        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
