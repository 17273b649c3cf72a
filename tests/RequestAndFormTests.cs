/*
 * Drives the request list and the dynamic data forms through the phone's text commands. Each test
 * signs in, opens an item of the More tab, sends "tap", "pick", "type", "date" and "toggle" lines,
 * and matches the screen text those lines return. Requests the tests add get a random suffix from
 * Unique, so assertions can find exactly that row among rows left by other tests. The last test
 * skips the UI: it parses DynamicFormStructure directly, builds forms with DynamicFormBuilder, and
 * checks that SetValues followed by GetValues round-trips each field type.
 */
using Newtonsoft.Json.Linq;
using norvinia.Model;
using norvinia.Services;
using norvinia.ViewModels;
using Xunit;

namespace norvinia.Tests;

/// <summary>
/// The "phone" collection shares the single PhoneFixture and disables parallel runs, so these tests
/// run one at a time on the same app and signed-in state.
/// </summary>
[Collection("phone")]
public class RequestAndFormTests(PhoneFixture fixture)
{
    Norvinia.Host.Phone P => fixture.Phone;

    /// <summary>
    /// Signs in first because the signed-in user is static and an earlier test may have switched
    /// it. It then reaches the More tab and returns the screen of the page opened by tapping item.
    /// </summary>
    string More(string user, string item)
    {
        fixture.SignInAs(user);
        P.Do("flyout More"); // closes a flyout another test left open
        P.Do("go //More");
        return P.Do("tap " + item);
    }

    /// <summary>
    /// Appends the first six characters of a hyphen-free Guid, e.g. Unique("Για το δάνειο") gives
    /// the text, a space and something like "3f9a0c".
    /// </summary>
    static string Unique(string text) => $"{text} {Guid.NewGuid().ToString("N")[..6]}";

    /// <summary>
    /// Expects the request list to be showing: it opens a new request, fills picker 1, picker 2 and
    /// text box 1, then submits with three quick taps and returns the list that the submit leads
    /// back to.
    /// </summary>
    string AddRequest(string text)
    {
        foreach (var line in new[] { "tap Νέο Αίτημα", "pick 1 = Βεβαίωση Αποδοχών", "pick 2 = Παραλαβή από το γραφείο", $"type 1 = {text}" })
            P.Do(line);
        return fixture.TapThrice("Καταχώρηση");
    }

    [Fact]
    public void RequestListShowsRemoveOnlyWhileUnanswered()
    {
        var list = More("maria", "Αιτήματα");
        // Multiline mode with a trailing $ makes the answered row end right after its reply, so it
        // has no [tap] marker. The unanswered row on the next line carries the (ea_clear) image
        // and [tap], meaning it can still be removed.
        Assert.Matches(@"(?m)^- Άδεια \| 01/09/2026 \| .* \| Απορρίφθηκε \| 02/09/2026 \| Αιχμή εργασιών\.$", list);
        Assert.Matches(@"- Αλλαγή Βάρδιας \| 20/11/2026 \| .*την Τρίτη\. \| \(ea_clear\)  \[tap\]", list);
    }

    [Fact]
    public void RequestFormShowsTheFieldsOfTheChosenType()
    {
        More("maria", "Αιτήματα");
        var form = P.Do("tap Νέο Αίτημα");
        // Before a type is picked, the form holds only the type picker and the submit button.
        Assert.Contains("Τύπος αιτήματος\npicker: -\n[Καταχώρηση]", form);
        Assert.DoesNotContain("Νέο αίτημα", form); // one section, ShowSingleSection NO: no title
        // Each pick returns the whole rebuilt form, so Contains checks the exact run of prompts
        // and controls that belong to that type, ending at the submit button.
        Assert.Contains("Από\ndate: \nΈως\ndate: \nΣχόλια\n<editor: >\n[Καταχώρηση]", P.Do("pick 1 = Άδεια"));
        Assert.Contains("Βάρδιας\nΣχόλια\n<editor: >\nΤρόπος απάντησης\npicker: -\n[Καταχώρηση]", P.Do("pick 1 = Αλλαγή Βάρδιας"));
        P.Do("back");
    }

