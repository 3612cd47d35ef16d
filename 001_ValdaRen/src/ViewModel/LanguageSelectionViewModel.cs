/*
 * Builds the language list from UtilityHelper.GetLocalizationLanguages, with one LanguageMenu per
 * name in the order returned, and highlights the first entry. ListViewWidth is a bindable width
 * that raises change notifications.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;

using System.Collections.ObjectModel;
using System.Linq;

namespace ValdaRen.ViewModel
{
    internal class LanguageSelectionViewModel : ActivityIndicatorBase, IBaseViewModel
    {
        int listViewWidth;
        public ObservableCollection<LanguageMenu> languages { get; set; }
        public int ListViewWidth { get => listViewWidth; set { listViewWidth = value; RaisePropertyChanged(nameof(ListViewWidth)); } }

        public LanguageSelectionViewModel()
        {
            languages = new ObservableCollection<LanguageMenu>();
            GetLanguages();
        }

        private void GetLanguages()
        {
            foreach (var language in UtilityHelper.GetLocalizationLanguages())
            {
                languages.Add(new LanguageMenu() { languageName = language });
            }

            // The first entry is highlighted by default, whichever language it is.
            languages.FirstOrDefault().IsHighlightSelectedItem = true;
        }

        public void OnViewDisappear()
        {
        }
    }
}
