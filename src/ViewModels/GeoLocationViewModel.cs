/*
 * Manages the list of control areas, each a GeoLocation, and their distance from the device.
 * LoadData fills Items from the server. Add and Update serialize a whole GeoLocation to JSON, send
 * it, and navigate back to the list with refresh=true. Remove asks for confirmation in a popup
 * before it sends the code and reloads. CalcDistance measures each item against the current
 * position and reports the closest. Every action first checks that the MAPS module is available.
 * The server-calling actions share the IsBusy guard.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace norvinia.ViewModels
{
    public partial class GeoLocationViewModel : BaseViewModel
    {
        private AppService appService;

        /// <summary>
        /// Shown after CalcDistance runs and hidden by ClearDistance. Item distances are kept.
        /// </summary>
        [ObservableProperty] bool isDistanceVisible;

        public ICommand LoadData { get; private set; }
        public ICommand GoToAddGeoLocation { get; private set; }
        public ICommand GoToUpdateGeoLocation { get; private set; }
        public ICommand AddGeoLocation { get; private set; }
        public ICommand UpdateGeoLocation { get; private set; }
        public ICommand RemoveGeoLocation { get; private set; }
        public ObservableCollection<GeoLocation> Items { get; private set; }
        public ICommand CalcDistance { get; private set; }
        public ICommand ClearDistance { get; private set; }


        public GeoLocationViewModel(AppService appService)
        {
            this.appService = appService;

            Items = [];

            LoadData = new Command(async () => await LoadDataAsync());

            GoToAddGeoLocation = new Command(async () => await GoToAddGeoLocationAsync());

            GoToUpdateGeoLocation = new Command(async gl => await GoToUpdateGeoLocationAsync((GeoLocation)gl));

            AddGeoLocation = new Command(async g => await AddGeoLocationAsync((GeoLocation)g));

            UpdateGeoLocation = new Command(async g => await UpdateGeoLocationAsync((GeoLocation)g));

            RemoveGeoLocation = new Command(async g => await RemoveGeoLocationAsync((GeoLocation)g));

            CalcDistance = new Command(async () => await CalcDistanceAsync());

            ClearDistance = new Command(() => IsDistanceVisible = false);

            Title = "Περιοχές Ελέγχου";
        }


        private async Task GoToAddGeoLocationAsync()
        {
            if (!IsModuleAvailable("MAPS")) return;

            await Shell.Current.GoToAsync("GeoLocationAddView");
        }
        public async Task GoToUpdateGeoLocationAsync(GeoLocation selection)
        {
            if (!IsModuleAvailable("MAPS")) return;

            var navigationPars = new Dictionary<string, object>
            {
                { "HitLocation", selection }
            };

            await Shell.Current.GoToAsync("GeoLocationUpdateView", true, navigationPars);
        }
        private async Task AddGeoLocationAsync(GeoLocation newGeoLocation)
        {
            if (!IsModuleAvailable("MAPS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {


                string geo = JsonConvert.SerializeObject(newGeoLocation);
                // The object's JSON goes in an N'' literal with single quotes doubled, and the
                // server's reply is not read.
                await appService.GetResults("device_App_GeoLocations_Add", $"N'{geo.Replace("'", "''")}'");

                IsBusy = false; // must be before shell navigation

                // The absolute route with refresh=true sends the user back to the list page so it
                // reloads.
                await Shell.Current.GoToAsync("//More/GeoLocationView?refresh=true");

            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }
        private async Task UpdateGeoLocationAsync(GeoLocation updated)
        {
            if (!IsModuleAvailable("MAPS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {


                string geo = JsonConvert.SerializeObject(updated);
                // Same call shape as the add path, but to the update procedure. The server
                // identifies the record from the JSON itself.
                await appService.GetResults("device_App_GeoLocations_Update", $"N'{geo.Replace("'", "''")}'");

                IsBusy = false; // must be before shell navigation

                await Shell.Current.GoToAsync("//More/GeoLocationView?refresh=true");

            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }
        private async Task RemoveGeoLocationAsync(GeoLocation selection)
        {
            if (!IsModuleAvailable("MAPS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {


                var popup = new GeoLocationRemoveView(this);

                // If the popup closes without a bool result, for example when it is dismissed,
                // this counts as not confirmed and nothing is removed.
                var result = await Application.Current.MainPage.ShowPopupAsync(popup) as bool? ?? false;

                if (result)
                {
                    // Only the item's Code is sent, and a null Code makes an empty literal.
                    await appService.GetResults("device_App_GeoLocations_Remove", $"N'{selection.Code?.Replace("'", "''")}'");

                    IsBusy = false; // must be before shell navigation

                    // This works only because IsBusy was cleared just above. Otherwise
                    // LoadDataAsync's own busy check would return at once.
                    await LoadDataAsync();
                }

            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }

        private async Task LoadDataAsync()
        {
            if (!IsModuleAvailable("MAPS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {

                // Clearing first means a failed request leaves an empty list.
                Items.Clear();

                var json = await appService.GetResults("device_App_GeoLocations", "");
                var results = JsonConvert.DeserializeObject<List<GeoLocation>>(json);

                foreach (var c in results)
                    Items.Add(c);

            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }

        private async Task CalcDistanceAsync()
        {
            if (!IsModuleAvailable("MAPS")) return;

            // There is no IsBusy check here, so this can run while a load is in progress.
            IsBusy = true;

            try
            {
                // Accuracy, retry count and wait time come from AppParams and are echoed in the
                // result message.
                Location loc = await UserCurrentLocationWithAccuracy(AppParams.location_accuracy, AppParams.location_accuracy_retries, AppParams.location_accuracy_wait);

                foreach (var gl in Items)
                {
                    double distance = Location.CalculateDistance(new Microsoft.Maui.Devices.Sensors.Location(gl.Latitude, gl.Longitude), loc, DistanceUnits.Kilometers);
                    // Kilometres are turned into whole metres and the fraction is cut off, for
                    // example 1.2345 km becomes 1234.
                    gl.Distance = (int) (distance * 1000);
                }

                // On a tie, OrderBy keeps list order, so the earlier item is reported. With an
                // empty list, min is null and no message appears.
                var min = Items.OrderBy(c => c.Distance).FirstOrDefault();

                if (min != null)
                    ShowMessage("Closest", $"{min.Code}: {min.Distance} \nAccuracy: {AppParams.location_accuracy}\nRetries: {AppParams.location_accuracy_retries}\nWait: {AppParams.location_accuracy_wait}");

                // This is set even when Items is empty.
                IsDistanceVisible = true;
            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
