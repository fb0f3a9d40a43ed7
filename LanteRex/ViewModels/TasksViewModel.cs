/*
 * Backs the task list page: it loads the user's tasks through CommonFunctions, shows them with a
 * count, and opens a task's detail page on selection. OnAppearing decides whether to reload. On
 * the first appearance, or on a return flagged by TaskHelpers, it clears the cached tasks and
 * refreshes; an invalidated cache also refreshes; otherwise the current list is kept.
 * RefreshCommand assigns MyTasks, whose setter derives HasTasks, IsMaxResultsReached and
 * TasksCount, and its finally block resets the busy and pull-to-refresh state. A
 * SwitchedToNormalMode message also triggers a refresh.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public class TasksViewModel : BaseViewModel
    {
        private bool _noInternetAccess;
        private string _tasksCount;
        private bool _isBusy;
        private bool _isRefreshToReload;

        private ObservableCollection<TaskInfo> _myTasks;
        private ILanteRexService _lanteRexService;
        private IPlatformService _platformService;
        private INavigationService _navigationService;

        private bool _hasTasks;
        private bool _isRefreshing;
        /// <summary>
        /// Stays true until the first refresh finishes, whether it succeeded or failed, so the
        /// first appearance always loads.
        /// </summary>
        private bool _isFirstTime;
        private bool _isMaxResultsReached;

        public TasksViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();

            _isFirstTime = true;

            // Registered once at construction rather than in OnAppearing.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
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

        public string TasksCount
        {
            get => _tasksCount;
            set
            {
                _tasksCount = value;
                RaisePropertyChanged(() => TasksCount);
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

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // An unknown connection state counts as no access.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;

            if (_isFirstTime || TaskHelpers.IsNavigatingBackToTasksPage)
            {
                // The flag is reset before refreshing, so one return from another page forces only
                // one reload.
                TaskHelpers.IsNavigatingBackToTasksPage = false;
                TemporaryCachedTasks.InvalidateCache();
                RefreshCommand.Execute(null);
            }
            else if (!TemporaryCachedTasks.IsCacheValid)
            {
                RefreshCommand.Execute(null);
            }
            else
            {
                // With a valid cache nothing is loaded; HasTasks is only re-derived from the tasks
                // already held.
                HasTasks = MyTasks.Any();
            }
        }

        void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () => 
            {
                // Besides the shared handling, a switch back to normal mode reloads the list.
                if (message == ActionMessages.SwitchedToNormalMode)
                {
                    RefreshCommand.Execute(null);
                }
            });
        }

        #region Properties
        public bool IsRefreshToReload
        {
            get => _isRefreshToReload;
            set
            {
                _isRefreshToReload = value;
                RaisePropertyChanged(() => IsRefreshToReload);
            }
        }

        public ObservableCollection<TaskInfo> MyTasks
        {
            get => _myTasks;
            set
            {
                _myTasks = value;
                RaisePropertyChanged(() => MyTasks);
                // HasTasks, IsMaxResultsReached and TasksCount are kept in step with the list only
                // through this setter. The assigned collection must not be null, since Any and
                // Count are read from it.
                HasTasks = MyTasks.Any();
                IsMaxResultsReached = TaskHelpers.IsMaxResultsReached(MyTasks.Count);
                TasksCount = TaskHelpers.GetTaskCountText(MyTasks.Count);
            }
        }

        public bool IsMaxResultsReached
        {
            get => _isMaxResultsReached;
            set
            {
                _isMaxResultsReached = value;
                RaisePropertyChanged(() => IsMaxResultsReached);
            }
        }

        public bool HasTasks
        {
            get => _hasTasks;
            set
            {
                _hasTasks = value;
                RaisePropertyChanged(() => HasTasks);
            }
        }

        /// <summary>
        /// Aliases RefreshCommand, so the empty-list prompt and pull-to-refresh run the same load.
        /// </summary>
        public ICommand RefreshToReloadCommand => RefreshCommand;
        public string RefreshText => "No tasks to display";
        #endregion Properties

        #region Commands
        public ICommand TaskSelectedCommand
        {
            get
            {
                // The tapped TaskInfo is passed as the navigation parameter to the task details
                // page.
                return new RelayCommand<TaskInfo>((t) =>
                {
                    _navigationService.NavigateTo(ViewModelLocator.TasksDetailsPageKey, t);
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // The async lambda runs as an async void handler, so Execute returns at the first
                // await and the flags below settle later.
                return new RelayCommand(async () =>
                {
                    IsBusy = true;
                    IsRefreshToReload = false;

                    try
                    {
                        using (CommonFunctions utils = new CommonFunctions(_lanteRexService, _platformService))
                        {
                            Result<System.Collections.Generic.IEnumerable<TaskInfo>> tasksResult = await utils.GetMyTaskInfoAsync();

                            // On failure the result reports its own error and the list keeps its
                            // previous contents; the finally block still runs after the return.
                            if (!tasksResult.Success)
                            {
                                tasksResult.ResolveFailure();
                                return;
                            }

                            MyTasks = new ObservableCollection<TaskInfo>(tasksResult.Value);
                        }
                    }
                    catch
                    {
                        // Any exception, including one from creating or disposing the helper, is
                        // reported as a connection failure.
                        PredefinedResults.FailedToConnect.ResolveFailure();
                    }
                    finally
                    {
                        IsBusy = false;
                        IsRefreshing = false;
                        // HasTasks reflects the last successful load, so a failed first load, with
                        // no list yet, shows the empty prompt.
                        IsRefreshToReload = !HasTasks;
                        _isFirstTime = false;
                    }
                });
            }
        }

        #endregion Commands
    }
}
