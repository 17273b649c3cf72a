/*
 * Tests the Σήμερα tab. Open signs in, sets the GPS position and refreshes the tab. Clock and Tap
 * perform a clock-in or clock-out as a user would, including the NFC tag step and the
 * pending-entry and protocol prompts. Because the clocked-in state carries over from earlier
 * tests, each test reads it first and picks the button that flips it. ClockedIn reads that state
 * from whether ΕΙΣΟΔΟΣ is disabled, which is meaningful only where clocking is open.
 */
using norvinia.ViewModels;
using Xunit;

namespace norvinia.Tests;

/// <summary>The Σήμερα tab. Clock-ins stay on the server for the run, so each test reads the day's state first.</summary>
[Collection("phone")]
public class TodayTests(PhoneFixture fixture)
{
    /// <summary>
    /// Positions fed to the "gps" command. AtKt01 lies within one employee's assigned place, and
    /// AtKt02 within the supervisor's.
    /// </summary>
    const string AtKt01 = "37.9756 23.7349", AtKt02 = "37.9421 23.6466", Success = "Η καταχώρηση έγινε με επιτυχία!";

    string Do(string line) => fixture.Phone.Do(line);

    string Open(string user, string gps)
    {
        fixture.SignInAs(user);
        Do("gps " + gps);
        Do("go //Info");
        return Do("refresh");
    }

    /// <summary>
    /// With a tag, it waits one step for the tag-check popup and then presents the tag. Without a
    /// tag, it returns the screen right after the tap.
    /// </summary>
    string Tap(string button, string tag)
    {
        var screen = Do("tap " + button);
        if (tag == null) return screen;
        Do("wait 1");
        return Do("nfc " + tag);
    }

    /// <summary>Clocks as a user would: an earlier entry still waiting is waited out, one with a protocol is confirmed.</summary>
    string Clock(string button, string tag = null)
    {
        var screen = Tap(button, tag);
        // A waiting earlier entry raises an alert. The alert is dismissed, the wait allowed to
        // pass, and the tap retried once.
        if (screen.Contains("σε αναμονή")) { Do("answer OK"); Do("wait 20"); screen = Tap(button, tag); }
        if (screen.Contains("Νέα Καταχώρηση;")) screen = Do("tap ΝΑΙ");
        Assert.Contains(Success, screen);
        // Returns the screen left after the success alert is dismissed.
        return Do("answer OK");
    }

    /// <summary>
    /// ΕΙΣΟΔΟΣ is also disabled when the position is outside the place, so this is only read after
    /// opening inside the assigned place.
    /// </summary>
    static bool ClockedIn(string screen) => screen.Contains("[ΕΙΣΟΔΟΣ] (disabled)");

    [Fact]
    public void TheDayShowsTheShiftAndOpensClockingOnlyInsideTheAssignedPlace()
    {
        // At a distant position, the assignment lines show "..." and both buttons stay disabled.
        var far = Open("maria", "38.2 23.74");
        Assert.Contains($"Μαρία Κωνσταντίνου\n{DateTime.Today:dd/MM/yyyy}\n...\n...\nΠόστα 3 - Κεντρικά Γραφεία, Σύνταγμα", far);
        foreach (var part in new[] { "Φύλαξη κεντρικής εισόδου Μέλη ομάδας  [tap]", "ΚΤ01 Κεντρικά Γραφεία, Σύνταγμα Χάρτης  [tap]",
                     "Λεωφορείο 12|ΙΚΥ-4521  [tap]", "Η υποδοχή επισκεπτών", "Θυμηθείτε να παραλάβετε", "[ΕΙΣΟΔΟΣ] (disabled)\n[ΕΞΟΔΟΣ] (disabled)" })
            Assert.Contains(part, far);
        Assert.DoesNotContain("Δεν υπάρχουν μηνύματα", far);

        Do("gps 37.98 23.74");
        var near = Do("refresh");
        Assert.Contains("\nΚεντρικά Γραφεία, Σύνταγμα\n", near);
        Assert.DoesNotContain("...", near);
        Assert.Contains("[ΕΙΣΟΔΟΣ] (disabled)\n[ΕΞΟΔΟΣ] (disabled)", near);

        Do("gps " + AtKt01);
        var inside = Do("refresh");
        // Inside the place, exactly one of the two buttons is enabled, whichever the current state
        // allows.
        Assert.NotEqual(inside.Contains("[ΕΙΣΟΔΟΣ]\n"), inside.Contains("[ΕΞΟΔΟΣ]\n"));

        var super = Open("super", AtKt02);
        Assert.Contains("Ελένη Νικολάου", super);
        Assert.Contains("Δεν υπάρχουν μηνύματα", super);
        Assert.DoesNotContain("Λεωφορείο", super);
    }

