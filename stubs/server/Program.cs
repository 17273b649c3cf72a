// Stand-in for the app's server and its sign-in service, one process on https://127.0.0.1:5443 (start: stubs/run.sh).
//   sign-in  GET /{tenant}/oauth2/v2.0/authorize, POST /{tenant}/oauth2/v2.0/token: OAuth2 code + PKCE for MSAL.NET
//   app      POST /exec {name, args}, GET /system/services/BusLocation?plate=, GET /files/{key}
// NORVINIA_EMPLOYEE names the employee who signs in (a User of data.json); the access token names them to the procedures.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using NorviniaServer;

// No password or consent page is shown here: the code is issued at once for the NORVINIA_EMPLOYEE
// employee or the login_hint one, whereas the Microsoft identity platform makes the user sign in
// first.
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("NORVINIA_URL") ?? "https://127.0.0.1:5443");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var db = Db.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
var procs = new Procedures(db, Environment.GetEnvironmentVariable("NORVINIA_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "norvinia-outbox"));
var login = Environment.GetEnvironmentVariable("NORVINIA_EMPLOYEE") is { Length: > 0 } v ? v : db.DefaultEmployee;
var signedIn = db.ByUser(login);
if (signedIn == null)
{
    Console.Error.WriteLine($"NORVINIA_EMPLOYEE='{login}' is no employee; use one of: {string.Join(", ", db.Employees.Select(e => e.User))}.");
    return 2;
}
Console.WriteLine($"[sign-in] signs in {signedIn.User} ({signedIn.DisplayName}, role {signedIn.Role})");

var codes = new ConcurrentDictionary<string, (Employee Emp, string Challenge, string Redirect, string Client, string Scope, DateTime Exp)>();
var access = new ConcurrentDictionary<string, (Employee Emp, DateTime Exp)>();
var refresh = new ConcurrentDictionary<string, (Employee Emp, string Client)>();

string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
string Part(object o) => B64(JsonSerializer.SerializeToUtf8Bytes(o, Db.Json));
string Rand() => B64(RandomNumberGenerator.GetBytes(32));
IResult Json(object o, int status = 200) => Results.Content(JsonSerializer.Serialize(o, Db.Json), "application/json; charset=utf-8", Encoding.UTF8, status);
IResult Err(int status, string message) => Json(new { message }, status);
IResult OAuthErr(string error, string description)
{
    Console.WriteLine($"[sign-in] {error}: {description}");
    return Json(new { error, error_description = description }, 400);
}
Employee Bearer(HttpRequest r)
{
    var h = r.Headers.Authorization.ToString();
    return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && access.TryGetValue(h[7..].Trim(), out var t) && t.Exp > DateTime.UtcNow ? t.Emp : null;
}
var noToken = Err(401, "Δεν έχετε συνδεθεί ή η σύνδεση έληξε (missing or unknown access token).");

app.MapGet("/", () => "norvinia stand-in server");

// The page posts code and state back to the app's loopback listener (MSAL asks response_mode=form_post).
app.MapGet("/{tenant}/oauth2/v2.0/authorize", (string tenant, HttpRequest r) =>
{
    var q = r.Query;
    string redirect = q["redirect_uri"], challenge = q["code_challenge"], client = q["client_id"];
    // Only http loopback redirects are accepted, and none is matched against a registered list,
    // unlike the Microsoft identity platform, which takes the redirect URIs registered for the
    // app.
    if (!Uri.TryCreate(redirect, UriKind.Absolute, out var ru) || ru.Scheme != "http" || !ru.IsLoopback)
        return Results.Text("redirect_uri must be an http loopback address (http://localhost:PORT/).", statusCode: 400);
    string error = tenant != db.Tenant ? $"unknown tenant '{tenant}'"
        : q["response_type"] != "code" ? "response_type must be 'code'"
        : string.IsNullOrEmpty(client) ? "client_id is missing"
        : q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(challenge) ? "a PKCE S256 code_challenge is required" : null;
    // The login the user gives on the sign-in page (the stand-in browser sends NORVINIA_EMPLOYEE as login_hint).
    var emp = string.IsNullOrEmpty(q["login_hint"]) ? signedIn : db.ByUser(q["login_hint"]);
    error ??= emp == null ? $"unknown login '{q["login_hint"]}'" : null;
    var fields = new Dictionary<string, string>();
    if (error == null)
    {
        fields["code"] = Rand();
        codes[fields["code"]] = (emp, challenge, redirect, client, q["scope"], DateTime.UtcNow.AddMinutes(5));
    }
    else (fields["error"], fields["error_description"]) = ("invalid_request", error);
    if (!string.IsNullOrEmpty(q["state"])) fields["state"] = q["state"];
    Console.WriteLine($"[sign-in] authorize {emp?.User} for {client} back to {redirect}: {error ?? "ok"}");
    var inputs = string.Concat(fields.Select(f => $"<input type=\"hidden\" name=\"{f.Key}\" value=\"{WebUtility.HtmlEncode(f.Value)}\"/>"));
    return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>norvinia</title></head><body onload=\"document.forms[0].submit()\">" +
        $"<form method=\"post\" action=\"{WebUtility.HtmlEncode(redirect)}\">{inputs}<button type=\"submit\">Συνέχεια</button></form></body></html>", "text/html; charset=utf-8");
});

app.MapPost("/{tenant}/oauth2/v2.0/token", async (string tenant, HttpRequest r) =>
{
    if (tenant != db.Tenant || !r.HasFormContentType) return OAuthErr("invalid_request", $"unknown tenant '{tenant}' or not a form body");
    var f = await r.ReadFormAsync();
    string grant = f["grant_type"], client = f["client_id"], scope = f["scope"];
    Employee e;
    if (grant == "authorization_code")
    {
        if (!codes.TryRemove(f["code"].ToString(), out var c) || c.Exp < DateTime.UtcNow) return OAuthErr("invalid_grant", "the code is unknown, used or expired");
        if (c.Client != client || c.Redirect != f["redirect_uri"]) return OAuthErr("invalid_grant", "client_id or redirect_uri differ from the authorize request");
        if (B64(SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString()))) != c.Challenge) return OAuthErr("invalid_grant", "PKCE verification failed");
        (e, scope) = (c.Emp, string.IsNullOrEmpty(scope) ? c.Scope : scope);
    }
    else if (grant == "refresh_token")
    {
        if (!refresh.TryGetValue(f["refresh_token"].ToString(), out var t) || t.Client != client) return OAuthErr("invalid_grant", "the refresh token is unknown");
        e = t.Emp;
    }
    else return OAuthErr("unsupported_grant_type", $"grant_type '{grant}' is not supported");

    string at = Rand(), rt = Rand();
    access[at] = (e, DateTime.UtcNow.AddHours(1));
    refresh[rt] = (e, client);
    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    // The id token is unsigned (alg none, empty third part), unlike the Microsoft identity
    // platform, which signs its id tokens.
    var idToken = Part(new { alg = "none", typ = "JWT" }) + "." + Part(new
    {
        iss = $"https://{r.Host}/{db.Tenant}/v2.0", aud = client, sub = e.RecNo, oid = e.RecNo, tid = db.Tenant,
        preferred_username = e.User, name = e.DisplayName, email = e.Email, iat = now, nbf = now, exp = now + 3600, ver = "2.0",
    }) + ".";
    Console.WriteLine($"[sign-in] token ({grant}) for {e.User}, scope '{scope}'");
    return Json(new
    {
        token_type = "Bearer", scope, expires_in = 3600, ext_expires_in = 3600, access_token = at, refresh_token = rt,
        id_token = idToken, client_info = Part(new { uid = e.RecNo, utid = db.Tenant }),
    });
});

