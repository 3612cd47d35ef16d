using Xamarin.Forms;
namespace ValdaRen.Controls
{
    /// <summary>
    /// A control that extends the Entry control to have search functionality
    /// </summary>
    public class SearchEntry : Entry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchEntry"/> class.
        /// </summary>
        public SearchEntry()
        {
        }
    }
}