    [Fact]
    public void RequestSubmitReturnsToTheListWithIt()
    {
        More("maria", "Αιτήματα");
        P.Do("tap Νέο Αίτημα");
        // Submitting with no type picked raises an error alert. The alert is dismissed and the
        // form left before AddRequest opens a fresh form from the list.
        Assert.Contains("-- alert: error --\nΕπιλέξτε τύπο αιτήματος.", P.Do("tap Καταχώρηση"));
        P.Do("answer OK");
        P.Do("back");
        var text = Unique("Για το δάνειο");
        var list = AddRequest(text);
        // The doubled braces in the interpolated string produce \d{4}, so the row must show a
        // dd/MM/yyyy date and the chosen reply text followed by the unique comment. It must also
        // show (ea_clear), since a new request is still unanswered.
        Assert.Matches($@"^== Αιτήματα ==(.|\n)*- Βεβαίωση Αποδοχών \| \d\d/\d\d/\d{{4}} \| .*Απάντηση: Παραλαβή από το γραφείο\. {text} \| \(ea_clear\)", list);
        Assert.Single(list.Split('\n'), l => l.Contains(text)); // sent once, however often it was tapped
    }

    [Fact]
    public void RequestRemoveAsksFirst()
    {
        More("maria", "Αιτήματα");
        var text = Unique("Προς διαγραφή");
        AddRequest(text);
        // Tapping a removable row asks for confirmation first. ΟΧΙ keeps the row, and only a
        // second tap followed by ΝΑΙ removes it.
        Assert.Contains("-- popup --\nΔιαγραφή αιτήματος;", P.Do($"tap {text}"));
        Assert.Contains(text, P.Do("tap ΟΧΙ"));
        P.Do($"tap {text}");
        var list = P.Do("tap ΝΑΙ");
        Assert.DoesNotContain(text, list);
        // The unanswered shift request checked in the first test is still listed, so removing one
        // row left the others in place.
        Assert.Contains("την Τρίτη", list);
    }

    (int, int) Cell(string prompt) // where a prompt's input sits in its grid
    {
        // Finds the visible label whose text equals the prompt and requires its parent Grid to
        // hold exactly one other child; Single throws if there are none or several. The result
        // (row, column) is (1, 0) when the input sits below the prompt and (0, 1) when it sits
        // beside it.
        var label = (Label)P.Visible().First(i => i.Element is Label && i.Text == prompt).Element;
        var input = (BindableObject)((Grid)label.Parent).Children.Single(c => c != label);
        return (Grid.GetRow(input), Grid.GetColumn(input));
    }

    [Fact]
    public void FormListOpensEachFormInItsLayoutWithItsSavedValues()
    {
        var forms = More("maria", "Δεδομένα");
        Assert.Contains("- Στοιχεία Επικοινωνίας | Διεύθυνση, τηλέφωνο και e-mail.  [tap]\n- Οικογένεια και Δεξιότητες | Οικογενειακή κατάσταση, δίπλωμα, γλώσσες.  [tap]", forms);
        // The \1 back-reference requires the section title line to repeat the page title. Each
        // kind of control (picker, date, switch, editor) shows its saved value and stays disabled
        // until Διόρθωση is tapped.
        Assert.Matches(@"^== (.+) ==.*\n\1\n.*\npicker: \S.* \(disabled\)\n.*\ndate: \d{4}-\d\d-\d\d \(disabled\)\n.*\n\(o.+\) \(disabled\)\n.*\n<editor: .*> \(disabled\)\n\[Διόρθωση\]",
            P.Do("tap Οικογένεια")); // one section, ShowSingleSection YES: titled
        Assert.Equal((1, 0), Cell("Ημερομηνία γέννησης")); // Vertical: prompt above its input
        P.Do("back");
        Assert.Matches(@"Διεύθυνση\nΤα στοιχεία .* σας\.\n.*\n<entry: > \(disabled\)\n(.*\n){3}picker: - \(disabled\)\nΕπικοινωνία\n",
            P.Do("tap Στοιχεία")); // nothing saved
        Assert.Equal((0, 1), Cell("Οδός, αριθμός")); // Horizontal: prompt beside its input
        // An info item with no prompt spans both columns of the horizontal grid instead of sitting
        // in the input column.
        Assert.Equal(2, Grid.GetColumnSpan(P.Visible().First(i => i.Text.StartsWith("Τα στοιχεία")).Element)); // prompt-less info
    }

