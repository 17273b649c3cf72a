/*
 * A popup for one roster day. It hands itself to the shared ProgramActionsViewModel so the view
 * model can reach it. SetStatus copies the day's date and its commitment and exclusion statuses
 * into that view model.
 */
using CommunityToolkit.Maui.Views;
using norvinia.ViewModels;

namespace norvinia.Views;

public partial class ProgramActionsView : Popup
{
    readonly ProgramActionsViewModel vm;

    public ProgramActionsView(ProgramActionsViewModel vm)
    {
        InitializeComponent();
        this.vm = vm;
        vm.actionsView = this;
        BindingContext = vm;
    }

    public void SetStatus(DateTime date, int commitmentStatus, int exclusionStatus)
    {
        vm.CalendarDate = date;
        vm.CommitmentStatus = commitmentStatus;
        vm.ExclusionStatus = exclusionStatus;
    }
}
