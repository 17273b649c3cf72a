namespace norvinia.Model
{
    public class ProgramStatus
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int IsLocked { get; set; }

        /// <summary>
        /// A locked month (1) shows no note. Any other value adds a line saying the schedule is not
        /// finalized.
        /// </summary>
        public string IsLocked_Phrase => IsLocked == 1 ? "" : "\r\nΜη οριστικοποιημένο";
        
        /// <summary>
        /// Locked months show on steel blue; any other value shows on maroon.
        /// </summary>
        public Color IsLocked_BgColor => IsLocked == 1 ? Colors.SteelBlue : Colors.Maroon;
    }
}
