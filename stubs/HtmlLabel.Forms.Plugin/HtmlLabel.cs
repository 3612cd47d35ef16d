// Stand-in for HtmlLabel.Forms.Plugin (LabelHtml.Forms.Plugin.Abstractions.HtmlLabel): a Label whose
// Text is HTML, shown formatted rather than as tags (Xamarin.Forms' own TextType.Html).
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }
    }
}
