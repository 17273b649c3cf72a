using norvinia.ViewModels;

namespace norvinia.Views;

public partial class MoreView : ContentPage
{
    readonly MoreViewModel vm;

    public MoreView(MoreViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Rebuilt on each appearance, since the entries depend on the signed-in user's role.
        vm.Load.Execute(null);
    }
}
