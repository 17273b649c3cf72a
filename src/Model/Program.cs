/*
 * Represents one calendar day of a work schedule and derives display values from its raw fields.
 * These are day and program colors, a marker for today, overtime as hours:minutes, and one
 * ShiftCellStructure for each of the morning, afternoon and night shifts. Each shift cell is built
 * by _createCell from a "text:color" string plus three status ints, using ModelBase to parse the
 * color and choose the text color and icon. All derived properties recompute on every read.
 */
using System.Collections.Generic;
using System.Globalization;

namespace norvinia.Model;

public class Program : ModelBase
{
        public DateTime CalendarDate { get; set; }
        public int z {get;set;}
        public int t {get;set;}
        public string h {get;set;}
        public string actual_h {get;set;}
        public int Call {get;set;}
        public string day_name {get;set;}
        public string day {get;set;}
        public string program {get;set;}
        public string hour {get;set;}

        public decimal? overtime {get;set;}
        public string m {get;set;}
        public string a {get;set;}
        public string n {get;set;}

        public int m_commitment {get;set;}
        public int a_commitment {get;set;}
        public int n_commitment {get;set;}

        public int commitment_status {get;set;}
        public int exclusion_status {get;set;}
        
        public int m_OperationCommitment {get;set;}
        public int a_OperationCommitment {get;set;}
        public int n_OperationCommitment {get;set;}
        
        public int m_OperationAbsence {get;set;}
        public int a_OperationAbsence {get;set;}
        public int n_OperationAbsence {get;set;}

        public bool IsCurrentDate
        {
            get
            {
                // Year, month and day are compared separately against the local clock, so
                // CalendarDate's time of day is ignored.
                var today = DateTime.Now;
                if (CalendarDate.Year == today.Year)
                {
                    if (CalendarDate.Month == today.Month)
                    {
                        return (CalendarDate.Day == today.Day); 
                    }
                    
                }

                return false;
            }
        }
 
 
        /// <summary>
        /// The marker is an HTML character entity, so it shows as a symbol only where the text is
        /// rendered as HTML.
        /// </summary>
        public string current_date_indicator => (IsCurrentDate ? "&#x25B6;" : "");

        /// <summary>
        /// Day names starting with Σ or Κ get the darker silver. A null day_name throws here.
        /// </summary>
        public Color day_bg_color => day_name.StartsWith("Σ") || day_name.StartsWith("Κ") ? Colors.Silver : Colors.Gainsboro;
        /// <summary>
        /// Only the program codes Π, Α and Ν show in black; any other value, null included, is
        /// silver.
        /// </summary>
        public Color program_color => new List<string>{"Π", "Α", "Ν"}.Contains(program) ? Colors.Black : Colors.Silver;
        /// <summary>
        /// An hour of "-" dims the text, and overtime_ex returns empty for the same marker.
        /// </summary>
        public Color hour_color => hour == "-" ? Colors.Silver : Colors.Black;


        /// <summary>
        /// Each shift property builds a new cell on every read from that shift's string and its
        /// three status flags.
        /// </summary>
        public ShiftCellStructure morning => _createCell(m, m_commitment, m_OperationCommitment, m_OperationAbsence);
        public ShiftCellStructure afternoon => _createCell(a, a_commitment, a_OperationCommitment, a_OperationAbsence);
        public ShiftCellStructure night => _createCell(n, n_commitment, n_OperationCommitment, n_OperationAbsence);


        public string overtime_ex
        {
            get
            {
                
                if (hour == "-")
                {
                    return "";
                }

                string str_overtime = string.Empty;

                // Null and zero overtime both produce no text.
                if (overtime != null && overtime != decimal.Zero)
                {
                    // el-GR formatting uses a comma as the decimal separator, and the Split below
                    // depends on it; for example, 1.5 becomes "1,50".
                    str_overtime = overtime.Value.ToString("F2", CultureInfo.GetCultureInfo("el-GR")) ?? "";
                }
                
                
                if (str_overtime == string.Empty)
                {
                    return "";
                }

                // Hundredths of an hour map to minutes in 5-minute steps; for example, 1.25 gives
                // "1,25" and then "1:15". A fraction missing from the table, such as "10", throws
                // KeyNotFoundException.
                Dictionary<string,string> minutDict = new Dictionary<string, string>
                {
                    {"00","00"},
                    {"08","05"},
                    {"17","10"},
                    {"25","15"},
                    {"33","20"},
                    {"42","25"},
                    {"50","30"},
                    {"58","35"},
                    {"67","40"},
                    {"75","45"},
                    {"83","50"},
                    {"92","55"},
                };

                // overtime is represented by ω,xy
                // where
                // ω is the number of hours
                // xy is the fraction of the hour in hundredths, mapped to minutes in steps of 5
                var overtimeComponents   = str_overtime.Split(",");
                // The hour part keeps any sign, so -1.5 formats as "-1,50" and gives "-1:30".
                var hours   = overtimeComponents[0];
                var minutes = minutDict[ overtimeComponents[1]];


                return $"{hours}:{minutes}";
            }
        }

        /// <summary>
        /// cellInfo is text and a color joined by a colon; for example, "Π:#ff0000" gives text Π on
        /// a red background. Blank input becomes " : ", which yields a blank cell on white.
        /// </summary>
        private ShiftCellStructure _createCell(string cellInfo, int request_commitment_status, int operation_commitment, int operation_absence)
        {
            var cellInfoOrEmpty = string.IsNullOrWhiteSpace(cellInfo) ? " : " : cellInfo;

            // With no colon there is only one token, and tokens[1] throws. Anything after a second
            // colon is ignored.
            var tokens = cellInfoOrEmpty.Split(":");

            var textString = string.IsNullOrWhiteSpace(tokens[0]) ? " " : tokens[0];
            // The cell's own color decides the text color and icon variant below, not the info
            // background.
            var backgroundColor = _toColor(tokens[1]);


            var baseResourceName = "norvinia.Resources.Images.Program";
            var imageResourceID = string.Empty;


            // Status 1 adds a question-mark icon and 2 a check; any other status leaves no image.
            if (request_commitment_status == 1)
            {
                // The resource name gets a _white or _black suffix so the icon contrasts with the
                // background.
                imageResourceID = chooseResource($"{baseResourceName}.question_mark", backgroundColor);
            }

            if (request_commitment_status == 2)
            {
                imageResourceID = chooseResource($"{baseResourceName}.check", backgroundColor);
            }

            // This default info background is replaced when a flag is 1. Commitment takes
            // precedence over absence when both are set.
            var cellBGColor = Color.FromRgba("#f5f2ef");

            if (operation_commitment == 1)
            {
                cellBGColor = Colors.Maroon;
            } else if (operation_absence == 1)
            {
                cellBGColor = Colors.DarkGreen;
            }
            

            return new ShiftCellStructure { 
                        Text = textString, 
                          TextColor = DynamicTextColor(backgroundColor),
                          ImageResourceID = imageResourceID,
                          BackgroundColor = backgroundColor,
                          BackgroundColorInfo = cellBGColor
            };
        }

}