    [Fact]
    public void ClockInAndOutWaitForTheLastEntryAndAskBeforeANewOne()
    {
        var before = Open("maria", AtKt01);
        // a is the button that changes the current state, and b is the one that restores it.
        var (a, b) = ClockedIn(before) ? ("ΕΞΟΔΟΣ", "ΕΙΣΟΔΟΣ") : ("ΕΙΣΟΔΟΣ", "ΕΞΟΔΟΣ");
        Do("wait 20"); // no entry of the day is still waiting
        Assert.NotEqual(ClockedIn(before), ClockedIn(Clock(a)));
        Assert.Equal(ClockedIn(before), ClockedIn(Clock(b)));

        // Tapping a again right after an entry is refused with the pending alert, and the state
        // stays unchanged.
        Assert.Contains("-- alert: Ελεγχος --\nΥπαρχει καταχώρηση σε αναμονή!", Do("tap " + a));
        Do("answer OK");
        Assert.Equal(ClockedIn(before), ClockedIn(Do("refresh")));

        Do("wait 20");
        // Once the wait has passed, a popup lists the day's protocols. ΟΧΙ cancels without any
        // alert or change, while ΝΑΙ records the entry.
        Assert.Contains("-- popup --\nΚαταχωρημένα Πρωτόκολλα\nΠΡ-", Do("tap " + a));
        Assert.DoesNotContain("-- ", Do("tap ΟΧΙ"));
        Assert.Equal(ClockedIn(before), ClockedIn(Do("refresh")));
        Do("tap " + a);
        Assert.Contains(Success, Do("tap ΝΑΙ"));
        Assert.NotEqual(ClockedIn(before), ClockedIn(Do("answer OK")));

        Do("gps off"); // no position: the hit fails, and the success before it does not count for it
        if (Do("tap " + b).Contains("Νέα Καταχώρηση;")) Do("tap ΝΑΙ");
        // Waits long enough for the location check to fail and collects that alert. Two OKs then
        // clear the remaining alerts, and the position is restored.
        var failed = Do("wait 7");
        Do("answer OK");
        Do("answer OK");
        Do("gps " + AtKt01);
        Assert.Contains("-- alert: Έλεγχος Κάρτας --\nΗ καταχώρηση απέτυχε!", failed);
        Assert.DoesNotContain(Success, failed);
    }

