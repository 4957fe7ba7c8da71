using System;

namespace Repertorio.ModelDB
{
    /// <summary>
    /// One entry of the side menu: the icon glyph and title it shows and the page it opens.
    /// </summary>
    public class MasterMenuItem
    {
        public string Icon { get; set; }
        public string Title { get; set; }
        public Type TargetType { get; set; }
    }
}
