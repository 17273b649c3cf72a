/*
 * Shows one resource's position, passed by Shell navigation as HitLocation. The marker is placed
 * each time the page is navigated to; with no location, the map is left untouched.
 */
using norvinia.Model;

namespace norvinia.Views.Map;

[QueryProperty(nameof(HitLocation), nameof(HitLocation))]
public partial class ResourceLocationView : ContentPage
{
    public GeoLocation HitLocation { get; set; }

    public ResourceLocationView()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        if (HitLocation is null)
            return;

        Title = HitLocation.Code;
        GLCtrl.TrackPosition(new Location(HitLocation.Latitude, HitLocation.Longitude), HitLocation.Code);
    }
}
