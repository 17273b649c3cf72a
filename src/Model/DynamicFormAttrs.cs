/*
 * Data shape for one form field. IsEnabled and IsAvailable both start at 1 unless set.
 */
namespace norvinia.Model
{
    public class DynamicFormAttrs
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Field { get; set; }
        public string Remark { get; set; }

        public int IsEnabled { get; set; } = 1;
        public int IsAvailable { get; set; } = 1;
    }
}
