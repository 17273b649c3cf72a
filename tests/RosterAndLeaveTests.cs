/*
 * Covers the roster tab and the leave tab by driving the phone and by reading ProgramViewModel
 * items and the visual tree directly. Roster signs in and takes the view model from the current
 * page. If that page shows the next month, Roster pages back before refreshing, so each roster
 * test starts on this month. Day actions change state on the server, so tests choose days by their
 * status values and undo each action they take. Leave tests read the detail, summary and balance
 * tabs for the current year.
 */
using norvinia.Services;
using norvinia.ViewModels;
using Xunit;

namespace norvinia.Tests;

[Collection("phone")]
public class RosterAndLeaveTests(PhoneFixture fixture)
{
    /// <summary>
    /// Indexed by Month - 1, so March (3) maps to index 2.
    /// </summary>
    static readonly string[] Months = "ΙΑΝΟΥΑΡΙΟΣ ΦΕΒΡΟΥΑΡΙΟΣ ΜΑΡΤΙΟΣ ΑΠΡΙΛΙΟΣ ΜΑΙΟΣ ΙΟΥΝΙΟΣ ΙΟΥΛΙΟΣ ΑΥΓΟΥΣΤΟΣ ΣΕΠΤΕΜΒΡΙΟΣ ΟΚΤΩΒΡΙΟΣ ΝΟΕΜΒΡΙΟΣ ΔΕΚΕΜΒΡΙΟΣ".Split(' ');
    static readonly int Year = DateTime.Now.Year;

    /// <summary>Signs in and closes the flyout if an earlier test left it open.</summary>
    void SignIn(string user)
    {
        fixture.SignInAs(user);
        // Opening the flyout entry of the roster tab closes a flyout left open and lands on the
        // roster page.
        fixture.Phone.Do("flyout Πρόγραμμα");
    }

    /// <summary>Signs in, shows this month's roster of that employee and returns its view model.</summary>
    ProgramViewModel Roster(string user)
    {
        SignIn(user);
        var vm = (ProgramViewModel)fixture.Phone.Shell.CurrentPage.BindingContext;
        // A CurrentOrNext of 2 is treated as the next-month page, and tapping < returns to this
        // month before the refresh.
        if (vm.CurrentOrNext == 2) fixture.Phone.Do("tap <");
        fixture.Phone.Do("refresh");
        return vm;
    }

    /// <summary>
    /// Matches the row whose binding context is that exact day object, so after a reload replaces
    /// the items, an old object finds no row.
    /// </summary>
    View Row(Model.Program day) => fixture.Phone.Visible().First(i => i.Row?.BindingContext == day).Row;

    /// <summary>
    /// Builds tap text such as "Τετ | 05", the day-name and day columns that start a roster row.
    /// </summary>
    string Tap(Model.Program day) => fixture.Phone.Do($"tap {day.day_name} | {day.day}");

    [Fact]
    public void RosterShowsThisMonthDayByDayAndPagesToNextMonth()
    {
        var vm = Roster("maria");
        var screen = fixture.Phone.Do("screen");
        var now = DateTime.Now;
        Assert.Contains(Months[now.Month - 1] + "\n[>]", screen);
        Assert.DoesNotContain("[<]", screen);
        // Every day row starts with "- ", so a 30-day month must show exactly 30 rows.
        Assert.Equal(DateTime.DaysInMonth(now.Year, now.Month), screen.Split('\n').Count(l => l.StartsWith("- ")));
        fixture.Phone.App.Dispatcher.Dispatch(() => { for (var i = 0; i < 3; i++) vm.LoadData.Execute(null); }); // reloads while one runs
        // Three reloads fired together must still leave one row per day, not two or three copies.
        Assert.Equal(DateTime.DaysInMonth(now.Year, now.Month), fixture.Phone.Do("screen").Split('\n').Count(l => l.StartsWith("- ")));
        // DayOfWeek numbers Sunday as 0, hence the array starts with Κυρ. Today's row is marked ▶
        // and shows its day as two digits.
        Assert.Contains($"- ▶ | {"Κυρ Δευ Τρι Τετ Πεμ Παρ Σαβ".Split(' ')[(int)now.DayOfWeek]} | {now.Day:00} | ", screen);
        Assert.Equal(Colors.SteelBlue, ((View)fixture.Phone.Visible().First(i => i.Text == vm.MonthName).Element.Parent.Parent).BackgroundColor);

        // Picks the first Wednesday on shift Α and checks both its row text and the colours of its
        // last "Α" label and that label's parent.
        var wed = vm.Items.First(d => d.CalendarDate.DayOfWeek == DayOfWeek.Wednesday && d.program == "Α");
        Assert.Contains($"- Τετ | {wed.day} | Α | 15-23 | 0:45 | Α", screen);
        var cell = Row(wed).GetVisualTreeDescendants().OfType<Label>().Last(l => l.Text == "Α");
        Assert.Equal((Color.FromArgb("#4682B4"), Colors.White, Colors.Maroon), (cell.BackgroundColor, cell.TextColor, ((View)cell.Parent).BackgroundColor));

        screen = fixture.Phone.Do("tap >");
        Assert.Contains("[<]\n", screen);
        // No roster is available for the next month in this data, so the page shows the message
        // instead of rows.
        Assert.Contains("Το Πρόγραμμα του μήνα δεν είναι διαθέσιμο!", screen);
        screen = fixture.Phone.Do("tap <");
        Assert.Contains(Months[now.Month - 1] + "\n[>]", screen);
    }

