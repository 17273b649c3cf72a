/*
 * Starts the app with the shell window and signs the employee in when it starts. SignIn calls the
 * server's device_Login procedure and reads the first row of the JSON array it returns. It stores
 * the user fields in AppUser, the module list and location settings in AppParams, and the display
 * name in the shared LoginStatus. If sign-in fails, or the row cannot be read, OnStart shows the
 * error message as an alert on the first window's page instead.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using norvinia.Model;
using norvinia.Services;
using norvinia.ViewModels;

namespace norvinia;

public partial class App : Application
{
    private readonly AppService appService;
    private readonly LoginStatus loginStatus;

    public App(AppService appService, LoginStatus loginStatus)
    {
        InitializeComponent();
        this.appService = appService;
        this.loginStatus = loginStatus;
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        // AppShell is resolved from the container, where it is a singleton, so the one shell gets
        // its dependencies injected.
        return new Window(activationState.Context.Services.GetRequiredService<AppShell>());
    }

    protected override async void OnStart()
    {
        base.OnStart();
        try
        {
            await SignIn();
        }
        catch (Exception ex)
        {
            await Windows[0].Page.DisplayAlert("Είσοδος", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Signs in (the first server call opens the sign-in page) and takes the employee and the
    /// employee's app settings from the server's login procedure.
    /// </summary>
    public async Task SignIn()
    {
        // Only the first row is read. An empty array throws here, and OnStart turns that into an
        // alert.
        var row = JArray.Parse(await appService.GetResults("device_Login", ""))[0];
        AppUser.User = (string)row["User"];
        AppUser.DisplayName = (string)row["DisplayName"];
        AppUser.RecNo = (string)row["RecNo"];
        AppUser.Role = (int)row["Role"];
        // Modules arrives as comma-separated text: "A,B" gives two entries. Nothing is trimmed, so
        // "A, B" keeps " B" with its space, and IsModuleAvailable("B") is then false.
        AppParams.Modules = ((string)row["Modules"]).Split(',').ToList();
        AppParams.IsNfcRequired = (int)row["IsNfcRequired"];
        AppParams.location_accuracy = (int)row["location_accuracy"];
        AppParams.location_accuracy_retries = (int)row["location_accuracy_retries"];
        AppParams.location_accuracy_wait = (int)row["location_accuracy_wait"];
        // This is set last, so the shown name changes only after every other field has been read
        // without error.
        loginStatus.User = AppUser.DisplayName;
    }
}
