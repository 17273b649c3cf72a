using Microsoft.Identity.Client;
using norvinia.Model;

namespace norvinia.MSALClient
{
    /// <summary>
    /// The one public client of the app: it signs in through the system browser and keeps the
    /// account, so later calls get their token silently.
    /// </summary>
    public class PCAWrapper
    {
        public static PCAWrapper Instance { get; } = new PCAWrapper();

        private readonly IPublicClientApplication pca;

        // One sign-in at a time: calls made while the browser is open wait for its account.
        private readonly SemaphoreSlim signIn = new SemaphoreSlim(1, 1);

        private PCAWrapper()
        {
            pca = PublicClientApplicationBuilder.Create(AppParams.ClientId)
                .WithAuthority(AppParams.Authority, validateAuthority: false)
                .WithInstanceDiscovery(false)
                .WithRedirectUri("http://localhost")
                .Build();
        }

        public async Task<string> AcquireTokenAsync()
        {
            string[] scopes = { AppParams.Scope };
            await signIn.WaitAsync();
            try
            {
                var accounts = await pca.GetAccountsAsync();
                try
                {
                    return (await pca.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync()).AccessToken;
                }
                catch (MsalUiRequiredException)
                {
                    return (await pca.AcquireTokenInteractive(scopes).WithUseEmbeddedWebView(false).ExecuteAsync()).AccessToken;
                }
            }
            finally
            {
                signIn.Release();
            }
        }

        public async Task SignOutAsync()
        {
            foreach (var account in await pca.GetAccountsAsync())
                await pca.RemoveAsync(account);
        }
    }
}