    [Fact]
    public void NfcClockingNeedsAKnownTagBeforeTheCountdownEnds()
    {
        var before = Open("super", AtKt02);
        var button = ClockedIn(before) ? "ΕΞΟΔΟΣ" : "ΕΙΣΟΔΟΣ";

        Do("tap " + button);
        // The popup shows a countdown digit from 1 to 5. Six more steps later it has closed by
        // itself, with no alert and no entry.
        Assert.Matches(@"-- popup --\nΈλεγχος ετικέτας\n[1-5]\n\[Ακύρωση\]$", Do("wait 1"));
        Assert.DoesNotContain("-- ", Do("wait 6"));
        Assert.Equal(ClockedIn(before), ClockedIn(Do("refresh")));

        Do("tap " + button);
        Do("wait 1");
        Assert.DoesNotContain("-- ", Do("tap Ακύρωση"));
        Assert.Equal(ClockedIn(before), ClockedIn(Do("refresh")));

        // An unknown tag fails the tag check and leaves the state as it was. The known tag then
        // clocks successfully.
        Assert.Contains("-- alert: Έλεγχος ετικέτας --\nΟ Έλεγχος ετικέτας απέτυχε!", Tap(button, "04:00:00:99"));
        Do("answer OK");
        Assert.Equal(ClockedIn(before), ClockedIn(Do("refresh")));

        Assert.NotEqual(ClockedIn(before), ClockedIn(Clock(button, "04:A2:2B:1C")));
    }

    [Fact]
    public void SectionsOpenTheTeamAndTheMapAndTheBusIsTrackedWhileClockedIn()
    {
        Open("admin", AtKt01);
        var team = Do("tap Μέλη ομάδας");
        Assert.Contains("-- popup --\nΜέλη Πόστας\nΓιώργος Παπαδόπουλος\nΥπεύθυνος ασφαλείας\nΕλένη Νικολάου\nΕπόπτρια βάρδιας\nΜαρία Κωνσταντίνου\nΦύλαξη κεντρικής εισόδου\n[Κλείσιμο]", team);
        Do("tap Κλείσιμο");
        Assert.Equal(team, Do("tap Μέλη ομάδας"));
        Do("tap Κλείσιμο");

        // The map page titles itself with the place code, then shows the map type, the centre and
        // radius, and a pin at the place.
        Assert.Contains("== ΚΤ01 ==  (back: <)\nΤύπος Χάρτη: Satellite\nmap: 37.9755, 23.7348 (0.5 km)\n  pin: ΚΤ01 (37.9755, 23.7348)", Do("tap Χάρτης"));
        Do("back");

        // Clocks out first if needed, because tapping the bus while clocked out stays on the
        // Σήμερα page.
        if (ClockedIn(Do("refresh"))) Clock("ΕΞΟΔΟΣ");
        Assert.StartsWith("== Σήμερα ==", Do("tap Λεωφορείο"));
        Clock("ΕΙΣΟΔΟΣ");
        var bus = Do("tap Λεωφορείο");
        Assert.StartsWith("== ΙΚΥ-4521 ==", bus);
        var pin = bus[bus.IndexOf("pin: ")..];
        var later = Do("wait 11");
        Assert.Contains("pin: ΙΚΥ-4521 (37.9", later);
        // After eleven steps, the bus pin has moved but is still near 37.9.
        Assert.DoesNotContain(pin, later);
        Assert.StartsWith("== Σήμερα ==", Do("back"));
    }

    [Fact]
    public void TapsThatNameNothingStayOnTheDay()
    {
        Open("maria", AtKt01);
        // Runs the commands directly with null, text that names no vehicle, an empty string and a
        // code that names no place. The page must stay on Σήμερα with no popup or alert, and the
        // error count must not grow.
        var vm = (InfoViewModel)fixture.Phone.App.Handler.MauiContext.Services.GetService(typeof(InfoViewModel));
        var errors = fixture.Phone.Errors.Count;
        fixture.Phone.App.Dispatcher.Dispatch(() =>
        {
            vm.ShowVehicleLocation.Execute(null);
            vm.ShowVehicleLocation.Execute("Λεωφορείο χωρίς πινακίδα");
            vm.ShowAssignmentLocation.Execute("");
            vm.ShowAssignmentLocation.Execute("<span __code__=\"ΚΤ99\">Χάρτης</span>");
        });
        fixture.Phone.Settle();
        var screen = Do("screen");
        Assert.StartsWith("== Σήμερα ==", screen);
        Assert.DoesNotContain("-- ", screen);
        Assert.Equal(errors, fixture.Phone.Errors.Count);
    }
}
