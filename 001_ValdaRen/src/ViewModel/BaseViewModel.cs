namespace ValdaRen.ViewModel
{
    /// <summary>
    /// Base contract of the view models that also derive from ActivityIndicatorBase; it is an
    /// interface because those classes already have a base class.
    /// </summary>
    interface BaseViewModel : IBaseViewModel
    {
    }
}
