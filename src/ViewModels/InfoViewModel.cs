/*
 * Loads the employee's day program from the backend, copies it into bindable properties, and
 * submits card hits. A card hit can first require an NFC tag scan, checked by GetNfcCode. It then
 * runs a pre-check that can block the hit or ask for approval. Next it stores the card type and
 * tag code in instance fields and calls MyDayProgramAsync. That method runs check and
 * assignValues, and check reads those fields, so they must be set before the call and cleared
 * after it. The location commands parse their string parameters and open map pages with a
 * "HitLocation" argument.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using Plugin.NFC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace norvinia.ViewModels;

public partial class InfoViewModel : BaseViewModel {
    [ObservableProperty]
    private string displayName;

    [ObservableProperty]
    private DateTime? shiftDate;

    [ObservableProperty]
    private string program;

    [ObservableProperty]
    private bool isAttendanceInfoEnabled;

    [ObservableProperty]
    private string displayAssignment;

    [ObservableProperty]
    private List<string> sectionDivs = new();
    /// <summary>
    /// Filled only while the team popup is open, then cleared when it closes.
    /// </summary>
    public ObservableCollection<PostaTeam> PostaMembers { get; set; }

    [ObservableProperty]
    private string sections;

    [ObservableProperty]
    private string busInfo;

    [ObservableProperty]
    private string receptionInfo;

    [ObservableProperty]
    private bool hasReceptionInfo;

    [ObservableProperty]
    private bool isSeparatorVisible;

    [ObservableProperty]
    private string employeeMessage;

    [ObservableProperty]
    private bool hasEmployeeMessage;

    [ObservableProperty]
    private bool showMessagesPrompt;

    /// <summary>
    /// Levels above zero show the working position, and level 2 or higher is needed to enable the
    /// in and out buttons.
    /// </summary>
    [ObservableProperty]
    private int loc_eligibility;

    [ObservableProperty]
    private string loc_description;

    [ObservableProperty]
    private string workingPosition;

    [ObservableProperty]
    private DateTime? cardTime;

    [ObservableProperty]
    private bool inIsEnabled;

    [ObservableProperty]
    private bool outIsEnabled;

    /// <summary>
    /// A value of 1 means the latest backend check reported a submitted entry, and CardHitAsync
    /// reads it right after MyDayProgramAsync.
    /// </summary>
    [ObservableProperty]
    private int isSubmitted;

    [ObservableProperty]
    private string submittedProtocols;

    /// <summary>
    /// Set to -99 when the backend sends null; GetVehicleLocationAsync goes ahead only when the
    /// backend's Status_1 is 1.
    /// </summary>
    [ObservableProperty]
    private int status_0;

    [ObservableProperty]
    private int status_1;

    public ICommand CardHit { get; private set; }

    public ICommand MyDayProgram { get; private set; }

    public ICommand ShowAssignmentLocation { get; private set; }
    public ICommand ShowVehicleLocation { get; private set; }

    private AppService appService;

    /// <summary>
    /// Sent by check as its last two backend arguments, so a plain refresh sends empty values and
    /// only a card hit in progress sends real ones.
    /// </summary>
    private string ergani_card_type = "";
    private string nfc_tag_code = "";

    public InfoViewModel(AppService appService) {
        this.appService = appService;

        // The command parameter must be a string or null because it is cast directly.
        CardHit = new Command(async (type) => { await CardHitAsync((string)type); });
        MyDayProgram = new Command(async () => { await MyDayProgramAsync(); });

        PostaMembers = new ObservableCollection<PostaTeam>();

        ShowAssignmentLocation = new Command(async (section) => { await ShowAssignmentLocationAsync((string)section); });
        // A null parameter becomes "-", which later fails the two-part split and does nothing.
        ShowVehicleLocation = new Command(async (data) => { await ShowVehicleLocationAsync((string)data ?? "-"); });
    }

    /// <summary>
    /// Performs a "CARD HIT", supposedly logging into or out from an assignment... 
    /// Also controls the procedure of showing a confirmation message if needed
    /// </summary>
    private async Task CardHitAsync(string CardHitType) {
        if(!IsModuleAvailable("INFO")) {
            return;
        }

        this.nfc_tag_code = string.Empty;
        // When NFC is required, the popup returns an object with serialNumber and Records; a null
        // result means the user dismissed it and the hit is abandoned.
        if(AppParams.IsNfcRequired == 1) {
            var modal = new CheckNfcView(this);
            dynamic id = await Application.Current.MainPage.ShowPopupAsync(modal);
            if(id == null) { return; }
            // A null result means the lookup threw or the backend returned no area code; either
            // way the hit stops with a failure message.
            this.nfc_tag_code = await GetNfcCode(id.serialNumber, (NFCNdefRecord[])id.Records);
            if(this.nfc_tag_code == null) {
                this.ShowMessage("Έλεγχος ετικέτας", "Ο Έλεγχος ετικέτας απέτυχε!");
                return;
            }
        }

        var result = await appService.GetResults("device_Employee_Ergani_Card", $"'{Escape(CardHitType)}'");
        List<CardHitCheck> res = JsonConvert.DeserializeObject<List<CardHitCheck>>(result);
        if(res.Count > 0) {
            // Only the first row is checked for a waiting entry.
            if(res[0].IsWaiting == 1) {
                this.ShowMessage("Ελεγχος", "Υπαρχει καταχώρηση σε αναμονή!\n" +
                                            "Προσπαθείστε αργότερα.");
                return;
            }

            // When any row has a protocol, every row's protocol, including empty ones, is joined
            // for the approval popup, and a null or false popup result cancels the hit.
            if(res.Where(h=>!String.IsNullOrEmpty(h.response_protocol)).FirstOrDefault() != null) {
                SubmittedProtocols = string.Join(",\n", res.Select(h => h.response_protocol));

                var approve_modal = new ApproveSubmissionView(this);
                if(!(bool)(await Application.Current.MainPage.ShowPopupAsync(approve_modal) ?? false)) {
                    return;
                }
            }
        }
        try {
            // Must be set before MyDayProgramAsync because check reads this field when it builds
            // the backend call.
            ergani_card_type = CardHitType;
            // Cleared first, so a hit whose reply never comes is not read as an earlier success.
            IsSubmitted = 0;
            await MyDayProgramAsync();
            // Both fields are cleared so later refreshes do not resend this hit's card type and
            // tag code.
            ergani_card_type = "";
            nfc_tag_code = "";
            string msg = string.Empty;
            // MyDayProgramAsync catches its own errors, so if check failed IsSubmitted stays 0 and
            // the failure message is shown.
            if(this.IsSubmitted == 1) {
                msg = "Η καταχώρηση έγινε με επιτυχία!";
            } else {
                msg = "Η καταχώρηση απέτυχε!";
            }
            this.ShowMessage("Έλεγχος Κάρτας", msg);
        } catch(Exception ex) { }
    }

    private async Task MyDayProgramAsync() {
        if(!IsModuleAvailable("INFO")) {
            return;
        }

        try {
            this.IsBusy = true;

            var model = await check();
            assignValues(model);

            this.IsBusy = false;
        } catch(Exception ex) {
            this.ShowMessage("error", ex.Message);
        } finally {
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Latitude, longitude and accuracy come from the configured accuracy, retries and wait, and
    /// their commas are replaced by dots, so "37,98" becomes "37.98". An empty result list yields a
    /// default CardHitPrediction.
    /// </summary>
    private async Task<CardHitPrediction> check() {
        var location = await this.UserCurrentLocationWithAccuracy(
            AppParams.location_accuracy, 
            AppParams.location_accuracy_retries, 
            AppParams.location_accuracy_wait
            );

        string latitude = $"{location.Latitude}".Replace(",", ".");
        string longitude = $"{location.Longitude}".Replace(",", ".");
        string accuracy = $"{location.Accuracy}".Replace(",", ".");

        // Argument order is latitude, longitude, accuracy, tag code, card type; the last two are
        // escaped because they can contain apostrophes.
        var result = await appService.GetResults("device_Employee_Ergani_CheckAction",
            $"  '{latitude}', " +
            $"  '{longitude}', " +
            $"  '{accuracy}', " +
            $"  '{Escape(nfc_tag_code)}', " +
            $"  '{Escape(ergani_card_type)}'");

        return JsonConvert.DeserializeObject<List<CardHitPrediction>>(result).FirstOrDefault() ?? new CardHitPrediction();
    }

    /// <summary>
    /// Copies a prediction into the bound properties; the eligibility block runs after Program is
    /// assigned so it can overwrite it.
    /// </summary>
    private void assignValues(CardHitPrediction prediction) {
        DisplayName = prediction.DisplayName;
        ShiftDate = prediction.ShiftDate;
        Program = prediction.Program;
        IsAttendanceInfoEnabled = true;
        DisplayAssignment = prediction.DisplayAssignment;
        BusInfo = prediction.BusInfo;
        ReceptionInfo = prediction.ReceptionInfo;
        HasReceptionInfo = prediction.HasReceptionInfo;
        IsSeparatorVisible = prediction.IsSeparatorVisible;
        EmployeeMessage = prediction.EmployeeMessage;
        HasEmployeeMessage = prediction.HasEmployeeMessage;
        ShowMessagesPrompt = prediction.ShowMessagesPrompt;
        Sections = prediction.Sections ?? "";
        CardTime = prediction.CardTime;

        Loc_eligibility = prediction.Loc_eligibility;
        Loc_description = prediction.Loc_description;
        // For example, level 0 shows "..." for both position and program; level 1 shows the
        // position but disables both buttons; level 2 lets the backend's in and out flags through.
        if(Loc_eligibility > 0) {
            WorkingPosition = Loc_description ?? "";
        } else {
            WorkingPosition = "...";
            Program = "...";
        }

        InIsEnabled = prediction.InIsEnabled && Loc_eligibility >= 2;
        OutIsEnabled = prediction.OutIsEnabled && Loc_eligibility >= 2;
        IsSubmitted = prediction.IsSubmitted;

        // Replaces the list instead of modifying it, so bindings see a new value.
        SectionDivs = prediction.SectionDivs;
        Status_0 = prediction.Status_0 ?? -99;
        Status_1 = prediction.Status_1 ?? -99;

    }

    /// <summary>
    /// Sends the tag serial number and the current coordinates, without accuracy, and returns the
    /// AreaCode of the first row. Any exception, or a missing row, gives null.
    /// </summary>
    private async Task<string> GetNfcCode(string id, NFCNdefRecord[] records) {
        try {
            this.IsBusy = true;

            var location = await this.UserCurrentLocationWithAccuracy(
                AppParams.location_accuracy,
                AppParams.location_accuracy_retries,
                AppParams.location_accuracy_wait
                );

            string latitude = $"{location.Latitude}".Replace(",", ".");
            string longitude = $"{location.Longitude}".Replace(",", ".");

            var result = await appService.GetResults("device_Employee_CheckNfc",
                $"'{Escape(id)}', '{latitude}', '{longitude}'");

            // Rows are read dynamically, so a missing AreaCode member is resolved only at run
            // time.
            var res = JsonConvert.DeserializeObject<IEnumerable<dynamic>>(result);
            var obj = res.FirstOrDefault();

            this.IsBusy = false;

            return obj?.AreaCode;
        } catch(Exception ex) {
            this.IsBusy = false;
            return null;
        }
    }

    private async Task ShowAssignmentLocationAsync(string? section) {
        if(string.IsNullOrEmpty(section)) { return; }

        // Skips past the marker and one more character, the opening quote, then reads up to the
        // next double quote; `__code__="A12"` gives "A12".
        int _s = section.IndexOf("__code__=") + "__code__=".Length + 1;
        int _e = section.Substring(_s).IndexOf('"');
        string code = section.Substring(_s, _e);

        if(string.IsNullOrEmpty(code)) { return; }

        // Codes with this fixed prefix open the team popup, and all other codes open the resource
        // map.
        if(code.StartsWith("Πόστα ")) {
            var result = await appService.GetResults("device_Resource_PostaTeam", "'" + Escape(code) + "'");
            List<PostaTeam> res = JsonConvert.DeserializeObject<List<PostaTeam>>(result);
            foreach(PostaTeam position in res) {
                PostaMembers.Add(position);
            }

            var modal = new norvinia.Views.Info.PostaTeamView(this);
            await Application.Current.MainPage.ShowPopupAsync(modal);

            // Cleared after the popup closes so the next opening starts from an empty list.
            PostaMembers.Clear();
        } else {
            var result = await appService.GetResults("device_Resource_Geolocation", "'" + Escape(code) + "'");
            if(String.IsNullOrEmpty(result)) { return; }

            List<GeoLocation> res = JsonConvert.DeserializeObject<List<GeoLocation>>(result);
            if(res.Count == 0) { return; }

            GeoLocation location = res[0];
            // The code parsed here overwrites whatever Code the backend returned.
            location.Code = code;

            var dict = new Dictionary<string, object>
            { { "HitLocation", location } };
            await Shell.Current.GoToAsync(nameof(norvinia.Views.Map.ResourceLocationView), true, dict);
        }
    }

    private async Task ShowVehicleLocationAsync(string? bus_info) {
        if(string.IsNullOrEmpty(bus_info)) { return; }

        string[] data = bus_info.Split('|');
        if(data.Length != 2) { return; }

        string plate = data[1].Trim();

        GeoLocation location = await GetVehicleLocationAsync(plate);
        if(location == null) { return; }

        location.Code = plate;

        var dict = new Dictionary<string, object>
        { { "HitLocation", location } };
        await Shell.Current.GoToAsync(nameof(norvinia.Views.Map.ResourceLocationTrackerView), true, dict);
    }

    /// <summary>
    /// Refreshes all view state through check and assignValues before the lookup, so each call also
    /// updates the bound properties. Returns null for an empty plate, a Status_1 other than 1, a
    /// null response, or any exception.
    /// </summary>
    public async Task<GeoLocation> GetVehicleLocationAsync(string? plate) {
        try {
            IsBusy = true;

            var pred = await check();
            assignValues(pred);
            if(string.IsNullOrEmpty(plate) || pred.Status_1 != 1) { return null; }

            var resp = await appService.GetResults("service:system/services/BusLocation", "plate=" + plate);

            dynamic res = JsonConvert.DeserializeObject<ExpandoObject>(resp);
            if(res == null) {
                return null;
            }

            // lat and lng are parsed with the invariant culture, so the dot is always the decimal
            // separator whatever the device language.
            GeoLocation location = new GeoLocation {
                Code = plate,
                Latitude = double.Parse(res.lat, System.Globalization.CultureInfo.InvariantCulture),
                Longitude = double.Parse(res.lng, System.Globalization.CultureInfo.InvariantCulture),
            };

            return location;
        } catch(Exception ex) {
            return null;
        } finally {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Doubles each apostrophe so the value fits inside the single-quoted argument lists, while
    /// null stays null and prints as empty text.
    /// </summary>
    private static string Escape(string value) => value?.Replace("'", "''");
}
