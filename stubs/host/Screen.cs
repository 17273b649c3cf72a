// The phone stand-in: the screen as text. The current page's visible elements one a line (a list
// row, realised from its template, on one indented line), then the open popup, alerts, toasts, links.
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace Norvinia.Host;

/// <summary>One element on the screen: its text, its line, the list row it is in.</summary>
public sealed record Item(Element Element, string Text, string Line, View Row, int Depth, bool Tap);

public partial class Phone
{
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rows = new();
    static readonly ConditionalWeakTable<DataTemplate, View> headers = new();
    /// <summary>What loading each stream image gave: its size, empty or the error.</summary>
    static readonly ConditionalWeakTable<StreamImageSource, string> images = new();

    /// <summary>What can be touched now: the open popup, else the open flyout, else the page.</summary>
    public List<Item> Visible() =>
        Popup.Open.LastOrDefault() is { } popup ? Walk(popup) : Shell?.FlyoutIsPresented == true ? Flyout() : Walk(Shell?.CurrentPage);

    /// <summary>The screen; the toasts, links and notes in it are those since the last call.</summary>
    public string Screen()
    {
        ShowCurrent();
        var text = new StringBuilder();
        var page = Shell?.CurrentPage;
        var flyout = Shell?.FlyoutIsPresented == true;
        text.AppendLine(flyout ? "== flyout ==" : $"== {page?.Title} =={(page?.Navigation.NavigationStack.Count > 1 ? "  (back: <)" : "")}");
        Lines(text, flyout ? Flyout() : Walk(page));
        foreach (var tabs in flyout ? [] : Tabs().GroupBy(t => t is ShellSection ? "tabs" : "top tabs"))
            text.AppendLine($"{tabs.Key}: " + string.Join(" | ", tabs.Select(t => t == Shell.CurrentItem.CurrentItem || t == Shell.CurrentItem.CurrentItem.CurrentItem ? $"*{t.Title}*" : t.Title)));
        if (Popup.Open.LastOrDefault() is { } popup)
        {
            text.AppendLine("-- popup --");
            Lines(text, Walk(popup));
        }
        foreach (var alert in Alerts)
        {
            text.AppendLine($"-- alert: {alert.Title} --");
            if (!string.IsNullOrEmpty(alert.Message)) text.AppendLine(alert.Message);
            text.AppendLine(string.Join(" ", alert.Buttons.Select(b => $"[{b}]")));
        }
        lock (Toast.Shown)
        {
            foreach (var toast in Toast.Shown.Skip(toastsSeen)) text.AppendLine("toast: " + toast);
            toastsSeen = Toast.Shown.Count;
        }
        notes.ForEach(note => text.AppendLine(note));
        notes.Clear();
        return text.ToString().TrimEnd();
    }

    /// <summary>The flyout: its header, its items and menu items (the current one starred), its footer.</summary>
    List<Item> Flyout()
    {
        var items = Walk(((IShellController)Shell).FlyoutHeader);
        items.AddRange(FlyoutItems().Select(e => new Item(e, Title(e), $"- {Title(e)}{(e == Shell.CurrentItem?.CurrentItem || e == Shell.CurrentItem?.CurrentItem?.CurrentItem ? " *" : "")}", null, 1, false)));
        items.AddRange(Walk(((IShellController)Shell).FlyoutFooter));
        return items;
    }

    void Lines(StringBuilder text, List<Item> items)
    {
        for (var i = 0; i < items.Count;)
        {
            var item = items[i];
            var pad = new string(' ', item.Depth * 2);
            var row = item.Row == null ? [item] : items.Skip(i).TakeWhile(x => x.Row == item.Row).ToList();
            i += row.Count;
            string Mark(IEnumerable<Item> marked) => marked.Any(x => x.Tap) ? "  [tap]" : "";
            if (item.Row == null) text.AppendLine(pad + item.Line + Mark(row));
            // A list row on one line, its elements joined by " | ".
            else text.AppendLine(pad[2..] + "- " + string.Join(" | ", row.Select(x => x.Line)) + Mark(row));
        }
    }

    List<Item> Walk(Element element)
    {
        var items = new List<Item>();
        Walk(element, items, null, 0);
        return items;
    }

