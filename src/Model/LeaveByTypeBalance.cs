/*
 * Leave balance for one leave type, read by Newtonsoft.Json, where the JSON key "ref" maps to
 * reference.
 */
using Newtonsoft.Json;

namespace norvinia.Model;


public class LeaveByTypeBalance
{
    [JsonProperty("ref")] 
    public string reference {get;set;}
    public string Title {get;set;}
    public int Total {get;set;}
    public int Duration {get;set;}
    public int Paid {get;set;}
    public int Balance {get;set;}
}
