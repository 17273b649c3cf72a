/*
 * Data shape for one leave record, with computed text for its period and durations and a color
 * built from its type color.
 */
using Microsoft.Maui.Graphics;

namespace norvinia.Model
{
    public class Leave
    {
        public int Holiday_ID { get; set; }
        public int TypeID { get; set; }
        public string TypeDesc { get; set; }
        public string TypeColor { get; set; }
        public string DateStart { get; set; }
        public string DateEnd { get; set; }
        public int Duration { get; set; }
        public int WorkingDays { get; set; }


        public string Period => DateStart + " - " + DateEnd;
        public string Durations => Duration.ToString() + "/" + WorkingDays.ToString();
        /// <summary>
        /// A null TypeColor falls back to white. Substring(1) drops the first character, such as
        /// the "#" of "#ff0000", before the color is parsed.
        /// </summary>
        public Color xColor => Color.FromRgba((TypeColor == null ? "#ffffff" : TypeColor).Substring(1));
    }
}
