/*
 * Menu entry holding an icon, a title, a route string and a visibility flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.Model
{
    public class MoreItem
    {
        public string Icon { get; set; }
        public string Title { get; set; }
        public string Route { get; set; }

        public bool IsVisible { get; set; }
    }
}
