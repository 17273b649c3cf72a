/*
 * The roster page. It registers itself with the shared ProgramViewModel and triggers a fresh load
 * each time the page is loaded.
 */
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class ProgramView : ContentPage
{
    readonly ProgramViewModel vm;

    public ProgramView(ProgramViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        vm.programView = this;
        BindingContext = vm;
        Loaded += ProgramView_Loaded;
    }

    private void ProgramView_Loaded(object sender, EventArgs e)
    {
        // The RefreshView runs LoadData when IsRefreshing turns true.
        vm.IsRefreshing = true;
    }
}
