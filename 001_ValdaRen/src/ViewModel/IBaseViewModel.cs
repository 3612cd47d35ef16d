/*
 * Declares a hook that view models implement for when their view disappears.
 */
namespace ValdaRen.ViewModel
{
    interface IBaseViewModel
    {
        void OnViewDisappear();
    }
}