    [Fact]
    public void EmailSendsOnlyThisMonthsRoster()
    {
        Roster("admin");
        // Sent mail lands as files in this folder. Comparing the file list before and after the
        // tap isolates the one new message.
        var outbox = Environment.GetEnvironmentVariable("NORVINIA_OUTBOX")!;
        var before = Directory.GetFiles(outbox);
        Assert.Contains("toast: Το πρόγραμμα έχει σταλεί στο email σας", fixture.Phone.Do("tap Αποστολή με email"));
        var mail = File.ReadAllText(Directory.GetFiles(outbox).Except(before).Single());
        Assert.Contains("g.papadopoulos@norvinia.example", mail);
        Assert.Contains($"Πρόγραμμα εργασίας {DateTime.Now:MM/yyyy}", mail);

        var screen = fixture.Phone.Do("tap >");
        // The next month is shown as not finalised, and sending it must produce neither a toast
        // nor a new file.
        Assert.Contains(Months[DateTime.Now.AddMonths(1).Month - 1] + "\nΜη οριστικοποιημένο", screen);
        before = Directory.GetFiles(outbox);
        Assert.DoesNotContain("toast:", fixture.Phone.Do("tap Αποστολή με email"));
        Assert.Equal(before, Directory.GetFiles(outbox));
        fixture.Phone.Do("tap <");
    }

    [Fact]
    public void DayActionsFollowTheStatusesAndReloadTheRosterOnlyAfterAnAction()
    {
        var vm = Roster("admin");
        // A day with both statuses at -1 opens no popup.
        Assert.DoesNotContain("-- popup --", Tap(vm.Items.First(d => d.commitment_status == -1 && d.exclusion_status == -1)));

        var date = vm.Items.Last(d => d.commitment_status == 0 && d.exclusion_status == 0).CalendarDate;
        // Keeps the date rather than the object, because a reload replaces the items and Day()
        // must find the new copy.
        Model.Program Day() => vm.Items.Single(d => d.CalendarDate == date);
        var shown = Day();
        var popup = Tap(shown);
        Assert.Contains($"-- popup --\n{date:dd/MM/yyyy}\n[Δέσμευση]\n[Εξαίρεση]\n[Κλείσιμο]", popup);
        Assert.DoesNotContain("-- popup --", fixture.Phone.Do("tap Κλείσιμο"));
        Tap(shown);
        Assert.DoesNotContain("-- popup --", fixture.Phone.Do("back"));
        // Closing the popup with Κλείσιμο or with back triggers no reload, so the same object is
        // still in the list.
        Assert.Same(shown, Day());

        foreach (var (add, remove) in new[] { ("Δέσμευση", "Ακύρωση Δέσμευσης"), ("Εξαίρεση", "Ακύρωση Εξαίρεσης") })
        {
            Tap(Day());
            Assert.DoesNotContain("-- popup --", fixture.TapThrice(add)); // sent once
            // The new object after the action proves the roster was reloaded; shown is updated for
            // the next steps.
            Assert.NotSame(shown, shown = Day());
            if (add == "Δέσμευση")
                Assert.Contains(Row(shown).GetVisualTreeDescendants().OfType<Image>(), i => (i.Source as FileImageSource)?.File.Contains("question_mark") == true);
            Assert.EndsWith($"-- popup --\n{date:dd/MM/yyyy}\n[{remove}]\n[Κλείσιμο]", Tap(shown));
            fixture.Phone.Do("tap " + remove);
            // Undoing the action returns both statuses to 0, so the next pair in the loop starts
            // from the same day state.
            Assert.Equal((0, 0), (Day().commitment_status, Day().exclusion_status));
        }
    }

