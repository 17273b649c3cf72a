/*
 * Defines two request shapes. Request is a submitted claim as read back, with dates, result and
 * remarks. NewRequest carries the type, response type, date range and remark of a request being
 * created.
 */
namespace norvinia.Model
{
    public class Request
    {
        public int Human_ID { get; set; }
        public int Claim_ID { get; set; }
        public int ClaimType_ID { get; set; }
        public string Type_Description { get; set; }
        public DateTime? DateSubmited { get; set; }
        public DateTime? DateCheck { get; set; }
        public string RequestText { get; set; }
        public int? ResultType_ID { get; set; }
        public string ResultType_Description { get; set; }
        public string Proposal { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// Only a request with no result yet (null ResultType_ID) is deletable; any result, 0
        /// included, blocks deletion.
        /// </summary>
        public bool CanBeDeleted => ResultType_ID == null;
    }

    public class NewRequest
    {
        public string RequestType { get; set; }
        public string ResponseType { get; set; }
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        public string Remark {get; set;}
    }
}
