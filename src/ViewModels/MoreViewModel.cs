/*
 * Builds the menu of extra pages and navigates to the chosen one. The Load command rebuilds Items
 * from three fixed entries plus entries that depend on the shared LoginStatus role. It then sets
 * DynHeight so the list's height fits its rows. NavTo receives the tapped item and sends Shell to
 * that item's Route, which is the name of a view type.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.ViewModels
{
    public partial class MoreViewModel : BaseViewModel
    {
        private AppService appService;

        private LoginStatus loginStatus;

        public ObservableCollection<MoreItem> Items { get; private set; }
        public ICommand Load { get; private set; }
        public ICommand NavTo { get; private set; }

        [ObservableProperty]
        private int dynHeight = 180;

        public MoreViewModel(AppService appService, LoginStatus loginStatus)
        {
            this.appService = appService;
            this.loginStatus = loginStatus;
            Items = new ObservableCollection<MoreItem>();
            // The command calls the method directly, and the method does no awaiting.
            Load = new Command(() => LoadAsync());
            NavTo = new Command<object>(async (mi) => await NavToAsync((MoreItem)mi));
        }

        private void LoadAsync()
        {
            IsRefreshing = false;
            try
            {
                if (IsBusy) 
                    return;
                IsBusy = true;

                // Clearing first stops repeated loads from duplicating entries.
                Items.Clear();
                
                Items.Add(new MoreItem { Icon = "request", Title = "Αιτήματα", Route = typeof(RequestView).Name });
                Items.Add(new MoreItem { Icon = "ea_forms", Title = "Δεδομένα", Route = typeof(FormListView).Name });
                Items.Add(new MoreItem { Icon = "ea_euro_coin", Title = "Εκκαθαριστικό", Route = typeof(SettingsView).Name });
                // Administrators get both the map and the supervisor entries, supervisors get only
                // the supervisor entry, and other users get neither.
                if(loginStatus.IsAdmin)
                {
                    Items.Add(new MoreItem { Icon = "ea_map_point", Title = "Χάρτης", Route = typeof(GeoLocationView).Name});
                    Items.Add(new MoreItem { Icon = "ea_supervisor", Title = "Επόπτης", Route = typeof(SupervisorView).Name });
                }
                else if(loginStatus.IsSupervisor)
                {
                    Items.Add(new MoreItem { Icon = "ea_supervisor", Title = "Επόπτης", Route = typeof(SupervisorView).Name });
                }
                // Each row counts as 60, so the three base items give 180 and an administrator's
                // five give 300.
                DynHeight = Items.Count * 60;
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

        private async Task NavToAsync(MoreItem mi)
        {
            try
            {
                IsBusy = true;
                // The route is a leading slash plus the view type's name, for example
                // "/RequestView".
                await Shell.Current.GoToAsync("/" + mi.Route);
                IsBusy = false;
            }
            catch(Exception ex)
            {
                // IsBusy is reset here because the reset after GoToAsync is skipped when
                // navigation throws.
                IsBusy = false;
                ShowMessage("error", ex.Message);
            }
        }
    }
}
