// Stand-in for Microsoft.Maui.Controls.Maps: a map is a renderer, so this one only keeps its pins
// and region, and raises MapClicked when the phone stand-in taps it at a position.
using System.Collections.ObjectModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public class Distance
    {
        public double Meters { get; }
        Distance(double meters) => Meters = meters;
        public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
    }

    public class MapSpan
    {
        public Location Center { get; init; }
        public Distance Radius { get; init; }
        public static MapSpan FromCenterAndRadius(Location center, Distance radius) => new() { Center = center, Radius = radius };
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public string Label { get; set; }
        public Location Location { get; set; }
        public PinType Type { get; set; }
    }

    public class MapClickedEventArgs(Location location) : EventArgs
    {
        public Location Location { get; } = location;
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty IsScrollEnabledProperty = BindableProperty.Create(nameof(IsScrollEnabled), typeof(bool), typeof(Map), true);
        public static readonly BindableProperty IsZoomEnabledProperty = BindableProperty.Create(nameof(IsZoomEnabled), typeof(bool), typeof(Map), true);

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public bool IsScrollEnabled { get => (bool)GetValue(IsScrollEnabledProperty); set => SetValue(IsScrollEnabledProperty, value); }
        public bool IsZoomEnabled { get => (bool)GetValue(IsZoomEnabledProperty); set => SetValue(IsZoomEnabledProperty, value); }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        /// <summary>
        /// In this stub, MoveToRegion stores the span in VisibleRegion at once. In MAUI, it asks
        /// the platform map to move, and VisibleRegion is then updated from what the map actually
        /// shows.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

        /// <summary>A tap on the map at a position, as the phone stand-in sends it.</summary>
        public void SendMapClicked(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));
    }
}
