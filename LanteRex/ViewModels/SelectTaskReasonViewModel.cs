/*
 * Shows the reasons available for a task action and passes the user's chosen reason on to the new
 * task form. Setting TaskToComplete copies its Reasons into a bindable list. Picking a reason
 * stores it on the task and navigates to the form page with that task. The no-internet flag
 * follows connection messages and is also refreshed from the service each time the page appears.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public class SelectTaskReasonViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private readonly IPlatformService _platformService;
        private TaskAction _taskToComplete;
        private bool _isBusy;
        private string _spinnerText;
        private bool _noInternetAccess;
        private ObservableCollection<string> _taskActionReasons;

        public SelectTaskReasonViewModel()
        {
            _navigationService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<INavigationService>();

            _lanteRexService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILanteRexService>();

            _platformService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IPlatformService>();

            // The reason is written onto the shared TaskAction before navigation, so the form page
            // receives it with the task.
            TaskActionReasonSelectedCommand = new RelayCommand<string>(reason =>
            {
                try
                {
                    IsBusy = true;
                    TaskToComplete.SelectedReason = reason;
                    _navigationService.NavigateTo(ViewModelLocator.NewTaskFormPage, TaskToComplete);
                }
                finally
                {
                    // Busy is cleared even if navigation throws.
                    IsBusy = false;
                }
            });

            // Registered once in the constructor, so connection changes update the flag even while
            // the page is hidden.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                switch (message)
                {
                    case ActionMessages.NoInternetAccess:
                    case ActionMessages.HasInternetAccess:
                        // Both messages map onto one flag: true for NoInternetAccess, false for
                        // HasInternetAccess.
                        NoInternetAccess = message == ActionMessages.NoInternetAccess;
                        break;
                }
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

        public ObservableCollection<string> TaskActionReasons
        {
            get => _taskActionReasons;
            set
            {
                _taskActionReasons = value;
                RaisePropertyChanged(() => TaskActionReasons);
            }
        }

        public TaskAction TaskToComplete
        {
            get => _taskToComplete;
            set
            {
                _taskToComplete = value;
                RaisePropertyChanged(() => TaskToComplete);
                // The setter dereferences the new task, so it must not be null, and its Reasons
                // become a fresh collection each time.
                TaskActionReasons = new System.Collections.ObjectModel.ObservableCollection<string>(_taskToComplete.Reasons);
            }
        }

        public string ReasonsTitle => StaticStrings.ReasonsTitle;

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public ICommand TaskActionReasonSelectedCommand { get; }

        public override void OnAppearing()
        {
            // A reason picked on an earlier visit is cleared whenever the page reappears, so
            // returning from the form starts with no reason chosen.
            if (TaskToComplete != null && !string.IsNullOrWhiteSpace(TaskToComplete.SelectedReason))
            {
                TaskToComplete.SelectedReason = string.Empty;
            }
            // When navigating back to the task action list, the rest of the appearance work,
            // including base.OnAppearing and the internet check, is skipped.
            if (TaskHelpers.IsNavigatingBackToTaskActionList)
            {
                return;
            }
            base.OnAppearing();

            // The flag is consumed once here, and the selected worker is cleared on that return.
            if (_lanteRexService.IsNavigatingBackFromDocumentView)
            {
                _lanteRexService.IsNavigatingBackFromDocumentView = false;
                TaskHelpers.SelectedWorker = null;
            }


            // Null or false from the service both count as no internet access.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue ||
                               !_lanteRexService.HasInternetAccess.Value;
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
    }
}
