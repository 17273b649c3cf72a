/*
 * Page that binds to an injected leave summary view model and, once loaded, sets the model's
 * IsRefreshing flag to true.
 */
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class LeaveSummaryView : ContentPage
{
    LeaveSummaryViewModel leaveSummaryViewModel;
    public LeaveSummaryView(LeaveSummaryViewModel leaveSummaryViewModel)
    {
        InitializeComponent();
        this.leaveSummaryViewModel = leaveSummaryViewModel;
        this.BindingContext = this.leaveSummaryViewModel;
        this.Loaded += LeaveSummaryView_Loaded;
    }

    private void LeaveSummaryView_Loaded(object? sender, EventArgs e)
    {
        // This runs from Loaded, not the constructor, so it happens after the page is loaded.
        leaveSummaryViewModel.IsRefreshing = true;
    }
}
