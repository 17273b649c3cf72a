// Stand-in for the app's server: the data model, loaded once from data.json and kept in memory.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorviniaServer;

public class Shift { public string Hour, Slot, Color; }
public class LeaveRec { public int Id, Type, Days; public string Start; }
public class LeaveType { public int ID, Payed; public string Desc, Desc2, Short, Color; }
public class Contract { public int ContractType; public string ContractStart, ContractEnd; }
public class Location { public string Code, Description; public double Latitude, Longitude; }
public class Tag { public string Id, AreaCode, Location; }
public class Vehicle { public string Plate, Name; public double[][] Waypoints; }
public class FormAttr { public string Name, Title, Field, Remark; public int IsEnabled, IsAvailable; }

public class Claim
{
    public int Human_ID, Claim_ID, ClaimType_ID;
    public string Type_Description;
    public DateTime? DateSubmited, DateCheck;
    public string RequestText;
    public int? ResultType_ID;
    public string ResultType_Description, Proposal, Remark;
}

/// <summary>A clock-in (Type "0") or clock-out ("1") sent to Ergani; By is the supervisor who sent it for someone else.</summary>
public class Hit { public DateTime Time; public string Type, Nfc, Protocol, By; public double? Lat, Lng; }

public class Employee
{
    public string User, DisplayName, RecNo, CardNo, Email, Modules, Location, Posta, Position, Bus, Message;
    public int Role, IsNfcRequired;
    public string[] Pattern;                 // Monday..Sunday: shift letter ("Π+1.5" adds overtime), "-" or "Ρ" rest
    public bool NextMonth;                   // whether next month's roster is out
    public Contract Contract;
    public Dictionary<string, int> Entitlements = new();
    public List<LeaveRec> Leaves = new();
    public List<Claim> Requests = new();
    public Dictionary<string, JsonObject> Forms = new();
    // state made while running
    public List<Hit> Hits = new();
    public HashSet<DateTime> Commitments = new(), Exclusions = new();
}

public class Db
{
    public string Tenant, DefaultEmployee;
    public Dictionary<string, string> ReceptionInfo;    // by location code
    public JsonObject Settings, Config;
    public Dictionary<string, Shift> Shifts;
    public List<Employee> Employees;
    public List<LeaveType> LeaveTypes;
    public List<Location> Locations;
    public List<Tag> Tags;
    public List<Vehicle> Vehicles;
    public List<JsonObject> Links;
    public List<FormAttr> FormList;
    public Dictionary<string, JsonObject> Forms;

    public static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static Db Load(string path)
    {
        var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(path), Json);
        var types = db.Forms["device_request"]["lists"]["RequestTypes"].AsArray().Select(i => ((string)i["d"]).Split("::"));
        foreach (var e in db.Employees)
            foreach (var c in e.Requests)
            {
                c.Human_ID = int.Parse(e.RecNo);
                c.Type_Description ??= types.FirstOrDefault(d => d[0] == c.ClaimType_ID.ToString())?[^1];
            }
        return db;
    }

    public Employee ByUser(string user) => Employees.FirstOrDefault(e => e.User == user);
    public Location Loc(string code) => Locations.FirstOrDefault(l => l.Code == code);
}
