using ValdaRen.ViewModel;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MandatoryProfileFieldsPopupView : PopupPage
	{
		private MandatoryProfileFieldsPopupModel viewModel;
		public MandatoryProfileFieldsPopupView(List<UserProfileItem> currentUserFieldsDetails)
		{
			InitializeComponent();
			HasSystemPadding = true;
			HasKeyboardOffset = true;
			SystemPaddingSides = PaddingSide.All;
			viewModel = new MandatoryProfileFieldsPopupModel(this, currentUserFieldsDetails);
			BindingContext = viewModel;
		}

		// <summary>
		/// This method use to close popup
		/// </summary>
		public async void ClosePopup()
		{
			PopupPage popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
			if (popup != null)
			{
				// Pops only when this popup is on top, so a popup stacked above it is never
				// closed.
				if (popup.GetType() == typeof(MandatoryProfileFieldsPopupView))
				{
					await Navigation.PopPopupAsync(true);
				}
			}
		}

		// <summary>
		/// This method is used to initialize the popup UI when the page appears
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			viewModel.InitializeUI();
		}

		// <summary>
		/// This method keeps the popup open when back button is pressed
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			// Return true if you don't want to close this popup page when a back button is pressed
			return true;
		}

		// <summary>
		/// This method is use to disable background to close popup
		/// </summary>
		protected override bool OnBackgroundClicked()
		{
			return false;
		}

		// <summary>
		/// This method provides the filtered list of dropdown items.
		/// </summary>
		void OnDropDownTextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (!viewModel.ShowDropDown) return;
				// Done stays disabled unless a branch below re-enables it, including when the
				// entry text is null.
				viewModel.IsDoneEnabled = false;
				if (DropdownEntry.Text != null && SuggestionList.ItemsSource != null)
				{
					if (viewModel.FieldType == "Dropdown")
					{
						var filteredList = viewModel.ProfilePossibleValues.Where(x => x.ProfileValue.StartsWith(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase)).ToList();

						// With no matches, the previous suggestions stay shown.
						if (filteredList != null && filteredList.Count > 0)
						{
							SuggestionList.ItemsSource = filteredList;
						}

						// Filtering ignores case, but Done needs an exact, case-sensitive match or
						// empty text: typing "red" lists "Red" yet leaves Done disabled.
						if (e.NewTextValue.Equals(string.Empty) || viewModel.ProfilePossibleValues.Any(x => x.ProfileValue.Equals(e.NewTextValue)))
						{
							viewModel.IsDoneEnabled = true;
						}
					}
					else
					{
						// Other field types accept any text and always show the full list.
						viewModel.IsDoneEnabled = true;
						SuggestionList.ItemsSource = viewModel.ProfilePossibleValues;
					}
				}
				else
				{
					SuggestionList.ItemsSource = viewModel.ProfilePossibleValues;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException("Error in ProfileEditPopupView.xaml.cs.OnDropDownTextChanged", ex);
			}
		}

		/// <summary>
		/// Suggested item selected.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		void SuggestedItemSelected(object sender, EventArgs args)
		{
			try
			{
				// Clearing SelectedItem below raises this handler again with null, so that call
				// must return here; the clearing also lets the same row be tapped again to toggle
				// it off.
				if (((ListView)sender).SelectedItem == null) return;
				if (viewModel.FieldType == "Multiselect")
				{
					var selectedValues = new List<string>();
					foreach (var item in viewModel.ProfilePossibleValues)
					{
						if (item.ProfileValue == ((Model.ProfilePossibleValues)SuggestionList.SelectedItem).ProfileValue)
						{
							item.IsSelected = !item.IsSelected;
						}
						if (item.IsSelected)
						{
							selectedValues.Add(item.ProfileValue);
						}
					}
					// The joined text follows the order of ProfilePossibleValues, not the tap
					// order: with A, B, C and C then A selected, it reads "A,C".
					DropdownEntry.Text = string.Join(",", selectedValues.ToArray());
				}
				else
				{
					DropdownEntry.Text = ((Model.ProfilePossibleValues)SuggestionList.SelectedItem).ProfileValue;
				}
				((ListView)sender).SelectedItem = null;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException("Error in ProfileEditPopupView.xaml.cs.OnDropDownTextChanged", ex);
			}
		}
	}
}
