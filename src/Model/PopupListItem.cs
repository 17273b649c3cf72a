/*
 * Item of a popup list holding two strings, c and d.
 */
namespace norvinia.Model
{
    public class PopupListItem
    {
        public string c { get; set; }
        public string d { get; set; }
    }
}
