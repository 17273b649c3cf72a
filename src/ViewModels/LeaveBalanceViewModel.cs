/*
 * Loads the user's leave balances for display when the LoadData command runs, provided the LEAVE
 * module is available. LoadDataAsync fetches one JSON response from AppService and takes its first
 * record, whose Header and Balances fields are themselves JSON strings parsed in a second step.
 * IsBusy keeps loads from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using norvinia.Views;
using norvinia.Services;
using System.Windows.Input;
using norvinia.Model;

namespace norvinia.ViewModels
{
    public class LeaveBalanceViewModel : BaseViewModel
    {

        private string contractDescription = "";
        private HeaderAttributes headerAttributes;
        private AppService appService;

        public HeaderAttributes HeaderAttributes
        {
            get => headerAttributes;
            set => SetProperty(ref headerAttributes, value);
        }

        public string ContractDescription
        {
            get => contractDescription;
            set => SetProperty(ref contractDescription, value);
        }

        public ICommand LoadData { get; private set; }

        public ObservableCollection<LeaveByTypeBalance> BalanceList { get; private set; }


        public LeaveBalanceViewModel(AppService appService)
        {

            this.appService = appService;
            LoadData = new Command(async () => await LoadDataAsync());
            BalanceList = new ObservableCollection<LeaveByTypeBalance>();
        }

        private async Task LoadDataAsync()
        {
            // nothing to load if the module is not active
            if (!IsModuleAvailable("LEAVE"))
                return;

            // Cleared before the busy check, so it is reset even when this call returns early
            // because a load is already running.
            IsRefreshing = false;
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {

                // Cleared before fetching, so a failed or empty response leaves the list empty
                // rather than stale.
                this.BalanceList.Clear();

                var response = await appService.GetResults("device_LeaveAndBalances", "");
                // An empty array yields null here, which leaves HeaderAttributes unchanged and the
                // list empty.
                var result = JsonConvert.DeserializeObject<IEnumerable<LeaveAndBalances>>(response).FirstOrDefault();
                if (result != null)
                {
                    this.HeaderAttributes = JsonConvert.DeserializeObject<IEnumerable<HeaderAttributes>>(result.Header).FirstOrDefault();

                    if (result.Balances != null) 
                    { 
                        var memberList = JsonConvert.DeserializeObject<List<LeaveByTypeBalance>>(result.Balances);
                        foreach (var element in memberList)
                        {
                            this.BalanceList.Add(element);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported to the user here instead of escaping the command.
                ShowMessage("error", ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, so a later load is never blocked by a stuck
                // IsBusy.
                IsRefreshing = false;
                IsBusy = false;
            }
        }
    }
}
