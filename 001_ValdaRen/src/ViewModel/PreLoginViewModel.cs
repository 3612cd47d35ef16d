/*
 * Pre-login view model with an empty constructor and an empty view-disappear hook.
 */
namespace ValdaRen.ViewModel
{
    class PreLoginViewModel : ValdaRen.Helpers.ActivityIndicatorBase, IBaseViewModel
    {
        public PreLoginViewModel()
        {
        }

        public void OnViewDisappear()
        {
        }
    }
}
