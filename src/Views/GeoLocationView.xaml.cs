/*
 * Page bound to an injected view model; it starts a refresh by setting IsRefreshing to true when
 * the page loads and when navigation passes a true "refresh" query value.
 */
using norvinia.ViewModels;

namespace norvinia.Views;

[QueryProperty(nameof(NeedRefresh), "refresh")]
public partial class GeoLocationView : ContentPage
{
    private readonly GeoLocationViewModel geoLocationViewModel;

    public bool NeedRefresh { 
        set {
            // A false value is ignored, so navigation can start a refresh but never clear one.
            if (value)
            {
                geoLocationViewModel.IsRefreshing = value;
            }
        }
    }

    public GeoLocationView(GeoLocationViewModel geoLocationViewModel)
    {
        InitializeComponent();
        this.geoLocationViewModel = geoLocationViewModel;
        BindingContext = this.geoLocationViewModel;
        this.Loaded += GeoLocationView_Loaded;
    }

    private void GeoLocationView_Loaded(object? sender, EventArgs e)
    {
        geoLocationViewModel.IsRefreshing = true;
    }
}
