/*
 * Shows a popup for editing one profile field: the text entry is focused for plain fields, and the
 * dropdown entry with a suggestion list is used when the model's DropDown flag is set. Entry text
 * changes filter the suggestions and decide whether Done is allowed, and picking a suggestion
 * writes it back into the entry. Closing always broadcasts "messageRefreshProfileData" with a
 * success flag before the popup is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ValdaRen.Helpers;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.Resource;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileEditPopupView : PopupPage
    {
        private ProfileEditPopupModel profileModel;

        public ProfileEditPopupView(UserProfileItem editElement, Boolean isUpdate = true)
        {
            InitializeComponent();
            this.HasSystemPadding = true;
            this.HasKeyboardOffset = true;
            this.SystemPaddingSides = Rg.Plugins.Popup.Enums.PaddingSide.All;
            // The model gets this view so it can call back into it, for example when a dropdown
            // choice is confirmed and the popup closes.
            profileModel = new ProfileEditPopupModel(this, editElement, isUpdate);
            this.BindingContext = profileModel;
            // Tapping the close button closes with status false, so listeners refresh without
            // treating the edit as saved.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                ClosePopup(false);
            };
            CloseBtn.GestureRecognizers.Add(tapGestureRecognizer);
        }

        public async void ClosePopup(bool status)
        {
            MessagingCenter.Send<ProfileEditPopupView, bool>(this, "messageRefreshProfileData", status);
            var topMostPopup = PopupNavigation.Instance.PopupStack.LastOrDefault();

            if (topMostPopup != null)
            {
                // Pops only when the topmost popup is this view type, so another popup stacked
                // above is never removed by mistake.
                if (topMostPopup.GetType() == typeof(ProfileEditPopupView))
                {
                    await Navigation.PopPopupAsync();
                    // Turns Done back on after closing, since text changes may have turned it off.
                    profileModel.EnableDoneAction = true;
                }
            }
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
            if (profileModel.DropDown)
            {
                // A dropdown is auto-focused only for a new value, not an update.
                if (!profileModel.IsUpdate)
                {
                    DropdownEntry.Focus();
                }
            }
            else
            {
                // An empty or whitespace name puts the cursor at 0; otherwise it goes after the
                // existing text.
                NameEntry.CursorPosition = String.IsNullOrWhiteSpace(NameEntry.Text) ? 0 : NameEntry.Text.Length + 1;
                NameEntry.Focus();
            }

        }

        private void OnDropDownTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!profileModel.DropDown)
                    return;

                // Done stays off unless the checks below accept the current text.
                this.profileModel.EnableDoneAction = false;

                if (DropdownEntry.Text != null && SuggestionList.ItemsSource != null)
                {
                    if (profileModel.fieldType == "Dropdown")
                    {
                        // The filter is a case-insensitive prefix match; when nothing matches, the
                        // list keeps its previous items instead of going empty.
                        List<ProfilePossibleValues> filteredList = profileModel.ProfilePossibleValues.Where(x => x.ProfileValue.StartsWith(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase)).ToList();
                        if (filteredList != null && filteredList.Count > 0)
                        {
                            SuggestionList.ItemsSource = filteredList;
                        }

                        // The exact-match check is case-sensitive. With values "Red" and "Blue",
                        // typing "re" filters to Red but leaves Done off, while typing "Red" turns
                        // it on.
                        if (e.NewTextValue.Equals(string.Empty) || profileModel.ProfilePossibleValues.Any(x => x.ProfileValue.Equals(e.NewTextValue)))
                        {
                            this.profileModel.EnableDoneAction = true;
                        }
                    }
                    else
                    {
                        this.profileModel.EnableDoneAction = true;
                    }
                }
                else
                {
                    // If the text or the list source is null, the full value list is restored.
                    SuggestionList.ItemsSource = profileModel.ProfilePossibleValues;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in ProfileEditPopupView.xaml.cs.OnDropDownTextChanged", ex);
            }
        }

        private void SuggestedItemSelected(object sender, EventArgs args)
        {
            try
            {
                // Clearing SelectedItem below raises this handler again with null, and this return
                // ends that second call.
                if (((ListView)sender).SelectedItem == null)
                    return;

                // Multiselect toggles the tapped value and rebuilds the text from every selected
                // value. With Red already selected, tapping Blue gives "Red,Blue".
                if (profileModel.fieldType == "Multiselect")
                {
                    List<string> mult = new List<string>();
                    foreach (ProfilePossibleValues muList in profileModel.ProfilePossibleValues)
                    {
                        if (muList.ProfileValue == ((ProfilePossibleValues)SuggestionList.SelectedItem).ProfileValue)
                        {
                            muList.IsSelected = !muList.IsSelected;
                        }
                        if (muList.IsSelected)
                        {
                            mult.Add(muList.ProfileValue);
                        }
                    }

                    DropdownEntry.Text = string.Join(",", mult.ToArray());
                }
                else
                {
                    DropdownEntry.Text = ((ProfilePossibleValues)SuggestionList.SelectedItem).ProfileValue;
                }

                // Only single-value picks are broadcast; multiselect text is just written to the
                // entry.
                if (profileModel.fieldType != "Multiselect")
                {
                    MessagingCenter.Send<ProfileEditPopupView, object>(this, "messageDropdownData", DropdownEntry.Text);
                }
                ((ListView)sender).SelectedItem = null;
                // Only Dropdown confirms and closes right away, so other field types leave the
                // popup open.
                if (profileModel.fieldType == "Dropdown")
                {
                    profileModel.ConfirmSelectionAndClose(DropdownEntry.Text);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error in ProfileEditPopupView.xaml.cs.OnDropDownTextChanged", ex);
            }
        }
    }
}