    [Fact]
    public async Task AnActionTheServerRefusesClosesThePopupWithItsMessageAndNoReload()
    {
        var vm = Roster("admin");
        var shown = vm.Items.Last(d => d.commitment_status == 0 && d.exclusion_status == 0);
        Tap(shown);
        // Calls the server directly to give the day an exclusion while its popup is open, so the
        // commitment tapped next is refused.
        var exclude = () => new AppService().GetResults("device_EmployeeExclusion", $"'{shown.CalendarDate:yyyy-MM-dd}'");
        await exclude(); // meanwhile the day got an exclusion
        var screen = fixture.Phone.Do("tap Δέσμευση");
        Assert.DoesNotContain("-- popup --", screen);
        Assert.Matches("-- alert: error --\n.*έχει ήδη εξαίρεση", screen);
        // The same day object is still listed, so the refusal did not reload the roster.
        Assert.Contains(shown, vm.Items);
        fixture.Phone.Do("answer OK");
        await exclude();
        fixture.Phone.Do("refresh");
    }

    [Fact]
    public void LeaveTabsShowDetailSummaryAndBalances()
    {
        SignIn("maria");
        // Both screens are joined, so text from either the first showing or the refreshed one
        // satisfies the checks.
        var screen = fixture.Phone.Do("go //Leave") + fixture.Phone.Do("refresh");
        Assert.Contains($"== Άδειες {Year} ==", screen);
        Assert.Contains($"- Κανονική Άδεια | 23/03/{Year} - 25/03/{Year} | 3/", screen);
        Assert.Contains($"- Άδεια άνευ Αποδοχών | 01/06/{Year} - 02/06/{Year} | 2/", screen);
        // The rounded rectangles in the row of the first Κανονική Άδεια entry; one of them must
        // have the green stroke.
        var mark = fixture.Phone.Visible().First(i => i.Text == "Κανονική Άδεια").Row.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Shapes.RoundRectangle>();
        Assert.Contains(Color.FromArgb("#2E7D32"), mark.Select(r => (r.Stroke as SolidColorBrush)?.Color));

        fixture.Phone.Do("tap ΣΥΓΚΕΝΤΡΩΤΙΚΑ");
        screen = fixture.Phone.Do("refresh");
        Assert.Contains($"Σύμβαση Αορίστου Χρόνου\n02/09/2019\n-\n...\nΠερίοδος: 01/01/{Year} - 31/12/{Year}", screen);
        Assert.Contains("- Κανονική | 2 | ", screen);
        Assert.DoesNotContain("Ασθενείας", screen);

        fixture.Phone.Do("tap ΥΠΟΛΟΙΠΑ");
        screen = fixture.Phone.Do("refresh");
        Assert.Contains("Σύμβαση Αορίστου Χρόνου\n02/09/2019\n-\n...\nΕίδος", screen);
        Assert.Contains("- Κανονική Άδεια | 22 | ", screen);
        Assert.Contains("- Άδεια Ασθενείας | 10 | 0 | 0 | 10", screen);
    }

    [Fact]
    public void AnEmployeeWithoutLeaveSeesTheEmptyMessageOnEachTabAfterRefresh()
    {
        // This account has no leave. Each tab must show the empty message and no rows, while the
        // summary and balance tabs still show the contract header.
        SignIn("super");
        fixture.Phone.Do("go //Leave");
        foreach (var tab in new[] { "ΑΝΑΛΥΤΙΚΑ", "ΣΥΓΚΕΝΤΡΩΤΙΚΑ", "ΥΠΟΛΟΙΠΑ" })
        {
            fixture.Phone.Do("tap " + tab);
            var screen = fixture.Phone.Do("refresh");
            Assert.Contains("Δεν υπάρχουν δεδομένα!", screen);
            Assert.DoesNotContain("\n- ", screen);
            if (tab != "ΑΝΑΛΥΤΙΚΑ") Assert.Contains("Σύμβαση Ορισμένου Χρόνου\n15/01/2024\n-\n30/06/2027", screen);
        }
    }
}
