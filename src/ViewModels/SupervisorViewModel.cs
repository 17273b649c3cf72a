/*
 * Drives a supervisor screen: a record number is looked up through the app service to fill the
 * name, card number and photo, and a card hit is then submitted for that card. Both async
 * operations need the SUPERVISOR module and share the IsBusy guard, so a call made while another
 * runs returns at once. A successful lookup sets Found and switches the action icon to the clear
 * image, and clearing restores the empty fields and the arrow icon.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norvinia.Services;
using System.Windows.Input;

namespace norvinia.ViewModels;

public partial class SupervisorViewModel : BaseViewModel {

    [ObservableProperty]
    ImageSource photoSource;

    [ObservableProperty]
    string recNo;

    [ObservableProperty]
    string displayName;

    [ObservableProperty]
    string cardNo;

    [ObservableProperty]
    bool found;

    [ObservableProperty]
    string actionImageSource = "ea_arrow_right";

    public ICommand LoadEmployeeAttrs { get; private set; }
    public ICommand ClearEmployeeAttrs { get; private set; }
    public ICommand CardHit { get; private set; }

    private readonly AppService appService;

    public SupervisorViewModel(AppService appService) {
        this.appService = appService;

        LoadEmployeeAttrs = new Command(async () => await LoadEmployeeAttrsAsync());

        ClearEmployeeAttrs = new Command(() => ClearEmployeeAttrs_());

        CardHit = new Command<string>(async (type) => await CardHitAsync(type));
    }

    private async Task LoadEmployeeAttrsAsync() {

        if (!IsModuleAvailable("SUPERVISOR")) {
            return;
        }

        IsRefreshing = false;

        if (IsBusy) return;
        IsBusy = true;
        try {
            // Only the source is built here; GetPhoto runs when the image loads and uses RecNo as
            // it is at that moment.
            PhotoSource = ImageSource.FromStream(GetPhoto);

            // Single quotes are doubled and the value is wrapped in quotes, so O'Neil is sent as
            // 'O''Neil'. Only the first row is used, and an empty result leaves the fields
            // unchanged.
            dynamic employee = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<Object>>(await appService.GetResults("device_Employee_FindByRecNo", "'" + RecNo?.Replace("'", "''") + "'")).FirstOrDefault();
            if (employee != null) {

                DisplayName = employee.DisplayName;
                CardNo = employee.CardNo;

                Found = true;
                ActionImageSource = "ea_clear";

            }


        } catch (Exception ex) {
            // The reset runs after the alert is dismissed.
            Application.Current.Dispatcher.Dispatch(async () => {
                await Application.Current.MainPage.DisplayAlert("error", ex.Message, "OK");
                ClearEmployeeAttrs_();
            });
        } finally {
            IsRefreshing = false;
            IsBusy = false;
        }
    }

    private async Task CardHitAsync(string CardHitType) {

        if (!IsModuleAvailable("SUPERVISOR")) {
            return;
        }

        if (IsBusy) return;
        IsBusy = true;
        try {

            // Both values are quoted the same way and sent as two comma-separated arguments.
            dynamic employee = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<Object>>(await appService.GetResults("device_Employee_DelegatedSubmission", $"'{CardNo?.Replace("'", "''")}', '{CardHitType?.Replace("'", "''")}'")).FirstOrDefault();
            if (employee != null) {
                ClearEmployeeAttrs_();
            }


        } catch (Exception ex) {
            ShowMessage("error", ex.Message);
        } finally {
            // The form is reset on every outcome, including failures.
            ClearEmployeeAttrs_();
            IsRefreshing = false;
            IsBusy = false;
        }
    }

    private void ClearEmployeeAttrs_() {
        RecNo = "";
        DisplayName = "";
        CardNo = "";
        PhotoSource = null;
        Found = false;
        ActionImageSource = "ea_arrow_right";
    }

    public async Task<Stream> GetPhoto(CancellationToken token) {
        try {
            IsBusy = true;
            // A RecNo of 123 gives photos/123.jpg, and a failed fetch returns null instead of
            // throwing.
            string path = "photos/" + RecNo + ".jpg";
            return await appService.GetStream(path);
        } catch (Exception) {
            IsBusy = true;
            return null;
        } finally {
            IsBusy = false;
        }
    }

}
