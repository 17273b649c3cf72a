/*
 * The leave balance page, bound to the shared LeaveBalanceViewModel. It starts a fresh load every
 * time the page is loaded.
 */
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class LeaveBalanceView : ContentPage
{
    readonly LeaveBalanceViewModel vm;

    public LeaveBalanceView(LeaveBalanceViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
        Loaded += LeaveBalanceView_Loaded;
    }

    private void LeaveBalanceView_Loaded(object sender, EventArgs e)
    {
        // The RefreshView runs LoadData when IsRefreshing turns true.
        vm.IsRefreshing = true;
    }
}