app.MapPost("/exec", async (HttpRequest r) =>
{
    if (Bearer(r) is not Employee e) return noToken;
    string name, args;
    try { var b = await JsonNode.ParseAsync(r.Body); (name, args) = ((string)b["name"], (string)b["args"] ?? ""); }
    catch (Exception) { return Err(400, "The body must be JSON {\"name\": \"<procedure>\", \"args\": \"<arguments>\"}."); }
    try
    {
        var result = procs.Run(e, name, args);
        Console.WriteLine($"[exec] {e.User}: {name} {args}");
        return Json(result);
    }
    catch (Exception x)
    {
        Console.WriteLine($"[exec] {e.User}: {name} {args} -> {(x is AppError ? x.Message : x)}");
        return x is AppError ? Err(400, x.Message) : Err(500, "Server error: " + x.Message);
    }
});

app.MapGet("/system/services/BusLocation", (HttpRequest r) =>
{
    if (Bearer(r) == null) return noToken;
    string plate = r.Query["plate"].ToString().Trim();
    if (plate == "") return Err(400, "The plate is missing (?plate=...).");
    if (procs.Bus(plate) is not (double lat, double lng)) return Err(404, $"Άγνωστο όχημα '{plate}'.");
    return Json(new { lat = FormattableString.Invariant($"{lat:0.000000}"), lng = FormattableString.Invariant($"{lng:0.000000}") });
});

app.MapGet("/files/{**key}", (string key, HttpRequest r) =>
    Bearer(r) == null ? noToken : procs.Photo(key) is byte[] png ? Results.Bytes(png, "image/png") : Err(404, $"Δεν βρέθηκε το αρχείο '{key}'."));

app.Run();
return 0;
