/*
 * Routes to the platform effect registered under ListViewEffectGroupName and holds no settings.
 */
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.Effects
{
    public class ListViewAccessibilityEffect : RoutingEffect
    {
        public ListViewAccessibilityEffect() : base(AutomationConstants.ListViewEffectGroupName)
        {
        }
    }
}
