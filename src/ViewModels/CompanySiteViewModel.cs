/*
 * Loads link entries from the server's device_App_Links procedure into an observable list for the
 * page, and opens a tapped entry through the platform launcher. Both actions are exposed as
 * commands. Loading guards itself with IsBusy, so a refresh started while one is running returns
 * at once.
 */
using norvinia.Model;
using norvinia.Services;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace norvinia.ViewModels
{
    /// <summary>
    /// Lists the company's news links from the server. Tapping one opens its address.
    /// </summary>
    public class CompanySiteViewModel : BaseViewModel
    {
        private AppService appService;

        public ICommand LoadData { get; private set; }

        public ICommand LoadLink { get; private set; }

        public ObservableCollection<LinkAttrs> Items { get; private set; }

        public CompanySiteViewModel(AppService appService)
        {
            this.appService = appService;

            Items = [];

            LoadData = new Command(async () => await LoadDataAsync());

            LoadLink = new Command(async p => await LoadLinkAsync((LinkAttrs)p));

            Title = "Εταιρικά Νέα";
        }

        private async Task LoadDataAsync()
        {
            // This is reset before the busy check, so the pull-to-refresh spinner stops even when
            // this call returns early.
            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {

                // The list is cleared before the request, so after a failed call it stays empty
                // and only the error message is shown.
                Items.Clear();

                var json = await appService.GetResults("device_App_Links", "");

                // If the body is the JSON literal null, results is null and the foreach throws;
                // the catch shows that as an error.
                var results = JsonConvert.DeserializeObject<List<LinkAttrs>>(json);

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

        private async Task LoadLinkAsync(LinkAttrs link)
        {
            await Launcher.OpenAsync(link.Link);
        }
    }
}
