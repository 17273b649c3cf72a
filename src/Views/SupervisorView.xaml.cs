/*
 * Page code-behind bound to the injected SupervisorViewModel: each time the page appears it runs
 * the ClearEmployeeAttrs command, and navigating to the page or clicking _clear moves focus to
 * _recNo.
 */
using norvinia.ViewModels;
using Microsoft.Maui;

namespace norvinia.Views;

public partial class SupervisorView : ContentPage
{
	private SupervisorViewModel supervisorViewModel;

	public SupervisorView(SupervisorViewModel supervisorViewModel)
	{
		InitializeComponent();
		this.supervisorViewModel = supervisorViewModel;
		BindingContext = this.supervisorViewModel;
        _clear.Clicked += _clear_Clicked;

    }




    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first, with a null command parameter.
        supervisorViewModel.ClearEmployeeAttrs.Execute(null);
    }

    private void _clear_Clicked(object? sender, EventArgs e)
    {
        // Focus is requested only when _recNo does not already have it.
        if (!_recNo.IsFocused)
        {
            _recNo.Focus();
        }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        if (!_recNo.IsFocused)
        {
            _recNo.Focus();
        }
    }
}
