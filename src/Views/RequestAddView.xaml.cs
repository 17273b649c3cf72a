using norvinia.ViewModels;

namespace norvinia.Views;

public partial class RequestAddView : ContentPage
{
    readonly RequestAddViewModel vm;

    public RequestAddView(RequestAddViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        // The form builder binds its pickers to PickerLists through the inherited BindingContext.
        BindingContext = vm;
        vm.FormContainer = form;
        Loaded += RequestAddView_Loaded;
    }

    private void RequestAddView_Loaded(object sender, EventArgs e)
    {
        vm.InitAddForm.Execute(null);
    }
}
