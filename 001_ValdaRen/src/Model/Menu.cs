using System;

namespace ValdaRen.Model
{
    /// <summary>
    /// An entry of a menu: the side menu opens TargetType, the About page opens Url.
    /// </summary>
    public class Menu
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public string Url { get; set; }
    }
}
