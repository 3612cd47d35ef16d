/*
 * Backs a popup that edits one user profile item, either as free text or as a choice from its
 * possible values, and saves it through the default client's profile update call. The constructor
 * turns the item into bindable state: the field name, the current value as text, and, for Dropdown
 * and Multiselect types, a list of option entries whose IsSelected flags track the user's picks.
 * Two commands lead to saving. Done validates and then always sends the update. The picker's done
 * first broadcasts the selected options, then saves only when IsUpdate is set and a value was
 * passed. Both paths disable the Done action while running, show a localized alert on a missing
 * mandatory value or a failed update, and report the outcome to the view through ClosePopup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using ValdaRen.Model;
using ValdaRen.View;
using ValdaRen.Manager.ClientManager;
using ValdaRen.Manager;
using ValdaRen.Helpers;
using Xamarin.Essentials;
using System.Windows.Input;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.ViewModel
{
    class ProfileEditPopupModel : ActivityIndicatorBase, IBaseViewModel
    {
        /// <summary>
        /// Copied from the edited item's Type in the constructor and not changed afterwards by this
        /// class; it is a plain property, so setting it raises no change notification.
        /// </summary>
        public string fieldType
        {
            get; set;
        }
        //View and commands binding properties
        public ICommand DoneCommand { get; set; }
        public ICommand PickerDoneCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// Read only by ConfirmSelectionAndClose: when false, the picker path closes the popup with
        /// false without saving, while the Done path ignores it and saves anyway.
        /// </summary>
        public bool IsUpdate { get; set; }


        //Private variables
        private bool dropdown;
        /// <summary>
        /// The profile item being edited; saving overwrites its Value in place before the service
        /// call, so the caller's object keeps the new value even when the update does not succeed.
        /// </summary>
        private readonly UserProfileItem profElement;
        private readonly ProfileEditPopupView profileView;
        private string userField;
        private string userdata;
        private bool enableDoneAction;
        private List<ProfilePossibleValues> profilePossibleValues;
        private bool mandatory;
        private string optionalLabel;
        
        /// <summary>
        /// Builds the bindable state from editElement. Example for a Multiselect item whose
        /// PossibleValues are A, B, C and whose Value is a list holding A and C: UserData becomes
        /// "A,C", DropDown is true, and ProfilePossibleValues gets three entries with A and C
        /// selected and B not.
        /// </summary>
        public ProfileEditPopupModel(ProfileEditPopupView profileEditPopupView, UserProfileItem editElement, bool isUpdate)
        {
            profileView = profileEditPopupView;
            profElement = editElement;
            IsUpdate = isUpdate;
            // Done starts enabled; both save paths turn it off while they run.
            EnableDoneAction = true;
            DropDown = false;
            OptionalLabel = $"({LocResources.AppResource.Optional})";
            fieldType = editElement.Type;
            if (profElement != null)
            {
                UserField = profElement.Name;
                List<string> userDataList = null;
                // Any type other than Multiselect, including a null Type, shows the value's
                // ToString text; a null Value gives a null UserData.
                if(profElement.Type != "Multiselect")
                {
                    UserData = profElement.Value?.ToString();
                }
                else
                {
                    // A Value that is not a List<string> is treated as no selections, so UserData
                    // becomes empty and every option starts unselected.
                    userDataList = profElement.Value as List<string> ?? new List<string>();
                    UserData = userDataList != null ? string.Join(",",userDataList) : string.Empty;
                }
                Mandatory = profElement.Mandatory;
                
                // Options are built only when PossibleValues is present and the type is Dropdown
                // or Multiselect; otherwise DropDown stays false and ProfilePossibleValues stays
                // null.
                if(profElement.PossibleValues != null)
                {
                    if (profElement.Type != null && (profElement.Type == "Dropdown" || profElement.Type == "Multiselect"))
                    {
                        DropDown = true;
                        ProfilePossibleValues = new List<ProfilePossibleValues> { };
                        // One entry per possible value, in the same order; duplicate possible
                        // values produce duplicate entries.
                        foreach (string item in profElement.PossibleValues.ToList())
                        {
                            if(profElement.Type == "Multiselect")
                            {
                                if (userDataList != null && userDataList.Contains(item))
                                {
                                    ProfilePossibleValues.Add(new ProfilePossibleValues
                                    {
                                        ProfileField = profElement.Name,
                                        ProfileValue = item,
                                        IsSelected = true,
                                        IsMultiSelect = true
                                    });
                                }
                                else
                                {
                                    ProfilePossibleValues.Add(new ProfilePossibleValues
                                    {
                                        ProfileField = profElement.Name,
                                        ProfileValue = item,
                                        IsSelected = false,
                                        IsMultiSelect = true
                                    });
                                }
                            }
                            else
                            {
                                // Dropdown entries always start unselected, even when one of them
                                // equals the current value.
                                ProfilePossibleValues.Add(new ProfilePossibleValues 
                                { 
                                    ProfileField = profElement.Name,
                                    ProfileValue = item,
                                    IsSelected = false,
                                    IsMultiSelect = false
                                });
                            }
                            
                        }
                    }
                }
            }
            // Both commands receive the entered text as their parameter.
            DoneCommand = new Command<string>(DoneCommand_Clicked);
            PickerDoneCommand = new Command<string>(PickerDoneCommand_Clicked);
        }
        
        public bool DropDown
        {
            get => dropdown;
            set
            {
                dropdown = value;
                RaisePropertyChanged(nameof(dropdown));
            }
        }

        public string UserField
        {
            get => userField;
            set
            {
                userField = value;
                RaisePropertyChanged(nameof(UserField));
            }
        }

        public bool Mandatory
        {
            get => mandatory;
            set
            {
                mandatory = value;
                RaisePropertyChanged(nameof(Mandatory));
            }
        }

        public string UserData
        {
            get => userdata;
            set
            {
                userdata = value;
                RaisePropertyChanged(nameof(UserData));
            }
        }

        /// <summary>
        /// Bound to the Done action; set to false at the start of each save so repeated taps do not
        /// send duplicate updates, and set back to true only after a mandatory-field alert, since
        /// the success and failure paths close the popup instead.
        /// </summary>
        public bool EnableDoneAction
        {
            get => enableDoneAction;
            set
            {
                enableDoneAction = value;
                RaisePropertyChanged(nameof(EnableDoneAction));
            }
        }

        /// <summary>
        /// Option entries for Dropdown and Multiselect items; the view toggles their IsSelected
        /// flags, and for Multiselect both save paths read the selection from here rather than from
        /// the command parameter.
        /// </summary>
        public List<ProfilePossibleValues> ProfilePossibleValues
        {
            get => profilePossibleValues;
            set
            {
                profilePossibleValues = value;
                RaisePropertyChanged(nameof(ProfilePossibleValues));
            }
        }

        public string OptionalLabel
        {
            get => optionalLabel;
            set
            {
                optionalLabel = value;
                RaisePropertyChanged(nameof(OptionalLabel));
            }
        }

        /// <summary>
        /// Saves the edit only when IsUpdate is set and obj is not null; otherwise it closes with
        /// false and leaves the item unchanged. Unlike the Done path, it does not refresh the
        /// greeting in the title bar.
        /// </summary>
        public async void ConfirmSelectionAndClose(string obj)
        {
            EnableDoneAction = false;
            if (IsUpdate && obj != null)
            {
                if (profElement != null)
                {
                    // Required-field validation checks the text passed in, or the checkbox state
                    // for Multiselect.
                    if ((profElement.Type == "Multiselect" ? ProfilePossibleValues?.Any(x => x.IsSelected) != true : string.IsNullOrWhiteSpace(obj)) && profElement.Mandatory)
                    {
                        // The alert names the field by profElement.Name; the Done path substitutes
                        // localized labels for first and last name.
                        await UtilityHelper.ShowErrorAlert(LocResources.AppResource.ProfileMenuTitle, string.Format(LocResources.AppResource.ProfileMandatoryFields, profElement.Name), LocResources.AppResource.OKTitle);
                        EnableDoneAction = true;
                        return;
                    }
                    // The default client is cast because UpdateUserProfileDetailsAPI is called on
                    // ClientConfigurationManager.
                    ClientConfigurationManager dataService = (ClientConfigurationManager)
                        ClientAbstractionLayer.Instance().GetDefaultClient();

                    if (profElement.Type == "Multiselect")
                    {
                        // The Where already keeps only selected entries, so the inner IsSelected
                        // test passes for each of them; the saved list follows option order, not
                        // the order the user clicked.
                        List<ProfilePossibleValues> selectedValues = ProfilePossibleValues.Where(x => x.IsSelected).ToList();
                        List<string> profileValues = new List<string>();
                        foreach (var item in selectedValues)
                        {
                            if(item.IsSelected)
                            {
                                profileValues.Add(item.ProfileValue);
                            }
                        }
                        profElement.Value = profileValues;
                    }
                    else
                    {
                        profElement.Value = obj;
                    }
                    // The update call takes a list, here always holding just the edited item.
                    List<UserProfileItem> profileList = new List<UserProfileItem>
                    {
                        profElement
                    };
                    EnumHelper.Status status = await dataService.UpdateUserProfileDetailsAPI(profileList);
                    // Success closes with true; a connection failure and any other status each
                    // show their own alert and then close with false.
                    if (status is EnumHelper.Status.Success)
                    {
                        profileView.ClosePopup(true);
                    }
                    else
                    {
                        if (status is EnumHelper.Status.InternetConnection_Failure)
                        {
                            await UtilityHelper.ShowErrorAlert(LocResources.AppResource.ProfileMenuTitle, LocResources.AppResource.NetworkError, LocResources.AppResource.OKTitle);
                        }
                        else
                        {
                            await UtilityHelper.ShowErrorAlert(LocResources.AppResource.ProfileMenuTitle, LocResources.AppResource.ServiceFailureError, LocResources.AppResource.OKTitle);
                        }
                        profileView.ClosePopup(false);
                    }
                }
            }
            else
            {
                profileView.ClosePopup(false);
            }
        }

        
        public void OnViewDisappear()
        {
        }
        
        /// <summary>
        /// Collects the selected option values and publishes them under the "messageDropdownData"
        /// message with this view model as sender, then hands obj to ConfirmSelectionAndClose. The
        /// message goes out before validation, so subscribers receive the selection even when the
        /// mandatory check then fails.
        /// </summary>
        private void PickerDoneCommand_Clicked(string obj)
        {
            List<ProfilePossibleValues> selectedValues = ProfilePossibleValues.Where(x => x.IsSelected).ToList();
            List<string> profileValues = new List<string>();
            foreach (var item in selectedValues)
            {
                if (item.IsSelected)
                {
                    profileValues.Add(item.ProfileValue);
                }
            }

            MessagingCenter.Send<ProfileEditPopupModel, object>(this, "messageDropdownData", profileValues);
            // ConfirmSelectionAndClose is async void, so this call is not awaited and returns at
            // its first await.
            ConfirmSelectionAndClose(obj);
        }

        /// <summary>
        /// Validates and saves regardless of IsUpdate. Mandatory means non-blank text for most
        /// types, or at least one selected option for Multiselect; a null option list counts as
        /// nothing selected because the check compares against true.
        /// </summary>
        private async void DoneCommand_Clicked(string obj)
        {
            // Exceptions from validation, the service call or the title bar update are passed to
            // ExceptionHandler with this method named as context.
            try
            {

                EnableDoneAction = false;
                string editValue = obj;
                ClientConfigurationManager dataService = (ClientConfigurationManager)
                    ClientAbstractionLayer.Instance().GetDefaultClient();
                if (profElement != null)
                {
                    if (profElement.Mandatory && (profElement.Type == "Multiselect" ? ProfilePossibleValues?.Any(x => x.IsSelected) != true : string.IsNullOrWhiteSpace(editValue)))
                    {
                        string fieldName = string.Empty;
                        // ProfileFields.FirstName and ProfileFields.LastName are the first and last
                        // name fields. They use localized labels in the alert instead of
                        // profElement.Name.
                        if(profElement.MappingId == (int)EnumHelper.ProfileFields.FirstName)
                        {
                            fieldName = LocResources.AppResource.FirstName;
                        }
                        else if(profElement.MappingId == (int)EnumHelper.ProfileFields.LastName)
                        {
                            fieldName = LocResources.AppResource.LastName;
                        }
                        else
                        {
                            fieldName = profElement.Name;
                        }
                        await UtilityHelper.ShowErrorAlert(LocResources.AppResource.ProfileMenuTitle, string.Format(LocResources.AppResource.ProfileMandatoryFields, fieldName), LocResources.AppResource.OKTitle);
                        EnableDoneAction = true;
                        return;
                    }
                    else
                    {
                        if (profElement.Type == "Multiselect")
                        {
                            List<ProfilePossibleValues> selectedValues = ProfilePossibleValues.Where(x => x.IsSelected).ToList();
                            List<string> profileValues = new List<string>();
                            foreach (var item in selectedValues)
                            {
                                if (item.IsSelected)
                                {
                                    profileValues.Add(item.ProfileValue);
                                }
                            }
                            profElement.Value = profileValues;
                        }
                        else
                        {
                            // Non-Multiselect types, including Dropdown, save the command
                            // parameter text as is, without trimming.
                            profElement.Value = editValue;
                        }
                        List<UserProfileItem> profileList = new List<UserProfileItem>
                        {
                            profElement
                        };
                        EnumHelper.Status status = await dataService.UpdateUserProfileDetailsAPI(profileList);
                        if (status is EnumHelper.Status.Success)
                        {
                            // Update user first name in title bar if edited
                            var userInfo = profileList?.Where(x => x.MappingId == (int)EnumHelper.ProfileFields.FirstName)?.FirstOrDefault()?.Value?.ToString();
                            // The list holds only profElement, so this runs only when the edited
                            // field maps to FirstName and its new value is non-empty.
                            if (!string.IsNullOrEmpty(userInfo))
                            {
                                // Example: with the localized greeting Hi and a saved name X, the
                                // text becomes "Hi X!"; InvariantCulture keeps the formatting
                                // independent of the device culture.
                                var userfirstName = string.Format(CultureInfo.InvariantCulture, "{0} {1}!", LocResources.AppResource.Hi, userInfo);
                                // The greeting is pushed to both the courses view model and the
                                // side menu; the main page must be a MasterDetailsView whose
                                // Master is a MasterView, or the cast throws and the catch below
                                // handles it.
                                CoursesViewModelLocator.CoursesViewModel.SetUserFirstName(userfirstName);
                                ((MasterView)((MasterDetailsView)Application.Current.MainPage).Master)?.UpdateUserName(userfirstName);
                            }
                            profileView.ClosePopup(true);
                        }
                        else
                        {
                            if (status is EnumHelper.Status.InternetConnection_Failure)
                            {
                                await UtilityHelper.ShowErrorAlert(LocResources.AppResource.ProfileMenuTitle, LocResources.AppResource.NetworkError, LocResources.AppResource.OKTitle);
                            }
                            else
                            {
                                await UtilityHelper.ShowErrorAlert(LocResources.AppResource.ProfileMenuTitle, LocResources.AppResource.ServiceFailureError, LocResources.AppResource.OKTitle);
                            }
                            profileView.ClosePopup(false);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Log Error
                ExceptionHandler.HandleException("Error on ProfileEditPopupModel.DoneCommand_Clicked", ex);
            }
        }
    }
}
