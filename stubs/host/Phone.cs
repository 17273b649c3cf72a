// The phone stand-in: starts the real app as a phone would (its MauiProgram, App, window and
// AppShell) and runs typed lines as touch and sensors. Used by Program.Main and, in-process, by tests.
using System.Globalization;
using System.Reflection;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Plugin.NFC;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Norvinia.Host;

public partial class Phone
{
    public const string Help = """
        go ROUTE             navigate (//Leave, RequestView, //More/GeoLocationView)
        tap TEXT             tap a button, tappable label/image, list row, tab or alert button
        tap ROW | ITEM       tap one element of a list row (ROW: text of the row, ITEM: the element's)
        type FIELD = TEXT    type into an entry (FIELD: placeholder, x:Name or 1, 2..)
        pick FIELD = ITEM    choose a picker item (picker by title, x:Name or number)
        date FIELD = yyyy-MM-dd  set a date picker (by x:Name or number)
        toggle FIELD         flip a switch (by the label before it, x:Name or number)
        answer BUTTON        answer the open alert (a prompt also takes text)
        refresh              pull to refresh
        flyout [ITEM]        open the flyout, or tap its item
        back                 the back button (closes an open alert or popup first)
        map LAT LNG          tap the map at a position
        gps LAT LNG [ACC]    set the GPS position (accuracy in metres, 5 unless given); gps off: no fix
        nfc ID               hold a tag (04:A2:2B:1C) to the NFC reader
        wait SECONDS         let time pass (timers tick)
        screen | help | quit
        """;

    readonly Loop loop = new();
    readonly StandIn device = new();
    readonly List<string> notes = [];
    int toastsSeen;

