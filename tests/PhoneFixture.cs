using norvinia.MSALClient;
using Norvinia.Host;
using Xunit;

namespace norvinia.Tests;

/// <summary>
/// One phone stand-in for the whole run (the app keeps its signed-in state in statics), started
/// as the README starts it, against the server stand-in that stubs/run.sh runs.
/// </summary>
public sealed class PhoneFixture
{
    public Phone Phone { get; } = new();
    public string FirstScreen { get; }

    public PhoneFixture() => FirstScreen = Phone.Start();

    /// <summary>
    /// Signs out and in again as another employee, as a user does on the sign-in page, and
    /// returns to the roster tab.
    /// </summary>
    public void SignInAs(string user)
    {
        Environment.SetEnvironmentVariable("NORVINIA_EMPLOYEE", user);
        Phone.App.Dispatcher.Dispatch(async () =>
        {
            await PCAWrapper.Instance.SignOutAsync();
            await ((App)Phone.App).SignIn();
        });
        Phone.Settle();
        Phone.Do("go //Program");
    }

    /// <summary>Taps a button three times in a row, the later taps landing while the first one's call is under way.</summary>
    public string TapThrice(string text)
    {
        var button = (Button)Phone.Visible().First(i => i.Element is Button b && b.Text == text).Element;
        Phone.App.Dispatcher.Dispatch(() => { for (var i = 0; i < 3; i++) button.SendClicked(); });
        return Phone.Do("screen");
    }
}

[CollectionDefinition("phone", DisableParallelization = true)]
public sealed class PhoneCollection : ICollectionFixture<PhoneFixture> { }
