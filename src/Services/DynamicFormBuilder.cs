/*
 * Builds a MAUI form at run time from a DynamicFormStructure. Create clears a VerticalStackLayout
 * and adds a header label for each section. For each field in that section it then adds a prompt
 * label and an input control chosen by the field's type, arranged as the formLayout setting says.
 * Each control is kept in FieldsDict under the field's tag, and each prompt label under the tag
 * plus "_label". SetFieldVisibility, SetValues and GetValues all work on that dictionary, so
 * Create must run first. SetValues loads saved string values into the controls and GetValues
 * writes them back in the same formats, so the two round-trip.
 */
using System.Collections.ObjectModel;
using System.Security;
using norvinia.Converters;
using norvinia.Model;
using norvinia.ViewModels;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace norvinia.Services;


public class DynamicFormBuilder
{

    /// <summary>
    /// Field entries are JSON objects read by key: type, prompt, section, defaultValue and ex.
    /// </summary>
    private DynamicFormStructure _structure;
    /// <summary>
    /// Set as BindingContext on the text, editor and switch controls so their IsEnabled bindings to
    /// IsEditable resolve against it.
    /// </summary>
    private BaseViewModel _viewModel;

    /// <summary>
    /// Values are typed object, so SetValues and GetValues reach Text, Date, SelectedItem and
    /// IsToggled through dynamic.
    /// </summary>
    public Dictionary<string, object> FieldsDict = new Dictionary<string, object>();

    /// <summary>
    /// orientation only chooses between the two XAML strings each Create* method holds, while
    /// layout decides how label and control are arranged in CreateLabelFieldGroup.
    /// </summary>
    string orientation = string.Empty;
    string layout= string.Empty;


    public DynamicFormBuilder(DynamicFormStructure structure, BaseViewModel viewModel)
    {
        _structure = structure;
        _viewModel = viewModel;
        layout = _structure.Settings["formLayout"];
        // Any formLayout other than Horizontal, including FieldsWithPrompts, gets the Vertical
        // XAML variants.
        orientation =  layout == "Horizontal" ? "Horizontal" : "Vertical";   
    }

    public void Create(VerticalStackLayout formContainer)
    {
        // Empties the container from the front until nothing is left. FieldsDict is not cleared,
        // so a rerun overwrites entries by tag.
        while (formContainer.Children.Count > 0)
        {
            var topChild = formContainer.Children[0];
            formContainer.Remove(topChild); // Remove the top child and shift the rest
        }

        // Sections set the order: fields are emitted section by section, and within a section in
        // the order of _structure.Fields. A field whose section matches no section key is never
        // built.
        foreach (var section in _structure.Sections)
        {

            Label? sectionLabel = CreateSection(section.Value);
            if (sectionLabel is not null)
                formContainer.Children.Add(sectionLabel);



            foreach (var field in _structure.Fields)
            {
                var fieldSection = field.Value["section"].ToString();
                if (section.Key != fieldSection)
                    continue;

                var tag = field.Key;
                var prompt = field.Value["prompt"].ToString();

                var fieldLabel = CreateLabel(prompt);
                // The label is stored even when the type below yields no control. Such a label
                // stays in FieldsDict but is never added to the form.
                FieldsDict[tag + "_label"] = fieldLabel;

                var type = field.Value["type"].ToString();

                IView? fieldEntry = null;

                // The type checks are separate ifs on one string, so at most one matches. An
                // unrecognised type leaves fieldEntry null and the field is skipped.
                if (type == "TEXT")
                {
                    var defaultValue = field.Value["defaultValue"]?.ToString();                    
                    fieldEntry = CreateTextEntry(defaultValue);
                }

                if (type == "INFO")
                {
                    var defaultValue = field.Value["defaultValue"]?.ToString();
                    fieldEntry = CreateInfoEntry(defaultValue);
                }

                if (type == "TEXTAREA")
                {
                    // TEXTAREA needs an ex object holding rows, which CreateEditorEntry turns into
                    // the editor's height.
                    var exData = (JObject)field.Value["ex"];
                    int rows = exData!.Value<int>("rows");
                    var defaultValue = field.Value["defaultValue"]?.ToString();
                    fieldEntry = CreateEditorEntry(defaultValue, rows);
                }
                if (type == "NUMBER")
                {
                    var defaultValue = field.Value["defaultValue"]?.ToString();                    
                    fieldEntry = CreateNumberEntry(defaultValue);
                }

                if(type == "LIST")
                {
                    var exData = (JObject)field.Value["ex"];                    
                    // The list name is used twice. It chooses the view-model list the picker
                    // shows, and in SetValues the structure list that saved codes are matched
                    // against.
                    string listName = exData!.Value<string>("list");
                    fieldEntry = CreatePicker(listName);                    
                }

                if(type == "DATE")
                {
                     var exData = (JObject)field.Value["ex"];                    
                    fieldEntry = CreateDatePicker();
                }

                if(type == "BOOLEAN")
                {
                    fieldEntry = CreateSwitchEntry();
                }

                if (fieldEntry is not null)
                {
                    FieldsDict[tag] = fieldEntry;
                    CreateLabelFieldGroup(formContainer, fieldLabel, fieldEntry);
                }
            }
        }
    }

