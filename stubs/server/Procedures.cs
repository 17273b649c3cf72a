// Stand-in for the app's server: the procedures behind POST /exec, one public method each, named as
// the procedure and taking its arguments as strings; each does its work on the in-memory data.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorviniaServer;

public class Procedures(Db db, string outbox)
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] DayNames = ["Κυρ", "Δευ", "Τρι", "Τετ", "Πεμ", "Παρ", "Σαβ"], Slots = ["m", "a", "n"];
    static readonly object[] None = [];
    const double Inside = 150, Near = 1000;      // metres from the assigned location
    const int WaitSeconds = 20;                  // an Ergani submission is "waiting" this long
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAL0lEQVR42mNwy5tGEmIYIA2vYYAoDa9RAQENr7GBgdVAsh/ICSWaRdxrQmDQagAAyUfAt7HyPSQAAAAASUVORK5CYII=");
    int protocol = 120, mails;

    public object Run(Employee me, string name, string args)
    {
        var m = name?.StartsWith("device_") == true ? GetType().GetMethod(name) : null;
        if (m == null) throw new AppError($"Unknown procedure '{name}'.");
        var a = Args.Parse(args);
        int n = m.GetParameters().Length - 1;
        if (a.Count != n) throw new AppError($"{name} expects {n} argument(s), got {a.Count}.");
        lock (db) return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, [me, .. a], null);
    }

    // ---- helpers

    static DateTime Now { get { var n = DateTime.Now; return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second); } }
    static DateTime Today => Now.Date;
    static DateTime Month(int n) => new DateTime(Today.Year, Today.Month, 1).AddMonths(n - 1);
    static int Int(string s) => int.TryParse(s, NumberStyles.Integer, Inv, out var v) ? v : throw new AppError($"'{s}' is not a whole number.");
    static double Num(string s) => double.TryParse(s, NumberStyles.Float, Inv, out var v) ? v : throw new AppError($"'{s}' is not a number.");
    static DateTime Date(string s) => DateTime.TryParseExact(s, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : throw new AppError($"'{s}' is not a date yyyy-MM-dd.");
    static string CardType(string t, bool orEmpty) => t is "0" or "1" || (orEmpty && t == "") ? t : throw new AppError($"Card type must be '0' (in) or '1' (out), not '{t}'.");
    static void Need(bool ok, string message) { if (!ok) throw new AppError(message); }
    static void Role(Employee me, int max) => Need(me.Role == 1 || me.Role == max, "Η ενέργεια επιτρέπεται μόνο σε " + (max == 1 ? "διαχειριστή." : "επόπτη ή διαχειριστή."));
    static JsonObject Obj(string json)
    {
        try { return JsonNode.Parse(json) as JsonObject ?? throw new AppError("A JSON object was expected."); }
        catch (JsonException x) { throw new AppError("Bad JSON: " + x.Message); }
    }

    static double Distance(double lat1, double lng1, double lat2, double lng2)
    {
        double r(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lng2 - lng1) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
    }

    void Mail(Employee to, string subject, string body)
    {
        Directory.CreateDirectory(outbox);
        var file = Path.Combine(outbox, $"{DateTime.Now:yyyyMMdd-HHmmss}-{++mails:000}.txt");
        var text = $"To: {to.DisplayName} <{to.Email}>\nSubject: {subject}\n\n{body}\n";
        File.WriteAllText(file, text);
        Console.WriteLine($"[mail] {file}\n{text}");
    }

    public object device_Login(Employee me) => new[] { new {
        me.User, me.DisplayName, me.RecNo, me.Role, me.Modules, me.IsNfcRequired,
        location_accuracy = (int)db.Settings["location_accuracy"],
        location_accuracy_retries = (int)db.Settings["location_accuracy_retries"],
        location_accuracy_wait = (int)db.Settings["location_accuracy_wait"] } };

    // ---- roster: n = 1 this month, 2 next month (only when the employee's next roster is out)

    bool HasRoster(Employee me, int n) => n == 1 || (n == 2 && me.NextMonth);
    static int MonthNo(string n) => Int(n) is var v and (1 or 2) ? v : throw new AppError("The month must be 1 (this month) or 2 (next month).");

    public object device_ProgramStatus(Employee me, string month)
    {
        int n = MonthNo(month);
        return HasRoster(me, n) ? new[] { new { Month(n).Year, Month(n).Month, IsLocked = n == 1 ? 1 : 0 } } : None;
    }

    public object device_EmployeeProgram(Employee me, string month) => Roster(me, MonthNo(month)) ?? [];

    List<Dictionary<string, object>> Roster(Employee me, int n)
    {
        var first = Month(n);
        return HasRoster(me, n) ? Enumerable.Range(0, DateTime.DaysInMonth(first.Year, first.Month)).Select(i => Day(me, first.AddDays(i))).ToList() : null;
    }

    IEnumerable<(LeaveRec Rec, LeaveType Type, DateTime Start, DateTime End)> Leaves(Employee me) => me.Leaves.Select(l =>
    {
        var s = l.Start.StartsWith('+') ? Month(1).AddDays(int.Parse(l.Start[1..])) : DateTime.ParseExact($"{Today.Year}-{l.Start}", "yyyy-MM-dd", Inv);
        return (l, db.LeaveTypes.First(t => t.ID == l.Type), s, s.AddDays(l.Days - 1));
    });

    LeaveType LeaveOn(Employee me, DateTime d) => Leaves(me).FirstOrDefault(l => l.Start <= d && d <= l.End).Type;

    static int WorkingDays(DateTime s, DateTime e) =>
        Enumerable.Range(0, (e - s).Days + 1).Count(i => s.AddDays(i).DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday));

    /// <summary>The day's pattern entry: the shift (null on rest days), its letter and its overtime hours.</summary>
    (Shift Shift, string Code, decimal Overtime) PatternOf(Employee me, DateTime d)
    {
        var p = me.Pattern[((int)d.DayOfWeek + 6) % 7].Split('+');
        return (db.Shifts.GetValueOrDefault(p[0]), p[0], p.Length > 1 ? decimal.Parse(p[1], Inv) : 0);
    }

    Dictionary<string, object> Day(Employee me, DateTime d)
    {
        var (sh, code, ot) = PatternOf(me, d);
        var leave = LeaveOn(me, d);
        bool work = sh != null && leave == null, closed = d < Today || leave != null;   // past and leave days allow no action
        var r = new Dictionary<string, object>
        {
            ["CalendarDate"] = d, ["day_name"] = DayNames[(int)d.DayOfWeek], ["day"] = d.Day.ToString("00"),
            ["program"] = leave?.Short ?? code, ["hour"] = work ? sh.Hour : "-", ["overtime"] = work && ot > 0 ? ot : null, ["t"] = work ? 8 : 0,
        };
        foreach (var s in Slots) (r[s], r[s + "_commitment"], r[s + "_OperationCommitment"], r[s + "_OperationAbsence"]) = ("", 0, 0, 0);
        if (sh != null && leave != null) (r[sh.Slot], r[sh.Slot + "_OperationAbsence"]) = ($"{leave.Short}:{leave.Color}", 1);
        if (work) (r[sh.Slot], r[sh.Slot + "_OperationCommitment"]) = ($"{code}:{sh.Color}", ot > 0 ? 1 : 0);
        if (me.Commitments.Contains(d))
            foreach (var s in sh == null ? Slots : [sh.Slot]) r[s + "_commitment"] = closed ? 2 : 1;
        r["commitment_status"] = closed ? -1 : me.Commitments.Contains(d) ? 1 : 0;
        r["exclusion_status"] = closed ? -1 : me.Exclusions.Contains(d) ? 1 : 0;
        return r;
    }

    public object device_EmployeeCommitment(Employee me, string date) => Toggle(me, Date(date), true);
    public object device_EmployeeExclusion(Employee me, string date) => Toggle(me, Date(date), false);

    object Toggle(Employee me, DateTime d, bool commitment)
    {
        int n = d.Year * 12 + d.Month - Today.Year * 12 - Today.Month + 1;
        Need(n is 1 or 2 && HasRoster(me, n), $"Δεν υπάρχει διαθέσιμο πρόγραμμα για {d:dd/MM/yyyy}.");
        var key = commitment ? "commitment_status" : "exclusion_status";
        Need((int)Day(me, d)[key] != -1, $"Δεν επιτρέπεται ενέργεια για την ημέρα {d:dd/MM/yyyy}.");
        var (set, other) = commitment ? (me.Commitments, me.Exclusions) : (me.Exclusions, me.Commitments);
        if (!set.Remove(d))
        {
            Need(!other.Contains(d), $"Η ημέρα {d:dd/MM/yyyy} έχει ήδη " + (commitment ? "εξαίρεση" : "δέσμευση") + ". Αφαιρέστε την πρώτα.");
            set.Add(d);
        }
        var row = Day(me, d);
        return new[] { new { CalendarDate = d, commitment_status = row["commitment_status"], exclusion_status = row["exclusion_status"] } };
    }

    public object device_EmailProgram(Employee me, string year, string month)
    {
        int y = Int(year), m = Int(month), n = y * 12 + m - Today.Year * 12 - Today.Month + 1;
        Need(m is >= 1 and <= 12 && n is 1 or 2 && HasRoster(me, n), $"Το πρόγραμμα {m:00}/{y} δεν είναι διαθέσιμο.");
        var lines = Roster(me, n).Select(r => $"{r["day"]} {r["day_name"]}  {r["program"],-3} {r["hour"],-6}" + (r["overtime"] is decimal o ? $" +{o.ToString(Inv)} ώρες" : ""));
        Mail(me, $"Πρόγραμμα εργασίας {m:00}/{y}", $"{me.DisplayName}, το πρόγραμμά σας για {m:00}/{y}:\n\n" + string.Join("\n", lines));
        return None;
    }

    // ---- attendance (Ergani)

    /// <summary>Clock-in is open unless a clock-in is open (after a clock-out the app asks before a new entry); clock-out is open after a clock-in with no clock-out after it.</summary>
    static (bool In, bool Out, Hit Last) Open(Employee e)
    {
        var today = e.Hits.Where(h => h.Time.Date == Today).ToList();
        return (today.LastOrDefault()?.Type != "0", today.LastOrDefault()?.Type == "0", today.LastOrDefault());
    }

    Hit Record(Employee e, string type, double? lat, double? lng, string nfc, string by)
    {
        var h = new Hit { Time = Now, Type = type, Lat = lat, Lng = lng, Nfc = nfc, By = by, Protocol = $"ΠΡ-{++protocol:000000}" };
        e.Hits.Add(h);
        Console.WriteLine($"[ergani] {e.User} {(type == "0" ? "in" : "out")} {h.Time:HH:mm:ss} {h.Protocol} " + (by != null ? $"sent by {by}" : $"at {lat},{lng} nfc '{nfc}'"));
        return h;
    }

    string ProgramText(Employee e, DateTime d)
    {
        var (sh, code, ot) = PatternOf(e, d);
        return LeaveOn(e, d)?.Desc ?? (sh == null ? "Ρεπό" : $"{code} {sh.Hour}" + (ot > 0 ? $" (+{ot.ToString(Inv)} ώρες)" : ""));
    }

    public object device_Employee_Ergani_CheckAction(Employee me, string lat, string lng, string accuracy, string nfcTag, string cardType)
    {
        double la = Num(lat), lo = Num(lng);
        if (accuracy != "") Num(accuracy);
        string tag = nfcTag.Trim(), type = CardType(cardType.Trim(), true);
        var loc = db.Loc(me.Location);
        double? dist = loc == null ? null : Distance(la, lo, loc.Latitude, loc.Longitude);
        int elig = dist <= Inside ? 2 : dist <= Near ? 1 : 0, submitted = 0;
        if (type != "")
        {
            bool open = type == "0" ? Open(me).In : Open(me).Out;
            bool nfc = me.IsNfcRequired == 0 || db.Tags.Any(t => t.AreaCode == tag && t.Location == me.Location);
            if (elig == 2 && open && nfc) { Record(me, type, la, lo, tag, null); submitted = 1; }
            else Console.WriteLine($"[ergani] {me.User} refused: eligibility {elig}, open {open}, nfc ok {nfc}");
        }
        var (sIn, sOut, last) = Open(me);
        var bus = db.Vehicles.FirstOrDefault(v => v.Plate == me.Bus);
        string section(string code, string text, string link) => code == null ? null : $"<b>{code}</b><br/>{text}<br/><span __code__=\"{code}\">{link}</span>";
        return new[] { new {
            me.DisplayName, ShiftDate = Today, Program = ProgramText(me, Today), CardTime = last?.Time,
            Status_0 = sIn ? 1 : 0, Status_1 = sOut ? 1 : 0, InfoOn = 1,
            Assignment = string.Join(" - ", new[] { me.Posta, loc?.Description }.Where(s => s != null)),
            BusInfo = bus == null ? null : $"{bus.Name}|{bus.Plate}", ReceptionInfo = db.ReceptionInfo.GetValueOrDefault(me.Location ?? ""), EmployeeMessage = me.Message,
            Sections = string.Join("<hr/>", new[] { section(me.Posta, me.Position, "Μέλη ομάδας"), section(loc?.Code, loc?.Description, "Χάρτης") }.Where(s => s != null)),
            Loc_description = loc?.Description, Loc_eligibility = elig, Loc_distance = (int?)dist, IsSubmitted = submitted } };
    }

    /// <summary>Today's submissions of that type, newest first; one is "waiting" (no protocol yet) for its first seconds.</summary>
    public object device_Employee_Ergani_Card(Employee me, string cardType)
    {
        var type = CardType(cardType, false);
        return me.Hits.Where(h => h.Time.Date == Today && h.Type == type).OrderByDescending(h => h.Time).Select(h =>
            new { IsValid = 1, response_protocol = (Now - h.Time).TotalSeconds < WaitSeconds ? null : h.Protocol, response_error = (string)null }).ToList();
    }

    public object device_Employee_CheckNfc(Employee me, string id, string lat, string lng)
    {
        double la = Num(lat), lo = Num(lng);
        return db.Tags.Where(t => string.Equals(t.Id, id.Trim(), StringComparison.OrdinalIgnoreCase) && db.Loc(t.Location) is Location l
                                  && Distance(la, lo, l.Latitude, l.Longitude) <= Near).Select(t => new { t.AreaCode }).ToList();
    }

    public object device_Resource_PostaTeam(Employee me, string code) => db.Employees.Where(x => x.Posta == code).Select(x => new { x.DisplayName, x.Position }).ToList();
    public object device_Resource_Geolocation(Employee me, string code) => db.Locations.Where(l => l.Code == code).ToList();

    public object device_Employee_FindByRecNo(Employee me, string recNo)
    {
        Role(me, 2);
        return db.Employees.Where(e => e.RecNo == recNo.Trim()).Select(e => new { e.DisplayName, e.CardNo, e.RecNo }).ToList();
    }

    public object device_Employee_DelegatedSubmission(Employee me, string cardNo, string cardType)
    {
        Role(me, 2);
        var e = db.Employees.FirstOrDefault(x => x.CardNo == cardNo.Trim()) ?? throw new AppError($"Δεν βρέθηκε εργαζόμενος με κάρτα '{cardNo}'.");
        var type = CardType(cardType, false);
        Need(type == "0" ? Open(e).In : Open(e).Out, $"{e.DisplayName}: " + (type == "0" ? "υπάρχει ήδη είσοδος σήμερα." : "δεν υπάρχει ανοιχτή είσοδος για έξοδο."));
        var h = Record(e, type, null, null, null, me.User);
        return new[] { new { e.DisplayName, e.CardNo, ShiftDate = Today, Program = ProgramText(e, Today), IsValid = 1, CardHitType = type, CardTime = h.Time, response_protocol = h.Protocol } };
    }

    // ---- leave

    public object device_EmployeeLeave(Employee me) => Leaves(me).OrderBy(l => l.Start).Select(l => new {
        Holiday_ID = l.Rec.Id, TypeID = l.Type.ID, TypeDesc = l.Type.Desc, TypeColor = l.Type.Color,
        DateStart = l.Start.ToString("dd/MM/yyyy"), DateEnd = l.End.ToString("dd/MM/yyyy"),
        Duration = l.Rec.Days, WorkingDays = WorkingDays(l.Start, l.End) }).ToList();

    public object device_LeaveAndBalances(Employee me)
    {
        int y = Today.Year;
        var taken = Leaves(me).Select(l => (l.Type, Days: WorkingDays(l.Start, l.End))).ToList();
        int used(LeaveType t) => taken.Where(x => x.Type == t).Sum(x => x.Days);
        var header = new[] { new { me.Contract.ContractType, me.Contract.ContractStart, me.Contract.ContractEnd, CheckPeriod = $"01/01/{y} - 31/12/{y}" } };
        var contents = taken.GroupBy(t => t.Type).Select(g => new {
            HolidayCategory_ID = g.Key.ID, HolidayDescription = g.Key.Desc, HolidayDescription2 = g.Key.Desc2, Number = g.Count(),
            Duration = used(g.Key), Payed = used(g.Key) * g.Key.Payed, g.Key.Color });
        var balances = me.Entitlements.Select(kv => (T: db.LeaveTypes.First(t => t.ID.ToString() == kv.Key), Total: kv.Value)).Select(b => new {
            @ref = b.T.ID.ToString(), Title = b.T.Desc, b.Total, Duration = used(b.T), Paid = used(b.T) * b.T.Payed, Balance = b.Total - used(b.T) });
        string json(object o) => JsonSerializer.Serialize(o, Db.Json);
        return new[] { new { Header = json(header), Contents = json(contents), Balances = json(balances) } };
    }

    // ---- requests

    public object device_Employee_Claims(Employee me) => me.Requests.OrderByDescending(c => c.DateSubmited).ToList();

    public object device_Employee_Claims_Add_210(Employee me, string json)
    {
        var v = Obj(json);
        string get(string k) => v[k] is JsonValue x ? x.ToString() : "";
        JsonNode item(string list, string c) => Form("device_request")["lists"][list].AsArray().FirstOrDefault(i => (string)i["c"] == c);
        var d = ((string)(item("RequestTypes", get("RequestType")) ?? throw new AppError("Επιλέξτε τύπο αιτήματος."))["d"]).Split("::");
        string text;
        if (get("RequestType") == "___LEAVE___")
        {
            DateTime s = Date(get("DateStart")), e = Date(get("DateEnd"));
            Need(s >= Today, "Η ημερομηνία έναρξης δεν μπορεί να είναι στο παρελθόν.");
            Need(e >= s, "Η ημερομηνία λήξης είναι πριν από την ημερομηνία έναρξης.");
            text = $"Άδεια από {s:dd/MM/yyyy} έως {e:dd/MM/yyyy} ({(e - s).Days + 1} ημέρες, {WorkingDays(s, e)} εργάσιμες).";
        }
        else text = $"{d[^1]}. Απάντηση: {(item("ResponseTypes", get("ResponseType")) ?? throw new AppError("Επιλέξτε τρόπο απάντησης."))["d"]}.";
        var claim = new Claim
        {
            Human_ID = int.Parse(me.RecNo), Claim_ID = db.Employees.SelectMany(x => x.Requests).Max(c => (int?)c.Claim_ID) + 1 ?? 1,
            ClaimType_ID = int.Parse(d[0]), Type_Description = d[^1], DateSubmited = Now, RequestText = $"{text} {get("Remark").Trim()}".Trim(),
        };
        me.Requests.Add(claim);
        Console.WriteLine($"[request] {me.User} added #{claim.Claim_ID}: {claim.RequestText}");
        return new[] { claim };
    }

    public object device_Employee_Claims_Remove(Employee me, string claimId)
    {
        int id = Int(claimId);
        var c = me.Requests.FirstOrDefault(x => x.Claim_ID == id) ?? throw new AppError($"Το αίτημα {id} δεν βρέθηκε.");
        Need(c.ResultType_ID == null, $"Το αίτημα {id} έχει ήδη απαντηθεί και δεν διαγράφεται.");
        me.Requests.Remove(c);
        return None;
    }

    // ---- forms: the form list names each form and the field its values are kept under

    JsonObject Form(string name) => db.Forms.GetValueOrDefault(name) ?? throw new AppError($"Άγνωστη φόρμα '{name}'.");
    FormAttr FormOf(string field) => db.FormList.FirstOrDefault(f => f.Field == field) ?? throw new AppError($"Άγνωστο πεδίο φόρμας '{field}'.");

    public object device_App_FormList(Employee me) => db.FormList;
    public object device_App_FormStructure_210(Employee me, string name) => new[] { new { contents = Form(name).ToJsonString(Db.Json) } };

    public object device_Employee_DynamicForm_Get(Employee me, string field) =>
        new[] { new { properties = FormOf(field) != null && me.Forms.TryGetValue(field, out var o) ? o.ToJsonString(Db.Json) : "{}" } };

    public object device_Employee_DynamicForm_Set(Employee me, string field, string json)
    {
        var attr = FormOf(field);
        Need(attr.IsEnabled == 1 && attr.IsAvailable == 1, $"Η φόρμα «{attr.Title}» δεν δέχεται αλλαγές.");
        var form = Form(attr.Name);
        var saved = new JsonObject();
        foreach (var (tag, node) in Obj(json))
        {
            var f = form["fields"][tag] ?? throw new AppError($"Η φόρμα «{attr.Title}» δεν έχει πεδίο '{tag}'.");
            string type = (string)f["type"], v = node?.ToString() ?? "";
            bool ok = node is null or JsonValue && type != "INFO" && (v == "" || type switch
            {
                "NUMBER" => decimal.TryParse(v, NumberStyles.Number, Inv, out _),
                "DATE" => DateTime.TryParseExact(v, "yyyy-MM-dd", Inv, DateTimeStyles.None, out _),
                "BOOLEAN" => v is "0" or "1",
                "LIST" => form["lists"][(string)f["ex"]["list"]].AsArray().Any(i => (string)i["c"] == v),
                _ => true,
            });
            Need(ok, $"Μη έγκυρη τιμή '{v}' στο πεδίο " + ((string)f["prompt"] is { Length: > 0 } p ? $"«{p}»." : $"{tag}."));
            saved[tag] = v;
        }
        me.Forms[field] = saved;
        Console.WriteLine($"[form] {me.User} saved {field}: {saved.ToJsonString(Db.Json)}");
        return None;
    }

    // ---- settings, news

    public object device_GetConfigVariable(Employee me, string name) => new[] { new { results = db.Config[name] ?? throw new AppError($"Άγνωστη παράμετρος '{name}'.") } };
    public object device_App_Links(Employee me) => db.Links;

    public object device_EmailPdf(Employee me, string path)
    {
        var c = db.Config["EXT_AVAILABLE_CERTIFICATES"].AsArray().FirstOrDefault(x => (string)x["Path"] == path) ?? throw new AppError($"Άγνωστο έγγραφο '{path}'.");
        Need((int)c["IsAvailable"] == 1, $"Το έγγραφο «{c["Description"]}» δεν είναι διαθέσιμο.");
        Mail(me, (string)c["Description"], $"{me.DisplayName}, σας αποστέλλεται το έγγραφο «{c["Description"]}» (συνημμένο: {Path.GetFileName(path)}, αρ. μητρώου {me.RecNo}).");
        return None;
    }

    // ---- check locations (changes: administrator only)

    public object device_App_GeoLocations(Employee me) => db.Locations;

    static Location ParseLocation(JsonObject o)
    {
        var l = o.Deserialize<Location>(Db.Json);
        l.Code = l.Code?.Trim();
        Need(!string.IsNullOrEmpty(l.Code) && !string.IsNullOrWhiteSpace(l.Description), "Ο κωδικός και η περιγραφή της περιοχής είναι υποχρεωτικά.");
        Need(Math.Abs(l.Latitude) <= 90 && Math.Abs(l.Longitude) <= 180 && (l.Latitude != 0 || l.Longitude != 0), "Μη έγκυρες συντεταγμένες.");
        return l;
    }

    public object device_App_GeoLocations_Add(Employee me, string json)
    {
        Role(me, 1);
        var l = ParseLocation(Obj(json));
        Need(db.Loc(l.Code) == null, $"Η περιοχή {l.Code} υπάρχει ήδη.");
        db.Locations.Add(l);
        return new[] { l };
    }

    /// <summary>Matched by refCode (the code before the change); a new code is carried to the employees and tags of the place.</summary>
    public object device_App_GeoLocations_Update(Employee me, string json)
    {
        Role(me, 1);
        var o = Obj(json);
        var l = ParseLocation(o);
        var from = (string)o["refCode"] ?? l.Code;
        var old = db.Loc(from) ?? throw new AppError($"Η περιοχή {from} δεν βρέθηκε.");
        Need(l.Code == from || db.Loc(l.Code) == null, $"Η περιοχή {l.Code} υπάρχει ήδη.");
        db.Employees.Where(e => e.Location == from).ToList().ForEach(e => e.Location = l.Code);
        db.Tags.Where(t => t.Location == from).ToList().ForEach(t => t.Location = l.Code);
        (old.Code, old.Description, old.Latitude, old.Longitude) = (l.Code, l.Description, l.Latitude, l.Longitude);
        return new[] { old };
    }

    public object device_App_GeoLocations_Remove(Employee me, string code)
    {
        Role(me, 1);
        var l = db.Loc(code) ?? throw new AppError($"Η περιοχή {code} δεν βρέθηκε.");
        var users = db.Employees.Where(e => e.Location == l.Code).Select(e => e.DisplayName).ToList();
        Need(users.Count == 0, $"Η περιοχή {l.Code} είναι ανατεθειμένη σε: {string.Join(", ", users)}.");
        db.Locations.Remove(l);
        db.Tags.RemoveAll(t => t.Location == l.Code);
        return None;
    }

    // ---- services outside /exec

    /// <summary>The vehicle goes back and forth along its waypoints, one leg a minute.</summary>
    public (double Lat, double Lng)? Bus(string plate)
    {
        var w = db.Vehicles.FirstOrDefault(x => x.Plate == plate)?.Waypoints;
        if (w == null) return null;
        int legs = 2 * (w.Length - 1);
        double x = DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMinute % legs, f = x - Math.Floor(x);
        int i = (int)x, p = i < w.Length - 1 ? i : legs - i, q = i < w.Length - 1 ? p + 1 : p - 1;
        return (w[p][0] + (w[q][0] - w[p][0]) * f, w[p][1] + (w[q][1] - w[p][1]) * f);
    }

    /// <summary>photos/{RecNo}.jpg of a known employee: a small placeholder PNG.</summary>
    public byte[] Photo(string key) => db.Employees.Any(e => key == $"photos/{e.RecNo}.jpg") ? Png : null;
}
