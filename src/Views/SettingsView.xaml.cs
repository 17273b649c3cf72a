/*
 * The settings page, bound to the shared SettingsViewModel. Setting IsRefreshing when the page
 * loads makes the certificate list reload every time.
 */
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class SettingsView : ContentPage
{
    readonly SettingsViewModel vm;

    public SettingsView(SettingsViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
        Loaded += SettingsView_Loaded;
    }

    private void SettingsView_Loaded(object sender, EventArgs e)
    {
        // The RefreshView runs LoadAvailableCertificates when IsRefreshing turns true.
        vm.IsRefreshing = true;
    }
}
