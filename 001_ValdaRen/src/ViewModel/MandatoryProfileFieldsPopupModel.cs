using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ValdaRen.Model;
using ValdaRen.View;
using ValdaRen.Manager;
using ValdaRen.Helpers;
using ValdaRen.LocResources;
using ValdaRen.Manager.ErrorManager;

namespace ValdaRen.ViewModel
{
    /// <summary>
    /// View model for the popup that asks for mandatory profile fields that are still empty,
    /// one field at a time. Next and Previous step through them; Done on the last one saves the
    /// whole profile and closes the popup. The popup cannot be left any other way.
    /// </summary>
    class MandatoryProfileFieldsPopupModel : ActivityIndicatorBase, IBaseViewModel
    {
        //View and commands binding properties
        public ICommand ButtonCommand { get; set; }
        public ICommand PreviousBtnCommand { get; set; }

        //Private variables
        private readonly MandatoryProfileFieldsPopupView popupView;
        private readonly List<UserProfileItem> userProfileFields;
        private readonly List<UserProfileItem> missingMandatoryFields;
        private int currentFieldIndex;
        private string popupTitle;
        private bool showDropDown;
        private string userField;
        private string userData;
        private List<ProfilePossibleValues> profilePossibleValues;
        private bool showPrevious;
        private bool isDoneEnabled;
        private string buttonText;

        public MandatoryProfileFieldsPopupModel(MandatoryProfileFieldsPopupView view, List<UserProfileItem> currentUserFieldsDetails)
        {
            popupView = view;
            userProfileFields = currentUserFieldsDetails;
            // The same test the courses page used to decide that this popup is needed.
            missingMandatoryFields = currentUserFieldsDetails.Where(x => x.Mandatory && UtilityHelper.ProfileFieldTypeHelper(x)).ToList();
            currentFieldIndex = 0;
            PopupTitle = AppResource.MandatoryFieldPopupTitle;
            ButtonCommand = new Command(ButtonCommand_Clicked);
            PreviousBtnCommand = new Command(PreviousBtnCommand_Clicked);
        }

        /// <summary>
        /// "String", "Dropdown" or "Multiselect": the type of the field shown.
        /// </summary>
        public string FieldType { get; set; }

        public string PopupTitle
        {
            get => popupTitle;
            set
            {
                popupTitle = value;
                RaisePropertyChanged(nameof(PopupTitle));
            }
        }

