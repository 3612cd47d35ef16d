/*
 * Routes to the platform effect registered under the id FocusEffectGroupName.
 */
using ValdaRen.Helpers;
using Xamarin.Forms;

namespace ValdaRen.Effects
{
    public class FocusEffect : RoutingEffect
    {
        public FocusEffect() : base(AutomationConstants.FocusEffectGroupName)
        {
        }
    }
}
