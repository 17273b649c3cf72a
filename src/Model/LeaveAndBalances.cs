/*
 * Data shape that groups a header with contents and balances text.
 */
namespace norvinia.Model
{
    public class LeaveAndBalances
    {
        public string Header { get; set; }
        public string Contents { get; set; }
        public string Balances { get; set; }
    }
}
