/*
 * Data holder for a titled link entry with a code and a remark.
 */
namespace norvinia.Model
{
    public class LinkAttrs
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string Remark { get; set; }
    }
}
