/*
 * Loads a leave balance summary into a header and a list. The LoadData command runs LoadDataAsync,
 * which fetches one JSON result and takes its first record. It then deserializes that record's
 * Header and Contents strings, which are JSON themselves, into HeaderAttributes and SummaryList.
 * IsBusy stops loads from overlapping, and any exception is shown as an error message instead of
 * propagating.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using norvinia.Model;
using norvinia.Services;

namespace norvinia.ViewModels
{
    public class LeaveSummaryViewModel : BaseViewModel
    {
        private HeaderAttributes headerAttributes;
        private string contractDescription = "";

        private AppService appService;

        public HeaderAttributes HeaderAttributes { get => headerAttributes; set => SetProperty(ref headerAttributes, value); }
        public string ContractDescription { get => contractDescription; set => SetProperty(ref contractDescription, value); }

        public ICommand LoadData { get; private set; }

        public ObservableCollection<LeaveByTypeSummary> SummaryList { get; private set; }

        public LeaveSummaryViewModel(AppService appService)
        {
            this.appService = appService;
            // The lambda awaits LoadDataAsync, so failures are handled by that method's own
            // try/catch.
            LoadData = new Command(async () => await LoadDataAsync());

            SummaryList = new ObservableCollection<LeaveByTypeSummary>();
        }

        private async Task LoadDataAsync()
        {
            if(!IsModuleAvailable("LEAVE"))
            {
                return;
            }
            IsRefreshing = false;
            // If a load is already running, the call returns at once so the list is not cleared
            // and refilled twice at the same time.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {

                // The list is cleared before the fetch, so a failed request leaves it empty rather
                // than showing old rows.
                SummaryList.Clear();

                var _result = await appService.GetResults("device_LeaveAndBalances", "");
                var leaveAndBalances = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<LeaveAndBalances>>(_result);
                // Only the first record is used. An empty array keeps the previous
                // HeaderAttributes, and the list stays cleared.
                var leaveBalanceToShow = leaveAndBalances.FirstOrDefault();
                if (leaveBalanceToShow != null)
                {
                    // Header holds its own JSON array, and only its first element becomes the
                    // header.
                    HeaderAttributes = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<HeaderAttributes>>(leaveBalanceToShow.Header).FirstOrDefault();

                    // Rows with a Duration of zero or less are dropped, so a leave type with
                    // Duration 0 is not listed.
                    var _summaryList = JsonConvert.DeserializeObject<System.Collections.Generic.List<LeaveByTypeSummary>>(leaveBalanceToShow.Contents).Where(s => s.Duration > 0);
                    foreach (var item in _summaryList)
                    {
                        SummaryList.Add(item);
                    }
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
