/*
 * Drives one server-defined form. InitFormAction parses the form structure by name, builds its
 * controls into FormContainer through DynamicFormBuilder, then loads the stored values for
 * FieldName. Save reads the controls back as text and sends it to the server, and CancelEdit
 * reloads the server values. FormContainer must be set before InitForm runs. LoadAction and
 * SaveAction use form, which is assigned only after a successful parse. IsBusy keeps loads and
 * saves from overlapping.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using norvinia.Model;
using norvinia.Services;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace norvinia.ViewModels
{
    public partial class DynamicViewModel : BaseViewModel
    {
        [ObservableProperty] bool isEditable;

        /// <summary>
        /// Option lists for picker fields, taken from the parsed structure; they are replaced as a
        /// whole on each InitFormAction.
        /// </summary>
        [ObservableProperty] Dictionary<string, ObservableCollection<PopupListItem>> pickerLists = [];

        [ObservableProperty] string formName;

        [ObservableProperty] string fieldName;

        [ObservableProperty] int isEnabled;

        private AppService appService;

        public ICommand InitForm { get; private set; }

        public ICommand BeginEdit { get; private set; }

        public ICommand CancelEdit { get; private set; }

        public ICommand Save { get; private set; }

        public VerticalStackLayout FormContainer { get; set; }

        DynamicFormBuilder form;

        public DynamicViewModel(AppService appService)
        {

            this.appService = appService;

            InitForm = new Command(async p => await InitFormAction((DynamicFormAttrs)p));

            BeginEdit = new Command(() => IsEditable = true);

            // Reloading from the server throws away unsaved edits before the form leaves edit
            // mode.
            CancelEdit = new Command(async () => { await LoadAction(); IsEditable = false; });

            Save = new Command(async () => await SaveAction());

        }

        public async Task InitFormAction(DynamicFormAttrs attrs)
        {
            if (!IsModuleAvailable("FORMS")) return;

            // Unlike LoadAction and SaveAction, this does not return when IsBusy is already set.
            IsBusy = true;

            FormName = attrs.Name;

            Title = attrs.Title;

            FieldName = attrs.Field;

            IsEnabled = attrs.IsEnabled;

            var structure = new DynamicFormStructure(appService);

            try
            {
                await structure.Parse(FormName);

                PickerLists = structure.Lists;            

                form = new DynamicFormBuilder(structure, this);
            
                form.Create(FormContainer);
            }
            catch (Exception ex)
            {
                ShowMessage("Error", ex.Message);
                // If parsing or building fails, the form gets no values and LoadAction is not
                // reached.
                return;
            }
            finally
            {
                // IsBusy must be cleared here, before LoadAction below, or LoadAction's busy check
                // would return without loading anything.
                IsBusy = false;
            }

            await LoadAction();
        }

             
        public async Task LoadAction()
        {
            if (!IsModuleAvailable("FORMS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {

                // A null result leaves the controls as they are.
                JObject jo = await GetServerValue(FieldName);

                if (jo != null)
                    form.SetValues(jo);

            }
            catch (Exception ex)
            {
                ShowMessage("Error", ex.Message);
            }
            finally
            {
                SetAllEntryTextColorsForIOS();

                IsRefreshing = false;
                IsBusy = false;
            }
        }

        async Task SaveAction()
        {
            if (!IsModuleAvailable("FORMS")) return;

            IsRefreshing = false;

            if (IsBusy) return;
            IsBusy = true;
            try
            {

                // Edit mode is switched off before the values are read, so controls are locked
                // even if the server call then fails.
                IsEditable = false;

                string properties = form.GetValues();

                await SetServerValue(FieldName, properties);

            }
            catch (Exception ex)
            {
                ShowMessage("Error", ex.Message);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }


        private async Task<JObject> GetServerValue(string fieldName)
        {
            // Single quotes are doubled so the field name fits inside one quoted literal argument,
            // for example O'Neil becomes 'O''Neil'.
            string result = await appService.GetResults("device_Employee_DynamicForm_Get", $"'{fieldName?.Replace("'", "''")}'");

            var results = JsonConvert.DeserializeObject<IEnumerable<JObject>>(result);
            // Only the first returned record is used. With no records, record is null, and reading
            // properties throws into the caller's catch.
            dynamic record = results.FirstOrDefault();

            // The record's properties member holds JSON text, which is parsed a second time into a
            // JObject.
            return JsonConvert.DeserializeObject<JObject>(record.properties.ToString());

        }


        private async Task SetServerValue(string fieldName, string strProperties)
        {

            // Both arguments are passed as quoted literals with single quotes doubled, and the
            // form JSON uses an N'' Unicode literal. The call's result is ignored.
            await appService.GetResults("device_Employee_DynamicForm_Set", $"'{fieldName?.Replace("'", "''")}', N'{strProperties?.Replace("'", "''")}'");


        }


        void SetAllEntryTextColorsForIOS()
        {
        }



    }
}
