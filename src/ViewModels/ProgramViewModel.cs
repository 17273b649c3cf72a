/*
 * Shows one month's employee program and lets the user switch between two months, e-mail the month
 * on screen and open actions for a row. LoadDataAsync does the loading: it fetches a status row
 * and the program rows from AppService. The LoadData command, the month toggle and a popup that
 * returns true all end in it. IsBusy is the shared guard, so a load or month change does not start
 * while a load or e-mail is running. CurrentOrNext selects the month that every request asks for.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using norvinia.Exceptions;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace norvinia.ViewModels;

public partial class ProgramViewModel : BaseViewModel
{
    #region Ιδιότητες

    /// <summary>
    /// Hidden while a load runs and shown again in the load's finally block, so the month buttons
    /// can't be pressed in the middle of a request.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNextVisible))]
    [NotifyPropertyChangedFor(nameof(IsPreviousVisible))]
    private bool areButtonsVisible;

    private readonly AppService appService;
    //Η παρουσίαση του χρονοδαγράμματος
    public ProgramView programView;

    //Οι ενέργειες που εμφανίζονται στο popup της γραμμής
    private ProgramActionsViewModel actionsViewModel;

    /// <summary>
    /// Only one of the two is shown: with CurrentOrNext at 1 and buttons visible, IsNextVisible is
    /// true and IsPreviousVisible false; at 2 it is the reverse.
    /// </summary>
    public bool IsNextVisible => CurrentOrNext == 1 && AreButtonsVisible;
    public bool IsPreviousVisible => CurrentOrNext == 2 && AreButtonsVisible;

    //Το πρόγραμμα του μήνα
    public ObservableCollection<Model.Program> Items { get; private set; }
    public ICommand LoadData { private set; get; }
    public ICommand ChangeMonth { private set; get; }
    public ICommand EmailProgram { private set; get; }

    [ObservableProperty]
    private string monthName = "         ...         ";

    /// <summary>
    /// Holds 1 or 2, the only values the toggle produces; its string form is the parameter of both
    /// requests in LoadDataAsync.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNextVisible))]
    [NotifyPropertyChangedFor(nameof(IsPreviousVisible))]
    private int currentOrNext = 1;

    [ObservableProperty]
    private Microsoft.Maui.Graphics.Color headerBgColor = Colors.Teal;

    [ObservableProperty]
    private string headerPhrase = "";

    [ObservableProperty]
    private string emptyMessage = "...";
    public ICommand SelectRowAction { private set; get; }

    #endregion

    public ProgramViewModel(AppService appService
        ,ProgramActionsViewModel actionsViewModel)
    {
        this.appService = appService;
        Items = new ObservableCollection<Model.Program>();
        LoadData = new Command(async () => await LoadDataAsync());
        ChangeMonth = new Command(async () => await ExecuteChangeMonthCommand());
        EmailProgram = new Command(async () => await ExecuteEmailProgramCommand());
        // The command parameter is cast straight to Model.Program, so the bound row item must be
        // of that type.
        SelectRowAction = new Command<object>(async(pr) => await SelectRowActionCommand((Model.Program)pr));
        Title = "Πρόγραμμα";
        this.actionsViewModel = actionsViewModel;
    }

    async Task ExecuteChangeMonthCommand()
    {
        // While the e-mail is sent the month stays as it is.
        if (IsBusy)
            return;
        AreButtonsVisible = false;
        // Toggle: 1 becomes 2 and 2 becomes 1, then the list is reloaded for the new value.
        CurrentOrNext = CurrentOrNext == 1 ? 2 : 1;
        await LoadDataAsync();
    }


    async Task ExecuteEmailProgramCommand()
    {
        // The e-mail is sent only while CurrentOrNext is 1.
        if (CurrentOrNext == 2)
            return;

        try
        {
            if (Items.Count==0)
                return;
            
            // Year and month come from the first row's date, which is why an empty list sends
            // nothing.
            var fdate = Items[0].CalendarDate;
            int year = fdate.Year;
            int month = fdate.Month;

            IsBusy = true;

            await appService.EmailProgram(year, month);

            IsBusy = false;

            await Toast.Make("Το πρόγραμμα έχει σταλεί στο email σας", CommunityToolkit.Maui.Core.ToastDuration.Long, 14)
                .Show();
        }
        catch(Exception ex)
        {
            // Busy is reset here too, or every later load and month change would return at its
            // busy check.
            IsBusy = false;
            await Toast.Make("Πρόβλημα: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Long, 14)
                .Show();
        }
    }

    async Task LoadDataAsync()
    {
        // Cleared before the busy check so IsRefreshing is reset even when the load is skipped.
        IsRefreshing = false;
        // A load or e-mail still under way keeps the busy flag, its buttons and its list.
        if (IsBusy)
            return;
        EmptyMessage = "";
        AreButtonsVisible = false;
        try
        {
            // The list is cleared once the busy check passes, so a failed or empty load leaves
            // nothing from the previous month.
            Items.Clear();
            IsBusy = true;

            MonthName = "         ...         ";
            HeaderPhrase = "         ...         ";
            HeaderBgColor = Colors.Transparent;

            var program_status = await appService.GetResults("device_ProgramStatus", CurrentOrNext.ToString());
            var monthStatus = JsonConvert.DeserializeObject<IEnumerable<ProgramStatus>>(program_status).FirstOrDefault();
            // With no status row the method leaves through finally, which shows the buttons and,
            // since the list is empty, the unavailable message.
            if (monthStatus == null)
            {
                return;
            }

            var data = await appService.GetResults("device_EmployeeProgram", CurrentOrNext.ToString());
            var employeeProgram = JsonConvert.DeserializeObject<IEnumerable<Model.Program>>(data);

            foreach (var p in employeeProgram)
            {
                // Only the row for day 1 sets the month name and header; without such a row they
                // keep the placeholder text and transparent color.
                if (p.CalendarDate.Day == 1)
                {
                    MonthName = GetMonthName(p.CalendarDate.Month);
                    HeaderBgColor = monthStatus.IsLocked_BgColor;
                    HeaderPhrase = monthStatus.IsLocked_Phrase;
                }
                Items.Add(p);
            }
        }
        catch (Exception ex)
        {
            ShowMessage("error", ex.Message);
        }
        finally
        {
            AreButtonsVisible = true;
            IsBusy = false;
            IsRefreshing = false;
            if (Items.Count == 0)
                EmptyMessage = "Το Πρόγραμμα του μήνα δεν είναι διαθέσιμο!";
        }
    }


    async Task SelectRowActionCommand(Model.Program pr)
    {
        // Rows whose exclusion and commitment status are both -1 open no popup.
        if (pr.exclusion_status == -1 && pr.commitment_status == -1)
            return;

        // Each tap builds a new popup over the same shared actions view model, seeded with the
        // row's date and statuses.
        var actions = new ProgramActionsView(actionsViewModel);
        actions.SetStatus(pr.CalendarDate, pr.commitment_status, pr.exclusion_status);

        var result = await Application.Current.MainPage.ShowPopupAsync(actions);
        // Only a true popup result reloads, so changes made in the popup reach the list.
        if (result is true)
        {
            await LoadDataAsync();
        }
    }
    string GetMonthName(int index)
    {
        // Maps a 1-based month number to its Greek name, e.g. 3 reads index 2, "ΜΑΡΤΙΟΣ"; values
        // outside 1 to 12 throw ArgumentOutOfRangeException.
        return new List<string>{"ΙΑΝΟΥΑΡΙΟΣ","ΦΕΒΡΟΥΑΡΙΟΣ","ΜΑΡΤΙΟΣ","ΑΠΡΙΛΙΟΣ","ΜΑΙΟΣ","ΙΟΥΝΙΟΣ"
        ,"ΙΟΥΛΙΟΣ","ΑΥΓΟΥΣΤΟΣ","ΣΕΠΤΕΜΒΡΙΟΣ","ΟΚΤΩΒΡΙΟΣ","ΝΟΕΜΒΡΙΟΣ","ΔΕΚΕΜΒΡΙΟΣ"}[index-1];
    }
}
