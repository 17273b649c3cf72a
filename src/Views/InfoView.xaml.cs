using norvinia.ViewModels;

namespace norvinia.Views;

public partial class InfoView : ContentPage
{
    readonly InfoViewModel vm;

    public InfoView(InfoViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
        // MyDayProgram never clears IsRefreshing, so the pull-to-refresh spinner stops when the
        // view model stops being busy.
        vm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(InfoViewModel.IsBusy) && !vm.IsBusy)
                vm.IsRefreshing = false;
        };
        Loaded += InfoView_Loaded;
    }

    private void InfoView_Loaded(object sender, EventArgs e)
    {
        vm.MyDayProgram.Execute(null);
    }
}
