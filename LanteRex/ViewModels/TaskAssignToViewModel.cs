/*
 * Lets the user pick a user or group to assign a task to. Setting AssignToWorkerRequest sets
 * WorkerUserOrGroup, whose setter rebuilds TaskWorkers through GetTaskWorkers. GetTaskWorkers
 * reads AssignToWorkerRequest.CurrentWorker, so the request must be set before the worker list is
 * built. Assigning SelectedWorker runs ItemSelectedCommand, which moves the IsSelected mark to the
 * chosen worker. It then stores a plain AssignToWorker copy in TaskHelpers.SelectedWorker for the
 * previous page and navigates back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;

namespace LanteRex.ViewModels
{
    public class TaskAssignToViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private AssignToWorker _newTaskWorker;
        private ObservableCollection<AssignToWorkerCollection> _taskWorkers;
        private AssignToWorkerViewModel _selectedWorker;
        private bool _isBusy;
        private bool _noInternetAccess;

        public TaskAssignToViewModel()
        {
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
            // The priority names are copied once, when the view model is constructed.
            PriorityList = TaskHelpers.PriorityList;
        }

        private void OnMessageReceived(ActionMessages message)
        {           
            this.HandleMessages(message, () =>
            {
                if (message == ActionMessages.OnlineMode || message == ActionMessages.OfflineMode)
                {
                    NoInternetAccess = message == ActionMessages.OfflineMode;
                }
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        public string[] PriorityList { get; }

        public AssignToWorker NewTaskWorker
        {
            // When nothing is stored, each read returns a new placeholder with type None, id 0 and
            // an empty name; that placeholder is not kept in the field.
            get => _newTaskWorker ?? new AssignToWorker
            {
                WorkerType = (int)TaskMemberTypeEnum.None,
                WorkerId = 0,
                WorkerName = string.Empty
            };
            set
            {
                _newTaskWorker = value;
                RaisePropertyChanged(() => NewTaskWorker);
            }
        }

        public ObservableCollection<AssignToWorkerCollection> TaskWorkers
        {
            get => _taskWorkers;
            set
            {
                _taskWorkers = value;
                RaisePropertyChanged(() => TaskWorkers);
            }
        }

        public AssignToWorkerViewModel SelectedWorker
        {
            get => _selectedWorker;
            set
            {
                _selectedWorker = value;
                RaisePropertyChanged(() => SelectedWorker);
                // Every assignment runs the selection command, including an assignment of null,
                // which the command ignores. The property builds a new RelayCommand each time it
                // is read.
                ItemSelectedCommand.Execute(null);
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

        public ICommand ItemSelectedCommand => new RelayCommand(() =>
        {
            // The early return happens before the try block, so it does not navigate back and does
            // not touch TaskHelpers.
            if (IsBusy || SelectedWorker == null)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // In each section only the first selected entry is cleared, which holds while at
                // most one worker across all sections is marked.
                foreach (var workerGroup in TaskWorkers)
                {
                    var selectedWorker = workerGroup.FirstOrDefault(g => g.IsSelected);
                    if (selectedWorker != null)
                    {
                        selectedWorker.IsSelected = false;
                    }
                }

                SelectedWorker.IsSelected = true;
                RaisePropertyChanged(() => SelectedWorker);
                RaisePropertyChanged(() => SelectedWorker.IsSelected);
                RaisePropertyChanged(() => TaskWorkers);
            }
            finally
            {
                // These steps run even if clearing or marking throws. The picked worker is then
                // published and the page closes in every case that passes the guard.
                IsBusy = false;
                _lanteRexService.IsNavigatingBackFromDocumentView = true;
                // The view model's identifying fields are copied into a new AssignToWorker, so
                // TaskHelpers holds a model rather than the list item.
                TaskHelpers.SelectedWorker = new AssignToWorker
                {
                    WorkerType = SelectedWorker.WorkerType,
                    WorkerId = SelectedWorker.WorkerId,
                    WorkerName = SelectedWorker.WorkerName
                };
                _navigationService.GoBack();
            }
        });

        public override bool NoInternetAccess
        {
            get { return _noInternetAccess; }
            set
            {
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        private AssignToWorkerRequest _assignToWorkerRequest;
        public AssignToWorkerRequest AssignToWorkerRequest
        {
            get => _assignToWorkerRequest;
            set
            {
                _assignToWorkerRequest = value;
                RaisePropertyChanged(() => AssignToWorkerRequest);
                // Setting the request cascades into WorkerUserOrGroup and from there into a full
                // rebuild of TaskWorkers.
                WorkerUserOrGroup = AssignToWorkerRequest.UsersOrGroupToAssignTo;
            }
        }

        private AssignToWorker _workerUserOrGroup;
        public AssignToWorker WorkerUserOrGroup
        {
            get => _workerUserOrGroup;
            set
            {
                _workerUserOrGroup = value;
                RaisePropertyChanged(() => WorkerUserOrGroup);
                // Each change of the user/group source replaces TaskWorkers with a new grouped
                // collection.
                TaskWorkers = GetTaskWorkers();
            }
        }

        /// <summary>
        /// Builds sectioned list contents from the workers that TaskHelpers derives from
        /// WorkerUserOrGroup. Workers are wrapped in AssignToWorkerViewModel and sorted by
        /// WorkerType descending, so sections are created in that order. Each worker goes into the
        /// section matching its heading, and a section is created on first use. For example, two
        /// users and one group produce a USERS section with two entries and a GROUPS section with
        /// one.
        /// </summary>
        public ObservableCollection<AssignToWorkerCollection> GetTaskWorkers()
        {
            var result = new ObservableCollection<AssignToWorkerCollection>();

            try
            {
                IsBusy = true;

                var workers =
                    TaskHelpers.GetWorkerDetails(WorkerUserOrGroup)
                        .OrderByDescending(g => g.WorkerType)
                        .Select(w => new AssignToWorkerViewModel(w)).ToList();

                var currentWorker = AssignToWorkerRequest.CurrentWorker;
                foreach (var worker in workers)
                {
                    try
                    {
                        // A worker counts as current only when both id and type match, so a user
                        // and a group that share an id cannot both be marked.
                        worker.IsSelected = currentWorker != null && worker.WorkerId == currentWorker.WorkerId && currentWorker.WorkerType == worker.WorkerType;
                        // Group maps to "GROUPS" and User maps to "USERS". Any other type gets an
                        // empty heading, so all such workers share one untitled section.
                        var heading = ((TaskMemberTypeEnum) worker.WorkerType) == TaskMemberTypeEnum.Group ? "GROUPS" : ((TaskMemberTypeEnum) worker.WorkerType) == TaskMemberTypeEnum.User ? "USERS" : string.Empty;
                        var collection = result.FirstOrDefault(i => i.Heading == heading);
                        if (collection == null)
                        {
                            collection = new AssignToWorkerCollection
                            {
                                worker
                            };
                            collection.Heading = heading;
                            result.Add(collection);
                        }
                        else
                        {
                            collection.Add(worker);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one worker is written to the console and the loop goes on,
                        // leaving that worker out of the result.
                        Console.WriteLine(ex);
                    }
                }
            }
            finally
            {
                // IsBusy is cleared even if fetching or sorting the workers throws.
                IsBusy = false;
            }

            return result;
        }

        /// <summary>
        /// A section of the grouped list: the workers under one heading. WorkersList returns the
        /// collection itself, so bindings can reach the items through a named property.
        /// </summary>
        public class AssignToWorkerCollection : ObservableCollection<AssignToWorkerViewModel>
        {
            public string Heading { get; set; }
            public ObservableCollection<AssignToWorkerViewModel> WorkersList => this;
        }
    }
}