    void Walk(Element element, List<Item> items, View row, int depth)
    {
        if (element is null or VisualElement { IsVisible: false }) return;
        void Add(string text, string line = null) => items.Add(new Item(element, text ?? "", line ?? text, row, depth,
            element is Label or Image && Tapper(element) is { } tapper && !items.Any(i => Tapper(i.Element) == tapper)));
        string Off() => ((VisualElement)element).IsEnabled ? "" : " (disabled)";
        switch (element)
        {
            case Label label:
                var text = label.FormattedText is { } formatted ? string.Concat(formatted.Spans.Select(s => s.Text)) : label.Text;
                if (label.TextType == TextType.Html && text != null)
                    text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(text, "<br ?/?>", " "), "<[^>]+>", ""));
                if (!string.IsNullOrWhiteSpace(text)) Add(text.Trim());
                return;
            case Button button:
                Add(button.Text, $"[{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}");
                return;
            case ImageButton image:
                Add(SourceName(image.Source), $"[{SourceName(image.Source)}]{(image.IsEnabled ? "" : " (disabled)")}");
                return;
            case Image { Source: StreamImageSource source } when !Tappable(element):
                Add("image", $"(image: {(images.TryGetValue(source, out var got) ? got : "not loaded")})");
                return;
            case Image image when Tappable(image):
                Add(SourceName(image.Source), $"({SourceName(image.Source)})");
                return;
            case InputView input:
                Add(input.Placeholder, $"<{(string.IsNullOrEmpty(input.Placeholder) ? input.GetType().Name.ToLowerInvariant() : input.Placeholder)}: {input.Text}>{Off()}{(input.IsFocused ? " (focused)" : "")}");
                return;
            case Picker picker:
                var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                Add(picker.Title, $"{(string.IsNullOrEmpty(picker.Title) ? "picker" : picker.Title)}: {chosen}{Off()}");
                return;
            case DatePicker date:
                Add("date", $"date: {date.Date:yyyy-MM-dd}{Off()}");
                return;
            case Switch toggle:
                Add("switch", (toggle.IsToggled ? "(on)" : "(off)") + Off());
                return;
            case ActivityIndicator busy:
                if (busy.IsRunning) Add("busy", "(busy)");
                return;
            case Map map:
                Add("map", map.VisibleRegion is { } region ? $"map: {region.Center.Latitude:0.#####}, {region.Center.Longitude:0.#####} ({region.Radius?.Meters / 1000:0.##} km)" : "map");
                foreach (var pin in map.Pins)
                    items.Add(new Item(map, pin.Label ?? "", $"pin: {pin.Label} ({pin.Location?.Latitude:0.#####}, {pin.Location?.Longitude:0.#####})", row, depth + 1, false));
                return;
            case StructuredItemsView list:
                WalkList(list, items, depth);
                return;
            case RefreshView { IsRefreshing: true }:
                Add("refreshing", "(refreshing)");
                break;
        }
        foreach (var child in Children(element)) Walk(child, items, row, depth);
    }

    static IEnumerable<Element> Children(Element element) => element switch
    {
        IContentView content => [content.PresentedContent as Element],
        Grid grid => grid.Children.OfType<Element>().OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)),
        Layout layout => layout.Children.OfType<Element>(),
        IVisualTreeElement tree => tree.GetVisualChildren().OfType<Element>(),
        _ => [],
    };

    /// <summary>The visible elements of the open popup or the current page, containers included.</summary>
    IEnumerable<Element> Shown()
    {
        static IEnumerable<Element> All(Element e) => e is null or VisualElement { IsVisible: false } ? [] : Children(e).SelectMany(All).Prepend(e);
        return All((Element)Popup.Open.LastOrDefault() ?? Shell?.CurrentPage);
    }

    /// <summary>A list: its header, then a row realised from the ItemTemplate for each item (or its EmptyView).</summary>
    void WalkList(StructuredItemsView list, List<Item> items, int depth)
    {
        Walk(Realise(list, list.Header, list.HeaderTemplate), items, null, depth);
        var source = list.ItemsSource?.Cast<object>().ToList() ?? [];
        var cache = rows.GetOrCreateValue(list);
        foreach (var stale in cache.Keys.Except(source, ReferenceEqualityComparer.Instance).ToList())
        {
            list.RemoveLogicalChild(cache[stale]);
            cache.Remove(stale);
        }
        if (source.Count == 0) Walk(Realise(list, list.EmptyView, list.EmptyViewTemplate), items, null, depth);
        foreach (var item in source)
        {
            if (!cache.TryGetValue(item, out var view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                cache[item] = view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                list.AddLogicalChild(view);
            }
            Walk(view, items, view, depth + 1);
        }
    }

    /// <summary>A list's header or empty view: the view itself, its template's content, or a label for text.</summary>
    static Element Realise(ItemsView list, object content, DataTemplate template)
    {
        if (content is View view)
        {
            if (view.Parent == null) list.AddLogicalChild(view);
            return view;
        }
        if (template == null) return content is string { Length: > 0 } s ? new Label { Text = s } : null;
        if (!headers.TryGetValue(template, out var made))
        {
            headers.Add(template, made = (View)template.CreateContent());
            list.AddLogicalChild(made);
        }
        made.BindingContext = content ?? list.BindingContext;
        return made;
    }

    /// <summary>The element at or above this one, within its page or list row, that has a tap gesture.</summary>
    static Element Tapper(Element element)
    {
        for (var e = element; e is not (null or Page or ItemsView); e = e.Parent)
            if (Tappable(e)) return e;
        return null;
    }

    static string SourceName(ImageSource source) => source switch
    {
        FileImageSource file => Path.GetFileNameWithoutExtension(file.File),
        UriImageSource uri => uri.Uri?.ToString(),
        _ => source?.ToString() ?? "image",
    };
}
