/*
 * Holds the signed-in user's identity for binding and loads their photo through AppService. Reset
 * fills or clears the fields, and GetPhoto builds its key from RecNo, so it depends on Reset(true)
 * having run first.
 */
using norvinia.Model;
using norvinia.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.ViewModels
{
  public partial class SignOutViewModel : BaseViewModel
  {
    [ObservableProperty] private bool isLoggedIn;
    [ObservableProperty] private ImageSource photoSource;

    AppService appService;

    [ObservableProperty]
    private string user = String.Empty;

    [ObservableProperty]
    private string displayName = String.Empty;

    [ObservableProperty]
    private string recNo = String.Empty;

    public SignOutViewModel(AppService appService)
    {
      this.appService = appService;
    }

    /// <summary>
    /// True copies all three fields from AppUser, while false empties them and clears IsLoggedIn.
    /// </summary>
    public void Reset(bool bSet)
    {
      User = bSet ? AppUser.User : String.Empty;
      DisplayName = bSet ? AppUser.DisplayName : String.Empty;
      RecNo = bSet ? AppUser.RecNo : String.Empty;
      IsLoggedIn = bSet;
    }

    public async Task<Stream> GetPhoto(CancellationToken token)
    {
      // RecNo "42" gives "photos/42.jpg", and an empty RecNo gives "photos/.jpg".
      string key = $"photos/{RecNo}.jpg";
      return await appService.GetStream(key);
    }
  }
}
