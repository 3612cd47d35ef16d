/*
 * Checks the user's status through the default client configuration manager and exposes loading
 * and error state for binding. CheckAndLaunchView shows the loading flag, hides any earlier error,
 * maps three failure responses to GetUserStatus error text, then clears the flag and returns the
 * response for the caller to act on.
 */
using ValdaRen.Helpers;
using ValdaRen.Manager;
using ValdaRen.Manager.ClientManager;
using System.Threading.Tasks;
using static ValdaRen.Manager.ClientManager.ClientConstants;

namespace ValdaRen.ViewModel {
    class MainViewModel : ActivityIndicatorBase , IBaseViewModel {

		private IClientConfigurationManager iClientConfigurationManager;

		private bool errorMessageVisible;
		public bool ErrorMessageVisible
		{
			get { return errorMessageVisible; }
			set
			{
				errorMessageVisible = value;
				RaisePropertyChanged("ErrorMessageVisible");
			}
		}
		private string errorMessage;
		public string ErrorMessage
		{
			get { return errorMessage; }
			set
			{
				errorMessage = value;
				RaisePropertyChanged("ErrorMessage");
			}
		}

		public void OnViewDisappear()
		{
		}

		public MainViewModel() {

		}

        internal async Task<ClientConstants.ClientConfigUserResponse> CheckAndLaunchView()
        {
            IsLoading = true;
            ErrorMessageVisible = false;
			// Fetched again on every call, so the field holds the client that was default at the
			// latest check.
			iClientConfigurationManager = ClientAbstractionLayer.Instance().GetDefaultClient();
			ClientConfigUserResponse response = await iClientConfigurationManager.GetUserStatus();
			// Any response other than the three handled below leaves the error hidden.
			if(response == ClientConfigUserResponse.USER_NOT_REGISTERED) {
				ErrorMessageVisible = true;
				ErrorMessage = GetErrorText(ErrorHelper.StatusCodes.User_Not_Registered);
			}
			else if (response == ClientConfigUserResponse.NETWORK_FAILURE_ERROR)
			{
				ErrorMessageVisible = true;
				ErrorMessage = GetErrorText(ErrorHelper.StatusCodes.No_Internet_Connectivity);
			} else if (response == ClientConfigUserResponse.FAILURE)
            {
				ErrorMessageVisible = true;
				ErrorMessage = GetErrorText(ErrorHelper.StatusCodes.Data_Fetch_Error);
			}

            // If GetUserStatus throws, this line is skipped and IsLoading stays true.
            IsLoading = false;

			return response;
        }

		private string GetErrorText(ErrorHelper.StatusCodes statusCode)
		{
			return ErrorHelper.GetErrorMessage(ErrorHelper.EnumRestApi.GetUserStatus, statusCode);
		}
	}
}
