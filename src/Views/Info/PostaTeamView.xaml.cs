/*
 * A popup bound to the shared InfoViewModel. Its close button dismisses it with no result.
 */
using CommunityToolkit.Maui.Views;
using norvinia.ViewModels;

namespace norvinia.Views.Info;

public partial class PostaTeamView : Popup
{
    public PostaTeamView(InfoViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void CLOSE_Clicked(object sender, EventArgs e)
    {
        Close();
    }
}
