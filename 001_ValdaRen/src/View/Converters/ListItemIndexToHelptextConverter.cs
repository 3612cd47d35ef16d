using System;
using System.Globalization;
using System.Linq;
using ValdaRen.LocResources;
using Xamarin.Forms;

namespace ValdaRen.View.Converters
{
    public class ListItemIndexToHelptextConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// Tells the screen reader where the menu row stands in the list passed as parameter, e.g. "2 In list, 4 items. " followed by the double-tap-to-activate hint.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ListView listView = parameter as ListView;
            var items = listView?.ItemsSource?.Cast<object>().ToList();
            if (items == null)
            {
                return string.Empty;
            }
            int index = items.FindIndex(item => (item as ValdaRen.Model.Menu)?.Title == value as string);
            return (index + 1).ToString(CultureInfo.CurrentCulture) + " " + AccessibilityResource.InListText + items.Count.ToString(CultureInfo.CurrentCulture) + AccessibilityResource.ItemsText + AccessibilityResource.DoubleTapToActivateHelpText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
