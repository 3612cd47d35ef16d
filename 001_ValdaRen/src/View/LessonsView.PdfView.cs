/*
 * Shows the content named by a view event in the lesson screen's external web view. The first
 * element of the event's result becomes the web view source, the selected combined item's title
 * and server course id are copied onto its lesson data, and the external web view replaces the
 * lesson view. Every path, errors included, ends with the download spinner cleared.
 */
using System;
using System.Linq;
using ValdaRen.Manager.ErrorManager;
using ValdaRen.Model;

namespace ValdaRen.View
{
    public partial class LessonsView : BaseContentView, ValdaRen.Helpers.ITrackEventListener,
                                       ValdaRen.Helpers.IViewUpdateListener
    {
        private async void ShowPdfView(ViewEventArgs<string> eventArgs)
        {
            try
            {
                if (eventArgs != null)
                {
                    if (eventArgs.Result != null)
                    {
                        // An empty Result makes ElementAt(0) throw, and the catch block logs it.
                        var result = eventArgs.Result.ElementAt(0);
                        // Only a negative index is rejected here; an index at or past the end of
                        // CombinedItems throws and is handled by the catch block.
                        if (lessonsViewModel != null && SelectedItemIndex >= 0 && lessonsViewModel.CombinedItems[SelectedItemIndex] != null)
                        {
                            var item = lessonsViewModel.CombinedItems[SelectedItemIndex].LessonData;
                            if (item != null)
                            {
                                item.Title = lessonsViewModel.CombinedItems[SelectedItemIndex].Title;
                                item.ServerCourseId = lessonsViewModel.CombinedItems[SelectedItemIndex].ServerCourseId;
                                ExternalWebView.Source = result;
                                ExternalWebViewStackLayout.IsVisible = ExternalWebView.IsVisible = true;
                                // Hides the lesson view while the external web view is shown.
                                lessonsViewModel.ViewLessonVisible = false;
                                RefreshExternalVideoView(ExternalWebView);
                                // The spinner is cleared here; if any check above fails, the
                                // finally below clears IsDownloadingLoader.
                                lessonsViewModel.IsDownloadingLoader = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lessonsViewModel.IsDownloadingLoader = false;
                ExceptionHandler.HandleException("Error on LessonsView.ShowPdfView ", ex);
            }
            finally
            {
                if (lessonsViewModel != null)
                {
                    lessonsViewModel.IsDownloadingLoader = false;
                }
            }
        }
    }
}
