/*
 * Data shape for the reply to a card hit. It turns the hit type and the validity code into Greek
 * display text.
 */
using System;

namespace norvinia.Model
{
    public class CardResponse
    {
        
        public string DisplayName { get; set; }

        public DateTime? ShiftDate { get; set; }

        public int? ShiftType { get; set; }

        public string Program { get; set; }


        public string DisplayProgram => Program == null ? "-" : Program;


        public int IsValid { get; set; }

        public int? Diff { get; set; }

        public string CardHitType { get; set; }

        /// <summary>
        /// Only the string "0" means entry; any other value, null included, shows exit.
        /// </summary>
        public string DisplayCardHitType => CardHitType == "0" ? "ΕΙΣΟΔΟΣ" : "ΕΞΟΔΟΣ";

        public string DisplayCardHitType2 => CardHitType == "0" ? "ΕΙΣΟΔΟΥ" : "ΕΞΟΔΟΥ";
        public string DisplayValidation
        {
            get
            {
                // Codes 0, -1 and -2 each get their own message, and for -2 the text depends on
                // direction. Every other code shows the OK text.
                if (IsValid == 0) return "ΑΔΥΝΑΤΟΣ ΠΡΟΣΔΙΟΡΙΣΜΟΣ ΒΑΡΔΙΑΣ " + this.DisplayCardHitType2 + "!";
                if (IsValid == -1) return "ΕΚΤΟΣ ΟΡΙΩΝ!";

                if (IsValid == -2)
                {
                    if (CardHitType == "0") return "ΚΑΘΥΣΤΕΡΗΣΗ!";
                    return "ΠΡΟΩΡΗ ΑΠΟΧΩΡΗΣΗ!";
                }

                return "--[ OK ]--";
            }
        }
    }
}