    [Fact]
    public void FormEditsOnlyWhenEnabledCancelRestoresAndSaveKeeps()
    {
        More("maria", "Δεδομένα");
        var shown = P.Do("tap Οικογένεια");
        // Records the switch's current saved state, which may differ from run to run, so that
        // after one toggle the reopened form must show the opposite state.
        var on = shown.Contains("(on) (disabled)");
        var editing = P.Do("tap Διόρθωση");
        Assert.DoesNotContain("(disabled)", editing);
        Assert.Contains("[Ακύρωση]\n[Καταχώρηση]", editing);
        P.Do("type 1 = ακυρωμένο");
        // After Ακύρωση, the screen must equal the read-only screen shown before editing, so the
        // text typed in the editor is discarded.
        Assert.Equal(shown, P.Do("tap Ακύρωση"));

        var skills = Unique("Ιταλικά");
        // Changes every field kind once: picker 1, date 1, the first switch and the first text
        // editor.
        foreach (var line in new[] { "tap Διόρθωση", "pick 1 = Άγαμος/η", "date 1 = 1986-01-02", "toggle 1", $"type 1 = {skills}" })
            P.Do(line);
        Assert.DoesNotContain("-- alert", P.Do("tap Καταχώρηση"));
        P.Do("back");
        Assert.Matches($@"picker: Άγαμος/η \(disabled\)\n.*\ndate: 1986-01-02 \(disabled\)\n.*\n\({(on ? "off" : "on")}\) \(disabled\)\n.*\n<editor: {skills}> \(disabled\)",
            P.Do("tap Οικογένεια"));

        P.Do("tap Διόρθωση"); // left in edit mode: the next form still opens read-only
        P.Do("back");
        // Navigates straight to DynamicView with hand-made attributes. With IsEnabled 0, the
        // family form's saved values still load, but neither the edit button nor the submit button
        // is shown.
        var closed = new DynamicFormAttrs { Name = "family", Title = "Κλειστή φόρμα", Field = "FAMILY", IsEnabled = 0 };
        P.App.Dispatcher.Dispatch(() => Shell.Current.GoToAsync("DynamicView", false, new Dictionary<string, object> { ["FormAttrs"] = closed }));
        var screen = P.Do("screen");
        Assert.Matches(@"^== Κλειστή φόρμα ==.*\n.*\n.*\npicker: Άγαμος/η \(disabled\)", screen);
        Assert.DoesNotMatch(@"\[(Διόρθωση|Καταχώρηση)\]", screen);
        P.Do("back");

        var errors = P.Errors.Count; // a form the server does not know: its message, and the page is not left busy
        var unknown = new DynamicFormAttrs { Name = "nosuch", Title = "Άγνωστη φόρμα", Field = "NOSUCH", IsEnabled = 1 };
        P.App.Dispatcher.Dispatch(() => Shell.Current.GoToAsync("DynamicView", false, new Dictionary<string, object> { ["FormAttrs"] = unknown }));
        screen = P.Do("screen");
        Assert.Contains("-- alert: Error --\nΆγνωστη φόρμα 'nosuch'.", screen);
        Assert.DoesNotContain("(busy)", screen);
        // The failure appears as an alert with the server's text, and the phone's error list does
        // not grow.
        Assert.Equal(errors, P.Errors.Count);
        P.Do("answer OK");
        P.Do("back");
    }

