/*
 * Unit tests that pin down what the app's model and converter properties show for given raw
 * values: roster cells and rows, lock state, card checks and predictions, card responses, leave
 * data and the XAML converters. Each test builds objects with object initializers and asserts on
 * computed properties, so no server or UI host is involved. The expected strings and colours are
 * the contract a change to those classes must keep.
 */
using norvinia.Converters;
using norvinia.Model;
using Xunit;

namespace norvinia.Tests;

public class ModelRulesTests
{
    [Fact]
    public void RosterCellsTakeTextColourStatusIconAndOperationColour()
    {
        // Shift fields hold a label and a hex colour split by a colon. With m_OperationAbsence
        // set, the morning cell is expected to show white text, a white question mark and a maroon
        // info background, while the afternoon (commitment 2) shows black text, a black check and
        // dark green.
        var day = new Model.Program
        {
            day_name = "Δευ", hour = "07-15",
            m = "Π:#2E8B57", m_commitment = 1, m_OperationCommitment = 1, m_OperationAbsence = 1,
            a = "Α:#FFFF00", a_commitment = 2, a_OperationAbsence = 1,
        };

        Assert.Equal("Π", day.morning.Text);
        Assert.Equal(Colors.White, day.morning.TextColor);
        Assert.Equal("norvinia.Resources.Images.Program.question_mark_white.png", day.morning.ImageResourceID);
        Assert.Equal(Colors.Maroon, day.morning.BackgroundColorInfo);

        Assert.Equal(Colors.Black, day.afternoon.TextColor);
        Assert.Equal("norvinia.Resources.Images.Program.check_black.png", day.afternoon.ImageResourceID);
        Assert.Equal(Colors.DarkGreen, day.afternoon.BackgroundColorInfo);

        // The night has no fields set, so its cell falls back to a single space, a white
        // background and no image.
        Assert.Equal(" ", day.night.Text);
        Assert.Equal(Colors.White, day.night.BackgroundColor);
        Assert.Equal("", day.night.ImageResourceID);
    }

    [Fact]
    public void OvertimeShowsAsHoursAndFiveMinuteSteps()
    {
        // 1.5 h gives 1:30, and 0.0833 h (about 4.998 minutes) gives 0:05. Zero overtime gives an
        // empty string, and so does an hour of "-" even with 2 h of overtime.
        Assert.Equal("1:30", new Model.Program { hour = "07-15", overtime = 1.5m }.overtime_ex);
        Assert.Equal("0:05", new Model.Program { hour = "07-15", overtime = 0.0833m }.overtime_ex);
        Assert.Equal("", new Model.Program { hour = "07-15", overtime = 0m }.overtime_ex);
        Assert.Equal("", new Model.Program { hour = "-", overtime = 2m }.overtime_ex);
    }

    [Fact]
    public void RosterRowMarksTodayWeekendsAndRestDays()
    {
        // The time part is 23:00 yet the today marker is expected, so only the calendar date may
        // decide it. A Saturday rest row ("-") gets silver day and hour colours.
        var today = new Model.Program { CalendarDate = DateTime.Now.Date.AddHours(23), day_name = "Σαβ", program = "Π", hour = "-" };
        var other = new Model.Program { CalendarDate = DateTime.Now.Date.AddYears(-1), day_name = "Τρι", program = "Ρ", hour = "07-15" };

        Assert.Equal("&#x25B6;", today.current_date_indicator);
        Assert.Equal("", other.current_date_indicator);
        Assert.Equal(Colors.Silver, today.day_bg_color);
        Assert.Equal(Colors.Gainsboro, other.day_bg_color);
        Assert.Equal(Colors.Black, today.program_color);
        Assert.Equal(Colors.Silver, other.program_color);
        Assert.Equal(Colors.Silver, today.hour_color);
    }

    [Fact]
    public void ProgramStatusShowsLockState()
    {
        // A locked programme shows no phrase on steel blue. An unlocked one shows the warning
        // phrase on maroon.
        Assert.Equal("", new ProgramStatus { IsLocked = 1 }.IsLocked_Phrase);
        Assert.Equal(Colors.SteelBlue, new ProgramStatus { IsLocked = 1 }.IsLocked_BgColor);
        Assert.Contains("Μη οριστικοποιημένο", new ProgramStatus { IsLocked = 0 }.IsLocked_Phrase);
        Assert.Equal(Colors.Maroon, new ProgramStatus { IsLocked = 0 }.IsLocked_BgColor);
    }

