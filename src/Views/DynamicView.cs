using System;
using System.Threading.Tasks;
using norvinia.Model;
using norvinia.ViewModels;

namespace norvinia.Views;

/// <summary>
/// Dynamic form screen that display a dynamic form with variable widgets based on a JSON file or attributes.
/// </summary>

[QueryProperty(nameof(FormAttrs), "FormAttrs")]
public partial class DynamicView : ContentPage
{
	DynamicViewModel _vm;

	/// <summary>
	/// Dynamic Form Attributes
	/// </summary>

	public DynamicFormAttrs FormAttrs { get; set; }

	/// <summary>
	/// Constructor
	/// </summary>

	public DynamicView(DynamicViewModel vm)
	{
		// The view model is assigned as binding context before InitializeComponent, so the XAML
		// bindings resolve against it as soon as they are created.
		_vm = vm;
		BindingContext = _vm;

		InitializeComponent();

		// sl exists only after InitializeComponent, so the container can be handed over only here.
		_vm.FormContainer = sl;

		Loaded += DynamicView_Loaded;
	}

	/// <summary>
	/// Initilize the form based on the values.
	/// </summary>

	void DynamicView_Loaded(object sender, EventArgs e)
	{
        // Runs on Loaded rather than in the constructor because FormAttrs is set by query
        // navigation after construction.
        _vm.InitForm.Execute(FormAttrs);
    }

	/// <summary>
	/// Load a local json file.
	/// </summary>

	private async Task<string> LoadMauiAsset(string pName)
	{
        try
        {
			using var stream = await FileSystem.OpenAppPackageFileAsync(pName + ".json");
			using var reader = new StreamReader(stream);

            return reader.ReadToEnd();
        } 
		catch (Exception)
		{
			// Any open or read failure yields an empty string.
			return "";
		}
	}

	/// <summary>
	/// Διάφορες δευτερεύουσες συναρτήσεις.
	/// </summary>

	protected void ShowMessage(string title, string message)
	{
		// Dispatching puts the alert on the UI thread whatever thread calls this.
		Application.Current.Dispatcher.Dispatch(
			async () =>
			{
				await Application.Current.MainPage.DisplayAlert(title, message, "OK").ConfigureAwait(false);
			});
	}
}
