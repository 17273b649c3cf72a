/*
 * End-to-end tests of the More page, payslip mail, news, flyout sign-out, check-location map and
 * supervisor clocking, driven through text commands to a phone fixture shared by the "phone"
 * collection. Each Do call sends one command and returns the screen as text, which the tests match
 * with Contains or regular expressions. Tests share one running app, so each starts with SignInAs
 * to reset the user and screen, and any test that changes the GPS position or NORVINIA_EMPLOYEE
 * restores it in finally. Mails are checked as files in the server's outbox, and browser sign-ins
 * by the lines of xdg-open.log next to it.
 */
using norvinia.MSALClient;
using norvinia.ViewModels;
using System.Text.RegularExpressions;
using Xunit;

namespace norvinia.Tests;

[Collection("phone")]
public class MoreMapSupervisorTests(PhoneFixture fixture)
{
    string Do(string line) => fixture.Phone.Do(line);

    /// <summary>Signs in afresh on the roster, with a flyout left open by an earlier test closed.</summary>
    void SignInAs(string user)
    {
        fixture.SignInAs(user);
        // An earlier test can leave the flyout open, and its screen starts with "== flyout ==".
        // One back closes it.
        if (Do("screen").StartsWith("== flyout ==")) Do("back");
    }

    /// <summary>Lets time pass until the text shows (a browser sign-in can outlast a settle).</summary>
    string Until(string screen, string text)
    {
        // At most 20 waits of 0.5 s, about 10 s in all. The last screen is returned even if the
        // text never shows, so the caller's assert reports it.
        for (var i = 0; i < 20 && !screen.Contains(text); i++) screen = Do("wait 0.5");
        return screen;
    }

    /// <summary>
    /// The test process must share NORVINIA_OUTBOX with the server, so mails written there are
    /// visible to the assertions.
    /// </summary>
    static readonly string Outbox = Environment.GetEnvironmentVariable("NORVINIA_OUTBOX")!;
    /// <summary>
    /// Each " open " line in the log is one launch of the browser, so the count rises by one for
    /// each sign-in page.
    /// </summary>
    static int SignInPages() => File.ReadLines(Path.Combine(Outbox, "..", "xdg-open.log")).Count(l => l.Contains(" open "));

