/*
 * Lists the actions available on a task and routes the one the user picks. A caller fills
 * TaskActions through SetTaskActions. A tap runs TaskActionSelectedCommand, which calls
 * OnTaskActionSelected. That method rejects unsupported actions, shows the action's prompt through
 * CommonFunctions, and then navigates either to reason selection or to the task form, passing the
 * action along. NoInternetAccess is set from the service when the page appears, and from
 * OnlineMode/OfflineMode messages after that.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public class TaskActionsViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private ObservableCollection<TaskAction> _taskActions;
        private readonly IPlatformService _platformService;
        private bool _noInternetAccess;

        public TaskActionsViewModel()
        {
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            // The command does not await the selection task; it hands the returned Task<Result> to
            // HandleResult.
            TaskActionSelectedCommand = new RelayCommand<TaskAction>(ta => OnTaskActionSelected(ta).HandleResult());
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                if (message == ActionMessages.OnlineMode || message == ActionMessages.OfflineMode)
                {
                    // Only the two connectivity messages change the flag: OfflineMode sets it to
                    // true and OnlineMode sets it to false.
                    NoInternetAccess = message == ActionMessages.OfflineMode;
                }
            });
        }

        public override bool NoInternetAccess
        {
            get { return _noInternetAccess; }
            set
            {
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        public override void OnAppearing()
        {
            // The base appearing logic is skipped when the user is coming back from a deeper page.
            if (!TaskHelpers.IsNavigatingBackToTasksPage && !TaskHelpers.IsNavigatingBackToTaskActionList)
            {
                base.OnAppearing();
            }

            // The back-to-action-list flag is consumed here, so the next normal appearance runs
            // the base logic again.
            if (TaskHelpers.IsNavigatingBackToTaskActionList)
            {
                TaskHelpers.IsNavigatingBackToTaskActionList = false;
            }

            // An unknown connectivity state (null) counts as offline, so only a definite true
            // leaves NoInternetAccess false.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;
        }

        public ObservableCollection<TaskAction> TaskActions
        {
            get { return _taskActions; }
            set
            {
                _taskActions = value;
                RaisePropertyChanged(() => TaskActions);
            }
        }

        public ICommand TaskActionSelectedCommand { get; }

        public async Task<Result> SetTaskActions(TaskAction[] actions)
        {
            // On an empty array TaskActions keeps whatever collection it held before.
            if (actions.Any())
            {
                TaskActions = new ObservableCollection<TaskAction>(actions);
            }

            return PredefinedResults.Ok;
        }

        public async Task<Result> OnTaskActionSelected(TaskAction taskAction)
        {
            if (!taskAction.IsActionSupported)
            {
                // An unsupported action stops here, before any prompt is shown.
                return PredefinedResults.TaskActionNotSupported;
            }

            using (var util = new CommonFunctions(_lanteRexService, _platformService))
            {
                var response = await util.DisplayPromptMessage(taskAction);
                // If the user declines or cancels the prompt, the method still returns Ok but does
                // not navigate.
                if (response.Value == ShowTaskPromptResponse.PromptMessageDeclineOrCancelled)
                {
                    return PredefinedResults.Ok;
                }
            }

            // Reason selection comes first only when a reason is required, reasons exist and none
            // is chosen yet. A required reason with an empty Reasons list goes straight to the
            // form.
            if (taskAction.IsReasonRequired && taskAction.Reasons.Any() && string.IsNullOrWhiteSpace(taskAction.SelectedReason))
            {
                _navigationService.NavigateTo(ViewModelLocator.SelectTaskReasonPage, taskAction);
            }
            else
            {
                _navigationService.NavigateTo(ViewModelLocator.NewTaskFormPage, taskAction);
            }

            return PredefinedResults.Ok;
        }
    }
}
