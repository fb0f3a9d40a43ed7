/*
 * Drives a modal page that lists intrays other than the current one, grouped under Groups and
 * Users headings, so the user can pick a target for moving a file or sending a local document.
 * DocumentRequest is expected to be set first, because it fixes SelectedFile, SourceIntray, the
 * page title, the button label and which command the action button runs. OnAppearing clears the
 * selection and runs GetItems, which loads from the cache or, when online, through GetListAsync.
 * Assigning ItemsCollection rebuilds OtherIntrays via LoadIntrayData, and setting SelectedGroup
 * runs ItemSelectedCommand, which marks one intray and sets CanExecute. Moving calls the service,
 * updates the caches and navigates back twice, while the send path posts IntraySelectedArgs
 * through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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

using static LanteRex.ViewModels.OtherIntraysViewModel;

namespace LanteRex.ViewModels
{
    public class OtherIntraysModalViewModel : BaseViewModel
    {
        /// <summary>
        /// Services come from SimpleIoc.Default in the constructor, so each interface must be
        /// registered before this view model is created.
        /// </summary>
        readonly ILanteRexService _lanteRexService;
        readonly INavigationService _navigationService;
        readonly INotificationService _notificationService;
        readonly IPlatformService _platformService;

        ObservableCollection<IntrayProfile> _itemsCollection;
        bool _isRefreshing;
        bool _isBusy;
        bool _isRefreshToReload;
        IntrayProfile _selectedItem;
        bool _noInternetAccess;
        ObservableCollection<OtherIntraysCollection> _otherIntrays;
        bool _canExecute;
        bool _showOtherIntrays;
        bool _isBusyMoving;
        string _movingToIntrayText;
        FileItem _selectedFile;
        IntrayProfile _sourceIntray;
        DocumentActionRequest _openDocumentRequest;
        ICommand _documentActionCommand;

        /// <summary>
        /// All commands are built here as closures over this instance. MoveToSelectedIntrayCommand
        /// and DoneSelectingOtherIntrayCommand are only enabled while SelectedGroup is set and
        /// CanExecute is true.
        /// </summary>
        public OtherIntraysModalViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

            // Pull-to-reload goes straight to RefreshCommand, so it always fetches from the
            // service and skips the cache step in GetItems.
            RefreshToReloadCommand = new RelayCommand(() => { RefreshCommand.Execute(null); });

            ItemSelectedCommand = new RelayCommand(() =>
            {
                // IsBusy is shared with GetListAsync, so a selection made while a load is running
                // is dropped. Setting SelectedGroup to null also lands here and returns at once.
                if (IsBusy || SelectedGroup == null)
                    return;
                try
                {
                    IsBusy = true;

                    // Clears any earlier flag first, so at most one intray per heading group stays
                    // marked.
                    UnSelectionIntrays();

                    SelectedGroup.IsSelected = true;

                    RaisePropertyChanged(() => SelectedGroup);
                    RaisePropertyChanged(() => SelectedGroup.IsSelected);
                    // Enables the action commands only once the chosen intray has been flagged as
                    // selected.
                    CanExecute = SelectedGroup.IsSelected;
                }
                finally
                {
                    IsBusy = false;
                }
            });

            GetItems = new RelayCommand(async () =>
            {
                IsRefreshToReload = false;
                
                // When offline, NoInternetAccess is raised, but the cache is still tried first, so
                // cached intrays can be shown without a connection.
                var result = _lanteRexService.CheckInternetAccess();

                if (!result.Success)
                {
                    NoInternetAccess = true;
                }

                using (CommonFunctions commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var intraysResult = commonUtils.GetOtherIntraysFromCache();

                    if (intraysResult.Success)
                    {
                        // Cached intrays are sorted by name here, while the list from GetListAsync
                        // keeps the service's order.
                        ItemsCollection = new ObservableCollection<IntrayProfile>(intraysResult.Value.OrderBy(i => i.Name));
                        // An empty cached list returns here without a network fetch and shows the
                        // reload prompt instead.
                        IsRefreshToReload = ItemsCollection == null || !ItemsCollection.Any();
                        return;
                    }
                }

                // Reached only when the cache lookup failed. Offline, the connectivity result is
                // shown as an alert; online, the list is fetched.
                if (!result.Success)
                {
                    IsRefreshToReload = ItemsCollection == null || !ItemsCollection.Any();
                    _notificationService.DisplayAlert(result);
                    return;
                }

                await GetListAsync();
            });

            RefreshCommand = new RelayCommand(async () => { await GetListAsync(); });

            CloseModalCommand = new RelayCommand(() =>
            {
                // For a move, the flag is set to false; for the send-local-document flow, it is
                // set to true.
                FileItemHelper.PreviousPageIsModal = !IsMoveToOtherIntray;
                _navigationService.GoBack();
            });

            MoveToSelectedIntrayCommand = new RelayCommand(async () =>
            {
                try
                {
                    IsBusyMoving = true;
                    ShowOtherIntrays = false;

                    // The label truncates long names: a 25-character name becomes its first 18
                    // characters plus "...". A name of 20 characters or fewer is shown in full.
                    string name = SelectedGroup.Name;
                    string intrayName= name.Length > 20 ? name.Substring(0, 18) + "..." : name;
                    MovingToIntrayText = "Moving file..." + Environment.NewLine + " to " + intrayName + " Intray";

                    using (CommonFunctions commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                    {
                        //Check internet connectivity
                        var connectivityResult = commonUtils.CheckInternetConnectivity();

                        // On failure the intray list is shown again so the user can retry or pick
                        // another target; the finally block still clears IsBusyMoving.
                        if (!connectivityResult.Success)
                        {
                            connectivityResult.ResolveFailure();
                            ShowOtherIntrays = true;
                            return;
                        }
                        
                        // For a group intray the full name is sent. For any other type only the
                        // text before the first space is sent, so "First Last" becomes "First".
                        var putRequestResult = await commonUtils
                            .MoveToIntrayResponse(new MobileService.Shared.Request.PutMoveToIntrayRequest
                            {
                                FileId = SelectedFile.FileId,
                                IntrayFolderId = SelectedGroup.FolderId,
                                IntrayName = SelectedGroup.IntrayType == MobileService.Shared.Response.IntrayType.GroupIntray ? SelectedGroup.Name : SelectedGroup.Name.Split(' ')[0]
                            });

                        if (!putRequestResult.Success)
                        {
                            // A predefined failure message is shown instead of the failure carried
                            // by putRequestResult.
                            PredefinedResults.FailedToMoveDocument.ResolveFailure();
                            ShowOtherIntrays = true;
                            return;
                        }

                        UnSelectionIntrays();
                        // The tracking call reads _openDocumentRequest.SourceDimension, so
                        // DocumentRequest must still be set at this point.
                        await commonUtils.TrackEvent(SelectedFile.ToDocumentEvent(MobileService.Shared.GoogleAnalytics.Classes.Actions.MoveIntray, _platformService), _openDocumentRequest.SourceDimension.ToCustomDefinition());

                        // The cache entry is keyed by the source folder id as a string. It is only
                        // touched when a source intray with a non-negative id is known and the
                        // target's type is defined.
                        if (SourceIntray != null && SourceIntray.FolderId >= 0 && SelectedGroup.IntrayType != MobileService.Shared.Response.IntrayType.Undefined)
                        {
                            TemporaryCache.RemoveFromCache($"{SourceIntray.FolderId}", SelectedFile);
                        }

                        FileItemHelper.RefreshRequired = true;

                        // CloseModalCommand sets PreviousPageIsModal to false (the intent is a
                        // move) and goes back once; the following GoBack then leaves the page
                        // beneath as well.
                        CloseModalCommand.Execute(null);
                        _navigationService.GoBack();
                    }
                }
                finally
                {
                    IsBusyMoving = false;
                }
            }, () =>
            {
                return SelectedGroup != null && CanExecute;
            });

            DoneSelectingOtherIntrayCommand = new RelayCommand(() =>
            {
                // Only the folder id of the chosen intray is posted; the receiver of
                // IntraySelectedArgs must work from that alone.
                MessengerInstance.Send(new IntraySelectedArgs { FolderId = SelectedGroup.FolderId });
                CloseModalCommand.Execute(null);
            }, () =>
            {
                return SelectedGroup != null && CanExecute;
            });

        }

        public ICommand RefreshToReloadCommand { get; }
        public ICommand ItemSelectedCommand { get; }
        public ICommand GetItems { get; }
        public ICommand RefreshCommand { get; }
        public ICommand CloseModalCommand { get; }
        public ICommand MoveToSelectedIntrayCommand { get; }
       
        public ICommand DoneSelectingOtherIntrayCommand { get; }
        /// <summary>
        /// Raises a change so the bound action button picks up whichever command the
        /// DocumentRequest setter assigns.
        /// </summary>
        public ICommand DocumentActionCommand
        {
            get => _documentActionCommand;
            set
            {
                _documentActionCommand = value;
                RaisePropertyChanged(() => DocumentActionCommand);
            }
        }


        /// <summary>
        /// Written by ItemSelectedCommand and read by the can-execute predicates of both action
        /// commands.
        /// </summary>
        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                RaisePropertyChanged(() => CanExecute);
            }
        }
        
        public ObservableCollection<OtherIntraysCollection> OtherIntrays
        {
            get => _otherIntrays;
            set
            {
                _otherIntrays = value;
                RaisePropertyChanged(() => OtherIntrays);
            }
        }

        /// <summary>
        /// Every assignment rebuilds the grouped OtherIntrays from scratch. The value must not be
        /// null, and SelectedFile must already be set, because LoadIntrayData reads both.
        /// </summary>
        public ObservableCollection<IntrayProfile> ItemsCollection
        {
            get => _itemsCollection;
            set
            {
                _itemsCollection = value;
                RaisePropertyChanged(() => ItemsCollection);
                LoadIntrayData();
            }
        }

        /// <summary>
        /// A non-group type is kept only when the server supports user intrays; otherwise every
        /// intray is treated as a group intray.
        /// </summary>
        MobileService.Shared.Response.IntrayType GetIntrayType(IntrayProfile intrayProfile)
        {
            return intrayProfile.IntrayType != MobileService.Shared.Response.IntrayType.GroupIntray
                   && _platformService.Settings.SessionInfo.ServerVersion.SupportsUserIntrays()
                ? intrayProfile.IntrayType
                : MobileService.Shared.Response.IntrayType.GroupIntray;
        }

        /// <summary>
        /// An intray is the user's own when its Id equals the session's UserId and its type is
        /// UserIntray.
        /// </summary>
        bool IsMyIntray(IntrayProfile intray)
        {
            int myUserId = _platformService.Settings.SessionInfo.UserId;
            return intray.Id == myUserId && intray.IntrayType == MobileService.Shared.Response.IntrayType.UserIntray;
        }

        /// <summary>
        /// Group intrays come first, followed by user intrays when the server supports them;
        /// intrays of any other type are dropped.
        /// </summary>
        void LoadIntrayData()
        {
            OtherIntrays = new ObservableCollection<OtherIntraysCollection>();
         
            var intrays = ItemsCollection.Where(i => i.IntrayType == MobileService.Shared.Response.IntrayType.GroupIntray).ToList();
            if (_platformService.Settings.SessionInfo.ServerVersion.SupportsUserIntrays())
            {
                intrays.AddRange(ItemsCollection.Where(i => i.IntrayType == MobileService.Shared.Response.IntrayType.UserIntray));
            }

            IntrayProfile myIntray = null;
            // The user's own intray is held back so it can be placed at the top of Users after the
            // loop.
            foreach (IntrayProfile item in intrays)
            {
                if (IsMyIntray(item))
                {
                    myIntray = item;
                    continue;
                }

                // The source intray starts out marked as selected.
                item.IsSelected = SourceIntray?.FolderId == item.FolderId;

                // When moving, the intray that already holds the file is left out; in the send
                // flow every intray is listed.
                if (SelectedFile.FolderId != item.FolderId || !IsMoveToOtherIntray)
                {
                    var type = GetIntrayType(item);
                    string heading = type == MobileService.Shared.Response.IntrayType.GroupIntray
                        ? OtherIntraysHeaders.Groups
                        : item.IntrayType == MobileService.Shared.Response.IntrayType.UserIntray
                            ? OtherIntraysHeaders.Users
                            : string.Empty;
                    var existing = OtherIntrays.FirstOrDefault(i => i.Heading == heading);
                    // Counts all intrays of this type in the filtered list, including any skipped
                    // above.
                    int intrayCountPerType = intrays.Count(i => i.IntrayType == type);
                    if (existing == null)
                    {   
                        // The separator rule hides it under the last item of a type. With three
                        // group intrays, the first gets true (3 > 1), the second gets true (3 > 1
                        // + 1), and the third gets false (3 > 2 + 1 fails).
                        item.ShowSeparator = intrayCountPerType > 1
                                             || intrayCountPerType == intrays.Count;

                        var collection = new OtherIntraysCollection { item };
                        collection.Heading = heading;
                        OtherIntrays.Add(collection);
                    }
                    else
                    {
                        item.ShowSeparator = intrayCountPerType > existing.OtherIntraysList.Count + 1;
                        existing.Add(item);
                    }
                }
            }

            // The user's own intray is added only when the file is not already in it, whatever the
            // intent.
            if (myIntray != null && SelectedFile.FolderId != myIntray.FolderId)
            {
                var exists = OtherIntrays.FirstOrDefault(i => i.Heading == OtherIntraysHeaders.Users);
                if (exists != null)
                {
                    // The Users heading exists here, so this is always true and the own intray
                    // sits first with a separator.
                    myIntray.ShowSeparator = OtherIntrays.Count(i => i.Heading == OtherIntraysHeaders.Users)>0;
                    exists.Insert(0, myIntray);
                }
                else
                {
                    // With no other user intrays, the own intray forms the Users group alone and
                    // keeps its existing ShowSeparator value.
                    var collection = new OtherIntraysCollection { myIntray };
                    collection.Heading = OtherIntraysHeaders.Users;
                    OtherIntrays.Add(collection);
                }
            }
        }

        public IntrayProfile SourceIntray
        {
            get => _sourceIntray;
            set
            {
                _sourceIntray = value;
                RaisePropertyChanged(() => SourceIntray);
            }
        }

        /// <summary>
        /// Every assignment, including null from OnAppearing, runs ItemSelectedCommand, so
        /// selecting from the view both marks the intray and updates CanExecute.
        /// </summary>
        public IntrayProfile SelectedGroup
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedGroup);
                ItemSelectedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Used by GetItems after a cache miss and by RefreshCommand. On success it replaces
        /// ItemsCollection, which regroups the list.
        /// </summary>
        async Task GetListAsync()
        {
            // This guard stops overlapping loads from pull-to-refresh and GetItems. It stands
            // before the finally block, so a skipped call leaves the running load's flags alone.
            if (IsBusy) return;
            try
            {
                IsRefreshToReload = false;
                IsBusy = true;

                using (CommonFunctions commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var result = await commonUtils.GetOtherIntraysAsync();

                    if (!result.Success)
                    {
                        result.ResolveFailure();
                        return;
                    }

                    // Assigning ItemsCollection triggers LoadIntrayData synchronously inside this
                    // try block, so its exceptions also end in the FailedToConnect message.
                    ItemsCollection = new ObservableCollection<IntrayProfile>(result.Value);
                }
            }
            catch (Exception)
            {
                // Any exception is reported as a connection failure; the finally block still
                // resets the busy and refresh flags.
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
            finally
            {
                // Shows the reload prompt whenever no intrays are loaded, whether the fetch failed
                // or returned none.
                IsRefreshToReload = ItemsCollection == null || !ItemsCollection.Any();
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Reads DocumentRequest.Intent, so DocumentRequest must be set before this is used by
        /// LoadIntrayData or CloseModalCommand.
        /// </summary>
        public bool IsMoveToOtherIntray
        {
            get => DocumentRequest.Intent == DocumentActionType.MoveDocumentBetweenIntrays;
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

        public override bool NoInternetAccess
        {
            get => _noInternetAccess;
            set
            {
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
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

        public bool IsRefreshToReload
        {
            get => _isRefreshToReload;
            set
            {
                _isRefreshToReload = value;
                RaisePropertyChanged(() => IsRefreshToReload);
            }
        }

        /// <summary>
        /// Clears the first selected intray in each heading group, then raises OtherIntrays so the
        /// list redraws. It needs OtherIntrays to have been built by LoadIntrayData.
        /// </summary>
        public void UnSelectionIntrays()
        {
            foreach (var group in OtherIntrays)
            {
                var selectedItem = group.FirstOrDefault(i => i.IsSelected);
                if (selectedItem != null)
                    selectedItem.IsSelected = false;
            }
            RaisePropertyChanged(() => OtherIntrays);
        }
        
        public string RefreshText => "No Intrays found";
       
        public string MovingToIntrayText
        {
            get => _movingToIntrayText;
            set
            {
                _movingToIntrayText = value;
                RaisePropertyChanged(() => MovingToIntrayText);
            }
        }
        /// <summary>
        /// Turned on while a move is in progress and off in its finally block, whatever the
        /// outcome.
        /// </summary>
        public bool IsBusyMoving
        {
            get => _isBusyMoving;
            set
            {
                _isBusyMoving = value;
                RaisePropertyChanged(() => IsBusyMoving);;
            }
        }

        /// <summary>
        /// Hidden during a move and shown again on failure or when the page appears.
        /// </summary>
        public bool ShowOtherIntrays
        {
            get => _showOtherIntrays;
            set
            {
                _showOtherIntrays = value;
                RaisePropertyChanged(() => ShowOtherIntrays);
            }
        }
        public string ActionButtonLabel { get; set; }
        public string PageTitle { get; set; }

        /// <summary>
        /// The setter copies the document and source intray out of the request, then picks the
        /// title, label and action command from its Intent. The default case leaves
        /// DocumentActionCommand as it was.
        /// </summary>
        public DocumentActionRequest DocumentRequest
        {
            get => _openDocumentRequest;
            set
            {
                _openDocumentRequest = value;
                SelectedFile = _openDocumentRequest?.Document;
                SourceIntray = _openDocumentRequest?.SourceIntray;
                RaisePropertyChanged(() => DocumentRequest);
                switch (DocumentRequest.Intent)
                {
                    case DocumentActionType.MoveDocumentBetweenIntrays:
                        PageTitle = "Move";
                        ActionButtonLabel = "Move To";
                        DocumentActionCommand = MoveToSelectedIntrayCommand;
                        break;

                    case DocumentActionType.SendLocalDocumentToIntray:
                        PageTitle = "Intray";
                        ActionButtonLabel = "Done";
                        DocumentActionCommand = DoneSelectingOtherIntrayCommand;
                        break;

                    default:
                        PageTitle = "Undefined action";
                        ActionButtonLabel = "Done";
                        break;
                }

                // PageTitle and ActionButtonLabel are plain auto-properties, so their changes are
                // raised here by hand.
                RaisePropertyChanged(() => PageTitle);
                RaisePropertyChanged(() => ActionButtonLabel);
            }
        }

        public FileItem SelectedFile
        {
            get => _selectedFile;
            set
            {
                _selectedFile = value;
                RaisePropertyChanged(() => SelectedFile);
            }
        }

        /// <summary>
        /// Clearing SelectedGroup first resets the selection. Its command returns early on null, so
        /// CanExecute keeps its previous value.
        /// </summary>
        public override void OnAppearing()
        {
            SelectedGroup = null;
            base.OnAppearing();
            if (FileItemHelper.PreviousPageIsModal)
            {
                FileItemHelper.PreviousPageIsModal = false;
            }
            ShowOtherIntrays = true;
            GetItems.Execute(null);
            // Registration here is paired with Unregister in OnDisappearing, so messages are
            // handled only while the page is shown.
            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);
        }

        public override void OnDisappearing()
        {
            IsVisible = false;
            base.OnDisappearing();
            // Clears the modal flag on every exit, even if a close command had set it to true.
            FileItemHelper.PreviousPageIsModal = false;
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
        }

        void OnActionMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () => 
            {
                // A privacy statement update closes this modal.
                if (message == ActionMessages.PrivacyStatementUpdated)
                {
                    CloseModalCommand?.Execute(null);
                }
            });
        }
    }
}
