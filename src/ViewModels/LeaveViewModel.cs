/*
 * Loads the current user's leave entries into Items for a list screen whose title carries the
 * current year. The LoadData command runs LoadDataAsync. That method returns early when
 * IsModuleAvailable rejects "LEAVE" or a load is already running. Otherwise it clears Items,
 * fetches a JSON array and adds each entry. Errors are shown as a message, and IsBusy and
 * IsRefreshing are reset in the finally block.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;


namespace norvinia.ViewModels
{
    public class LeaveViewModel : BaseViewModel
    {
        private int currentYear;


        private AppService appService;


        public int CurrentYear { get => currentYear; set => SetProperty(ref currentYear, value); }

        public ICommand LoadData { get; private set; }
        public ObservableCollection<Model.Leave> Items { get; private set; }


        public LeaveViewModel(AppService appService)
        {
            this.appService = appService;
            Items = new ObservableCollection<Model.Leave>();
            LoadData = new Command(async () => await LoadDataAsync());
            // The year is read once at construction, so CurrentYear and the title keep that year
            // for the life of this instance.
            CurrentYear = DateTime.Now.Year;
            Title = $"Άδειες {CurrentYear}";

        }

        async Task LoadDataAsync()
        {
            if (!IsModuleAvailable("LEAVE"))
            {
                return;
            }

            IsRefreshing = false;
            // A second load that arrives while one is running is ignored rather than queued.
            if (IsBusy) 
                return;
            IsBusy = true;
            try
            {

                Items.Clear();

                var _result = await appService.GetResults("device_EmployeeLeave", "");
                
                var leaveList = JsonConvert.DeserializeObject<System.Collections.Generic.List<Model.Leave>>(_result);

                // Entries are added one at a time, so the bound ObservableCollection raises a
                // change notification for each entry.
                foreach (var item in leaveList)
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
    }
}
