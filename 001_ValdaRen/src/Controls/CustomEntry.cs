using Xamarin.Forms;
namespace ValdaRen.CustomRenderers
{
    /// <summary>
    /// An Entry that the platform draws without its own underline and without the full-screen
    /// landscape editor.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
