/*
 * Builds the app. It first loads the server and sign-in settings from the embedded
 * appsettings.json, then registers the app, the toolkit and each service, view model and page in
 * the dependency container. Singleton view models live for the whole process, so a page that is
 * built again binds to the same view model and the data already loaded in it. Transient pages, and
 * DynamicViewModel, are created anew on each resolution.
 */
using CommunityToolkit.Maui;
using norvinia.Model;
using norvinia.Services;
using norvinia.ViewModels;
using norvinia.Views;

namespace norvinia;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // This must run before the first server call: AppService builds its URLs from Server, and
        // PCAWrapper's constructor reads ClientId and Authority. If the resource name does not
        // match, GetManifestResourceStream returns null and Load throws when building its
        // StreamReader.
        AppParams.Load(typeof(MauiProgram).Assembly.GetManifestResourceStream("norvinia.appsettings.json"));

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit();

        // As a singleton, the one HttpClient inside AppService is reused for every server call.
        builder.Services.AddSingleton<AppService>();
        builder.Services.AddSingleton<LoginStatus>();

        // One view model each for the whole app: views share them (SignOutView reloads the roster
        // through the ProgramView's).
        builder.Services.AddSingleton<ProgramViewModel>();
        builder.Services.AddSingleton<ProgramActionsViewModel>();
        builder.Services.AddSingleton<InfoViewModel>();
        builder.Services.AddSingleton<LeaveViewModel>();
        builder.Services.AddSingleton<LeaveSummaryViewModel>();
        builder.Services.AddSingleton<LeaveBalanceViewModel>();
        builder.Services.AddSingleton<CompanySiteViewModel>();
        builder.Services.AddSingleton<MoreViewModel>();
        builder.Services.AddSingleton<RequestViewModel>();
        builder.Services.AddSingleton<RequestAddViewModel>();
        builder.Services.AddSingleton<FormListViewModel>();
        // Each opened form its own (a shared one kept the last form's edit mode).
        builder.Services.AddTransient<DynamicViewModel>();
        builder.Services.AddSingleton<SettingsViewModel>();
        builder.Services.AddSingleton<GeoLocationViewModel>();
        builder.Services.AddSingleton<SupervisorViewModel>();
        builder.Services.AddSingleton<SignOutViewModel>();

        // The shell is built once. Each page registered below is transient, so every resolution
        // creates a new page bound to the shared view model registered above.
        builder.Services.AddSingleton<AppShell>();
        builder.Services.AddTransient<ProgramView>();
        builder.Services.AddTransient<InfoView>();
        builder.Services.AddTransient<LeaveView>();
        builder.Services.AddTransient<LeaveSummaryView>();
        builder.Services.AddTransient<LeaveBalanceView>();
        builder.Services.AddTransient<CompanySiteView>();
        builder.Services.AddTransient<MoreView>();
        builder.Services.AddTransient<RequestView>();
        builder.Services.AddTransient<RequestAddView>();
        builder.Services.AddTransient<FormListView>();
        builder.Services.AddTransient<DynamicView>();
        builder.Services.AddTransient<SettingsView>();
        builder.Services.AddTransient<GeoLocationView>();
        builder.Services.AddTransient<GeoLocationAddView>();
        builder.Services.AddTransient<GeoLocationUpdateView>();
        builder.Services.AddTransient<SupervisorView>();
        builder.Services.AddTransient<SignOutView>();
        builder.Services.AddTransient<Views.Map.ResourceLocationView>();
        builder.Services.AddTransient<Views.Map.ResourceLocationTrackerView>();

        return builder.Build();
    }
}
