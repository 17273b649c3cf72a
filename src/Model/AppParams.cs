using Newtonsoft.Json.Linq;

namespace norvinia.Model
{
    /// <summary>
    /// Process-wide settings: the server and sign-in settings read from appsettings.json at start,
    /// and the employee's app settings that the server's login procedure returns.
    /// </summary>
    public static class AppParams
    {
        public static string Server { get; set; } = "";
        public static string Authority { get; set; } = "";
        public static string ClientId { get; set; } = "";
        public static string Scope { get; set; } = "";

        public static List<string> Modules { get; set; } = new List<string>();
        public static int IsNfcRequired { get; set; } = 0;
        public static int location_accuracy { get; set; } = 0;
        public static int location_accuracy_retries { get; set; } = 0;
        public static int location_accuracy_wait { get; set; } = 0;

        public static void Load(Stream settings)
        {
            using var reader = new StreamReader(settings);
            var json = JObject.Parse(reader.ReadToEnd());
            Server = (string)json["Server"];
            Authority = (string)json["Authority"];
            ClientId = (string)json["ClientId"];
            Scope = (string)json["Scope"];
        }
    }
}
