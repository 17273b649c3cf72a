/*
 * The leave page, bound to the shared LeaveViewModel. It triggers a reload each time the page is
 * loaded.
 */
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class LeaveView : ContentPage
{
    readonly LeaveViewModel vm;

    public LeaveView(LeaveViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
        Loaded += LeaveView_Loaded;
    }

    private void LeaveView_Loaded(object sender, EventArgs e)
    {
        // The RefreshView runs LoadData when IsRefreshing turns true.
        vm.IsRefreshing = true;
    }
}
