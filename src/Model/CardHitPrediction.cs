/*
 * Data shape for a predicted card hit on a shift. Its computed properties drive the screen: which
 * entry and exit actions are enabled, how many messages show and how the Sections text is split
 * into parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norvinia.Model
{
    public class CardHitPrediction
    {
        public string DisplayName { get; set; }
        public DateTime? ShiftDate { get; set; }
        public string Program { get; set; }
        public DateTime? CardTime { get; set; }
        public int? Status_0 { get; set; }
        public int? Diff_0 { get; set; }
        public int? Status_1 { get; set; }
        public int? Diff_1 { get; set; }

        public string DisplayAssignment => Assignment == null ? "-" : Assignment;
        public string DisplayProgram => Program == null ? "-" : Program;

        /// <summary>
        /// Loc_eligibility of 1 shows attendance info, but because it is below 2, the in and out
        /// actions stay disabled.
        /// </summary>
        public bool IsAttendanceInfoEnabled { get { return InfoOn == 1 && Loc_eligibility > 0; } }
        /// <summary>
        /// A null Status_0 reads as 0, so the in action stays disabled until the status is exactly
        /// 1.
        /// </summary>
        public bool InIsEnabled { get { return Status_0.GetValueOrDefault() == 1 && Loc_eligibility >= 2; } }
        public bool OutIsEnabled { get { return Status_1.GetValueOrDefault() == 1 && Loc_eligibility >= 2; } }

        public int InfoOn { get; set; }

        public string Assignment { get; set; }
        public string BusInfo { get; set; }
        public string ReceptionInfo { get; set; }
        public string EmployeeMessage { get; set; }

        public string Sections { get; set; } 

        public string Loc_description { get; set; }
        public int Loc_eligibility { get; set; }
        public int? Loc_distance { get; set; }

        public int IsSubmitted { get; set; }

        public int NumOfMessages
        {
            // Example: reception info set and employee message empty gives 1. Both set gives 2,
            // which shows the separator. Both empty gives 0, which shows the prompt.
            get { return (string.IsNullOrEmpty(ReceptionInfo) ? 0 : 1) + (string.IsNullOrEmpty(EmployeeMessage) ? 0 : 1); }
        }

        public bool HasReceptionInfo { get { return !string.IsNullOrEmpty(ReceptionInfo); } } 
        public bool HasEmployeeMessage { get { return !string.IsNullOrEmpty(EmployeeMessage); } } 
        public bool IsSeparatorVisible { get { return NumOfMessages == 2; } }
        public bool ShowMessagesPrompt { get { return NumOfMessages == 0; } }

        public List<string> SectionDivs
        {
            get
            {
                if (!string.IsNullOrEmpty(Sections))
                    return Sections.Split(["<hr/>"], StringSplitOptions.None).ToList();

                // Returns one empty item rather than an empty list, so a bound list still gets a
                // single entry.
                return new List<string> { "" };
            }
        }
    }
}
