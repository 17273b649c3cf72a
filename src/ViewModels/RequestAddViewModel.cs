/*
 * Builds a request-entry form at runtime from the "device_request" structure, shows only the
 * fields that fit the chosen request type, and submits the entered values before returning to the
 * request list. InitAddFormAsync must run first, with FormContainer already assigned, because the
 * form field stays null until then and both HideFields and the picker handler use it. The parsed
 * picker lists are exposed through PickerLists for binding. Errors in setup or submission are
 * shown as messages rather than thrown.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using norvinia.Model;
using norvinia.Services;
using norvinia.Views;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.ComponentModel;

namespace norvinia.ViewModels
{
    public partial class RequestAddViewModel : BaseViewModel
    {
        AppService appService;

        public ICommand InitAddForm { get; private set; }
        public ICommand AddRequest { get; private set; }
        public DynamicFormBuilder form;

        [ObservableProperty]
        private Dictionary<string, ObservableCollection<PopupListItem>> pickerLists;

        public VerticalStackLayout FormContainer { get; set; }

        [ObservableProperty]
        int requestState;

        public RequestAddViewModel(AppService appService)
        {
            this.appService = appService;
            InitAddForm = new Command(async () => await InitAddFormAsync());
            AddRequest = new Command(async () => await AddRequestAsync());
        }

        public async Task InitAddFormAsync()
        {
            try
            {
                var structure = new DynamicFormStructure(appService);
                await structure.Parse("device_request");
                PickerLists = structure.Lists;

                // Create fills FormContainer with the generated fields, and HideFields then leaves
                // only RequestType visible until a type is picked, after which the RequestType
                // picker drives visibility.
                form = new DynamicFormBuilder(structure, this);
                form.Create(FormContainer);
                HideFields();

                ((Picker)form.FieldsDict["RequestType"]).SelectedIndexChanged += requestType_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
        }

        void requestType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Everything is hidden first so fields from a previously selected type do not stay
            // visible when the user switches types.
            HideFields();
            PopupListItem selectedItem = (PopupListItem)(sender as Picker).SelectedItem;
            if (selectedItem != null)
            {
                List<string> list;
                // The "___LEAVE___" code shows DateStart, DateEnd and Remark; any other selected
                // code shows Remark and ResponseType. Clearing the selection leaves every field
                // except RequestType hidden.
                if (selectedItem.c == "___LEAVE___")
                {
                    list = new List<string>
                    {
                        "DateStart",
                        "DateEnd",
                        "Remark"
                    };
                }
                else
                {
                    list = new List<string>
                    {
                        "Remark",
                        "ResponseType"
                    };
                }

                foreach (string fieldName in list)
                    form.SetFieldVisibility(fieldName, true);
            }
        }

        void HideFields()
        {
            // RequestType is skipped so the user can always change the type.
            foreach (var field in form.FieldsDict)
                if (field.Key != "RequestType")
                    form.SetFieldVisibility(field.Key, false);
        }


        async Task AddRequestAsync()
        {
            // The busy flag stops a second tap from submitting the same request twice while the
            // first call is still running.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {

                var json = form.GetValues();
                // The values are wrapped as an N'...' literal with each single quote doubled, so a
                // value containing O'Neil is sent as N'O''Neil'. A null result from GetValues
                // becomes N''.
                await appService.GetResults("device_Employee_Claims_Add_210", $"N'{json?.Replace("'", "''")}'");
                // The refresh=true query asks the list page to reload so the new request appears.
                await Shell.Current.GoToAsync("//More/RequestView?refresh=true");
            }
            catch (Exception ex)
            {
                ShowMessage("error", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
