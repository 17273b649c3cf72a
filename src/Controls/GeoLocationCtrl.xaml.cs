/*
 * Shows a map with one pin marking a chosen location. Tapping the map sets Location, and its
 * setter calls ResetPosition to move the pin. TrackPosition moves the same pin, relabels it and
 * recentres the map on every call. Whichever of the two methods runs first creates that shared
 * pin.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using norvinia.Converters;

namespace norvinia.Controls;

public partial class GeoLocationCtrl : ContentView
{
    /// <summary>
    /// ResetPosition runs only through this setter, as on a map tap; a value applied by a binding
    /// goes straight to SetValue and leaves the pin where it was.
    /// </summary>
    public Microsoft.Maui.Devices.Sensors.Location? Location { get => (Microsoft.Maui.Devices.Sensors.Location?)GetValue(LocationProperty); set { SetValue(LocationProperty, value); ResetPosition(value); } }
    public static readonly BindableProperty LocationProperty = BindableProperty.Create(nameof(Location), typeof(Microsoft.Maui.Devices.Sensors.Location), typeof(GeoLocationCtrl), default(Microsoft.Maui.Devices.Sensors.Location));

    Pin? pin;

    public Microsoft.Maui.Controls.Maps.Map map => GeoLocationPoint;
    public ObservableCollection<(MapType mapType, string name)> MapTypeList { get; private set; }

    public GeoLocationCtrl()
    {
        // The list is filled before InitializeComponent, so it already holds its three entries
        // when the XAML elements are built.
        MapTypeList = new ObservableCollection<(MapType, string)> {
            ( MapType.Street, "Street" ),
            ( MapType.Satellite, "Satellite" ),
            ( MapType.Hybrid, "Hybrid" ),
        };

        InitializeComponent();
        
        mapType.SelectedItem = "Satellite";

        GeoLocationPoint.MapClicked += GeoLocationPoint_MapClicked;
    }
    void GeoLocationPoint_MapClicked(object? sender, Microsoft.Maui.Controls.Maps.MapClickedEventArgs e)
    {
        Location = e.Location;
    }

    public void ResetPosition(Microsoft.Maui.Devices.Sensors.Location? location)
    {
        // Only the first call centres the map, on a 0.5 km radius; later calls move the pin
        // without changing the visible region.
        if (pin is null) {
            pin = new Pin {
                Label = "...",
                Location = location,
                Type = PinType.SavedPin,
            };
            
            GeoLocationPoint.Pins.Add(pin);

            var region = MapSpan.FromCenterAndRadius(location, Distance.FromKilometers(0.5));
            GeoLocationPoint.MoveToRegion(region);
        }

        // On the first call this removes the pin just added, so the pin is in Pins once either
        // way.
        GeoLocationPoint.Pins.Remove(pin);
        pin.Location = location;
        GeoLocationPoint.Pins.Add(pin);
    }

    public void TrackPosition(Microsoft.Maui.Devices.Sensors.Location? location, string label = "...")
    {
        if (pin is null) {
            pin = new Pin {
                Label = label,
                Location = location,
                Type = PinType.SavedPin,
            };
        }
        
        if (GeoLocationPoint.Pins.Contains(pin)) {
            GeoLocationPoint.Pins.Remove(pin);
        }

        pin.Label = label;
        pin.Location = location;
        // Every call here makes the pin a Place pin, while ResetPosition sets SavedPin only when
        // it creates the pin.
        pin.Type = PinType.Place;
        GeoLocationPoint.Pins.Add(pin);

        var region = MapSpan.FromCenterAndRadius(location, Distance.FromKilometers(0.5));
        GeoLocationPoint.MoveToRegion(region);
    }
}
