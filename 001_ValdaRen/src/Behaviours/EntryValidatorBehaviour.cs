/*
 * Marks an Entry invalid when its text is cleared. Attaching subscribes HandleTextChanged to the
 * Entry's TextChanged, and detaching removes it. The result is published through the read-only
 * bindable IsValid, which starts as true.
 */
using System.Runtime.InteropServices;
using Xamarin.Forms;

namespace ValdaRen.Behaviours
{
    [ComVisible(false)]
    public class EntryValidatorBehaviour : Behavior<Entry>
    {
        /// <summary>
        /// The is valid property key.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EntryValidatorBehaviour), true);

        /// <summary>
        /// The is valid property.
        /// </summary>
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        ///  Is valid flags to check if the text is valid
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }

        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an edit away from non-blank text is judged. Clearing "abc" to "" sets IsValid
            // false, while "abc" to " " keeps it true. An edit starting from empty or blank text
            // leaves IsValid as it was.
            if(e != null && !string.IsNullOrWhiteSpace(e.OldTextValue))
            {
                IsValid = !string.IsNullOrEmpty(e.NewTextValue);
            }
        }
    }
}
