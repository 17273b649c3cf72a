/*
 * Checks start-up and sign-in: the first screen and flyout entries, the static user and parameter
 * values each role sets, that every page type under the Views namespace resolves from the app's
 * services, and that a server-side failure surfaces as a ServerException carrying the server's
 * message.
 */
using norvinia.Exceptions;
using norvinia.Model;
using norvinia.Services;
using Xunit;

namespace norvinia.Tests;

[Collection("phone")]
public class StartTests(PhoneFixture fixture)
{
    [Fact]
    public void StartsSignedInOnTheProgramTabWithTheFlyout()
    {
        fixture.SignInAs("maria");
        // FirstScreen was captured when the fixture started the app, before any test switched
        // users.
        Assert.StartsWith("== Πρόγραμμα ==", fixture.FirstScreen);
        var screen = fixture.Phone.Do("flyout");
        foreach (var item in new[] { "Πρόγραμμα", "Σήμερα", "Άδειες", "Νέα", "More", "alrator", "Έξοδος" })
            Assert.Contains("- " + item, screen);
        Assert.Contains("Μαρία Κωνσταντίνου", screen);
        Assert.Contains("Stand-in Phone (Android 14) : 1.0.0", screen);
        fixture.Phone.Do("back");
    }

    [Fact]
    public void SignInTakesEachEmployeesRoleAndModules()
    {
        fixture.SignInAs("admin");
        // Sign-in fills the static AppUser and AppParams members, so they are read directly after
        // each switch.
        Assert.Equal(("admin", "1001", AppUser.RoleValue.Administrator), (AppUser.User, AppUser.RecNo, AppUser.Role));
        Assert.Contains("MAPS", AppParams.Modules);

        fixture.SignInAs("super");
        Assert.Equal(AppUser.RoleValue.Supervisor, AppUser.Role);
        Assert.Equal(1, AppParams.IsNfcRequired);
        Assert.DoesNotContain("MAPS", AppParams.Modules);
    }

    [Fact]
    public void EveryPageInflatesFromItsXaml()
    {
        // GetService returns null for a type that is not registered. Resolving each page also
        // constructs it, which inflates its XAML.
        var services = fixture.Phone.App.Handler.MauiContext.Services;
        var pages = typeof(App).Assembly.GetTypes()
            .Where(t => t.Namespace?.StartsWith("norvinia.Views") == true && typeof(Page).IsAssignableFrom(t));
        foreach (var page in pages)
            Assert.NotNull(services.GetService(page));
    }

    [Fact]
    public async Task ServerErrorsCarryTheServersMessage()
    {
        // The procedure is called with "3", and the server's refusal text, which mentions "month",
        // must reach the exception message.
        var error = await Assert.ThrowsAsync<ServerException>(() => new AppService().GetResults("device_ProgramStatus", "3"));
        Assert.Contains("month", error.Message);
    }
}
