/*
 * Page bound to an injected view model; once loaded, it sets the view model's IsRefreshing flag to
 * true.
 */
using System;
using norvinia.ViewModels;
using norvinia.Views;

namespace norvinia.Views;

public partial class FormListView : ContentPage
{
	FormListViewModel _vm;
	public FormListView(FormListViewModel vm)
	{
		_vm = vm;
		InitializeComponent();
		BindingContext = _vm;
		this.Loaded += FormListView_Loaded;
	}

	private void FormListView_Loaded(object sender, EventArgs e)
	{
		// Runs on every Loaded event, after BindingContext was set in the constructor.
		_vm.IsRefreshing = true;
	}
}