    [Fact]
    public void CardChecksWaitUntilAnsweredAndPredictionsGateClocking()
    {
        // A check counts as waiting unless it is valid and has a response protocol or a response
        // error. An invalid check with a protocol still waits.
        Assert.Equal(1, new CardHitCheck { IsValid = 1 }.IsWaiting);
        Assert.Equal(1, new CardHitCheck { IsValid = 0, response_protocol = "ΠΡ-1" }.IsWaiting);
        Assert.Equal(0, new CardHitCheck { IsValid = 1, response_protocol = "ΠΡ-1" }.IsWaiting);
        Assert.Equal(0, new CardHitCheck { IsValid = 1, response_error = "x" }.IsWaiting);

        var near = new CardHitPrediction { Status_0 = 1, Status_1 = 1, Loc_eligibility = 1, InfoOn = 1 };
        Assert.False(near.InIsEnabled);
        Assert.True(near.IsAttendanceInfoEnabled);
        // Sections split on each <hr/>, so two in a row leave an empty middle entry. A null
        // Sections still yields one empty entry.
        var inside = new CardHitPrediction { Status_0 = 1, Loc_eligibility = 2, Sections = "a<hr/><hr/>b", EmployeeMessage = "m" };
        Assert.True(inside.InIsEnabled);
        Assert.False(inside.OutIsEnabled);
        Assert.Equal(new[] { "a", "", "b" }, inside.SectionDivs);
        Assert.Equal(new[] { "" }, new CardHitPrediction().SectionDivs);
        Assert.False(inside.IsSeparatorVisible);
        Assert.False(inside.ShowMessagesPrompt);
        Assert.True(new CardHitPrediction().ShowMessagesPrompt);
        Assert.True(new CardHitPrediction { ReceptionInfo = "r", EmployeeMessage = "m" }.IsSeparatorVisible);
        Assert.Equal("-", new CardHitPrediction().DisplayAssignment);
    }

    [Fact]
    public void CardResponseNamesTheValidation()
    {
        // The same IsValid of -2 reads as late arrival for hit type "0" and early departure for
        // "1". A default response names its hit type as exit.
        Assert.Equal("ΑΔΥΝΑΤΟΣ ΠΡΟΣΔΙΟΡΙΣΜΟΣ ΒΑΡΔΙΑΣ ΕΙΣΟΔΟΥ!", new CardResponse { IsValid = 0, CardHitType = "0" }.DisplayValidation);
        Assert.Equal("ΕΚΤΟΣ ΟΡΙΩΝ!", new CardResponse { IsValid = -1 }.DisplayValidation);
        Assert.Equal("ΚΑΘΥΣΤΕΡΗΣΗ!", new CardResponse { IsValid = -2, CardHitType = "0" }.DisplayValidation);
        Assert.Equal("ΠΡΟΩΡΗ ΑΠΟΧΩΡΗΣΗ!", new CardResponse { IsValid = -2, CardHitType = "1" }.DisplayValidation);
        Assert.Equal("--[ OK ]--", new CardResponse { IsValid = 1 }.DisplayValidation);
        Assert.Equal("ΕΞΟΔΟΣ", new CardResponse().DisplayCardHitType);
    }

    [Fact]
    public void LeaveHeaderAndRowsFormatTheirValues()
    {
        // ContractStart is expected in ISO form (2020-01-15 becomes 15/01/2020). A missing end
        // shows "...", and an end already in dd/MM/yyyy form throws FormatException.
        var header = new HeaderAttributes { ContractType = 1, ContractStart = "2020-01-15" };
        Assert.Equal("15/01/2020", header.ContractStartDate);
        Assert.Equal("...", header.ContractEndDate);
        Assert.Contains("Αορίστου", header.ContractDescription);
        Assert.Contains("Ορισμένου", new HeaderAttributes { ContractType = 2 }.ContractDescription);
        Assert.Throws<FormatException>(() => new HeaderAttributes { ContractEnd = "15/01/2020" }.ContractEndDate);

        // Period joins start and end with " - ". Durations is Duration over WorkingDays, here 5/3.
        // TypeColor "#ff0000" parses to red, while a summary without a colour is white.
        var leave = new Leave { DateStart = "1/3", DateEnd = "5/3", Duration = 5, WorkingDays = 3, TypeColor = "#ff0000" };
        Assert.Equal("1/3 - 5/3", leave.Period);
        Assert.Equal("5/3", leave.Durations);
        Assert.Equal(Colors.Red, leave.xColor);
        Assert.Equal(Colors.White, new LeaveByTypeSummary().xColor);
        Assert.True(new Request().CanBeDeleted);
        Assert.False(new Request { ResultType_ID = 2 }.CanBeDeleted);
    }

    [Fact]
    public void ConvertersMapTheirValues()
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        // An empty string converts to Transparent rather than failing.
        Assert.Equal(Colors.Transparent, new StringToColor().Convert("", typeof(Color), null, culture));
        Assert.Equal(Colors.Red, new StringToColor().Convert("#FF0000", typeof(Color), null, culture));
        Assert.Equal(Microsoft.Maui.Maps.MapType.Street, new StringToMapType().Convert("Street", null, null, culture));
        // Lowercase "street" gives Hybrid, so the name match is case-sensitive and this unmatched
        // name lands on Hybrid.
        Assert.Equal(Microsoft.Maui.Maps.MapType.Hybrid, new StringToMapType().Convert("street", null, null, culture));
        Assert.Equal(false, new NegateBooleanConverter().Convert(true, null, null, culture));

        // The converter takes the CollectionView as its parameter and colours by the item's
        // position in ItemsSource: "a" at index 0 is even (blue), "b" at index 1 is odd (red).
        var list = new CollectionView { ItemsSource = new[] { "a", "b" } };
        var indexed = new IndexToColorConverter { OddColor = Colors.Red, EvenColor = Colors.Blue };
        Assert.Equal(Colors.Blue, indexed.Convert("a", null, list, culture));
        Assert.Equal(Colors.Red, indexed.Convert("b", null, list, culture));
    }
}