    /// <summary>The alerts open now, the newest last.</summary>
    public List<Alert> Alerts { get; } = [];
    /// <summary>The links the app opened, the newest last.</summary>
    public List<string> Opened { get; } = [];
    /// <summary>Exceptions thrown by the app's queued work, async void handlers included.</summary>
    public List<Exception> Errors { get; } = [];
    /// <summary>True once the app has quit (Application.Quit reached its handler).</summary>
    public bool Ended { get; private set; }
    public Application App { get; private set; }
    public Window Window { get; private set; }
    public Shell Shell { get; private set; }
    /// <summary>How long nothing must happen before the app counts as idle.</summary>
    public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(300);
    /// <summary>The longest a line may run.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>Starts the app, waits for its sign-in (or the alert telling it failed), returns the screen.</summary>
    public string Start()
    {
        loop.Error = ex => { Errors.Add(ex); notes.Add($"exception: {ex.GetType().Name}: {ex.Message}"); Console.Error.WriteLine(ex); };
        device.Opened = url => { Opened.Add(url); notes.Add("opened: " + url); };
        TaskScheduler.UnobservedTaskException += (_, e) => loop.Dispatch(() => loop.Error(e.Exception));
        DispatcherProvider.SetCurrent(loop);
        device.Plug(); // before anything reads AppUser, whose initializer reads AppInfo
        Http.Watch();
        toastsSeen = Toast.Shown.Count;
        Popup.Open.Clear(); // left by an earlier phone in this process
        loop.Dispatch(() =>
        {
            var mauiApp = norvinia.MauiProgram.CreateMauiApp();
            var context = new MauiContext(new PhoneServices(mauiApp.Services, Alerts));
            App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            App.Handler = new NullHandler(context, command => Ended |= command == "Terminate");
            Window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
            Window.DescendantAdded += (_, e) => { if (e.Element is Page page) page.IsPlatformEnabled = true; else Watch(e.Element); };
            Window.Handler = new NullHandler(context);
            Shell = (Shell)Window.Page;
            Shell.Handler = new NullHandler(context);
            Shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) ShowCurrent(); };
            ShowCurrent();
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
        });
        loop.Run(TimeSpan.Zero, TimeSpan.FromSeconds(60), () => Ended || Alerts.Count > 0 || Shell == null && Errors.Count > 0
            || Shell?.BindingContext is norvinia.ViewModels.LoginStatus { IsLoggedIn: true });
        Settle();
        return Screen();
    }

    /// <summary>What the platform does for a view: an entry or editor takes the focus asked for (and
    /// loses it when disabled); an image from a stream (a photo) is loaded when its source is set.</summary>
    void Watch(Element element)
    {
        if (element is InputView input)
        {
            input.FocusChangeRequested += (_, a) => a.Result = ((IView)input).IsFocused = a.Focus && input.IsEnabled;
            input.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(input.IsEnabled) && !input.IsEnabled) ((IView)input).IsFocused = false; };
        }
        if (element is not Image image) return;
        void Load()
        {
            if (image.Source is not StreamImageSource source || images.TryGetValue(source, out _)) return;
            images.AddOrUpdate(source, "loading");
            loop.Dispatch(async () =>
            {
                using var bytes = new MemoryStream();
                try { if (await source.Stream(CancellationToken.None) is { } stream) await stream.CopyToAsync(bytes); }
                catch (Exception ex) { images.AddOrUpdate(source, "error: " + ex.Message); return; }
                images.AddOrUpdate(source, bytes.Length == 0 ? "empty" : $"{bytes.Length} bytes");
            });
        }
        Load();
        image.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(image.Source)) Load(); };
    }

    /// <summary>Shell does not build the visible tab's page by itself: build it.</summary>
    void ShowCurrent()
    {
        (Shell?.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
        if (Shell?.CurrentPage is { } page) page.IsPlatformEnabled = true;
    }

    /// <summary>Runs queued work until the app is idle: nothing queued, no HTTP call under way.</summary>
    public void Settle() => loop.Run(Quiet, Timeout, () => Ended);

    /// <summary>Lets time pass: runs queued work and timer ticks for that long.</summary>
    public void Idle(TimeSpan time) => loop.Run(TimeSpan.Zero, time, () => Ended);

    /// <summary>Runs one typed line, waits until the app is idle and returns the screen.</summary>
    public string Do(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.TrimEntries);
        var (verb, rest) = (parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1] : "");
        if (verb is "help" or "?") return Help;
        if (Ended) return "(the app has quit)";
        if (Shell == null) return "(the app did not start)\n" + Screen();
        if (verb == "wait") Idle(TimeSpan.FromSeconds(double.TryParse(rest, CultureInfo.InvariantCulture, out var s) ? s : 1));
        else if (verb is not ("" or "screen"))
        {
            if (verb == "nfc") // the reader starts listening a moment after its popup opens
                loop.Run(TimeSpan.Zero, TimeSpan.FromSeconds(3), () => ((NFCReader)CrossNFC.Current).IsListening);
            loop.Dispatch(async () =>
            {
                try { if (await Run(verb, rest) is { } note) notes.Add(note); }
                catch (Exception ex) { loop.Error(ex); }
            });
        }
        Settle();
        return Ended ? "(the app has quit)" : Screen();
    }

    async Task<string> Run(string verb, string rest)
    {
        var (field, value) = rest.IndexOf('=') is var eq and >= 0 ? (rest[..eq].Trim(), rest[(eq + 1)..].Trim()) : (rest, "");
        var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => double.TryParse(s, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
        if (Alerts.Count > 0 && verb is "type" or "pick" or "date" or "toggle" or "refresh" or "flyout" or "map")
            return "an alert is open: answer it first";
        switch (verb)
        {
            case "go":
                await Shell.GoToAsync(rest);
                return null;
            case "tap":
                return await Tap(rest);
            case "type":
                if (Find<InputView>(field) is not { } input) return "no entry: " + field;
                input.Text = value;
                if (input is Entry entry) entry.SendCompleted(); else (input as Editor)?.SendCompleted();
                return null;
            case "pick":
                if (Find<Picker>(field) is not { } picker) return "no picker: " + field;
                var index = Best(picker.Items, value, s => s);
                if (index < 0) return $"no item '{value}' in the picker (items: {string.Join(", ", picker.Items)})";
                picker.SelectedIndex = index;
                return null;
            case "date":
                if (Find<DatePicker>(field) is not { } date) return "no date picker: " + field;
                date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                return null;
            case "toggle":
                if ((Find<Switch>(rest) ?? NextTo<Switch>(rest)) is not { } toggle) return "no switch: " + rest;
                toggle.IsToggled = !toggle.IsToggled;
                return null;
            case "answer":
                if (Alerts.LastOrDefault() is not { } alert) return "no alert is open";
                var button = Best(alert.Buttons, rest == "" ? "OK" : rest, s => s);
                if (button < 0 && !alert.TakesText) return $"no button '{rest}' on the alert";
                alert.Answer(button < 0 ? rest : alert.Buttons[button]);
                return null;
            case "refresh":
                if (Shown().OfType<RefreshView>().FirstOrDefault() is not { } refresh) return "nothing to refresh here";
                refresh.IsRefreshing = true;
                return null;
            case "flyout":
                if (rest == "") { Shell.FlyoutIsPresented = true; return null; }
                var items = FlyoutItems().ToList();
                var item = Best(items, rest, Title);
                if (item < 0) return "no flyout item: " + rest;
                await ((IShellController)Shell).OnFlyoutItemSelectedAsync(items[item]);
                Shell.FlyoutIsPresented = false;
                return null;
            case "back": // an open alert (cancelled) or popup goes first, as on Android
                if (Alerts.LastOrDefault() is { } open) open.Answer(open.Buttons.LastOrDefault());
                else if (Popup.Open.LastOrDefault() is { } popup) popup.Close();
                else Shell.SendBackButtonPressed();
                return null;
            case "map" when numbers.Length >= 2:
                if (Shown().OfType<Map>().FirstOrDefault() is not { } map) return "no map here";
                map.SendMapClicked(new Location(numbers[0], numbers[1]));
                return null;
            case "gps" when rest == "off":
                device.LoseFix();
                return "gps: off";
            case "gps" when numbers.Length >= 2:
                device.MoveTo(numbers[0], numbers[1], numbers.Length > 2 ? numbers[2] : 5);
                return $"gps: {numbers[0]}, {numbers[1]}";
            case "nfc":
                return ((NFCReader)CrossNFC.Current).Present(rest) ? null : "nfc: the reader is not listening";
            default:
                return $"unknown line '{verb} {rest}' (help lists them)";
        }
    }

    /// <summary>The index of the text equal to the wanted one (ignoring case), else of the first containing it.</summary>
    static int Best<T>(IList<T> items, string wanted, Func<T, string> text)
    {
        var texts = items.Select(i => text(i)?.Trim() ?? "").ToList();
        var at = texts.FindIndex(t => t.Equals(wanted, StringComparison.OrdinalIgnoreCase));
        return at >= 0 || wanted == "" ? at : texts.FindIndex(t => t.Contains(wanted, StringComparison.OrdinalIgnoreCase));
    }

    async Task<string> Tap(string text)
    {
        if (Alerts.LastOrDefault() is { } alert) // an alert is modal
        {
            if (Best(alert.Buttons, text, s => s) is not (var b and >= 0)) return "an alert is open: answer it first";
            alert.Answer(alert.Buttons[b]);
            return null;
        }
        if (Shell.FlyoutIsPresented && Popup.Open.Count == 0) return await Run("flyout", text);
        var items = Visible();
        foreach (var exact in new[] { true, false })
            foreach (var item in items)
                if (exact ? item.Text.Trim().Equals(text, StringComparison.OrdinalIgnoreCase) : item.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
                    if (Press(item.Element)) return null;
        var bar = text.LastIndexOf(" | ", StringComparison.Ordinal); // ROW | ITEM: one element of a row
        foreach (var row in items.Where(i => i.Row != null).GroupBy(i => i.Row))
            if (bar > 0 && string.Join(" | ", row.Select(i => i.Text)).Contains(text[..bar], StringComparison.OrdinalIgnoreCase)
                && row.Where(i => i.Text.Trim().Equals(text[(bar + 3)..].Trim(), StringComparison.OrdinalIgnoreCase)).Any(i => Press(i.Element)))
                return null;
        foreach (var row in items.Where(i => i.Row != null).GroupBy(i => i.Row))
            if (string.Join(" | ", row.Select(i => i.Text)).Contains(text, StringComparison.OrdinalIgnoreCase)
                && (Press(row.Key) || row.Key.GetVisualTreeDescendants().OfType<Element>().Where(Tappable).Any(Press) || Select(row.Key)))
                return null;
        var tabs = Popup.Open.Count > 0 ? [] : Tabs().ToList();
        if (Best(tabs, text, t => t.Title) is var tab and >= 0)
        {
            await Shell.GoToAsync("//" + (tabs[tab] as ShellContent ?? ((ShellSection)tabs[tab]).CurrentItem).Route);
            return null;
        }
        return "nothing to tap: " + text;
    }

    static bool Tappable(Element e) => e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>Presses a button, or the nearest element at or above this one that has a tap gesture.</summary>
    static bool Press(Element element)
    {
        switch (element)
        {
            case Button { IsEnabled: true } button: button.SendClicked(); return true;
            case ImageButton { IsEnabled: true } image: image.SendClicked(); return true;
            case Button or ImageButton: return false;
        }
        if (Tapper(element) is not View { IsEnabled: true } view) return false;
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) sendTapped.Invoke(tap, [view, null]);
        return true;
    }

    /// <summary>Selects a list row, if its list allows selection.</summary>
    static bool Select(View row)
    {
        if (row.Parent is not SelectableItemsView { SelectionMode: not SelectionMode.None } list) return false;
        list.SelectedItem = row.BindingContext;
        return true;
    }

    /// <summary>An element of the screen by x:Name, by number (1 is the first of its kind) or by placeholder/title.</summary>
    T Find<T>(string field) where T : Element
    {
        var page = (Element)Popup.Open.LastOrDefault() ?? Shell.CurrentPage;
        if (page?.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page) is T named)
            return named;
        var all = Visible().Select(i => i.Element).OfType<T>().Distinct().ToList();
        if (int.TryParse(field, out var n)) return n >= 1 && n <= all.Count ? all[n - 1] : null;
        var at = Best(all, field, e => e switch { InputView i => i.Placeholder, Picker p => p.Title, _ => null });
        return at >= 0 ? all[at] : null;
    }

    /// <summary>The first T shown after a label containing the text.</summary>
    T NextTo<T>(string label) where T : Element
    {
        var items = Visible();
        var at = items.FindIndex(i => i.Element is Label && i.Text.Contains(label, StringComparison.OrdinalIgnoreCase));
        return at < 0 ? null : items.Skip(at).Select(i => i.Element).OfType<T>().FirstOrDefault();
    }

    IEnumerable<Element> FlyoutItems() => Shell.FlyoutItems.Cast<System.Collections.IEnumerable>().SelectMany(g => g.Cast<Element>());

    static string Title(Element e) => e switch { BaseShellItem item => item.Title, MenuItem menu => menu.Text, _ => e?.ToString() };

    /// <summary>The bottom tabs of the current flyout item, then the top tabs of the current section.</summary>
    IEnumerable<BaseShellItem> Tabs()
    {
        var bottom = Shell?.CurrentItem?.Items.Where(s => s.IsVisible).ToList() ?? [];
        var top = Shell?.CurrentItem?.CurrentItem?.Items.Where(c => c.IsVisible).ToList() ?? [];
        return (bottom.Count > 1 ? bottom : []).Concat<BaseShellItem>(top.Count > 1 ? top : []);
    }
}
