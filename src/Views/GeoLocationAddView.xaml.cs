/*
 * Page for entering a new geographic point. On each arrival it clears the code and description
 * fields and tries to centre the map on the user's current position. On submit it builds a
 * GeoLocation from the fields and the map location, then passes it to the view model's add
 * command.
 */
using norvinia.Model;
using norvinia.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using System;

namespace norvinia.Views;

public partial class GeoLocationAddView : ContentPage
{
    private readonly GeoLocationViewModel vm;
    /// <summary>
    /// Null until a position lookup succeeds; it is overwritten on every navigation.
    /// </summary>
    private Location? UserLocation = null;

    public GeoLocationAddView(GeoLocationViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
    }

    protected async override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Clearing on each arrival keeps text from an earlier entry from carrying over.
        in_Code.Text        = "";
        in_Description.Text = "";

        // With no position (GPS off, no permission, no fix) the point is left for a tap on the map.
        UserLocation = await vm.UserCurrentLocationWithAccuracy(AppParams.location_accuracy, AppParams.location_accuracy_retries, AppParams.location_accuracy_wait);
        if (UserLocation != null)
            mapNewPoint.Location = new Location(UserLocation.Latitude, UserLocation.Longitude);
    }

    private void SubmitButton_Clicked(object? sender, EventArgs e)
    {
        var loc = mapNewPoint.Location;
        // A submit with no map location is silently ignored.
        if (loc == null)
            return;
        var newLocation = new GeoLocation
        {
            Code = in_Code.Text,
            Description = in_Description.Text,
            Latitude = loc.Latitude,
            Longitude = loc.Longitude
        };
        vm.AddGeoLocation.Execute(newLocation);
    }
}