    [Fact]
    public async Task StructuresParseAndTheBuilderRoundTripsEachFieldType()
    {
        fixture.SignInAs("maria");
        // The view model and container are shared by every Build call. The final assertion expects
        // the container to hold only the children of the form built last.
        var vm = new DynamicViewModel(new AppService());
        var container = new VerticalStackLayout { BindingContext = vm };
        // Parses a structure by name, optionally replaces its formLayout setting, and lets change
        // alter its fields. It then hands the structure's lists to the view model before the
        // builder is created and drawn into the container.
        async Task<DynamicFormBuilder> Build(string name, string layout = null, Action<DynamicFormStructure> change = null)
        {
            var structure = new DynamicFormStructure(new AppService());
            await structure.Parse(name);
            structure.Settings["formLayout"] = layout ?? structure.Settings["formLayout"];
            change?.Invoke(structure);
            vm.PickerLists = structure.Lists;
            var form = new DynamicFormBuilder(structure, vm);
            form.Create(container);
            return form;
        }
        void RoundTrips(DynamicFormBuilder form, string json, string expected = null)
        {
            form.SetValues(JObject.Parse(json));
            // Both sides are parsed into JObject and printed again, which evens out whitespace but
            // not key order, so GetValues must list the fields in the structure's order.
            Assert.Equal(JObject.Parse(expected ?? json).ToString(), JObject.Parse(form.GetValues()).ToString());
        }

        var request = new DynamicFormStructure(new AppService());
        await request.Parse("device_request");
        Assert.Equal(("RequestType", "Νέο αίτημα"), (request.Fields.Keys.First(), request.Sections["r"]));
        // Each list item pairs a code c with a display text d, and the list keeps the order the
        // server sent.
        Assert.Equal(new[] { "___LEAVE___:Άδεια", "PAYCERT:Βεβαίωση Αποδοχών", "SHIFT:Αλλαγή Βάρδιας" }, request.Lists["RequestTypes"].Select(i => $"{i.c}:{i.d}"));
        Assert.Equal("Αποστολή με e-mail", request.Lists["ResponseTypes"][0].d);
        Assert.Equal("NO", request.Settings["ShowSingleSection"]);
        await Assert.ThrowsAsync<ArgumentException>(() => request.Parse("device_request")); // settings: no duplicate check

        var requestForm = await Build("device_request");
        // An empty object still yields every field of the form, each as an empty string.
        RoundTrips(requestForm, "{}", """{"RequestType":"","DateStart":"","DateEnd":"","Remark":"","ResponseType":""}""");
        RoundTrips(requestForm, """{"RequestType":"___LEAVE___","DateStart":"2027-03-01","DateEnd":"2027-03-05","Remark":"α'\"\nβ","ResponseType":"EMAIL"}""");
        var contact = await Build("contact"); // its INFO field carries no value
        // The contact form's INFO field adds no key to the values.
        RoundTrips(contact, """{"Street":"Ερμού 12","PostalCode":"10563","City":"ΠΕΙ","Mobile":"","Email":"a@b"}""");
        var family = await Build("family");
        RoundTrips(family, """{"MaritalStatus":"M","BirthDate":"1990-11-23","DrivingLicence":"1","Skills":"x"}""");
        // Worked case: "XX" is not a picker code, so MaritalStatus reads back "". BirthDate is
        // absent from the input, so the date set by the previous call, 1990-11-23, remains. An
        // empty switch value reads back "0".
        RoundTrips(family, """{"MaritalStatus":"XX","DrivingLicence":"","Skills":""}""", """{"MaritalStatus":"","BirthDate":"1990-11-23","DrivingLicence":"0","Skills":""}""");
        // SetValues looks every key up among the form's fields, so an unknown key throws instead
        // of being skipped.
        Assert.Throws<KeyNotFoundException>(() => family.SetValues(JObject.Parse("""{"Unknown":"1"}""")));
        RoundTrips(await Build("family", "Horizontal"), """{"MaritalStatus":"M","BirthDate":"1990-11-23","DrivingLicence":"1","Skills":"x"}"""); // a switch beside its prompt
        var odd = await Build("family", null, s => // a field of no known type and one in no section: no control, no value
        {
            s.Fields["Colour"] = JObject.Parse("""{"type":"COLOUR","section":"f","prompt":"Χρώμα"}""");
            s.Fields["Loose"] = JObject.Parse("""{"type":"TEXT","section":"nowhere","prompt":"Χωρίς ενότητα"}""");
        });
        RoundTrips(odd, """{"MaritalStatus":"M","BirthDate":"1990-11-23","DrivingLicence":"0","Skills":"x"}""");
        // A structure with no fields builds an empty form whose values are "{}".
        Assert.Equal("{}", (await Build("family", null, s => s.Fields.Clear())).GetValues());

        await Build("contact", "FieldsWithPrompts"); // prompts become placeholders and titles
        // For each container child, a Grid yields its only control's placeholder (for text inputs)
        // or title (for pickers), and any other control yields "". A bare Label yields its text,
        // as section titles do.
        Assert.Equal(new[] { "Διεύθυνση", "", "Οδός, αριθμός", "Τ.Κ.", "Πόλη", "Επικοινωνία", "Κινητό", "E-mail" }, container.Children.Select(c => c switch
        {
            Grid g => g.Children.Single() switch { InputView i => i.Placeholder, Picker p => p.Title, _ => "" },
            _ => ((Label)c).Text,
        }));
    }
}
