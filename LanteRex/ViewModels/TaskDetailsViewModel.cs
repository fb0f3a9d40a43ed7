/*
 * Shows one task's details and its comments. On the first appearance with SelectedTaskInfo set,
 * OnAppearing starts two loads without waiting for either. ItemSelectedCommand fetches the task
 * instance and sets key indexes from its first file. GetCommentsAsync fetches the comments and
 * sets the loading, failure and empty flags the page binds to. Assigning SelectedTaskInstance
 * recomputes IsOverDue, HasDescription and HasDueDate, and assigning KeyIndexes recomputes
 * HasKeyIndexes. Messenger registration in OnAppearing is paired with unregistration in
 * OnDisappearing. The action and file commands need the loaded instance, because they pass it or
 * its TaskAction to the next page.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
using LanteRex.MobileService.Shared.Request;

namespace LanteRex.ViewModels
{
    public class TaskDetailsViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private TaskDetails _selectedTaskInstance;
        private bool _isBusy;
        private bool _isTapped;
        private bool _hasData;
        private bool _noInternetAccess;
        /// <summary>
        /// Set in the constructor and cleared on the first load, so the task is fetched once per
        /// view model instance.
        /// </summary>
        private bool _isFirstTime;
        private bool _isOverDue;
        private bool _hasDescription;
        private ObservableCollection<string> _keyIndexes;
        private bool _hasKeyIndexes;
        private bool _hasDueDate;
        private readonly IPlatformService _platformService;
        private ObservableCollection<TaskComment> _taskInstanceComments;
        private bool _isGettingComments;
        private bool _isFailToGetComments;
        private bool _hasNoComments;
        private bool _hasComments;
        private bool _isMaxCommentsReached;
        private bool _isCommentsSupported;

        public bool HasData
        {
            get => _hasData;
            set
            {
                _hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }

        public bool HasDescription
        {
            get => _hasDescription;
            set
            {
                _hasDescription = value;
                RaisePropertyChanged(() => HasDescription);
            }
        }

        public TaskDetailsViewModel()
        {
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            _isFirstTime = true;
            // This reads SelectedTaskInstance, so it only works after ItemSelectedCommand has
            // loaded the details.
            ActionTaskCommand = new RelayCommand(() => _navigationService.NavigateTo(ViewModelLocator.TaskActionsPageKey,SelectedTaskInstance.TaskAction));
            ListFilesCommand = new RelayCommand(() => { _navigationService.NavigateTo(ViewModelLocator.TaskFilesPage, SelectedTaskInstance); });
            ReloadCommentsCommand = new RelayCommand(() =>
            {
                // The reload uses SelectedTaskInfo, the list entry, and not the loaded instance.
                // Comments can therefore be reloaded even when the detail fetch failed.
                GetCommentsAsync(SelectedTaskInfo);
            });
        }

        public ICommand ListFilesCommand { get; }

        public ICommand ActionTaskCommand { get; }

        public TaskDetails SelectedTaskInstance
        {
            get => _selectedTaskInstance;
            set
            {
                _selectedTaskInstance = value;
                RaisePropertyChanged(() => SelectedTaskInstance);
                // The three derived flags are recomputed from the new instance on every
                // assignment.
                IsOverDue = TaskHelpers.IsOverDue(SelectedTaskInstance);
                HasDescription = !string.IsNullOrWhiteSpace(SelectedTaskInstance.Description);
                HasDueDate = !string.IsNullOrWhiteSpace(SelectedTaskInstance.DueByHeader);
            }
        }

        /// <summary>
        /// Callers do not await this method. It sets its flags when the response arrives, so the
        /// page follows the load through IsGettingComments and the flags that come after it.
        /// </summary>
        public async void GetCommentsAsync(TaskInfo taskInfo)
        {
            using (var utils = new CommonFunctions(_lanteRexService, _platformService))
            {
                // The server version decides whether comments can be viewed. When it cannot, the
                // method returns before any comment state is touched.
                IsCommentsSupported = FeatureCompatibility.SupportsViewingTasksComments(_platformService.Settings.SessionInfo.ServerVersion);

                if (!IsCommentsSupported)
                {
                    return;
                }

                // All result flags are reset and the collection is emptied before the request, so
                // results from an earlier load never show during a reload.
                TaskInstanceComments = new ObservableCollection<TaskComment>();
                IsGettingComments = true;
                IsFailToGetComments = false;
                HasComments = false;
                HasNoComments = false;
                IsMaxCommentsReached = false;
                var response = await utils.GetTaskInstanceCommentsAsync(new GetTaskCommentsRequest
                {
                    TaskProcessInstanceId = taskInfo.TaskProcessInstanceId
                });

                // On failure the collection stays empty and IsMaxCommentsReached stays false.
                IsFailToGetComments = !response.IsSuccessful;
                if (response.IsSuccessful)
                {
                    TaskInstanceComments = new ObservableCollection<TaskComment>(response.TaskInstanceComments.Select(t => t.ToTaskComment()));
                    HasComments = TaskInstanceComments.Any();
                    IsMaxCommentsReached = response.IsMaxReached;
                }

                IsGettingComments = false;
                // The "no comments" state appears only after a successful empty response. For
                // example, success with 0 comments gives HasComments false and HasNoComments true.
                // A failed request gives IsFailToGetComments true and HasNoComments false.
                HasNoComments = !TaskInstanceComments.Any() && IsFailToGetComments.Equals(false);
            }
        }

        public bool HasDueDate
        {
            get => _hasDueDate;
            set
            {
                _hasDueDate = value;
                RaisePropertyChanged(() => HasDueDate);
            }
        }

        public bool IsOverDue
        {
            get => _isOverDue;
            set
            {
                _isOverDue = value;
                RaisePropertyChanged(() => IsOverDue);
            }
        }

        public TaskInfo SelectedTaskInfo { get; set; }

        /// <summary>
        /// Loads the full task instance for SelectedTaskInfo.Id through CommonFunctions, with
        /// IsBusy set for the duration. Every failure path navigates back, so the page is never
        /// left open without data.
        /// </summary>
        public async Task<Result> ItemSelectedCommand()
        {
            try
            {
                IsBusy = true;
                using (var utils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var response = await utils.GetMyTaskInstanceAsync(new GetTaskDetailsRequest
                    {
                        TaskInstanceId = SelectedTaskInfo.Id
                    });

                    // A failed call returns the service's own Result unchanged.
                    if (!response.Success)
                    {
                        _navigationService.GoBack();
                        return response;
                    }

                    // The server answered but flagged the task as having errors. The page closes,
                    // NoTaskData is broadcast, and the server's error message is returned with
                    // status TaskInstanceHasError.
                    if (response.Value.HasErrors)
                    {
                        _navigationService.GoBack();
                        MessengerInstance.Send(ActionMessages.NoTaskData);
                        return new Result
                        {
                            Success = false,
                            Status = StatusCode.TaskInstanceHasError,
                            ErrorMessage = response.Value.ErrorMessage
                        };
                    }

                    // This assignment runs the setter, which recomputes the overdue, description
                    // and due-date flags.
                    SelectedTaskInstance = response.Value;
                    HasData = SelectedTaskInstance != null;
                    if (HasData)
                    {
                        // Key indexes come only from the first file item; FirstOrDefault yields
                        // null when the task has no files.
                        var file = SelectedTaskInstance.FileItems.FirstOrDefault();
                        var indexes = utils.GetKeyIndexesForTaskDocument(file);
                        KeyIndexes = new ObservableCollection<string>(indexes);
                    }
                    else
                    {
                        KeyIndexes = new ObservableCollection<string>();
                    }

                }
            }
            catch
            {
                // Any exception, whether from the request or from processing the response, is
                // reported as FailedToConnect.
                _navigationService.GoBack();
                return PredefinedResults.FailedToConnect;
            }
            finally
            {
                IsBusy = false;
            }

            return new Result
            {
                Success = true
            };
        }

        public ICommand ReloadCommentsCommand { get; }

        public ObservableCollection<TaskComment> TaskInstanceComments
        {
            get => _taskInstanceComments;
            set
            {
                _taskInstanceComments = value;
                RaisePropertyChanged(() => TaskInstanceComments);
            }
        }

        public bool HasComments
        {
            get => _hasComments;
            set
            {
                _hasComments = value;
                RaisePropertyChanged(() => HasComments);
            }
        }

        public bool IsGettingComments
        {
            get => _isGettingComments;
            set
            {
                _isGettingComments = value;
                RaisePropertyChanged(() => IsGettingComments);
            }
        }

        public bool IsFailToGetComments
        {
            get => _isFailToGetComments;
            set
            {
                _isFailToGetComments = value;
                RaisePropertyChanged(() => IsFailToGetComments);
            }
        }

        public bool HasNoComments
        {
            get => _hasNoComments;
            set
            {
                _hasNoComments = value;
                RaisePropertyChanged(() => HasNoComments);
            }
        }

        public bool HasKeyIndexes
        {
            get => _hasKeyIndexes;
            set
            {
                _hasKeyIndexes = value;
                RaisePropertyChanged(() => HasKeyIndexes);
            }
        }

        public bool IsCommentsSupported
        {
            get => _isCommentsSupported;
            set
            {
                _isCommentsSupported = value;
                RaisePropertyChanged(() => IsCommentsSupported);
            }
        }

        public bool IsMaxCommentsReached
        {
            get => _isMaxCommentsReached;
            set
            {
                _isMaxCommentsReached = value;
                RaisePropertyChanged(() => IsMaxCommentsReached);
            }
        }

        public ObservableCollection<string> KeyIndexes
        {
            get => _keyIndexes;
            set
            {
                _keyIndexes = value;
                RaisePropertyChanged(() => KeyIndexes);
                // HasKeyIndexes follows each assignment, so it is only accurate when the whole
                // collection is replaced rather than changed in place.
                HasKeyIndexes = KeyIndexes.Any();
            }
        }

        public ICommand FileItemsSelectedCommand => new RelayCommand(() =>
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                IsTapped = true;
            }
            finally
            {
                IsBusy = false;
                IsTapped = false;
            }
        }, () =>
        {
            // The command can run only while neither flag is set.
            return !IsTapped && !IsBusy;
        });

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsTapped
        {
            get => _isTapped;
            set
            {
                _isTapped = value;
                RaisePropertyChanged(() => IsTapped);
            }
        }

        public override void OnAppearing()
        {
            // When the app is returning to the tasks list, this page does no work at all,
            // including messenger registration.
            if (TaskHelpers.IsNavigatingBackToTasksPage)
            {
                return;
            }

            base.OnAppearing();
            // Registering on every appearance matches the unregistration in OnDisappearing, so
            // messages are handled only while the page is shown.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
            // An unknown connectivity state (null) counts as offline, and only a definite true
            // clears the flag.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;
            // Later appearances, such as returning from the files or actions pages, reuse the data
            // already loaded.
            if (_isFirstTime && SelectedTaskInfo != null)
            {
                _isFirstTime = false;
                // The details task is handed to HandleResult without being awaited, so the comment
                // request starts alongside it.
                ItemSelectedCommand().HandleResult();
                
                GetCommentsAsync(SelectedTaskInfo);
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            MessengerInstance.Unregister<ActionMessages>(this, OnMessageReceived);
        }

        private void OnMessageReceived(ActionMessages message)
        {
            // No extra action is passed, so this class adds no connectivity handling of its own to
            // HandleMessages.
            this.HandleMessages(message, null);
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
    }
}
