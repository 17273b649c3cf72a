/*
 * Modal yes/no popup bound to an InfoViewModel, whose OK and CANCEL buttons close it with true or
 * false as its result.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace norvinia.Views;

public partial class ApproveSubmissionView : Popup
{
	public ApproveSubmissionView(ViewModels.InfoViewModel infoViewModel)
	{
		InitializeComponent();
		this.BindingContext = infoViewModel;
	}

    private void OK_Clicked(object sender, EventArgs e)
    {
        this.Close(true);
    }
    private void CANCEL_Clicked(object sender, EventArgs e)
    {
        this.Close(false);
    }
}
