/*
 * Loads the certificates the backend marks as available into a bindable list, and emails the PDF
 * of a chosen certificate when requested. Both commands first check that the "SETTINGS" module is
 * available and use the shared IsBusy flag while they run.
 */
using Microsoft.CSharp.RuntimeBinder;
using norvinia.Model;
using norvinia.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace norvinia.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        private AppService appService;
        public ObservableCollection<AvailableCertificate> Items { get; private set; }
        public ICommand LoadAvailableCertificates { get; private set; }
        public ICommand LoadPdf { get; private set; }
        

        public SettingsViewModel(AppService appService)
        {
            this.appService = appService;
            Items = new ObservableCollection<AvailableCertificate>();
            LoadAvailableCertificates = new Command(async () => await LoadAvailableCertificatesAsync());
            // The command parameter is cast to AvailableCertificate before use, so the view must
            // bind the tapped item as the parameter.
            LoadPdf = new Command(async ac => await LoadPdfAsync((AvailableCertificate) ac));
        }

        async Task LoadAvailableCertificatesAsync()
        {
            // This check runs before the busy guard, so a disabled module returns without touching
            // IsBusy, IsRefreshing or Items.
            if (!IsModuleAvailable("SETTINGS"))
                return;

            IsRefreshing = false;
            // A reload started while one is running returns here, so two loads never clear and
            // fill Items at the same time.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                Items.Clear();

                var parameter = "EXT_AVAILABLE_CERTIFICATES";
                var result = await appService.GetResults("device_GetConfigVariable", "N'" + parameter + "'");

                if (result != null)
                {
                    // The response is a JSON array. Only its first object's results property is
                    // read, turned back into text, and parsed again as the certificate list.
                    dynamic resultDynamic = JsonConvert.DeserializeObject<IEnumerable<JObject>>(result).FirstOrDefault();
                    var data = JsonConvert.DeserializeObject<List<AvailableCertificate>>(resultDynamic.results.ToString());

                    foreach (AvailableCertificate d in data)
                    {
                        // Only entries whose IsAvailable equals 1 are shown; any other value drops
                        // the entry.
                        if (d.IsAvailable == 1)
                        {
                            Items.Add(d);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors and a missing results property land here and are shown as a
                // message, leaving Items empty.
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }

        async Task LoadPdfAsync(AvailableCertificate ac)
        {
            if (!IsModuleAvailable("SETTINGS"))
                return;

            try
            {
                IsBusy = true;

                // No busy guard applies here, so repeated taps each send an email.
                await appService.EmailPdf(ac.Path);

                IsBusy = false;

                await CommunityToolkit.Maui.Alerts.Toast.Make("Το εκκαθαριστικό έχει σταλεί στο email σας", CommunityToolkit.Maui.Core.ToastDuration.Long, 14)
                        .Show();
            }
            catch (Exception ex)
            {
                // IsBusy is reset on failure too, so the indicator does not stay on.
                IsBusy = false;
                await CommunityToolkit.Maui.Alerts.Toast.Make("Πρόβλημα: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Long, 14)
                        .Show();
            }
        }
    }
}
