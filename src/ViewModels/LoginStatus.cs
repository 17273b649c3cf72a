/*
 * Holds the signed-in user's name, role flags derived from it, and a device and app description,
 * and opens an external site on command. Setting User raises change notifications for IsLoggedIn,
 * IsAdmin and IsSupervisor, so bound views refresh those flags whenever the user changes. The role
 * itself is read from AppUser.Role.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using norvinia.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.ViewModels
{
    public partial class LoginStatus : BaseViewModel
    {
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsLoggedIn))]
        [NotifyPropertyChangedFor(nameof(IsAdmin))]
        [NotifyPropertyChangedFor(nameof(IsSupervisor))]
        private string user;
        [ObservableProperty]
        private string version;

        public bool IsLoggedIn => !string.IsNullOrEmpty(User);
        /// <summary>
        /// An empty but non-null User still passes this check, unlike IsLoggedIn, which needs a
        /// non-empty name.
        /// </summary>
        public bool IsAdmin => User != null && AppUser.Role == AppUser.RoleValue.Administrator;
        public bool IsSupervisor => User != null && AppUser.Role == AppUser.RoleValue.Supervisor;

        public ICommand LoadLink { get; private set; }

        public LoginStatus()
        {
            User = null;
            // Built once in the constructor, so the string shows the device and app values as they
            // were when this instance was created.
            Version = $"{AppUser.PhoneManufacturer()} {AppUser.PhoneModel()} ({AppUser.PhoneOS()} {AppUser.PhoneOSVersion()}) : {AppUser.AppVersion}";
            LoadLink = new Command(async () => await LoadLinkAsync());
        }

        private async Task LoadLinkAsync()
        {
            await Launcher.OpenAsync("https://vendor-site.example");
        }
    }
}
