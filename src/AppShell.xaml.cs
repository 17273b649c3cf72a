/*
 * Sets up the app shell: binds it to the injected login status, registers string routes for
 * pushing the views listed below, and makes the back button close an open flyout before normal
 * back navigation.
 */
using norvinia.ViewModels;

namespace norvinia;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppShell : Shell
{
    public AppShell(LoginStatus loginStatus)
    {
        InitializeComponent();
        // Shell bindings resolve against this login status object.
        BindingContext = loginStatus;

        // Navigation strings must match these route names exactly, or the route cannot be
        // navigated to.
        Routing.RegisterRoute("RequestAddView", typeof(Views.RequestAddView));
        Routing.RegisterRoute("GeoLocationUpdateView", typeof(Views.GeoLocationUpdateView));
        Routing.RegisterRoute("GeoLocationAddView", typeof(Views.GeoLocationAddView));
        Routing.RegisterRoute("DynamicView", typeof(Views.DynamicView));
        Routing.RegisterRoute("RequestView", typeof(Views.RequestView));
        Routing.RegisterRoute("FormListView", typeof(Views.FormListView));
        Routing.RegisterRoute("SettingsView", typeof(Views.SettingsView));
        Routing.RegisterRoute("GeoLocationView", typeof(Views.GeoLocationView));
        Routing.RegisterRoute("SupervisorView", typeof(Views.SupervisorView));
        Routing.RegisterRoute("ResourceLocationView", typeof(Views.Map.ResourceLocationView));
        Routing.RegisterRoute("ResourceLocationTrackerView", typeof(Views.Map.ResourceLocationTrackerView));
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the press, so it only closes the flyout and leaves the current
        // page in place.
        if (FlyoutIsPresented)
        {
            FlyoutIsPresented = false;
            return true;
        }
        return base.OnBackButtonPressed();
    }
}
