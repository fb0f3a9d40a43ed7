/*
 * Backs a form for completing a task action that can start a new task, collecting worker, due
 * date, priority and comment. A caller passes the action to OnTaskToCompleteSelected, which fills
 * the form from it. It submits at once through OnDoneClicked unless a new-task window is to be
 * shown; otherwise the user submits through CompleteTaskCommand. OnDoneClicked sends a
 * TaskActionRequest through CommonFunctions and, depending on the outcome, pops several pages back
 * to the task list or just one. The worker is picked on another page, and OnAppearing reads the
 * choice from TaskHelpers.SelectedWorker when the service's IsNavigatingBackFromDocumentView flag
 * is set.
 */
using System;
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
using LanteRex.MobileService.Shared.Request;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.ViewModels
{
    public class NewTaskFormViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private readonly IPlatformService _platformService;

        private AssignToWorker _newTaskWorker;
        private DateTime? _newTaskDueBy;
        private string _newTaskPriority;
        private string _newTaskComment;
        private TaskAction _taskToComplete;
        private bool _isBusy;
        private string _spinnerText;
        private bool _showControls;
        private DateTime _minimumDate;
        private bool _noInternetAccess;
        private bool _hasLoaded;

        public NewTaskFormViewModel()
        {
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

            PriorityList = TaskHelpers.PriorityList;
            // This is set once, at construction: the same time of day, one day later. It is also
            // the fallback for NewTaskDueBy.
            MinimumDate = DateTime.Now.AddDays(1);

            // TaskToComplete must already be set, because its AssignTo list is sent to the picker
            // page along with the current worker or placeholder.
            SelectWorkerSelectedCommand = new RelayCommand(() =>
            {
                try
                {
                    IsBusy = true;

                    _navigationService.NavigateTo(ViewModelLocator.TaskAssignToPage,
                        new AssignToWorkerRequest
                        {
                            UsersOrGroupToAssignTo = TaskToComplete.AssignTo,
                            CurrentWorker = NewTaskWorker
                        });
                }
                finally
                {
                    IsBusy = false;
                }
            }, false);

            CompleteTaskCommand = new RelayCommand(() => OnDoneClicked().HandleResult(), false);

            ShowControls = true;
            // Messages are registered in the constructor rather than in OnAppearing.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                //Check for connectivity 
                if (message == ActionMessages.NoInternetAccess || message == ActionMessages.InternetAccessAvailable)
                    NoInternetAccess = message == ActionMessages.NoInternetAccess;
            });
        }

        public override bool NoInternetAccess
        {
            get => _noInternetAccess;
            set
            {
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        public string[] PriorityList { get; }

        public AssignToWorker NewTaskWorker
        {
            // The getter never returns null. When no worker is set, it returns a new placeholder
            // with WorkerId -1 and type None, which CanCompleteTask rejects and OnDoneClicked
            // treats as no worker chosen.
            get => _newTaskWorker ?? new AssignToWorker
                   {
                       WorkerType = (int)TaskMemberTypeEnum.None,
                       WorkerId = -1,
                       WorkerName = string.Empty
                   };
            set
            {
                _newTaskWorker = value;
                RaisePropertyChanged(() => NewTaskWorker);
                // CanCompleteTask depends on the worker, so its binding is refreshed here too.
                RaisePropertyChanged(() => CanCompleteTask);
            }
        }

        public DateTime? NewTaskDueBy
        {
            // An unset due date reads as MinimumDate, and setting it to null brings that fallback
            // back.
            get => _newTaskDueBy ?? MinimumDate;
            set
            {
                _newTaskDueBy = value;
                RaisePropertyChanged(() => NewTaskDueBy);
            }
        }

        public DateTime MinimumDate
        {
            get => _minimumDate;
            set
            {
                _minimumDate = value;
                RaisePropertyChanged(() => MinimumDate);
            }
        }

        public bool ShowControls
        {
            get => _showControls;
            set
            {
                _showControls = value;
                RaisePropertyChanged(() => ShowControls);
            }
        }

        public string NewTaskPriority
        {
            get
            {
                // An empty or whitespace priority is stored as "Normal" on read, without raising
                // PropertyChanged.
                if (string.IsNullOrWhiteSpace(_newTaskPriority))
                    _newTaskPriority = "Normal";
                return _newTaskPriority;
            }
            set
            {
                _newTaskPriority = value;
                RaisePropertyChanged(() => NewTaskPriority);
            }
        }

        public string NewTaskComment
        {
            get => _newTaskComment;
            set
            {
                _newTaskComment = value;
                RaisePropertyChanged(() => NewTaskComment);
            }
        }

        public TaskAction TaskToComplete
        {
            get => _taskToComplete;
            set
            {
                _taskToComplete = value;
                RaisePropertyChanged(() => TaskToComplete);
            }
        }

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Any exception while filling the form or submitting comes back as FailedToConnect. The
        /// Result from OnDoneClicked is not used, so success returns Ok.
        /// </summary>
        public async Task<Result> OnTaskToCompleteSelected(TaskAction taskToComplete)
        {
            IsBusy = true;

            try
            {
                TaskToComplete = taskToComplete;
                // For a group assignment the worker is cleared, so the placeholder shows and the
                // user has to choose.
                NewTaskWorker = TaskToComplete.NewTaskWorkerMustBeChosenFromGroup ? null : TaskToComplete.AssignTo;
                NewTaskDueBy = TaskToComplete.NewTaskDueBy;
                NewTaskPriority = TaskToComplete.NewTaskPriority;

                // Example: if StartANewTask and ShowStartTaskInstanceWindow are both true, the
                // form stays open. Any other combination submits immediately.
                if (!TaskToComplete.StartANewTask || !TaskToComplete.ShowStartTaskInstanceWindow)
                    await OnDoneClicked();
            }
            catch
            {
                return PredefinedResults.FailedToConnect;
            }
            finally
            {
                IsBusy = false;
            }

            return PredefinedResults.Ok;
        }

        /// <summary>
        /// Example: a worker with Id 7 and a type above None passes. The placeholder, with Id -1,
        /// fails.
        /// </summary>
        public bool CanCompleteTask => NewTaskWorker != null
                                       && NewTaskWorker.WorkerId > 0
                                       && NewTaskWorker.WorkerType > (int)TaskMemberTypeEnum.None;

        public ICommand CompleteTaskCommand { get; }

        /// <summary>
        /// The controls are hidden and a spinner shown while the action runs. The finally block
        /// restores them, including after the early return.
        /// </summary>
        public async Task<Result> OnDoneClicked()
        {
            try
            {
                IsBusy = true;
                SpinnerText = "Actioning Task...";
                ShowControls = false;

                using (var util = new CommonFunctions(_lanteRexService, _platformService))
                {
                    // Reading the property once keeps a single instance, since the getter builds a
                    // new placeholder on each read when no worker is set.
                    var taskWorker = NewTaskWorker;

                    // The worker is required only when the new-task window is shown. This failure
                    // is returned to the caller rather than shown here.
                    if(NewTaskWorker.WorkerId == -1 && TaskToComplete.StartANewTask && TaskToComplete.ShowStartTaskInstanceWindow)
                        return new Result
                        {
                            ErrorMessage = "User must be assigned", 
                            Success = false, 
                            Status = StatusCode.UserNotSelected
                        };
                    
                    var taskActionRequest = new TaskActionRequest
                    {
                        WorkerId = taskWorker.WorkerId,
                        TaskActionId = TaskToComplete.TaskActionId,
                        Priority = NewTaskPriority,
                        DueBy = NewTaskDueBy,
                        Comment = NewTaskComment,
                        WorkerType = taskWorker.WorkerType,
                        TaskInstanceId = TaskToComplete.TaskInstanceId,
                        Reason = TaskToComplete.SelectedReason
                    };

                    // There are three outcomes. A call failure is shown and the page stays. An
                    // unsuccessful server reply is shown, and the page navigates only if
                    // RequiresListRefresh is set. A success navigates.
                    var taskActionResult = await util.InvokeTaskActionAsync(taskActionRequest);

                    var okToNavigate = true;
                    if (!taskActionResult.Success)
                    {
                        taskActionResult.ResolveFailure();
                        okToNavigate = false;
                    }

                    else if (!taskActionResult.Value.IsSuccessful)
                    {
                        var result = new Result
                        {
                            ErrorMessage = taskActionResult.Value.ErrorMessage,
                            Status = StatusCode.FailedToActionTask
                        };
                        result.ResolveFailure();
                        okToNavigate = taskActionResult.Value.RequiresListRefresh;
                    }

                    if (okToNavigate)
                    {
                        TaskHelpers.IsNavigatingBackToTasksPage = true;

                        // With a selected reason, one more page is popped and the reason cleared,
                        // so four pages are popped in total instead of three.
                        if (!string.IsNullOrWhiteSpace(TaskToComplete.SelectedReason))
                        {
                            // Go back to task list
                            TaskToComplete.SelectedReason = string.Empty;
                            _navigationService.GoBack();
                        }

                        // Go back to task list
                        _navigationService.GoBack();

                        // Close list of actions
                        _navigationService.GoBack();

                        // Close actions for task
                        _navigationService.GoBack();
                    }
                    else if (_hasLoaded && !TaskToComplete.StartANewTask)
                    {
                        // The flag is set only when no reason was selected. OnAppearing on the
                        // page below reads it and pops itself too.
                        TaskHelpers.IsNavigatingBackToTaskActionList = string.IsNullOrWhiteSpace(TaskToComplete.SelectedReason);

                        if (!TaskHelpers.IsNavigatingBackToTaskActionList)
                            TaskToComplete.SelectedReason = string.Empty;
                        
                        _navigationService.GoBack();
                    }
                }
            }
            finally
            {
                SpinnerText = string.Empty;
                IsBusy = false;
                ShowControls = true;
            }

            return PredefinedResults.Ok;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Coming back from the worker selection page: take the chosen worker and clear the
            // shared slot so it is used only once.
            if (_lanteRexService.IsNavigatingBackFromDocumentView)
            {
                _lanteRexService.IsNavigatingBackFromDocumentView = false;
                NewTaskWorker = TaskHelpers.SelectedWorker;
                TaskHelpers.SelectedWorker = null;
            }

            // When the flag is set, this page pops itself as well, continuing the chain back to
            // the task action list.
            if (TaskHelpers.IsNavigatingBackToTaskActionList)
                _navigationService.GoBack();

            NoInternetAccess = (_lanteRexService.HasInternetAccess == null) 
                                || !_lanteRexService.HasInternetAccess.Value;

            // Because this is set only after the first appearance, a failed automatic submit from
            // OnTaskToCompleteSelected before the page is shown does not go back.
            _hasLoaded = true;
        }

        public override string SpinnerText
        {
            get => _spinnerText;
            set
            {
                _spinnerText = value;
                RaisePropertyChanged(() => SpinnerText);
            }
        }

        public ICommand SelectWorkerSelectedCommand { get; }
    }
}
