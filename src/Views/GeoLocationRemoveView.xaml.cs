/*
 * Confirmation popup bound to the geolocation view model; it closes with true on OK and false on
 * Cancel as its result.
 */
using norvinia.ViewModels;
using CommunityToolkit.Maui.Views;

namespace norvinia.Views;

public partial class GeoLocationRemoveView : Popup
{
	public GeoLocationRemoveView(GeoLocationViewModel vm)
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
