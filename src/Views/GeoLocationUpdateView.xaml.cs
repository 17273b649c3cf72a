/*
 * Edits a geo location received as a Shell navigation query parameter. On arrival it fills the
 * inputs and GLCtrl from that item and keeps its code; submit builds a new GeoLocation from the
 * edited values and passes it to the view model's UpdateGeoLocation command.
 */
using norvinia.Model;
using norvinia.ViewModels;
using Microsoft.Maui.ApplicationModel;

namespace norvinia.Views;

[QueryProperty(nameof(HitLocation), nameof(HitLocation))]
public partial class GeoLocationUpdateView : ContentPage
{
    public GeoLocation? HitLocation { get; set; }

    /// <summary>
    /// Code as it was on arrival, sent as refCode beside a possibly edited in_Code.
    /// </summary>
    private string refCode;

    private GeoLocationViewModel vm;

    public GeoLocationUpdateView(GeoLocationViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        Title = "...";
    }

    protected override async void OnAppearing()
    {
        await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        this.refCode = HitLocation.Code;

        this.Title = HitLocation.Description;
       
        var loc = new Microsoft.Maui.Devices.Sensors.Location(HitLocation.Latitude, HitLocation.Longitude);
        GLCtrl.Location = loc;

        in_Code.Text = HitLocation.Code;
        in_Description.Text = HitLocation.Description;
    }

    private void SubmitButton_Clicked(object sender, EventArgs e)
    {
        // Coordinates come from the control's current Location, so any position changed there is
        // what gets submitted.
        var loc = GLCtrl.Location;

        var item = new GeoLocation() 
        {
            Code = in_Code.Text,
            Description = in_Description.Text,
            Latitude = loc.Latitude,
            Longitude = loc.Longitude,
            refCode = refCode
        };

        vm.UpdateGeoLocation.Execute(item);
    }
}