    public void SetFieldVisibility(string key, bool visibility)
    {
        // Label keys are ignored, so callers pass the field tag and the label and control change
        // together.
        if (key.EndsWith("_label"))
            return;

        // A field whose type produced no control has only the label entry, and one that was never
        // shown has neither; what is missing is skipped.
        var field = FieldsDict.GetValueOrDefault(key);
        if (field != null)
            ((VisualElement)field).SetValue(VisualElement.IsVisibleProperty, visibility);

        var label = FieldsDict.GetValueOrDefault(key + "_label");
        if (label != null)
            ((VisualElement)label).SetValue(VisualElement.IsVisibleProperty, visibility);



    }
    public void SetValues(JObject values)
    {

        foreach (var entry in values)
        {
            var tag = entry.Key;
            // For a JSON string value this gives the text without quotes, the same form GetValues
            // writes.
            var value = entry.Value.ToString();

            // A tag in the saved values that has no control in FieldsDict is skipped by the null
            // check further down; a tag missing from _structure.Fields throws KeyNotFoundException
            // on the next line.
            dynamic field = FieldsDict.GetValueOrDefault(tag);
            dynamic fieldMetadata = _structure.Fields[tag];
            string type = fieldMetadata.type;

            if (field != null)
            {
                // INFO labels have no branch here, so they keep the default text from the
                // structure.
                if (type == "TEXT" || type == "NUMBER" || type == "TEXTAREA")
                {
                    field.Text = value;
                }

                if (type == "DATE")
                {
                    // An empty value leaves the picker as it is. Otherwise DateTime.Parse reads
                    // the yyyy-MM-dd text that GetValues produces.
                    if (!string.IsNullOrEmpty(value))
                        field.Date = DateTime.Parse(value);
                }

                if (type == "LIST")
                {
                    string? listName = fieldMetadata.ex.list;
                    ObservableCollection<PopupListItem>? listItems = null;
                    // Matches on each item's c code while the picker displays d. No match gives
                    // null, which clears the selection.
                    if (listName != null)
                    {
                        listItems = _structure.Lists[listName];
                        field.SelectedItem = listItems.FirstOrDefault(i => i.c == value);
                    }
                }

                if (type == "BOOLEAN")
                {
                    int activeInt = 0;
                    // Empty means off and "1" turns the switch on. Any other integer leaves it
                    // off, and non-numeric text makes int.Parse throw FormatException.
                    if (!string.IsNullOrEmpty(value))
                        activeInt = int.Parse(value);
                    field.IsToggled = activeInt == 1;

                }
            }
        }

    }
    
