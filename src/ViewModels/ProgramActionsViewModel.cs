/*
 * Backs a popup with actions for one calendar date: adding or removing a commitment or an
 * exclusion. Two status fields, both -1 until set, decide which buttons show, and changing either
 * one refreshes all four visibility flags. ApplyAction takes a numeric code from the view and
 * calls the matching server procedure with CalendarDate. It then closes the owning actionsView and
 * tells it whether to reload.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;
using CommunityToolkit.Mvvm.ComponentModel;


namespace norvinia.ViewModels
{
    public partial class ProgramActionsViewModel : BaseViewModel
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CommitmentAddIsVisible))]
        [NotifyPropertyChangedFor(nameof(ExclusionAddIsVisible))]
        [NotifyPropertyChangedFor(nameof(CommitmentRemoveIsVisible))]
        [NotifyPropertyChangedFor(nameof(ExclusionRemoveIsVisible))]
        private int commitmentStatus = -1;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CommitmentAddIsVisible))]
        [NotifyPropertyChangedFor(nameof(ExclusionAddIsVisible))]
        [NotifyPropertyChangedFor(nameof(CommitmentRemoveIsVisible))]
        [NotifyPropertyChangedFor(nameof(ExclusionRemoveIsVisible))]
        private int exclusionStatus = -1;
        [ObservableProperty]
        private DateTime calendarDate;

        /// <summary>
        /// The view sets this field so this model can close it on both the success and the failure
        /// paths.
        /// </summary>
        public ProgramActionsView actionsView;

        /// <summary>
        /// Both add buttons need both statuses at 0, so once a commitment or an exclusion is 1,
        /// neither add button shows.
        /// </summary>
        public bool CommitmentAddIsVisible => CommitmentStatus == 0 && ExclusionStatus == 0;
        public bool ExclusionAddIsVisible => CommitmentStatus == 0 && ExclusionStatus == 0;
        public bool CommitmentRemoveIsVisible => CommitmentStatus == 1;
        public bool ExclusionRemoveIsVisible => ExclusionStatus == 1;
        public ICommand ApplyAction { get; private set; }

        private AppService appService;

        public ProgramActionsViewModel(AppService appService)
        {
            this.appService = appService;
            // The command parameter is converted to text and parsed, so both the string "-2" and a
            // boxed int -2 give the code -2.
            ApplyAction = new Command(async (action) => await ApplyActionAsync(int.Parse(action.ToString())));
        }

        private async Task ApplyActionAsync(int action)
        {
            if (IsBusy) 
                return;
            IsBusy = true;
            try
            {
                
                // The date is formatted as year-month-day and sent wrapped in single quotes as the
                // procedure's argument text.
                var _date = CalendarDate.ToString("yyyy-MM-dd");
                // Codes 1 and -1 make the same call with the same date, so the server request does
                // not depend on the sign; codes 2 and -2 behave the same way below.
                if (action == 1 || action == -1)
                {
                    await appService.GetResults("device_EmployeeCommitment", $"'{_date}'");
                }
                if (action == 2 || action == -2)
                {
                    await appService.GetResults("device_EmployeeExclusion", $"'{_date}'");
                }
                // Any nonzero action asks the view to reload; 0 closes without one.
                // actionsView must be set before the command runs.
                actionsView.Close(action != 0);
            }
            catch(Exception ex)
            {
                // On failure the view closes without asking for a reload, and then the error is
                // shown.
                actionsView.Close(false);
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
