/*
 * Shows a resource on the map and follows it. Shell navigation passes the GeoLocation;
 * OnNavigatedTo places the marker and starts a ten-second timer. Each tick asks the shared
 * InfoViewModel for the latest position by the resource's code and moves the marker. Leaving the
 * page stops the timer, so no polling runs while the page is hidden.
 */
using norvinia.Model;
using norvinia.ViewModels;

namespace norvinia.Views.Map;

[QueryProperty(nameof(HitLocation), nameof(HitLocation))]
public partial class ResourceLocationTrackerView : ContentPage
{
    public GeoLocation HitLocation { get; set; }

    readonly InfoViewModel vm;
    readonly IDispatcherTimer timer;

    public ResourceLocationTrackerView(InfoViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;

        // A dispatcher timer raises its ticks on the UI thread, so the handler can move the map
        // directly.
        timer = Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(10);
        timer.Tick += Timer_Tick;
    }

    async void Timer_Tick(object sender, EventArgs e)
    {
        // A fetch still running from the previous tick is not overlapped.
        if (HitLocation is null || vm.IsBusy)
            return;

        var location = await vm.GetVehicleLocationAsync(HitLocation.Code);
        // A null result leaves the marker where it was, and the next tick tries again.
        if (location != null)
            GLCtrl.TrackPosition(new Location(location.Latitude, location.Longitude), HitLocation.Code);
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        if (HitLocation is null)
            return;

        Title = HitLocation.Code;
        GLCtrl.TrackPosition(new Location(HitLocation.Latitude, HitLocation.Longitude), HitLocation.Code);
        timer.Start();
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        timer.Stop();
    }
}
