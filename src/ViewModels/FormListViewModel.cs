/*
 * Lists the available dynamic forms and opens the one the user picks. LoadData asks the server for
 * the form list and copies the results into Items. LoadForm passes the selected DynamicFormAttrs
 * to the DynamicView route, and that form is then built from it. Both steps do nothing unless the
 * FORMS module is available.
 */
using norvinia.Model;
using norvinia.Services;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace norvinia.ViewModels
{
    public class FormListViewModel : BaseViewModel
    {
        private AppService appService;

        public ICommand LoadData { get; private set; }

        public ICommand LoadForm { get; private set; }

        public ObservableCollection<DynamicFormAttrs> Items { get; private set; }


        public FormListViewModel(AppService appService)
        {
            this.appService = appService;

            Items = [];

            LoadData = new Command(async () => await LoadDataAsync());

            LoadForm = new Command(async p => await LoadFormAsync((DynamicFormAttrs)p));

            Title = "Φόρμες Δεδομένων";
        }

        private async Task LoadDataAsync()
        {
            if (!IsModuleAvailable("FORMS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {

                // Items is cleared before the request, so a failed load leaves the list empty
                // rather than stale.
                Items.Clear();

                var json = await appService.GetResults("device_App_FormList", "");

                var results = JsonConvert.DeserializeObject<List<DynamicFormAttrs>>(json);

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


        private async Task LoadFormAsync(DynamicFormAttrs attrs)
        {
            if (!IsModuleAvailable("FORMS")) return;

            var navigationPars = new Dictionary<string, object>
            {
                { "FormAttrs", attrs }
            };

            // The attributes travel under the "FormAttrs" key, and the receiving page must read
            // that key. Navigation is not animated.
            await Shell.Current.GoToAsync("DynamicView", false, navigationPars);
        }


    }
}
