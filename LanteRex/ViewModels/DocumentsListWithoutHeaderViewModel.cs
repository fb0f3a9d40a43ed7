/*
 * Runs a documents list screen shared by the recents page and the intray pages, chosen by the
 * parent page key passed to the constructor. Loads start in LoadFromCacheOrRefresh, which shows
 * files from TemporaryCache when a non-empty entry exists and otherwise runs RefreshCommand.
 * RefreshCommand checks connectivity, logs in if needed, fetches the files, writes intray results
 * back to the cache and tracks an analytics event. OnAppearing registers for messenger reloads and
 * OnDisappearing removes that registration. Setting SelectedDocument navigates at once, and the
 * NoInternetAccess setter reloads an empty list when connectivity returns.
 */
using System;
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
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanteRex.ViewModels
{
    public class DocumentsListWithoutHeaderViewModel : BaseViewModel
    {
        private readonly ILanteRexService _lanteRexService;
        private readonly INavigationService _navigationService;
        private FileItem _selectedDocument;
        private readonly INotificationService _notificationService;
        private readonly IPlatformService _platformService;
        private readonly string _parentPage;
        private IntrayProfile _currentIntray;
        private bool _isBusy;
        private bool _isRefreshing;
        private bool _isRepopulatingItems;
        private ObservableCollection<FileItem> _files = new ObservableCollection<FileItem>();
        private FileItem[] _documentsList;
        private bool _noInternetAccess;
        private bool _isRefreshToReload;
        /// <summary>
        /// True until the first refresh or recents cache load finishes; the recents cache is read
        /// only while it is set, so later recents loads go to the server.
        /// </summary>
        private bool _isFirstTime;

        /// <summary>
        /// Services come from the global SimpleIoc container and must be registered before
        /// construction; the load started here returns early for intray pages until
        /// UpdateCollectionName supplies an intray.
        /// </summary>
        public DocumentsListWithoutHeaderViewModel(string parentPage)
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            _parentPage = parentPage;
            _isFirstTime = true;

            RefreshOrLoadFromCache.Execute(null);

            IsVisible = true;
        }

        /// <summary>
        /// The show message reloads through the cache path; any other message on the recents page
        /// restores Files from the last server list, and leaves Files as it is if nothing has been
        /// fetched yet.
        /// </summary>
        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                if (message == ActionMessages.ShowDocumentListWithoutHeaderView)
                {
                    RefreshOrLoadFromCache.Execute(null);

                    return;
                }

                if (IsRecentDocumentsPage)
                {
                    if (_documentsList != null && _documentsList.Any())
                    {
                        Files = new(_documentsList);
                    }
                }
            });

        }

        /// <summary>
        /// Being offline is recorded but does not stop the cache lookup, so cached files can still
        /// appear without a connection; a cache miss falls through to RefreshCommand.
        /// </summary>
        private async void LoadFromCacheOrRefresh()
        {
            if (!_lanteRexService.CheckInternetAccess().Success)
            {
                NoInternetAccess = true;
            }

            // Intray pages need a named intray before anything loads; the recents page needs none.
            if (!IsRecentDocumentsPage && (_currentIntray is null || string.IsNullOrWhiteSpace(_currentIntray.Name)))
            {
                return;
            }
            if (IsIntrayDocumentsPage)
            {
                // The cache key depends on the server: with user intray support it is the folder
                // id, otherwise the id and type joined by an underscore, so Id 7 gives "7_"
                // followed by the type.
                var intrayDataId = _platformService.Settings.SessionInfo.ServerVersion.SupportsUserIntrays()
                    ? _currentIntray.FolderId.ToString()
                    : $"{_currentIntray.Id}_{_currentIntray.IntrayType}";
                // An empty cached list counts as a miss, so an intray whose cached list is empty
                // is fetched again.
                if (TemporaryCache.TryGetFrom(intrayDataId, out var cachedFiles) && cachedFiles.Any())
                {
                    IsRefreshing = false;
                    Files = new(cachedFiles);
                    IsRefreshToReload = !Files.Any();
                    RaisePropertyChanged(() => RefreshText);
                    RaisePropertyChanged(() => FooterText);

                    using var commonUtils = new CommonFunctions(_lanteRexService, _platformService);

                    // The event carries the file count and marks the view as served from cache.
                    await commonUtils.TrackEvent(_currentIntray.ToIntrayEvent(Files.Count), new CustomDefinitions
                    {
                        SourceDimension = string.Empty,
                        ViewTypeDimension = DocumentViewTypes.FromCache
                    });

                    return;
                }
            }
            else if (IsRecentDocumentsPage)
            {
                // Recent files come from the cache only on the first load, and each one is then
                // removed from that cache entry before the flag is cleared.
                if (_isFirstTime && TemporaryCache.TryGetFrom(ViewModelLocator.RecentsPageKey, out var recentFiles) && recentFiles.Any())
                {
                    IsRefreshing = false;
                    Files = new(recentFiles);
                    IsRefreshToReload = !Files.Any();
                    RaisePropertyChanged(() => RefreshText);
                    RaisePropertyChanged(() => FooterText);

                    foreach (var file in recentFiles)
                    {
                        TemporaryCache.RemoveFromCache(ViewModelLocator.RecentsPageKey, file);
                    }

                    _isFirstTime = false;

                    return;
                }
            }

            RefreshCommand.Execute(null);
        }

        /// <summary>
        /// Each read builds a new RelayCommand, so callers share no command state.
        /// </summary>
        public ICommand RefreshOrLoadFromCache => new RelayCommand(LoadFromCacheOrRefresh);

        /// <summary>
        /// IsBusy blocks overlapping refreshes; a second execution made while one is awaiting
        /// returns at once.
        /// </summary>
        public ICommand RefreshCommand => new RelayCommand(async () =>
        {
            if (IsBusy)
            {
                return;
            }
            // Same precondition as the cache path: intray pages need a named intray.
            if (string.IsNullOrWhiteSpace(_currentIntray?.Name) && !IsRecentDocumentsPage)
            {
                return;
            }

            // Holds any failure from the connectivity check, the login or the fetch, so that the
            // steps after the try block still run.
            Exception exception = null;

            try
            {
                IsBusy = true;
                IsRefreshToReload = false;

                var internetAccess = _lanteRexService.CheckInternetAccess();

                if (!internetAccess.Success)
                {
                    IsRefreshing = false;
                    NoInternetAccess = true;

                    _notificationService.DisplayAlert(internetAccess);
                }
                else
                {
                    // Prepared on the service before any network call in this branch.
                    _lanteRexService.SetupCancellationToken();

                    var result = await Authenticate();

                    IsRefreshToReload = false;

                    // A failed login shows its failure and leaves Files as it was.
                    if (!result.Success)
                    {
                        result.ResolveFailure();
                    }
                    else
                    {
                        await RefreshDocumentsListAsync();
                    }
                }
            }
            catch (Exception e)
            {
                exception = e;
            }

            // These reset after errors as well, so the pull-to-refresh spinner and the busy guard
            // are cleared.
            IsRefreshing = false;
            _isFirstTime = false;
            IsBusy = false;

            if (IsIntrayDocumentsPage && _currentIntray is not null && !string.IsNullOrWhiteSpace(_currentIntray.Name))
            {
                var intrayDataId = _platformService.Settings.SessionInfo.ServerVersion.SupportsUserIntrays()
                    ? _currentIntray.FolderId.ToString()
                    : $"{_currentIntray.Id}_{_currentIntray.IntrayType}";

                // Whatever Files holds afterwards is cached, so a failed fetch stores the list
                // that was already shown under this intray's key.
                TemporaryCache.AddToCache(intrayDataId, Files.ToList());

                using var commonUtils = new CommonFunctions(_lanteRexService, _platformService);

                await commonUtils.TrackEvent(_currentIntray.ToIntrayEvent(Files.Count), new CustomDefinitions
                {
                    SourceDimension = string.Empty,
                    ViewTypeDimension = DocumentViewTypes.Downloaded
                });
            }
            else if (IsRecentDocumentsPage)
            {
                using var commonUtils = new CommonFunctions(_lanteRexService, _platformService);

                // The recents page reports a count of 0 and no custom dimensions, unlike the
                // intray branch.
                await commonUtils.TrackEvent(_currentIntray.ToIntrayEvent(0));
            }

            // The empty-state flag and both texts are recomputed from the final Files, and
            // _isRepopulatingItems is cleared so a later reconnect can start another reload.
            IsRefreshToReload = !Files.Any();
            RaisePropertyChanged(() => RefreshText);
            RaisePropertyChanged(() => FooterText);
            _isRepopulatingItems = false;

            if (exception is not null)
            {
                // Shown only after the busy flags, the cache write and the analytics have run, so
                // a failed refresh still leaves the screen usable; a rethrow from this async void
                // command would end the app.
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
        });

        public bool IsRecentDocumentsPage => _parentPage == ViewModelLocator.RecentsPageKey;

        /// <summary>
        /// Both intray page keys share the intray cache and analytics paths.
        /// </summary>
        public bool IsIntrayDocumentsPage => _parentPage == ViewModelLocator.MyIntrayPageKey || _parentPage == ViewModelLocator.OtherIntraysDocumentsPage;

        public override bool NoInternetAccess
        {
            get => _noInternetAccess;
            set
            {
                //Checks if internet has returned and if nt files are not present

                if (value.Equals(false) && _noInternetAccess.Equals(true) && !Files.Any() && IsVisible && !_isRepopulatingItems)
                {
                    // Set before executing so that repeated false assignments during the refresh
                    // do not start more reloads; RefreshCommand clears it at the end.
                    _isRepopulatingItems = true;

                    RefreshCommand.Execute(null);
                }

                // Stored only after the check above, which compares against the previous value.
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Equal values return early, so repeated sets raise no change notification.
                if (_isBusy == value)
                {
                    return;
                }
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Cleared so that returning from a document leaves no row selected; a pending refresh
            // flag is reset before its one reload runs.
            SelectedDocument = null;

            if (FileItemHelper.RefreshRequired)
            {
                FileItemHelper.RefreshRequired = false;
                RefreshOrLoadFromCache.Execute(null);
            }

            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);

            // An unknown connectivity state (null) counts as offline; assigning false here can
            // trigger the reconnect reload in the setter.
            NoInternetAccess =
                !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;

            // A pending send request is consumed once: it is navigated to, then cleared.
            if (FileItemHelper.DocumentToSendRequest is not null)
            {
                GoToSendFileView();
            }
        }

        public override void OnDisappearing()
        {
            // Cleared first so that FileSelectedCommand and the reconnect reload do nothing while
            // the page is hidden; unregistering stops message-driven reloads.
            IsVisible = false;
            base.OnDisappearing();
            MessengerInstance.Unregister<ActionMessages>(this, OnMessageReceived);
        }

        private void GoToSendFileView()
        {
            _navigationService.NavigateTo(ViewModelLocator.AddFileModalPage, FileItemHelper.DocumentToSendRequest);
            FileItemHelper.DocumentToSendRequest = null;
        }

        /// <summary>
        /// Changing the intray starts a fresh cache-or-server load for it.
        /// </summary>
        public void UpdateCollectionName(IntrayProfile selectedIntray)
        {
            _currentIntray = selectedIntray;

            RefreshOrLoadFromCache.Execute(null);
        }

        public bool IsShowRecentDocumentsList => !IsRefreshToReload;

        public bool IsRefreshToReload
        {
            get => _isRefreshToReload;
            set
            {
                // Also raises IsShowRecentDocumentsList, which is the negation of this flag.
                _isRefreshToReload = value;
                RaisePropertyChanged(() => IsRefreshToReload);
                RaisePropertyChanged(() => IsShowRecentDocumentsList);
            }
        }

        public ICommand RefreshToReloadCommand => new RelayCommand(() =>
        {
            RefreshCommand.Execute(null);
        });

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged(() => IsRefreshing);
            }
        }

        /// <summary>
        /// Failures and exceptions are resolved here and Files is left unchanged, so
        /// RefreshCommand's catch does not see these; only success replaces both _documentsList and
        /// Files.
        /// </summary>
        private async Task RefreshDocumentsListAsync()
        {
            try
            {
                using var commonUtils = new CommonFunctions(_lanteRexService, _platformService);

                var filesResult = await commonUtils.GetFilesResponse(_currentIntray);

                if (!filesResult.Success)
                {
                    filesResult.ResolveFailure();

                    return;
                }

                _documentsList = filesResult.Value;
                Files = new ObservableCollection<FileItem>(filesResult.Value);
            }
            catch (Exception)
            {
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
        }

        public ObservableCollection<FileItem> Files
        {
            // Bindings never get null: a null field yields a new empty collection that is not
            // stored.
            get => _files ?? new ObservableCollection<FileItem>();
            set
            {
                _files = value;
                RaisePropertyChanged(() => Files);
            }
        }

        public string FooterText
        {
            get
            {
                // Empty on intray pages or with no files; 1 file gives "Last 1 file viewed" and 3
                // give "Last 3 files viewed".
                var fileCountText = Files.Count == 1 ? "file" : "files";

                if (!Files.Any() || !IsRecentDocumentsPage)
                {
                    return string.Empty;
                }

                return $"Last {Files.Count} {fileCountText} viewed";
            }
        }

        public string RefreshText => IsRecentDocumentsPage ? "No documents found" : "No Files to display";

        /// <summary>
        /// Invoked from the SelectedDocument setter, which already checks for null; the CanExecute
        /// delegate is not consulted on that path.
        /// </summary>
        public ICommand FileSelectedCommand => new Command(() =>
        {
            if (IsVisible)
            {
                IsBusy = true;
                // The request carries the document, the current intray and an analytics source:
                // the recents source, or one derived from the intray.
                _navigationService.NavigateTo(ViewModelLocator.DocumentPageKey,
                    new DocumentActionRequest
                    {
                        Document = SelectedDocument,
                        SourceIntray = _currentIntray,
                            SourceDimension = IsRecentDocumentsPage ? SourceRepo.RecentDocument : _currentIntray.GetSourceDimension()
                    });
                // Reset after navigating so the same row can be tapped again; the setter's null
                // check keeps this reset from navigating a second time.
                SelectedDocument = null;
                IsBusy = false;
            }
        }, () => SelectedDocument != null);

        public FileItem SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                _selectedDocument = value;
                RaisePropertyChanged(() => SelectedDocument);

                // Selecting a row navigates at once, while assigning null only clears the
                // selection.
                if (_selectedDocument is not null)
                {
                    FileSelectedCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Returns early when offline and skips login when the service already reports a successful
        /// one; otherwise LoginAsync runs on a thread-pool thread through Task.Run.
        /// </summary>
        private async Task<Result> Authenticate()
        {
            if (!_lanteRexService.CheckInternetAccess().Success)
            {
                NoInternetAccess = true;

                return PredefinedResults.NoInternetConnection;
            }

            if (_lanteRexService.HasLoggedInSuccessfully)
            {
                return PredefinedResults.Ok;
            }

            return await Task.Run(async () => await _lanteRexService.LoginAsync());
        }
    }
}
