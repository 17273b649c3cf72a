/*
 * Lists the employee's requests, loaded as JSON from "device_Employee_Claims", and offers commands
 * to open the add form and to remove a request after a confirmation popup. Every action first
 * checks that the "REQUEST" module is available and returns silently otherwise. Loading and
 * removal share the IsBusy flag, so only one of them runs at a time, and a confirmed removal
 * reloads the list.
 */
using System.Collections.ObjectModel;
using norvinia.Model;
using norvinia.Services;
using Newtonsoft.Json;
using System.Windows.Input;
using norvinia.Views;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace norvinia.ViewModels
{
    public class RequestViewModel : BaseViewModel
    {
        AppService appService;
        private readonly IPopupService popupService;

        public ICommand LoadData { get; private set; }
        public ICommand AddRequest { get; private set; }
        public ICommand RemoveRequest { get; private set; }

        public ObservableCollection<Request> Items { get; private set; }

        public RequestViewModel(AppService appService, IPopupService popupService)
        {
            this.appService = appService;
            this.popupService = popupService;
            Items = new ObservableCollection<Request>();
            LoadData = new Command(async () => await LoadDataAsync());
            AddRequest = new Command(async () => await AddRequestAsync());
            // The command parameter is cast to Request, so it must be bound to a Request item.
            RemoveRequest = new Command(async (object item) => await RemoveRequestAsync((Request)item));
            this.Title = "Αιτήματα";
        }

        async Task LoadDataAsync()
        {
            if (!IsModuleAvailable("REQUEST"))
                return;
            // The refresh indicator is cleared before the busy check so pull-to-refresh does not
            // stay spinning when a load is already running.
            IsRefreshing = false;

            if (IsBusy)
                return;
            IsBusy = true;
            try
            {

                // The list is emptied before fetching, so a failed call leaves it empty rather
                // than showing stale rows.
                Items.Clear();
                string json = await appService.GetResults("device_Employee_Claims", "");
                List<Request> items = JsonConvert.DeserializeObject<List<Request>>(json);
                foreach (Request item in items)
                {
                    Items.Add(item);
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


        async Task AddRequestAsync()
        {
            if (!IsModuleAvailable("REQUEST"))
                return;
            await Shell.Current.GoToAsync("RequestAddView");
        }

        async Task RemoveRequestAsync(Request selection)
        {
            if (!IsModuleAvailable("REQUEST"))
                return;
            // Requests that cannot be deleted are ignored without any message.
            if (!selection.CanBeDeleted)
                return;

            IsRefreshing = false;

            if (IsBusy)
                return;
            IsBusy = true;
            try
            {

                var popup = new RequestRemoveView(this);
                // Only an explicit true from the popup counts as confirmation; a dismissed popup
                // or any other result is treated as cancel.
                var result = await Application.Current.MainPage.ShowPopupAsync(popup) as bool? == true;

                if (result)
                {
                    await appService.GetResults("device_Employee_Claims_Remove", $"{selection.Claim_ID}");
                    // The busy flag is cleared before reloading because LoadDataAsync would
                    // otherwise hit its own busy check and return without refreshing the list.
                    IsBusy = false;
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

    }
}
