using CommunityToolkit.Mvvm.ComponentModel;
using norvinia.Model;

namespace norvinia.ViewModels
{
    public partial class BaseViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool isBusy;

        [ObservableProperty]
        private bool isRefreshing;

        [ObservableProperty]
        private string title;

        /// <summary>
        /// A module is available when the signed-in employee's settings list it; before sign-in
        /// the list is empty, so every job waits for it.
        /// </summary>
        protected bool IsModuleAvailable(string module) => AppParams.Modules.Contains(module);

        protected void ShowMessage(string title, string message)
        {
            Application.Current.Dispatcher.Dispatch(
                async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(title, message, "OK").ConfigureAwait(false);
                });
        }

        /// <summary>
        /// Reads the position until its accuracy (metres) is at most the one asked for, or the
        /// retries are spent, waiting wait milliseconds between tries; the last reading is returned.
        /// </summary>
        public async Task<Location> UserCurrentLocationWithAccuracy(int accuracy, int retries, int wait)
        {
            var location = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));
            for (int i = 0; i < retries && !(location?.Accuracy <= accuracy); i++)
            {
                await Task.Delay(wait);
                location = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));
            }
            return location;
        }
    }
}
