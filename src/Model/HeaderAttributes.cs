/*
 * Holds a contract's header data and formats it for display. The type becomes a Greek phrase with
 * HTML bold markup, and start and end dates stored as yyyy-MM-dd strings are reformatted to
 * day/month/year.
 */
namespace norvinia.Model
{
    public class HeaderAttributes
    {
        public int ContractType { get; set; }
        public string ContractStart { get; set; }
        public string ContractEnd { get; set; }
        public string CheckPeriod { get; set; }

        public string ContractDescription 
        {
            get
            {
                // Only 1 selects the indefinite-term wording. Every other value, 0 included, gives
                // fixed-term.
                var contractTypeDescription = ContractType == 1 ? "Αορίστου" : "Ορισμένου";
                return $"Σύμβαση <b>{contractTypeDescription}</b> Χρόνου";
            }
        }

        public string ContractStartDate => toGreekDate(ContractStart);

        public string ContractEndDate => toGreekDate(ContractEnd);


        private string toGreekDate(string _date)
        {
            // Null or empty dates show as "..." instead of being parsed.
            if (string.IsNullOrEmpty(_date))
            {
                return "...";
            }

            // ParseExact throws on any other input format. In the output pattern, "/" is replaced
            // by the current culture's date separator.
            return DateTime.ParseExact(_date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture).ToString("dd/MM/yyyy");
        }

    }
}