    public string GetValues()
    {
        List<string> result = new List<string>();
         
        // Follows the order of _structure.Fields rather than section order. INFO fields match no
        // branch below and write nothing.
        foreach (var entry in _structure.Fields)
        {
            var tag = entry.Key;
            var type = entry.Value["type"].ToString();

            // A field of an unsupported type, or in no section, has no control and writes no value.
            dynamic field = FieldsDict.GetValueOrDefault(tag);

            if (field != null)
            {
                if (type == "TEXT" || type == "NUMBER" || type == "TEXTAREA")
                {
                    string? rawVal = field.Text;
                     // Format as "rrr": "jhs\njhs\n", but escaped with \n not a new line
                    var escapedJson = $"{JsonConvert.ToString(tag)}:{JsonConvert.ToString(rawVal ?? "")}";
                    result.Add(escapedJson);
                }

                if (type == "DATE")
                {

                    // Date is a DateTime? that starts null: an unset date is written as "", a set
                    // one in the invariant-style pattern, for example 2024-03-05 for March 5.
                    string? val = field.Date?.ToString("yyyy-MM-dd");
                    var escapedJson = $"{JsonConvert.ToString(tag)}:{JsonConvert.ToString(val ?? "")}";
                    result.Add(escapedJson);
                }

                if (type == "LIST")
                {

                    var listValue = field.SelectedItem;
                    // The saved value is the selected item's c code, and no selection writes "".
                    string? val = listValue?.c?.ToString();
                    // Format as "rrr": "jhs\njhs\n", but escaped with \n not a new line
                    var escapedJson = $"{JsonConvert.ToString(tag)}:{JsonConvert.ToString(val ?? "")}";
                    result.Add(escapedJson);
                }

                if (type == "BOOLEAN")
                {
                    
                    var checkbox = field.IsToggled;                    
                    string? val = checkbox ? "1" : "0";
                    // Written as the string "1" or "0" rather than a JSON boolean, which is the
                    // form SetValues parses back. Only the tag needs escaping.
                    var escapedJson = $"{JsonConvert.ToString(tag)}:\"{val}\"";
                    result.Add(escapedJson);
                }

            }
        }
        // Builds the JSON object by hand from pre-escaped "key":"value" pairs joined with commas;
        // with no pair it is "{}".
        return "{" + string.Join(",", result) + "}";
    }

    

    /// <summary>
    /// Places one field in the container inside its own Grid. Horizontal puts the label beside the
    /// control, Vertical stacks them, and FieldsWithPrompts drops the label and moves its text into
    /// the control. Any other layout value adds nothing, so the control sits in FieldsDict but is
    /// never shown.
    /// </summary>
    private void CreateLabelFieldGroup(VerticalStackLayout formContainer, Label label, IView entry)
    {
        // labelWidth must be an integer string because the Horizontal branch uses int.Parse. For
        // example, 120 gives a 120-unit label column and the rest of the width to the control.
        var width = _structure.Settings["labelWidth"];
        if(layout == "Horizontal")
        {
            var grid = new Grid
                        {
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(int.Parse(width)) },
                                new ColumnDefinition { Width = GridLength.Star }
                            }
                        };
            // An INFO field with an empty prompt spans both columns, so its text uses the full
            // width instead of sitting beside an empty label.
            if(label.Text == "" && entry is Label)
                    grid.AddWithSpan(entry, row: 0, column: 0, rowSpan: 1, columnSpan: 2);
            else
            {
                grid.Add(label, column: 0, row: 0);
                grid.Add(entry, column: 1, row: 0);
            }
            
