/*
 * Summary row for one holiday category; its color string is exposed as a MAUI Color for binding.
 */
namespace norvinia.Model
{
    public class LeaveByTypeSummary
    {
        public int HolidayCategory_ID {get;set;}
        public string HolidayDescription {get;set;}
        public string HolidayDescription2 {get;set;}
        public int Number {get;set;}
        public int Duration {get;set;}
        public int Payed {get;set;}
        public string Color {get;set;}
        public Color xColor
        {
            get
            {
                // A null Color becomes white. Substring(1) drops the first character, expected to
                // be '#', and an empty string makes it throw.
                return Microsoft.Maui.Graphics.Color.FromRgba((this.Color ?? "#ffffff").Substring(1));
            }
        }
    }
}
