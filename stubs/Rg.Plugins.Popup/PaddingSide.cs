// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Enums.PaddingSide): the screen edges a popup keeps
// its content away from.
using System;

namespace Rg.Plugins.Popup.Enums
{
    [Flags]
    public enum PaddingSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }
}
