/*
 * Lazily creates the courses and main view models on first access; App resets them by assigning
 * new instances to the fields directly.
 */
using ValdaRen.ViewModel;

namespace ValdaRen
{
    static class CoursesViewModelLocator
    {
        internal static CoursesViewModel CoursesModelVM;
        internal static MainViewModel MainModelVM;

        public static CoursesViewModel CoursesViewModel
        {
            get { return CoursesModelVM ?? (CoursesModelVM = new CoursesViewModel()); }
        }

        public static MainViewModel MainPageModel
        {
            get { return MainModelVM ?? (MainModelVM = new MainViewModel()); }
        }
    }
}