            formContainer.Children.Add(grid);
            
        }


        if(layout == "Vertical"){
            var grid = new Grid
                        {
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height =GridLength.Auto }
                            }
                        };
            // This is the same case in stacked form: the info text takes both rows rather than
            // sitting under an empty label.
            if(label.Text == "" && entry is Label)
                grid.AddWithSpan(entry, row: 0, column: 0, rowSpan: 2, columnSpan: 1);
            else
            {
                grid.Add(label, row: 0, column: 0);
                grid.Add(entry, row: 1, column: 0);
            }
            
           
            formContainer.Children.Add(grid);

        }
        if( layout == "FieldsWithPrompts")
        {
            var grid = new Grid
                        {
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto }
                            }
                        };


            // Entry and Editor share InputView.Placeholder. DatePicker, Switch and INFO labels get
            // no prompt at all in this layout.
            if(entry is Entry || entry is Editor)
                (entry as InputView).Placeholder = label.Text;

            if(entry is Picker)
                (entry as Picker).Title = label.Text;


            
            // Only the control is added, so the prompt appears just as placeholder or title.
            grid.Add(entry, row: 0, column: 0);
            
           
            formContainer.Children.Add(grid);
        }
            
    }

    /// <summary>
    /// Returns null, and so no header, only when there is exactly one section and ShowSingleSection
    /// is "NO".
    /// </summary>
    private Label? CreateSection(string text)
    {

        // There is no need to show single section with title
        if (_structure.Sections.Count == 1 && _structure.Settings["ShowSingleSection"] == "NO")
            return null;

        // SecurityElement.Escape turns quotes, ampersands and angle brackets in the title into XML
        // entities, so they stay inside the Text attribute. LoadFromXaml then applies these
        // attributes to the new Label, and the parser restores the original text.
        string input = "<Label Text=\"" + SecurityElement.Escape(text) + "\" Padding=\"8\"  FontSize = \"16\" FontAttributes = \"Bold\" BackgroundColor=\"SteelBlue\" TextColor=\"White\" IsEnabled=\"True\" Margin=\"0,0,0,4\"/>";
        var label = new Label();
        label.LoadFromXaml(input);
        return label;
    }

    private Label CreateLabel(string text)
    {
        var width = _structure.Settings["labelWidth"];
        var escapedText = SecurityElement.Escape(text);

        // Horizontal labels take labelWidth as WidthRequest and are right-aligned next to their
        // control. The other variant has no width and is left-aligned above it.
        string input = $"<Label Text=\"{escapedText}\" WidthRequest=\"{width}\" Margin=\"0,4\" HorizontalTextAlignment = \"End\" VerticalTextAlignment=\"Center\" />";
        string input2 = "<Label Text=\"" + escapedText + "\"  Margin=\"0,4\" HorizontalTextAlignment = \"Start\" VerticalTextAlignment=\"Center\" />";

        // TextColor is set before loading. The XAML sets no colour, so this one stays, while
        // Padding is applied afterwards.
        var label = new Label
        {
            TextColor = new Color(64, 88, 124)
        };
        label.LoadFromXaml(orientation == "Horizontal" ? input : input2);
        label.Padding = new Thickness(6);
        return label;
    }

    private Entry CreateTextEntry(string? defaultValue)
    {

        try
        {
            string input = "<Entry HorizontalTextAlignment = \"Start\" Margin=\"2\" BackgroundColor=\"White\"/>";
            string input2 = "<Entry  Margin=\"2\" BackgroundColor=\"White\" />";

            var entry = new Entry
            {
                BindingContext = _viewModel
            };

            entry.LoadFromXaml(orientation == "Horizontal" ? input : input2);


            entry.HorizontalOptions = LayoutOptions.Fill;
            // A missing default becomes an empty string, so GetValues reads "" rather than null.
            entry.Text = defaultValue ?? "";
            entry.TextColor = new Color(21, 21, 21);
            entry.ReturnType = ReturnType.Done;
            // IsEditable is looked up on the view model assigned as BindingContext above.
            entry.SetBinding(Entry.IsEnabledProperty, "IsEditable");
            return entry;
        }
        catch (Exception)
        {
            throw;
        }
    }


    private Label CreateInfoEntry(string? defaultValue)
    {

        try
        {

            string input = "<Label Margin=\"0,4\" HorizontalTextAlignment = \"Start\" VerticalTextAlignment=\"Center\" BackgroundColor=\"White\" />";
            string input2 = "<Label Margin=\"0,4\" HorizontalTextAlignment = \"Start\" VerticalTextAlignment=\"Center\" BackgroundColor=\"White\" />";

            // Renders the default as HTML up to 20 lines. It binds nothing and has no branch in
            // SetValues or GetValues, so it only displays.
            var label = new Label
            {
                TextType = TextType.Html,
                MaxLines = 20,
                TextColor = new Color(64, 88, 124)
            };

            label.LoadFromXaml(orientation == "Horizontal" ? input : input2);
            label.Text = defaultValue ?? "";
            label.Padding = new Thickness(6);
            return label;
        }
        catch (Exception)
        {
            throw;
        }
    }


    private Editor CreateEditorEntry(string? defaultValue, int rows)
    {
        try
        {
            int rowHeight = 20;
            // Each row is 20 units high: rows 4 gives HeightRequest 80, and rows 0 gives a zero
            // height.
            string height = (rows * rowHeight).ToString();
            string input = "<Editor HorizontalTextAlignment = \"Start\"   Margin=\"2\" BackgroundColor=\"White\" HeightRequest=\"" + height + "\"/>";
            string input2 = "<Editor  Margin=\"2\" BackgroundColor=\"White\" HeightRequest=\"" + height + "\"/>";


            var editor = new Editor
            {
                BindingContext = _viewModel
            };
            editor.LoadFromXaml(orientation == "Horizontal" ? input : input2);
            editor.HorizontalOptions = LayoutOptions.Fill;
            editor.Text = defaultValue ?? "";
            editor.TextColor = new Color(21, 21, 21);
            editor.SetBinding(Editor.IsEnabledProperty, "IsEditable");
            return editor;
        }
        catch (Exception)
        {

            throw;
        }
    }

    private Entry CreateNumberEntry(string? defaultValue)
    {

        try
        {
            string input = "<Entry HorizontalTextAlignment = \"Start\"  Margin=\"2\" BackgroundColor=\"White\"/>";
            string input2 = "<Entry Margin=\"2\" BackgroundColor=\"White\"/>";
            var entry = new Entry
            {
                BindingContext = _viewModel
            };
            entry.LoadFromXaml(orientation == "Horizontal" ? input : input2);
            // Unlike CreateTextEntry the default may stay null, and GetValues then writes "".
            entry.Text = defaultValue;
            entry.TextColor = new Color(21, 21, 21);
            entry.ReturnType = ReturnType.Done;
            entry.SetBinding(Entry.IsEnabledProperty, "IsEditable");
            return entry;
        }
        catch (Exception)
        {

            throw;
        }
    }

    private Picker CreatePicker(string listName)
    {
        try
        {
            string input = "<Picker HorizontalTextAlignment = \"Start\"  Margin=\"2\" BackgroundColor=\"White\"/>";
            string input2 = "<Picker  Margin=\"2\" BackgroundColor=\"White\"/>";

            var picker = new Picker();
            picker.LoadFromXaml(orientation == "Horizontal" ? input : input2);
            // Items display their d property, while the value stored and matched is c.
            picker.ItemDisplayBinding = new Binding("d");
        
            // No BindingContext is set on the picker, so this indexer path and IsEditable resolve
            // against the context it inherits once placed in the form. The list name goes into the
            // path unquoted.
            picker.SetBinding(Picker.ItemsSourceProperty, "PickerLists[" + listName + "]");            
            picker.SetBinding(Picker.IsEnabledProperty, "IsEditable");
            return picker;
        }
        catch (Exception)
        {

            throw;
        }
    }

    private DatePicker CreateDatePicker()
    {
        try
        {
            string input = "<DatePicker  Margin=\"2\" BackgroundColor=\"White\"/>";
            string input2 = "<DatePicker  Margin=\"2\" BackgroundColor=\"White\"/>";

            var picker = new DatePicker();
            picker.LoadFromXaml(orientation == "Horizontal" ? input : input2);
                        
            // Picker.IsEnabledProperty is the IsEnabled property inherited from VisualElement, so
            // it also applies to a DatePicker.
            picker.SetBinding(Picker.IsEnabledProperty, "IsEditable");
            // Clearing the date here makes an untouched picker save as an empty string.
            picker.SetValue(DatePicker.DateProperty, null);

            return picker;
        }
        catch (Exception)
        {

            throw;
        }
    }

    private Switch CreateSwitchEntry()
    {

        try
        {
            string input = "<Switch Margin=\"2\" BackgroundColor=\"White\"/>";
            string input2 = "<Switch  Margin=\"2\" BackgroundColor=\"White\" />";

            var entry = new Switch
            {
                BindingContext = _viewModel
            };

            entry.LoadFromXaml(orientation == "Horizontal" ? input : input2);

            // Green when on, with a red thumb.
            entry.OnColor = Colors.Green;
            entry.ThumbColor = Colors.Red;

            entry.HorizontalOptions = LayoutOptions.Fill;
            // Starts off, so an untouched switch saves as "0".
            entry.IsToggled = false;
            entry.SetBinding(Switch.IsEnabledProperty, "IsEditable");
            return entry;
        }
        catch (Exception)
        {
            throw;
        }
    }
}
