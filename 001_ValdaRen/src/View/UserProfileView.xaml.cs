/*
 * Runs a step-by-step profile form. The constructor passes the field list to BuildProfileData,
 * which puts the id, picture, privacy-terms and read-only items straight into the view model's
 * ProfileElementsList and keeps the editable ones, sorted, as the steps that BuildProfileView adds
 * one at a time to ProfileFieldsStack. Text fields bind two-way to their ProfileElementsList item,
 * while choice fields open ProfileEditPopupView and get the answer back through MessagingCenter.
 * nextClickcount is shared by BuildProfileView and Next_Action as the index of the next step, and
 * Next_Action only moves on when ValidateProfileData finds no unfilled mandatory item. After the
 * last step the items are saved and the picture step follows, whose submit or skip marks the
 * profile complete.
 */
using FFImageLoading.Forms;
using ValdaRen.Behaviours;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;
using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValdaRen.View.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.View
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class UserProfileView : ContentView
    {
        /// <summary>
        /// Number of steps built so far; BuildProfileView increments it after each step, so it is
        /// also the index Next_Action passes for the next step.
        /// </summary>
        int nextClickcount;
        /// <summary>
        /// Number of editable steps left in profileFieldsList after BuildProfileData filters it;
        /// zero makes BuildProfileView build nothing.
        /// </summary>
        int profileFieldsCount;
        /// <summary>
        /// Progress share per step, set to 100 / (profileFieldsCount + 1) so that the picture step
        /// also gets one share.
        /// </summary>
        double profileFieldsPercentage;
        UserProfileViewModel userProfileViewModel;
        MainPage mainPage;
        private string privacyUrl;

        /// <summary>
        /// Entries of mandatory text fields; ValidateProfileData looks here for a blank one to
        /// reset.
        /// </summary>
        List<Entry> profileMandatoryEntryList = new List<Entry>();
        /// <summary>
        /// Entries of choice steps, in build order; an index here is also an index into
        /// dropdownProfileElementIndexes, so the two lists must grow together.
        /// </summary>
        List<Entry> dropdownEntries = new List<Entry>();
        /// <summary>
        /// For each dropdown entry at the same position, the index of its item in
        /// ProfileElementsList, recorded just before that item is added.
        /// </summary>
        List<int> dropdownProfileElementIndexes = new List<int>();
        /// <summary>
        /// Starts as the list given to the constructor; BuildProfileData then replaces it with only
        /// the editable step fields.
        /// </summary>
        List<UserProfileItem> profileFieldsList = new List<UserProfileItem>();

        public UserProfileView(MainPage mainPage, List<UserProfileItem> userProfileFields)
        {
            InitializeComponent(); 
            userProfileViewModel = new UserProfileViewModel()
            {                
                ShowProfilePicSkipBtn = false,
            };
            // The list must be stored before BuildProfileData runs, because BuildProfileData reads
            // and then replaces it.
            profileFieldsList = userProfileFields;
            BuildProfileData(mainPage);
        }

        public void BuildProfileData(MainPage mainPage)
        {
            this.mainPage = mainPage;
            // Hides all three sections first, then shows only the fields section.
            HideProfile();
            this.BindingContext = userProfileViewModel;
            ProfileFieldsStack.IsVisible = true;

            if (profileFieldsList != null)
            {
                // The item with MappingId ProfileFields.PrivacyTerms carries the privacy-terms
                // address instead of a field to fill; blank values leave the link hidden.
                var privacy = profileFieldsList.Where(x => x.MappingId == (int)EnumHelper.ProfileFields.PrivacyTerms).FirstOrDefault();
                if (privacy != null)
                {
                    if (!string.IsNullOrWhiteSpace(privacy.Value?.ToString()))
                    {
                        privacyUrl = privacy.Value?.ToString();
                    }
                }
            }

            // Items with these three mapping ids, plus every read-only item, are copied into
            // ProfileElementsList at once, so they are saved with the rest but never get a step of
            // their own.
            if (profileFieldsList != null && profileFieldsList.Count > 0)
            {
                int[] profileElementsToRemove = { (int)EnumHelper.ProfileFields.UniqueId, (int)EnumHelper.ProfileFields.ProfilePicUrl, (int)EnumHelper.ProfileFields.PrivacyTerms };
                var profileElementsToDisplay = profileFieldsList.Where(x => profileElementsToRemove.Contains(x.MappingId)).ToList();
                profileElementsToDisplay.AddRange(profileFieldsList.Where(x => !profileElementsToRemove.Contains(x.MappingId)).Where(x => !x.Editable).ToList());
                foreach (var profile in profileElementsToDisplay)
                {
                    userProfileViewModel.ProfileElementsList.Add(new UserProfileItem
                    {
                        Name = profile.Name,
                        DisplayOrder = profile.DisplayOrder,
                        MappingId = profile.MappingId,
                        Editable = profile.Editable,
                        Value = profile.Value,
                        Mandatory = profile.Mandatory,
                        Type = profile.Type
                    });
                }

                // Keeps only editable step fields, ordered by DisplayOrder; the later index
                // lookups in BuildProfileView and OnDropdownEntryFocused work on this filtered
                // list.
                profileFieldsList = profileFieldsList.Where(x => !profileElementsToRemove.Contains(x.MappingId)).Where(x => x.Editable).ToList();
                profileFieldsList = profileFieldsList.OrderBy(x => x.DisplayOrder).ToList();
                profileFieldsCount = profileFieldsList.Count;
            }

            // Builds the first step. profileFieldsPercentage is still zero on the first call, so
            // this step adds nothing to progress.
            BuildProfileView(0);
            PrivacyTermsStack.IsVisible = !string.IsNullOrWhiteSpace(privacyUrl);
            // On the first call this resets progress to zero, because the share has not been
            // computed yet.
            userProfileViewModel.ProgressPercentage = profileFieldsPercentage;
            // Integer division: with 4 steps the share is 100 / 5 = 20, so steps two to four add
            // 20 each (60) and a successful save adds 20 more, giving 80.
            profileFieldsPercentage = 100 / (profileFieldsCount + 1);
            // Turns the picture image around for right-to-left layouts.
            this.PictureImg.Rotation = StringConstants.FlexDirection == FlowDirection.RightToLeft ? 180 : 0;
        }

        /// <summary>
        /// Appends the step at the given index to ProfileFieldsStack: a header with arrow and
        /// title, then either a bound text Entry or a dropdown Entry, and adds a matching item to
        /// ProfileElementsList.
        /// </summary>
        private void BuildProfileView(int index)
        {
            StackLayout profileElementsStack = new StackLayout { Orientation = StackOrientation.Vertical };

            // Next_Action only calls this while nextClickcount is below profileFieldsCount.
            if (profileFieldsCount == 0 || index > profileFieldsCount)
            {
                return;
            }

            if (profileFieldsList != null)
            {
                UserProfileItem profileField = profileFieldsList[index];
                if (profileField != null)
                {
                    // The code treats a true result from ProfileFieldTypeHelper as an unfilled
                    // value, so the Continue button starts disabled only for a mandatory field
                    // with no value.
                    var isMandatoryFieldFilled = !(profileField.Mandatory && UtilityHelper.ProfileFieldTypeHelper(profileField));
                    ShouldEnableNextButton(isMandatoryFieldFilled);
                    // Adds this step's share to the progress shown.
                    userProfileViewModel.ProgressPercentage += profileFieldsPercentage;

                    StackLayout profileHeaderStack = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 10 };
                    Image arrowImg = new Image() { Source = "profile_arrow_icon.png", Aspect = Aspect.AspectFit, WidthRequest = 20, HeightRequest = 20, Margin = new Thickness(10, 0, 0, 0) };

                    // First and last name use localized titles; every other field shows its own
                    // Name.
                    string profileFieldTitle = profileField.MappingId == (int)EnumHelper.ProfileFields.FirstName ? AppResource.FirstName : 
                        profileField.MappingId == (int)EnumHelper.ProfileFields.LastName ? AppResource.LastName : profileField.Name;
                    Label profileItem = new Label() { Text = profileFieldTitle, TextColor = UtilityHelper.GetColorFromKey("ProfileHeaderColor"),
                        LineBreakMode = LineBreakMode.WordWrap, HorizontalOptions = LayoutOptions.StartAndExpand, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };

                    // Setting FormattedText makes the label show the title followed by a small
                    // italic "(Optional)" instead of the plain Text.
                    if (!profileField.Mandatory)
                    {
                        Span fieldTitleSpan = new Span { Text = profileFieldTitle+" "};
                        Span optionalSpan = new Span { Text = "(Optional)", FontAttributes = FontAttributes.Italic, TextColor = Color.Gray, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                        var fs = new FormattedString();
                        fs.Spans.Add(fieldTitleSpan);
                        fs.Spans.Add(optionalSpan);
                        profileItem.FormattedText = fs;
                    }

                    // Both branches add the arrow first; only the rotation differs, and the
                    // layout's flow direction handles the mirroring.
                    if (this.FlowDirection == FlowDirection.RightToLeft)
                    {
                        arrowImg.Rotation = 180;
                        profileHeaderStack.Children.Add(arrowImg);
                        profileHeaderStack.Children.Add(profileItem);
                    }
                    else
                    {
                        profileHeaderStack.Children.Add(arrowImg);
                        profileHeaderStack.Children.Add(profileItem);
                    }
                    profileElementsStack.Children.Add(profileHeaderStack);

                    // Only the type "String" gets a free-text Entry; every other type, multiselect
                    // included, becomes a dropdown step.
                    if (profileField.Type == "String")
                    {
                        StackLayout profileElementStack = new StackLayout
                        {
                            Padding = new Thickness(40, 0, 30, 0),
                            Spacing = 0
                        };

                        // Finds the first field with the same Name, which is this field unless an
                        // earlier one has the same name; its values are copied into the new item
                        // below.
                        var editElement = profileFieldsList.Where(x => x.Name == profileField.Name).ToList().FirstOrDefault();

                        string retrievedValue = null;
                        if (editElement != null)
                        {
                            if (!string.IsNullOrWhiteSpace(profileField.Value?.ToString()))
                            {
                                retrievedValue = profileField.Value?.ToString();
                            }
                        }
                        // A new copy is added, so the Entry edits this view-model item and not the
                        // item in profileFieldsList.
                        userProfileViewModel.ProfileElementsList.Add(new UserProfileItem
                        {
                            Name = editElement.Name,
                            DisplayOrder = editElement.DisplayOrder,
                            MappingId = editElement.MappingId,
                            Editable = editElement.Editable,
                            Value = string.IsNullOrEmpty(retrievedValue) ? editElement.Value : retrievedValue,
                            Mandatory = profileField.Mandatory,
                            Type = profileField.Type
                        });

                        // If a read-only item with the same name was added in BuildProfileData, it
                        // comes first here and becomes the binding target.
                        var profileViewElement = userProfileViewModel.ProfileElementsList.Where(x => x.Name == profileField.Name).ToList();

                        Entry userEditEntry = new Entry
                        {
                            Text = editElement.Value?.ToString(),
                            Placeholder = profileFieldTitle,
                            IsEnabled = profileField.Editable,
                            TextColor = UtilityHelper.GetColorFromKey("ProfileEntryColor"),
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry))
                        };

                        // Every keystroke re-checks all mandatory items to update the Continue
                        // button.
                        userEditEntry.TextChanged += OnTextChanged;

                        BoxView lineView = new BoxView
                        {
                            Color = UtilityHelper.GetColorFromKey("ProfileEntryBarColor"),
                            HeightRequest = 1
                        };

                        // Mandatory text fields get a validator whose IsValid drives both the
                        // warning label and the underline colour, and their Entry goes into
                        // profileMandatoryEntryList.
                        if (profileField.Mandatory)
                        {
                            var validator = new EntryValidatorBehaviour();
                            Label mandatoyFieldAlert = new Label
                            {
                                Text = string.Format(AppResource.ProfileMandatoryFields, profileFieldTitle),
                                TextColor = UtilityHelper.GetColorFromKey("ErrorTextColor")
                            };

                            // The inverse converter shows the warning only while the validator
                            // reports the value as not valid.
                            mandatoyFieldAlert.SetBinding(Label.IsVisibleProperty, 
                                new Binding("IsValid", BindingMode.TwoWay, new InverseBooleanConverter(), source: validator));
                            profileElementStack.Children.Add(mandatoyFieldAlert);
                            userEditEntry.Behaviors.Add(validator);
                            lineView.SetBinding(BoxView.ColorProperty, 
                                new Binding("IsValid", BindingMode.TwoWay, new EntryLineColorConverter(), source: validator));
                            profileMandatoryEntryList.Add(userEditEntry);
                        }

                        // Index 0 and 1 get the first- and last-name automation ids; this is by
                        // position, not by mapping id.
                        if (index == 0)
                            userEditEntry.AutomationId = "RegistrationFlowFirstName";
                        else if (index == 1)
                            userEditEntry.AutomationId = "RegistrationFlowLastName";
                        else
                            userEditEntry.AutomationId = "RegistrationFlowEntryType";
                        // The Entry inherits this binding context from its parent stack.
                        profileElementStack.BindingContext = profileViewElement[0];
                        // The two-way binding replaces the Text set above and writes every edit
                        // into the item's Value, which is what the validation and save steps read.
                        userEditEntry.SetBinding(Entry.TextProperty, "Value", BindingMode.TwoWay);
                        profileElementStack.Children.Add(userEditEntry);
                        profileElementStack.Children.Add(lineView);
                        profileElementsStack.Children.Add(profileElementStack);
                    }
                    else
                    {
                        StackLayout fieldStack = new StackLayout
                        {
                            Padding = new Thickness(40, 0, 20, 0),
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        // Options are added to ProfileOptions only when the field has possible
                        // values.
                        if (profileField.PossibleValues != null)
                        {
                            ObservableCollection<ProfilePossibleValues> profilePossibleValuesList =
                                 new ObservableCollection<ProfilePossibleValues>();
                            foreach (string val in profileField.PossibleValues)
                            {
                                profilePossibleValuesList.Add(new ProfilePossibleValues
                                {
                                    ProfileValue = val,
                                    ProfileField = profileField.Name
                                });
                            }
                            userProfileViewModel.ProfileOptions.Add(profilePossibleValuesList);
                        }

                        // Keyboard is null because the value comes from the popup opened on focus,
                        // not from typing.
                        dropdownEntries.Add(new Entry
                        {
                            Text = string.Empty,
                            Placeholder = AppResource.ProfileDropDownPlaceholder,
                            TextColor = UtilityHelper.GetColorFromKey("ProfileEntryColor"),
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                            Keyboard = null,
                            AutomationId = profileField.Type == "Multiselect" ? "RegistrationFlowMultiSelectType" : "RegistrationFlowDropDownType"
                        });

                        dropdownEntries.Last().Focused += OnDropdownEntryFocused;

                        if (userProfileViewModel != null && userProfileViewModel.ProfileElementsList != null)
                        {
                            // Records the position the next item will take, that is Count before
                            // the Add, so OnDropdownEntryFocused can find this item again.
                            dropdownProfileElementIndexes.Add(userProfileViewModel.ProfileElementsList.Count);
                            userProfileViewModel.ProfileElementsList.Add(new UserProfileItem
                            {
                                Name = profileField.Name,
                                DisplayOrder = profileField.DisplayOrder,
                                MappingId = profileField.MappingId,
                                Editable = profileField.Editable,
                                Value = profileField.Value,
                                Mandatory = profileField.Mandatory,
                                Type = profileField.Type
                            });
                        }

                        fieldStack.Children.Add(dropdownEntries.Last());
                        fieldStack.Children.Add(new BoxView { Color = ColorConstants.AppHeaderColor, HeightRequest = 1 });
                        profileElementsStack.Children.Add(fieldStack);
                    }

                    // The new step is added below the earlier ones, so all answered steps stay
                    // visible.
                    ProfileFieldsStack.Children.Add(profileElementsStack);
                    UtilityHelper.AnimateView(profileElementsStack, FlowDirection);
                    // Moves the step index forward; Next_Action uses it to decide between another
                    // step and saving.
                    nextClickcount++;
                }
            }
        }

        /// <summary>
        /// Any text change re-runs the mandatory check for the whole form, not only for this entry.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            CheckIfAllMandatoryFieldsOnScreen();
        }

        /// <summary>
        /// Goes through ProfileElementsList and stops at the first mandatory item that is unfilled,
        /// so the button is left disabled; if every mandatory item is filled, the last call enables
        /// it, and with no mandatory items the button keeps its state.
        /// </summary>
        private void CheckIfAllMandatoryFieldsOnScreen()
        {
            // ToList iterates over a snapshot of the list.
            foreach (var profile in userProfileViewModel.ProfileElementsList.ToList())
            {
                if (profile != null && profile.Mandatory)
                {
                    var isMandatoryFieldFilled = !UtilityHelper.ProfileFieldTypeHelper(profile);
                    ShouldEnableNextButton(isMandatoryFieldFilled);
                    if (!isMandatoryFieldFilled)
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps the view-model flag and the button colour in step: the app header colour when
        /// enabled, light gray when disabled.
        /// </summary>
        private void ShouldEnableNextButton(bool isEnabled)
        {
            if (isEnabled)
            {
                userProfileViewModel.IsContinueEnabled = true;
                ContinueBtn.BackgroundColor = ColorConstants.AppHeaderColor;
            }
            else
            {
                userProfileViewModel.IsContinueEnabled = false;
                ContinueBtn.BackgroundColor = Color.LightGray;
            }
        }

        /// <summary>
        /// Opens the selection popup for a dropdown step and subscribes for a single answer, which
        /// is written to both the Entry text and the item's Value.
        /// </summary>
        private async void OnDropdownEntryFocused(object sender, EventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                var dropdownIndex = dropdownEntries.FindIndex(x => x == entry);
                // Goes from the entry's position to its ProfileElementsList item through the
                // parallel index list.
                UserProfileItem editElement = userProfileViewModel.ProfileElementsList[dropdownProfileElementIndexes[dropdownIndex]];

                if (userProfileViewModel != null)
                {
                    // Looks up the field by MappingId in the filtered list, so that the popup gets
                    // the original field with its possible values.
                    var selectedProfileField = profileFieldsList.FirstOrDefault(x => x.MappingId == editElement.MappingId);
                    // Removes any earlier subscription of either kind, so refocusing or switching
                    // fields leaves only one handler for "messageDropdownData".
                    MessagingCenter.Unsubscribe<ProfileEditPopupModel, object>(this, "messageDropdownData");
                    MessagingCenter.Unsubscribe<ProfileEditPopupView, object>(this, "messageDropdownData");
                    // Multiselect answers come from a ProfileEditPopupModel sender as a list;
                    // single answers come from ProfileEditPopupView as one value, so the two
                    // subscriptions use different sender types.
                    if(editElement.Type == "Multiselect")
                    {
                        MessagingCenter.Subscribe<ProfileEditPopupModel, object>(this, "messageDropdownData", (popupsender, val) =>
                        {
                            if (entry != null && editElement != null)
                            {
                                // A missing or non-list answer becomes an empty list; for example
                                // ["A","B"] shows as "A,B" and is stored as the list.
                                var res = (val as List<string>) ?? new List<string>();
                                entry.Text = string.Join(",", res);
                                editElement.Value = res;

                                // Clearing the captured locals makes the handler act only once,
                                // even if another message arrives before the unsubscribe.
                                entry = null;
                                editElement = null;
                                MessagingCenter.Unsubscribe<ProfileEditPopupModel, object>(this, "messageDropdownData");
                                CheckIfAllMandatoryFieldsOnScreen();
                                // Choosing a value in the most recent dropdown step moves on to
                                // the next step or the save, as Continue would.
                                if (dropdownIndex == dropdownEntries.Count - 1)
                                {
                                    Next_Action();
                                }
                            }
                        });
                        await Navigation.PushPopupAsync(new ProfileEditPopupView(selectedProfileField, false));
                    }   
                    else
                    {
                        MessagingCenter.Subscribe<ProfileEditPopupView, object>(this, "messageDropdownData", (popupsender, val) =>
                        {
                            if (entry != null && editElement != null)
                            {
                                // The answer is stored as a string, or null when the message
                                // carries no value.
                                entry.Text = val?.ToString();
                                editElement.Value = val?.ToString();

                                entry = null;
                                editElement = null;
                                MessagingCenter.Unsubscribe<ProfileEditPopupView, object>(this, "messageDropdownData");
                                CheckIfAllMandatoryFieldsOnScreen();
                                if (dropdownIndex == dropdownEntries.Count - 1)
                                {
                                    Next_Action();
                                }
                            }
                        });
                        await Navigation.PushPopupAsync(new ProfileEditPopupView(selectedProfileField, false));
                    }                    
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("Error on ProfileView.Profile_EditClick ", ex);
            }
        }

        private void Next_clicked(object sender, EventArgs e)
        {
            Next_Action();
        }

        /// <summary>
        /// Shared by the Continue button and the dropdown auto-advance: it builds the next step
        /// while any are left, and otherwise saves the items and moves to the picture step.
        /// </summary>
        async void Next_Action()
        {
            string validationResult = ValidateProfileData();

            // A non-empty result is the name of an unfilled mandatory item; nothing more happens,
            // and the warning comes from that entry's validator.
            if (!string.IsNullOrWhiteSpace(validationResult))
            {
                return;
            }

            // The button is disabled before the new step is built; BuildProfileView then sets it
            // again from the new field's mandatory state.
            if (nextClickcount < profileFieldsCount)
            {                
                userProfileViewModel.IsContinueEnabled = false;
                BuildProfileView(nextClickcount);
                await ProfileScrollView.ScrollToAsync(0, ProfileScrollView.ContentSize.Height, true);
            }
            else
            {
                // The privacy-terms item was only added to ProfileElementsList to hold the link,
                // so it is left out of the save.
                List<UserProfileItem> profileFields = userProfileViewModel.ProfileElementsList.Where(profile => profile.MappingId != (int)EnumHelper.ProfileFields.PrivacyTerms).ToList();
                EnumHelper.Status status = await userProfileViewModel.UpdateProfile_clicked(profileFields);                

                // Only success moves to the picture step; each failure status shows its own alert
                // and leaves the form where it is.
                if (status == EnumHelper.Status.Success)
                {
                    HideProfile();
                    Picturestack.IsVisible = true;
                    UtilityHelper.AnimateView(Picturestack, FlowDirection);
                    userProfileViewModel.ShowProfilePicSkipBtn = true;
                    // Adds the last share; see the share calculation in BuildProfileData for the
                    // total this reaches.
                    userProfileViewModel.ProgressPercentage += profileFieldsPercentage;
                }
                else if (status == EnumHelper.Status.InternetConnection_Failure)
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.NetworkError,
                    AppResource.OKTitle);
                }
                else if (status == EnumHelper.Status.InputValidation_Failure)
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, 
                        AppResource.ProfileMandatoryFieldsAlert, AppResource.OKTitle);
                }
                else
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.ServiceFailureError, AppResource.OKTitle);
                }
            }
        }

        /// <summary>
        /// Skipping the picture still marks the profile as completed before leaving.
        /// </summary>
        private void Skip_clicked(object sender, EventArgs e)
        {
            Settings.IsProfileCompleted = true;
            App.MoveToCoursesViewAfterLogin();
        }
        
        /// <summary>
        /// Nothing happens when no privacy address was found in the field list.
        /// </summary>
        private void PrivacyTermsClicked(object sender, EventArgs args)
        {
            if(!string.IsNullOrEmpty(privacyUrl))
            {
                Device.OpenUri(new Uri(privacyUrl));
            }
        }

        /// <summary>
        /// The profile is marked complete and the courses view opened only when the picture upload
        /// returns true; on false the user stays on the picture step.
        /// </summary>
        private async void Submit_clicked(object sender, EventArgs e)
        {
            var result = await userProfileViewModel.UpdateProfilePicture();
            if (result)
            {
                Settings.IsProfileCompleted = true;
                App.MoveToCoursesViewAfterLogin();
            }
        }

        /// <summary>
        /// Hides the fields, picture and privacy-terms sections together; callers then show the one
        /// they need.
        /// </summary>
        private void HideProfile()
        {
            ProfileFieldsStack.IsVisible = false;
            Picturestack.IsVisible = false;
            PrivacyTermsStack.IsVisible = false;
        }

        /// <summary>
        /// Returns the Name of the first mandatory item that ProfileFieldTypeHelper flags as
        /// unfilled, or an empty string when there is none.
        /// </summary>
        private string ValidateProfileData()
        {
            string validationResult = string.Empty;
            try
            {
                if (userProfileViewModel?.ProfileElementsList?.Count > 0)
                {
                    foreach (var profile in userProfileViewModel.ProfileElementsList)
                    {
                        if (profile.Mandatory && UtilityHelper.ProfileFieldTypeHelper(profile))
                        {
                            // Setting the first blank mandatory Entry to an empty string changes
                            // its text when it was null or whitespace, which raises TextChanged
                            // for that Entry.
                            var blankEntry = profileMandatoryEntryList.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.Text));
                            if (blankEntry != null)
                                blankEntry.Text = string.Empty;
                            return profile.Name;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception gives back the empty result, which callers treat as passed
                // validation.
                return validationResult;
            }
            return validationResult;
        }
    }
}