    [Fact]
    public void MoreListsTheRolesEntriesAndEachOpensItsPage()
    {
        // Declared outside the loop so the second loop uses the last user's list, admin's five
        // entries, which Zip pairs with the five page titles.
        string[] entries = [];
        foreach (var (user, roleEntries) in new[] { ("maria", ""), ("super", " Επόπτης"), ("admin", " Χάρτης Επόπτης") })
        {
            SignInAs(user);
            entries = [.. Regex.Matches(Do("go //More"), @"^- (\S+)  \[tap\]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)];
            Assert.Equal("Αιτήματα Δεδομένα Εκκαθαριστικό" + roleEntries, string.Join(" ", entries));
        }
        foreach (var (entry, title) in entries.Zip(["Αιτήματα", "Συλλογή Δεδομένων", "Εκκαθαριστικό", "Περιοχές Ελέγχου", "Επόπτης"]))
        {
            Assert.StartsWith($"== {title} ==", Do("tap " + entry));
            Assert.StartsWith("== Περισσότερα ==", Do("back"));
        }
    }

    [Fact]
    public void PayslipIsEmailedAndAFailureShowsTheProblemToast()
    {
        SignInAs("maria");
        Do("go //More");
        var screen = Do("tap Εκκαθαριστικό");
        Assert.Contains("- Βεβαίωση Αποδοχών 2025", screen);
        Assert.DoesNotContain("Δεκεμβρίου 2026", screen); // not available
        // A one-second margin lets a mail written in the same second as this line still count as
        // new.
        var before = DateTime.Now.AddSeconds(-1);
        Assert.Contains("toast: Το εκκαθαριστικό έχει σταλεί", Do("tap Βεβαίωση Αποδοχών 2025"));
        Assert.Contains(Directory.GetFiles(Outbox).Where(f => File.GetLastWriteTime(f) >= before).Select(File.ReadAllText),
            mail => mail.Contains("To: Μαρία Κωνσταντίνου") && mail.Contains("Subject: Βεβαίωση Αποδοχών 2025"));

        try // signed out, and the browser's login is refused: the mail cannot be asked for
        {
            Environment.SetEnvironmentVariable("NORVINIA_EMPLOYEE", "nobody");
            fixture.Phone.App.Dispatcher.Dispatch(async () => await PCAWrapper.Instance.SignOutAsync());
            // Gives the dispatched sign-out a chance to run before the tap.
            Do("screen");
            Assert.Contains("toast: Πρόβλημα", Until(Do("tap Εκκαθαριστικό Νοεμβρίου"), "toast: Πρόβλημα"));
        }
        finally { Environment.SetEnvironmentVariable("NORVINIA_EMPLOYEE", "maria"); }
        Do("back");
    }

    [Fact]
    public void NewsListsTheLinksAndOpensTheTappedOne()
    {
        SignInAs("super");
        var screen = Do("tap Νέα");
        Assert.Contains("- Νέο ωράριο υποδοχής | Από τη Δευτέρα η υποδοχή", screen);
        Assert.Contains("opened: https://www.example.org/norvinia/kanonismos.pdf", Do("tap Κανονισμός εργασίας"));
    }

    [Fact]
    public void FlyoutOpensTheVendorBackClosesItAndSignOutCancelStaysAndSignInReloads()
    {
        SignInAs("admin");
        Assert.StartsWith("== flyout ==", Do("flyout"));
        Assert.StartsWith("== Πρόγραμμα ==", Do("back"));
        Do("flyout");
        Assert.Contains("opened: https://vendor-site.example", Do("flyout alrator"));

        var screen = Do("flyout Έξοδος");
        Assert.Matches(@"== Έξοδος ==\nΓιώργος Παπαδόπουλος\n1001\n\(image: \d+ bytes\)\n\[Έξοδος\]", screen);
        Assert.Contains("-- alert: Έξοδος --", Do("tap Έξοδος"));
        // [^-]* fails if any "-- alert" text is still on the screen after Cancel.
        Assert.Matches(@"^== Έξοδος ==\nΓιώργος[^-]*$", Do("answer Cancel")); // no alert left

        // OK clears the page, then quits (left to the manual run): the cleared page offers Είσοδος.
        var app = fixture.Phone.App;
        app.Dispatcher.Dispatch(async () =>
        {
            await PCAWrapper.Instance.SignOutAsync();
            // Reset(false) leaves the page showing only the Είσοδος button.
            app.Handler!.MauiContext!.Services.GetRequiredService<SignOutViewModel>().Reset(false);
        });
        Assert.StartsWith("== Έξοδος ==\n[Είσοδος]", Do("screen"));
        var pages = SignInPages();
        Assert.Matches(@"^== Πρόγραμμα ==(.|\n)*- ▶ \| ", Until(Do("tap Είσοδος"), "- ▶ | "));
        // Exactly one new browser sign-in was needed to reload the roster.
        Assert.Equal(pages + 1, SignInPages()); // signed in again
    }

    [Fact]
    public void CheckLocationsAreAddedUpdatedMeasuredAndRemoved()
    {
        SignInAs("admin");
        // A fresh random code keeps repeated runs from clashing with places left by earlier ones.
        var code = "T" + Guid.NewGuid().ToString("N")[..6];
        Do("gps 37.9 23.6");
        try { AddUpdateMeasureRemove(code); }
        finally { Do("gps 37.9838 23.7275"); } // where the phone starts
    }

    void AddUpdateMeasureRemove(string code)
    {
        Do("go //More");
        Assert.StartsWith("== Περιοχές Ελέγχου ==", Do("tap Χάρτης"));
        Assert.Contains("map: 37.9, 23.6", Do("tap Προσθήκη Περιοχής"));
        Assert.Contains("pin: ... (37.91, 23.61)", Do("map 37.91 23.61"));
        Do($"type Κωδικός = {code}");
        Do("type Περιγραφή = Test place");
        var screen = Do("tap Καταχώρηση");
        Assert.Contains("- ΚΤ02 | Αποθήκη Πειραιά", screen);
        Assert.Contains($"- {code} | Test place", screen);

        screen = Do($"tap {code}");
        Assert.StartsWith("== Test place ==", screen);
        Assert.Contains("pin: ... (37.91, 23.61)", screen);
        Do($"type Κωδικός = {code}x");
        Do("type Περιγραφή = Moved place");
        Do("map 37.92 23.62");
        screen = Do("tap Καταχώρηση");
        Assert.Contains($"- {code}x | Moved place", screen);
        Assert.DoesNotContain($"- {code} |", screen);

        Do("gps 37.92 23.62");
        screen = Do("tap Calc");
        // The GPS position was set to the moved pin (37.92, 23.62), so its distance is 0 and it is
        // the closest place.
        Assert.Contains($"- {code}x | 0 | Moved place", screen); // it moved to the new pin
        // ΚΤ02's distance is expected to start with 3 and use a comma as decimal mark.
        Assert.Contains("- ΚΤ02 | 3,", screen); // metres, from the GPS position
        Assert.Contains($"-- alert: Closest --\n{code}x: 0", screen);
        Do("answer OK");
        Assert.Contains($"- {code}x | Moved place", Do("tap Clear"));

        // With GPS off, Calc and the add page each wait about 7 s for a fix and must show an alert
        // rather than record an unhandled error or stay busy.
        var errors = fixture.Phone.Errors.Count; // no GPS fix: the error shows, nothing stays busy
        Do("gps off");
        Do("tap Calc");
        Assert.Contains("-- alert: error --", Do("wait 7"));
        Do("answer OK");
        Do("tap Προσθήκη Περιοχής");
        var add = Do("wait 7");
        Assert.Contains("\nmap\n", add);
        Assert.DoesNotContain("pin:", add);
        // Saving before any pin exists must not add an error either.
        Do("tap Καταχώρηση"); // no point yet
        Assert.Equal(errors, fixture.Phone.Errors.Count);
        Assert.DoesNotContain("(busy)", Do("back"));
        Do("gps 37.92 23.62");

        // "| ea_clear" taps the delete button of that row. ΟΧΙ must keep the place and close the
        // popup.
        Assert.Contains("Διαγραφή περιοχής;", Do($"tap {code}x | ea_clear"));
        Assert.Contains($"- {code}x |", screen = Do("tap ΟΧΙ"));
        Assert.DoesNotContain("-- popup", screen);
        // ΚΤ02 is assigned to an employee, so the server refuses the delete and its reason is
        // shown.
        Do("tap ΚΤ02 | ea_clear"); // in use: the server's reason shows and it stays
        Assert.Contains("ΚΤ02 είναι ανατεθειμένη σε: Ελένη Νικολάου.", Do("tap ΝΑΙ"));
        Assert.Contains("- ΚΤ02 | Αποθήκη Πειραιά", Do("answer OK"));
        Do($"tap {code}x | ea_clear");
        Assert.DoesNotContain($"- {code}x |", Do("tap ΝΑΙ"));
    }

    [Fact]
    public void SupervisorFindsAnEmployeeAndClocksInAndOutForThem()
    {
        SignInAs("super");
        Do("go //More");
        Assert.Contains("<editor: > (focused)", Do("tap Επόπτης"));
        // An unknown number finds nobody: the editor stays editable and no clock buttons appear.
        Do("type 1 = 9999");
        var screen = Do("tap jalbevik");
        Assert.Contains("<editor: 9999>", screen);
        Assert.DoesNotContain("ΕΡΓΑΣΙΑΣ", screen);

        Do("type 1 = 1003");
        screen = Do("tap jalbevik");
        Assert.Matches(@"<editor: 1003> \(disabled\)\n\[taltabex\]\nΜαρία Κωνσταντίνου\n\(image: \d+ bytes\)\n\[ΕΝΑΡΞΗ ΕΡΓΑΣΙΑΣ\]\n\[ΛΗΞΗ ΕΡΓΑΣΙΑΣ\]", screen);
        // The newline is appended so that "[jalbevik]\n" matches even when the button is the last
        // line of the screen.
        Assert.Contains("<editor: > (focused)\n[jalbevik]\n", Do("tap taltabex") + "\n");

        // The first is recorded (or refused if the day has it already), the second refused: it is held.
        foreach (var (button, refusal) in new[] { ("ΕΝΑΡΞΗ", "υπάρχει ήδη είσοδος"), ("ΛΗΞΗ", "δεν υπάρχει ανοιχτή είσοδος") })
            for (var i = 0; i < 2; i++)
            {
                Do("type 1 = 1003");
                Do("tap jalbevik");
                screen = Do("tap " + button);
                Assert.Contains("<editor: >\n[jalbevik]", screen);
                if (i == 1) Assert.Contains("Μαρία Κωνσταντίνου: " + refusal, screen);
                if (screen.Contains("-- alert")) Do("answer OK");
            }
    }
}
