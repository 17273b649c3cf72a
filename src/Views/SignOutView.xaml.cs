/*
 * Backs the sign-out page, bound to SignOutViewModel, and holds ProgramViewModel so that signing
 * in can load its data after navigating to the Program route.
 */
using norvinia.ViewModels;
using norvinia.Model;

namespace norvinia.Views;

public partial class SignOutView : ContentPage
{
    SignOutViewModel signOutViewModel;
    ProgramViewModel programViewModel;

    public SignOutView(SignOutViewModel signOutViewModel, ProgramViewModel programViewModel)
    {
        InitializeComponent();
        this.signOutViewModel = signOutViewModel;
        this.programViewModel = programViewModel;
        BindingContext = signOutViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        signOutViewModel.Reset(true);
        // GetPhoto is passed as a method rather than called here, so the image control opens the
        // stream itself when it loads.
        signOutViewModel.PhotoSource = ImageSource.FromStream(signOutViewModel.GetPhoto);
    }

    async void OnSignOut(object sender, EventArgs e)
    {
        bool result = await DisplayAlert("Έξοδος", "Έξοδος από την εφαρμοφή;", "OK", "Cancel");
        if (result)
        {
            // Only a confirmed exit signs the account out; Cancel keeps it.
            await MSALClient.PCAWrapper.Instance.SignOutAsync();
            signOutViewModel.Reset(false);
            Application.Current!.Quit();
        }
    }

    async void OnSignIn(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//Program");
        // Runs only after the navigation has completed, with a null parameter.
        programViewModel.LoadData.Execute(null);
    }
}