        public bool ShowDropDown
        {
            get => showDropDown;
            set
            {
                showDropDown = value;
                RaisePropertyChanged(nameof(ShowDropDown));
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

        public string UserData
        {
            get => userData;
            set
            {
                userData = value;
                RaisePropertyChanged(nameof(UserData));
            }
        }

        public List<ProfilePossibleValues> ProfilePossibleValues
        {
            get => profilePossibleValues;
            set
            {
                profilePossibleValues = value;
                RaisePropertyChanged(nameof(ProfilePossibleValues));
            }
        }

        public bool ShowPrevious
        {
            get => showPrevious;
            set
            {
                showPrevious = value;
                RaisePropertyChanged(nameof(ShowPrevious));
            }
        }

        public bool IsDoneEnabled
        {
            get => isDoneEnabled;
            set
            {
                isDoneEnabled = value;
                RaisePropertyChanged(nameof(IsDoneEnabled));
            }
        }

        /// <summary>
        /// Next on every field but the last, DONE on the last.
        /// </summary>
        public string ButtonText
        {
            get => buttonText;
            set
            {
                buttonText = value;
                RaisePropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Shows the current field; the view calls it each time the popup appears.
        /// </summary>
        public void InitializeUI()
        {
            ShowField(missingMandatoryFields[currentFieldIndex]);
        }

        public void OnViewDisappear()
        {
        }

        /// <summary>
        /// Fills the bindings for one field. Dropdown and Multiselect fields with possible values
        /// get the option list, Multiselect rows ticked for the values already chosen.
        /// </summary>
        private void ShowField(UserProfileItem profileField)
        {
            FieldType = profileField.Type;
            UserField = profileField.MappingId == (int)EnumHelper.ProfileFields.FirstName ? AppResource.FirstName :
                profileField.MappingId == (int)EnumHelper.ProfileFields.LastName ? AppResource.LastName : profileField.Name;
            List<string> selectedValues = profileField.Value as List<string> ?? new List<string>();
            ShowDropDown = profileField.PossibleValues != null && (FieldType == StringConstants.ProfileDropDownType || FieldType == StringConstants.ProfileMultiSelectType);
            ProfilePossibleValues = ShowDropDown ? profileField.PossibleValues.Select(value => new ProfilePossibleValues
            {
                ProfileField = profileField.Name,
                ProfileValue = value,
                IsSelected = FieldType == StringConstants.ProfileMultiSelectType && selectedValues.Contains(value),
                IsMultiSelect = FieldType == StringConstants.ProfileMultiSelectType
            }).ToList() : null;
            UserData = FieldType == StringConstants.ProfileMultiSelectType ? string.Join(",", selectedValues) : profileField.Value?.ToString();
            ShowPrevious = currentFieldIndex > 0;
            ButtonText = currentFieldIndex == missingMandatoryFields.Count - 1 ? AppResource.DoneButtonTitle : AppResource.NextBtnString;
            IsDoneEnabled = true;
        }

        /// <summary>
        /// Copies what was entered into the current field: the ticked rows for Multiselect, the
        /// text otherwise.
        /// </summary>
        private void KeepEnteredValue()
        {
            UserProfileItem profileField = missingMandatoryFields[currentFieldIndex];
            if (FieldType == StringConstants.ProfileMultiSelectType && ProfilePossibleValues != null)
            {
                profileField.Value = ProfilePossibleValues.Where(x => x.IsSelected).Select(x => x.ProfileValue).ToList();
            }
            else
            {
                profileField.Value = UserData;
            }
        }

        private void PreviousBtnCommand_Clicked()
        {
            KeepEnteredValue();
            currentFieldIndex--;
            ShowField(missingMandatoryFields[currentFieldIndex]);
        }

        /// <summary>
        /// An empty field shows the mandatory-field alert and stays. Otherwise the next field is
        /// shown, or, on the last one, the whole profile (without the privacy-terms item, as the
        /// profile wizard sends it) is saved; success closes the popup, and a failure shows its
        /// alert and leaves the popup open to try again.
        /// </summary>
        private async void ButtonCommand_Clicked()
        {
            try
            {
                IsDoneEnabled = false;
                KeepEnteredValue();
                UserProfileItem profileField = missingMandatoryFields[currentFieldIndex];
                if (UtilityHelper.ProfileFieldTypeHelper(profileField))
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, string.Format(AppResource.ProfileMandatoryFields, UserField), AppResource.OKTitle);
                    IsDoneEnabled = true;
                    return;
                }

                if (currentFieldIndex < missingMandatoryFields.Count - 1)
                {
                    currentFieldIndex++;
                    ShowField(missingMandatoryFields[currentFieldIndex]);
                    return;
                }

                IsLoading = true;
                List<UserProfileItem> profileFields = userProfileFields.Where(x => x.MappingId != (int)EnumHelper.ProfileFields.PrivacyTerms).ToList();
                EnumHelper.Status status = await ClientAbstractionLayer.Instance().GetDefaultClient().UpdateUserProfileDetailsAPI(profileFields);
                IsLoading = false;
                if (status == EnumHelper.Status.Success)
                {
                    // A first name filled in here replaces the blank greeting on the courses page
                    // and in the menu, as the profile edit popup does.
                    string firstName = missingMandatoryFields.FirstOrDefault(x => x.MappingId == (int)EnumHelper.ProfileFields.FirstName)?.Value?.ToString();
                    if (!string.IsNullOrEmpty(firstName))
                    {
                        string userFirstName = string.Format(CultureInfo.InvariantCulture, "{0} {1}!", AppResource.Hi, firstName);
                        CoursesViewModelLocator.CoursesViewModel.SetUserFirstName(userFirstName);
                        ((MasterView)((MasterDetailsView)Application.Current.MainPage).Master)?.UpdateUserName(userFirstName);
                    }
                    popupView.ClosePopup();
                    return;
                }

                if (status == EnumHelper.Status.InternetConnection_Failure)
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.NetworkError, AppResource.OKTitle);
                }
                else if (status == EnumHelper.Status.InputValidation_Failure)
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.ProfileMandatoryFieldsAlert, AppResource.OKTitle);
                }
                else
                {
                    await UtilityHelper.ShowErrorAlert(AppResource.ProfileMenuTitle, AppResource.ServiceFailureError, AppResource.OKTitle);
                }
                IsDoneEnabled = true;
            }
            catch (Exception ex)
            {
                IsLoading = false;
                IsDoneEnabled = true;
                ExceptionHandler.HandleException("Error on MandatoryProfileFieldsPopupModel.ButtonCommand_Clicked", ex);
            }
        }
    }
}
