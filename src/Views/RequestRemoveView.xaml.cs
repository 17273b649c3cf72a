/*
 * A confirmation popup on the shared RequestViewModel. OK closes it with true and Cancel with
 * false, and the code that opened it receives that value as the popup's result.
 */
using CommunityToolkit.Maui.Views;
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class RequestRemoveView : Popup
{
    public RequestRemoveView(RequestViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void OK_Clicked(object sender, EventArgs e)
    {
        Close(true);
    }

    private void CANCEL_Clicked(object sender, EventArgs e)
    {
        Close(false);
    }
}
