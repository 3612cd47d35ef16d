/*
 * Attaches to an Entry to set its placeholder colour gray while focused and white when focus
 * leaves, and to run the Entry's ReturnCommand on each text change. The three handlers added on
 * attach are the same three removed on detach.
 */
using Xamarin.Forms;

namespace ValdaRen.Behaviours
{
    /// <summary>
    /// Behaviour for search bar. 
    /// Executes a command in the Entry's ReturnCommand when the Text property has been changed
    /// </summary>
    public class SearchBarTextChangedBehaviour : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Focused += Bindable_Focused;
            bindable.Unfocused += Bindable_Unfocused;
            bindable.TextChanged += Bindable_TextChanged;
        }

        void Bindable_Unfocused(object sender, FocusEventArgs e)
        {
            ((Entry)sender).PlaceholderColor = Color.White;
        }

        void Bindable_Focused(object sender, FocusEventArgs e)
        {
            ((Entry)sender).PlaceholderColor = Color.Gray;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.Focused -= Bindable_Focused;
            bindable.Unfocused -= Bindable_Unfocused;
            bindable.TextChanged -= Bindable_TextChanged;
        }

        /// <summary>
        /// The TextChangedEventArgs is passed as the command parameter. CanExecute is not checked,
        /// and a null ReturnCommand is skipped.
        /// </summary>
        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).ReturnCommand?.Execute(e);
        }
    }
}
