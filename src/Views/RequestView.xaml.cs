using norvinia.ViewModels;

namespace norvinia.Views;

[QueryProperty(nameof(NeedRefresh), "refresh")]
public partial class RequestView : ContentPage
{
    readonly RequestViewModel vm;

    /// <summary>
    /// Set by Shell navigation with "refresh"; only true triggers a reload.
    /// </summary>
    public bool NeedRefresh
    {
        set
        {
            if (value)
            {
                vm.IsRefreshing = value;
            }
        }
    }

    public RequestView(RequestViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        BindingContext = vm;
        Loaded += RequestView_Loaded;
    }

    private void RequestView_Loaded(object sender, EventArgs e)
    {
        // The RefreshView runs LoadData when IsRefreshing turns true.
        vm.IsRefreshing = true;
    }
}
