/*
 * Page that receives its view model through the constructor, uses it as the binding context, and
 * sets the view model's IsRefreshing flag once the page has loaded.
 */
using norvinia.Services;
using norvinia.ViewModels;
using Microsoft.Identity.Client;

namespace norvinia.Views;

public partial class CompanySiteView : ContentPage
{
    CompanySiteViewModel companySiteViewModel;

    public CompanySiteView(CompanySiteViewModel companySiteViewModel)
    {
        InitializeComponent();
        this.companySiteViewModel = companySiteViewModel;
        BindingContext = this.companySiteViewModel;
        Loaded += CompanySiteView_Loaded;
    }

    private void CompanySiteView_Loaded(object sender, EventArgs e)
    {
        // Runs after binding is set, so bound controls observe this change.
        companySiteViewModel.IsRefreshing = true;
    }
}
