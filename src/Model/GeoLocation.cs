/*
 * Data shape for a named location with coordinates. Only distance raises change notifications,
 * through the property that the MVVM toolkit generates from the field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.Model
{
    public partial class GeoLocation : ObservableObject
    {
        public string Code { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Description { get; set; }
        public string refCode { get; set; }

        [ObservableProperty]
        int distance;
    }
}
