/*
 * Data holder for a coded, described location given by latitude and longitude.
 */
namespace norvinia.Model
{
    public class LocationEntry
    {
        public string Code { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Description { get; set; }
    }
}
