/*
 * Backs a document-search screen. It loads a cabinet's preferred key indexes, builds a keyword or
 * index-value search request, runs the search against a local cache or the remote service, and
 * groups the returned items under headings for display. Setting SelectedCabinet clears old results
 * and reloads the key indexes, while choosing a key index or a document navigates away. The date
 * modal reports back through a messenger registration that lasts for one reply.
 * PerformSearchCommand fills RawSearchResults, calls PopulateSearchResults to rebuild
 * GroupedSearchResults, and then sets the flags the view binds to. Services come from SimpleIoc on
 * appearing and again before each reload or search, and the service fields stay null until one of
 * these runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Response;
using Result = LanteRex.Core.Models.Result;

namespace LanteRex.ViewModels
{
    /// <summary>
    /// Overrides IsBusy, NoInternetAccess and SpinnerText from BaseViewModel with local backing
    /// fields, so change notifications are raised from this class.
    /// </summary>
    public class SearchResultsViewModel : BaseViewModel
    {
        public Action ResetView;
        /// <summary>
        /// Set by the view and invoked with a null-conditional before the date modal opens, so it
        /// may stay unset.
        /// </summary>
        public Action UnfocusTextBox;
        public Action<bool> SearchBarFocusEvent;
        /// <summary>
        /// Option picked in the date modal. It is held until the next search copies it into
        /// SelectedSearchDateOption, which happens only while GetDateFromModal is true.
        /// </summary>
        private SearchDateOptions _modalSearchDateOption;
        private Cabinet _selectedCabinet;
        private INavigationService _navigationService;
        private ILanteRexService _lanteRexService;
        private IPlatformService _platformService;
        private FileItem _selectedDocument;
        private string _itemsFoundText;
        private bool _isBusy;
        private INotificationService _notificationService;
        private ObservableCollection<GroupedSearchResults> _groupedSearchResults;
        private ObservableCollection<PreferredIndexes> _keyIndexes;
        private bool _showKeyIndexes;
        private PreferredIndexes _selectedKeyIndex;
        private bool _showCancelButton;
        private bool _showSearchBarLabel;
        private string _placeholderText;
        private bool _isRefreshToReload;
        private bool _isRefreshing;
        private SearchRequest _searchRequest;
        private bool _showSearchResults;
        private bool _isMaxResultsReached;
        private bool _noInternetAccess;
        private bool _isKeywordSearch;
        private bool _isIndexValueSearch;
        private SearchDateOptions _selectedSearchDateOption;
        private bool _isSearchCompleted;
        private string _searchTerm;
        private string _spinnerText;
        private bool _isItemsNotFoundKeyWordSearch;
        private string _selectedIndexValue;
        private KeyIndexValue _selectedKeyIndexValue;
        private bool _isGetFromCache;
        private bool _getDateFromModal;

        /// <summary>
        /// ClearSearch only touches result state, so it can run here before any service has been
        /// fetched.
        /// </summary>
        public SearchResultsViewModel()
        {
            ShowSearchBarLabel = false;
            ShowSearchResults = false;
            PlaceholderText = "search";
            ClearSearch();
        }

        public ObservableCollection<PreferredIndexes> KeyIndexes
        {
            // A null backing field yields a fresh empty collection on each read, so callers can
            // use Any without a null check, but items added to that returned collection are not
            // kept.
            get => _keyIndexes ?? new ObservableCollection<PreferredIndexes>();
            set
            {
                _keyIndexes = value;
                RaisePropertyChanged(() => KeyIndexes);
            }
        }

        public bool ShowKeyIndexes
        {
            get => _showKeyIndexes;
            set
            {
                _showKeyIndexes = value;
                RaisePropertyChanged(() => ShowKeyIndexes);
            }
        }

        /// <summary>
        /// Set from focus changes and again at the end of every search.
        /// </summary>
        public bool ShowCancelButton
        {
            get => _showCancelButton;
            set
            {
                _showCancelButton = value;
                RaisePropertyChanged(() => ShowCancelButton);
            }
        }

        /// <summary>
        /// Resolves the services each time the page shows and registers for action messages.
        /// OnDisappearing unregisters, so the registration lives only while the page is visible.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

            // A null HasInternetAccess counts as no access, the same as false.
            NoInternetAccess = !(_lanteRexService.HasInternetAccess.HasValue
                                 && _lanteRexService.HasInternetAccess.Value);

            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);

            // FileItemHelper.PreviousPageIsModal is read through the type name, so it is shared
            // state; this page resets it after appearing.
            if (FileItemHelper.PreviousPageIsModal)
                FileItemHelper.PreviousPageIsModal = false;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // Leaves the selection empty so a later pick starts from null. Setting null does not
            // navigate.
            SelectedKeyIndex = null;

            // Removes the handler OnAppearing added, so CabinetDataDeleted messages are ignored
            // while the page is hidden.
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
        }

        /// <summary>
        /// Changing the cabinet wipes previous results and reloads its key indexes. With a null
        /// cabinet the reload falls through to RefreshCommand and a new search.
        /// </summary>
        public Cabinet SelectedCabinet
        {
            get => _selectedCabinet;
            set
            {
                _selectedCabinet = value;
                RaisePropertyChanged(() => SelectedCabinet);
                ClearSearch();
                RefreshToReloadCommand.Execute(null);
            }
        }

        public string PlaceholderText
        {
            get => _placeholderText;
            set
            {
                _placeholderText = value;
                RaisePropertyChanged(() => PlaceholderText);
            }
        }

        /// <summary>
        /// Same lookups as OnAppearing. Commands call it so the fields are set even if a command
        /// runs before the page has appeared.
        /// </summary>
        private void InitialiseServices()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        /// <summary>
        /// Example: focus lost on a keyword search with no results shown gives label true and
        /// cancel false, and shows key indexes only if KeyIndexes has items. Focus gained hides the
        /// label and key indexes and shows cancel.
        /// </summary>
        public void OnSearchBarFocusChanged(bool isFocused)
        {
            ShowSearchBarLabel = !isFocused && IsKeywordSearch && !ShowSearchResults;

            ShowCancelButton = isFocused || ( IsKeywordSearch && ShowSearchResults );

            ShowKeyIndexes = !isFocused && KeyIndexes.Any() && !ShowSearchResults;
        }

        public bool ShowSearchBarLabel
        {
            get => _showSearchBarLabel;
            set
            {
                _showSearchBarLabel = value;
                RaisePropertyChanged(() => ShowSearchBarLabel);
            }
        }

        /// <summary>
        /// A non-null value navigates to the key index values page, passing the chosen index;
        /// _navigationService must already be resolved.
        /// </summary>
        public PreferredIndexes SelectedKeyIndex
        {
            get => _selectedKeyIndex;
            set
            {
                _selectedKeyIndex = value;
                RaisePropertyChanged(() => SelectedKeyIndex);
                if (_selectedKeyIndex != null)
                    _navigationService.NavigateTo(ViewModelLocator.SearchKeyIndexValuesPage, _selectedKeyIndex);
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand, so nothing is shared between reads of this
        /// property.
        /// </summary>
        public ICommand RefreshToReloadCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (SelectedCabinet != null)
                    {
                        InitialiseServices();
                        using (var commonFunctions = new CommonFunctions(_platformService))
                        {
                            // CommonFunctions is disposed as soon as the key indexes have been
                            // read.
                            KeyIndexes = commonFunctions.GetKeyIndexesForCabinet( SelectedCabinet.Id );
                        }

                        ShowKeyIndexes = KeyIndexes.Any();

                        // Passes focused=true when there are no key indexes, so the cancel button
                        // shows and the label hides. With key indexes it passes false, which lets
                        // them show while no results are displayed.
                        OnSearchBarFocusChanged(!ShowKeyIndexes);
                    }
                    else
                    {
                        RefreshCommand.Execute( null );
                    }
                });
            }
        }

        /// <summary>
        /// Resets result state only. SearchRequest, SearchTerm and the date option are kept, so a
        /// later RefreshCommand can rerun the same request.
        /// </summary>
        public void ClearSearch()
        {
            if (GroupedSearchResults != null && GroupedSearchResults.Any())
                GroupedSearchResults.Clear();

            RawSearchResults = null;
            ItemsFoundText = string.Empty;
            IsItemsNotFoundKeyWordSearch = false;
            IsMaxResultsReached = false;
            ShowSearchResults = false;
        }

        public string RefreshText => "No items found.";

        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// IsIndexValueSearch is read as it stands before this assignment, and
        /// SetRequestForKeywordSearch updates the flag only afterwards. For index-value searches
        /// the key cabinetId_indexNn_indexValue restores the date option and keyword stored by a
        /// successful search. For example, cabinet 7, index 2 and value ABC give the key "7_2_ABC".
        /// </summary>
        public SearchRequest SearchRequest
        {
            get => _searchRequest;
            set
            {
                _searchRequest = value;

                if (_searchRequest != null)
                {
                    if (IsIndexValueSearch)
                    {
                        var args = SearchHelpers.GetIndexValueSearchArgs($"{_searchRequest.Cabinet.Id}_{_searchRequest.IndexNn}_{_searchRequest.IndexValue}");

                        SelectedSearchDateOption = args.SearchDateOptions;
                        SearchTerm = args.Keyword;
                        // The display name is written onto the request itself, so the request
                        // carries the label of the option chosen here.
                        _searchRequest.DateRangeDisplayName = SelectedSearchDateOption.DisplayName;
                    }
                    else
                    {
                        // A new UsedSearchArgs supplies the default date option for any search
                        // that is not by index value.
                        var args = new UsedSearchArgs();
                        SelectedSearchDateOption = args.SearchDateOptions;
                        _searchRequest.DateRangeDisplayName = SelectedSearchDateOption.DisplayName;
                    }
                }

                RaisePropertyChanged(() => SearchRequest);
            }
        }

        public KeyIndexValue SelectedKeyIndexValue
        {
            get => _selectedKeyIndexValue;
            set
            {
                _selectedKeyIndexValue = value;
                RaisePropertyChanged(() => SelectedKeyIndexValue);
            }
        }

        public bool ShowSearchResults
        {
            get => _showSearchResults;
            set
            {
                _showSearchResults = value;
                RaisePropertyChanged(() => ShowSearchResults);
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
        /// In keyword mode a new request is built from the cabinet and the term. Otherwise the
        /// existing request, which must be non-null, only takes the new keyword. The mode flags are
        /// then copied from the request, so the request decides the mode.
        /// </summary>
        public void SetRequestForKeywordSearch()
        {
            if (IsKeywordSearch)
                SearchRequest = SearchHelpers.GetKeywordSearchRequest( SelectedCabinet, SearchTerm);
            else
                SearchRequest.Keyword = SearchTerm;

            IsKeywordSearch = SearchRequest.IsKeywordSearch;
            IsIndexValueSearch = SearchRequest.IsIndexValueSearch;
        }

        public bool IsKeywordSearch
        {
            get => _isKeywordSearch;
            set
            {
                _isKeywordSearch = value;
                RaisePropertyChanged(() => IsKeywordSearch);
            }
        }

        public bool IsIndexValueSearch
        {
            get => _isIndexValueSearch;
            set
            {
                _isIndexValueSearch = value;
                RaisePropertyChanged(() => IsIndexValueSearch);

                // An index-value search hides the keyword label; clearing the flag does not show
                // it again.
                if(_isIndexValueSearch)
                    ShowSearchBarLabel = false;
            }
        }

        /// <summary>
        /// Assigning through the property runs the setter's date-option restore for index-value
        /// searches.
        /// </summary>
        public void SetRequestForIndexSearch(SearchRequest request)
        {
            SearchRequest = request;
        }

        /// <summary>
        /// Set on appearing from HasInternetAccess and again from a live check at the start of each
        /// search.
        /// </summary>
        public override bool NoInternetAccess
        {
            get => _noInternetAccess;
            set
            {
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        /// <summary>
        /// Set by callers before a search to allow a cached index-value result.
        /// PerformSearchCommand resets it after every run, so each cached read must be requested
        /// again.
        /// </summary>
        public bool IsGetFromCache
        {
            get => _isGetFromCache;
            set
            {
                _isGetFromCache = value;
                RaisePropertyChanged(() => IsGetFromCache);
            }
        }

        /// <summary>
        /// Copies the current term into the existing request before searching, so SearchRequest
        /// must be non-null here.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SearchRequest.Keyword = SearchTerm;
                    PerformSearchCommand.Execute(null);
                });
            }
        }

        /// <summary>
        /// Writes both the local field and the base property, so the base class and this getter
        /// hold the same text.
        /// </summary>
        public override string SpinnerText
        {
            get => _spinnerText;
            set
            {
                _spinnerText = value;
                base.SpinnerText = value;
                RaisePropertyChanged(() => SpinnerText);
            }
        }

        /// <summary>
        /// The lambda is async, so Execute returns at the first await and the rest runs later.
        /// IsBusy is set before that await, so a second Execute while a request is in flight
        /// returns at once.
        /// </summary>
        [SuppressMessage("ReSharper", "AsyncVoidLambda")]
        public ICommand PerformSearchCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    if (IsBusy)
                        return;

                    // searchSuccess decides whether finally stores search args and caches results.
                    // itemsFound and useCached feed the analytics event.
                    var searchSuccess = true;
                    var itemsFound = 0;
                    var useCached = false;

                    try
                    {
                        InitialiseServices();

                        // Hides old results and shows the spinner before any work, so the view
                        // does not show stale results while busy.
                        IsSearchCompleted = false;
                        ShowSearchResults = false;
                        IsRefreshToReload = false;
                        SpinnerText = "Searching...";
                        IsBusy = true;

                        if(IsIndexValueSearch)
                            ShowCancelButton = false;

                        // A failed internet check does not stop the search yet, because a cached
                        // index-value result can still be shown offline. A passed one clears the
                        // flag an earlier offline check left.
                        var internetCheck = _lanteRexService.CheckInternetAccess();
                        NoInternetAccess = !internetCheck.Success;
                        if (!internetCheck.Success)
                        {
                            _notificationService.DisplayAlert(internetCheck);
                        }

                        // The refresh indicator is shown only for index-value searches.
                        IsRefreshing = IsIndexValueSearch;

                        var itemDtos = new List<FileItemDto>();

                        // A date picked in the modal overrides the current option for this run.
                        // Finally resets GetDateFromModal.
                        if (GetDateFromModal)
                        {
                            SelectedSearchDateOption = _modalSearchDateOption;
                        }

                        SearchRequest.DateRangeDisplayName = SelectedSearchDateOption.DisplayName;
                        SearchRequest.Keyword = SearchTerm;

                        // The cache is consulted only when IsGetFromCache was set and the search
                        // is by index value.
                        if (IsGetFromCache && IsIndexValueSearch)
                        {
                            useCached = TemporaryCachedSearchResults.TryGet(SearchRequest, out itemDtos);
                        }

                        if (useCached)
                        {
                            RawSearchResults = itemDtos.ToArray();
                        }
                        else
                        {
                            // Only a live request needs the network. Returning inside try still
                            // runs finally, with searchSuccess false so nothing is stored or
                            // cached.
                            if (NoInternetAccess)
                            {
                                searchSuccess = false;
                                return;
                            }

                            // dateRange holds the from date at index 0 and the to date at index 1.
                            var dateRange = SearchHelpers.GetDateRange(SelectedSearchDateOption);

                            SearchRequest.FromDate = dateRange[0];
                            SearchRequest.ToDate = dateRange[1];

                            var apiRequestModel = new ApiRequestModel(
                                _platformService,
                                "SEARCH",
                                SearchRequest
                            );

                            _lanteRexService.SetupCancellationToken();
                            var searchResults = await _lanteRexService.GetApiResponseAsync(apiRequestModel);

                            if (!searchResults.Success)
                            {
                                searchResults.ResolveFailure();
                                searchSuccess = false;
                                // Drops the earlier search's results and count, so they are not
                                // shown as this search's outcome.
                                ClearSearch();
                                return;
                            }

                            // The payload is a JSON string. Its SearchResults become the raw items
                            // that are grouped below and later cached.
                            var getSearchResultsResponse =
                                JsonConvert.DeserializeObject<GetSearchResultsResponse>(searchResults.Value.Payload);

                            RawSearchResults = getSearchResultsResponse.SearchResults;
                        }

                        PopulateSearchResults();

                        // Counts distinct items across all groups using FileItem equality. For
                        // example, groups of 3 and 2 that share one item give 4.
                        itemsFound = GroupedSearchResults.SelectMany(l => l).Distinct().Count();

                        IsMaxResultsReached = SearchHelpers.IsMaxResultsReached(itemsFound);
                        ItemsFoundText = SearchHelpers.GetItemsFoundText(itemsFound);
                    }
                    catch (Exception)
                    {
                        // Any exception lands here, including one rethrown by
                        // PopulateSearchResults or a JSON error. It reports a connection failure
                        // and clears the results.
                        PredefinedResults.FailedToConnect.ResolveFailure();
                        searchSuccess = false;
                        ClearSearch();
                    }
                    finally
                    {
                        // Runs on every exit from try, including the early returns, so the busy
                        // and refresh indicators are reset each time.
                        IsRefreshing = false;
                        IsBusy = false;
                        // If the search returned offline before PopulateSearchResults, this reads
                        // the previous result collection, or an empty one when none was ever set.
                        IsRefreshToReload = !GroupedSearchResults.Any() && IsIndexValueSearch;
                        // Example: a keyword search with zero items sets this true and
                        // IsRefreshToReload false. An index-value search with zero items does the
                        // reverse.
                        IsItemsNotFoundKeyWordSearch = !GroupedSearchResults.Any() && IsKeywordSearch;

                        IsGetFromCache = false;
                        ShowSearchResults = true;
                        SpinnerText = string.Empty;
                        // Completion is flagged only for index-value searches.
                        IsSearchCompleted = IsIndexValueSearch;

                        // Cancel stays visible for any keyword search, but for an index-value
                        // search only when a term was entered.
                        ShowCancelButton = ( !string.IsNullOrEmpty(SearchTerm) && IsIndexValueSearch ) || IsKeywordSearch;

                        // Only a successful index-value search stores its date option and keyword
                        // under the key that the SearchRequest setter reads back. It also caches
                        // the raw results for later IsGetFromCache runs.
                        if (IsIndexValueSearch && searchSuccess)
                        {
                            SearchHelpers.SetIndexValueSearchArgs(
                                $"{SearchRequest.Cabinet.Id}_{SearchRequest.IndexNn}_{SearchRequest.IndexValue}",
                                new UsedSearchArgs
                                {
                                    SearchDateOptions = SelectedSearchDateOption,
                                    Keyword = SearchTerm
                                });

                            TemporaryCachedSearchResults.Add(SearchRequest, RawSearchResults);
                        }

                        // Sends one analytics event per search mode, with itemsFound as the value;
                        // the index-value event also records whether the results came from cache.
                        // These events are awaited inside finally, so GetDateFromModal is reset
                        // only after tracking finishes.
                        if (IsKeywordSearch)
                        {
                            using (var commonFunctions = new CommonFunctions(_lanteRexService, _platformService))
                            {
                                await commonFunctions.TrackEvent(new UserEvent
                                {
                                    Category = Categories.Search,
                                    Action = Actions.Keyword,
                                    Value = itemsFound
                                }, null);
                            }
                        }
                        else if (IsIndexValueSearch)
                        {
                            using (var commonFunctions = new CommonFunctions(_lanteRexService, _platformService))
                            {
                                await commonFunctions.TrackEvent(new UserEvent
                                {
                                    Category = Categories.Search,
                                    Action = Actions.Keyindex,
                                    Value = itemsFound
                                }, new CustomDefinitions
                                {
                                    ViewTypeDimension = useCached ? DocumentViewTypes.FromCache : DocumentViewTypes.Downloaded
                                });
                            }
                        }

                        // Reset last, so a date from the modal applies to one search.
                        GetDateFromModal = false;
                    }
                });
            }
        }

        /// <summary>
        /// Written by the SearchRequest setter and by the modal path. Its DisplayName is copied
        /// onto the request before each search.
        /// </summary>
        public SearchDateOptions SelectedSearchDateOption
        {
            get => _selectedSearchDateOption;
            set
            {
                _selectedSearchDateOption = value;
                RaisePropertyChanged(() => SelectedSearchDateOption);
            }
        }

        /// <summary>
        /// Stores the modal's choice, starts a search that applies it, then unregisters, so each
        /// registration made in ShowModifiedDatesModalCommand handles one reply. Unregistering runs
        /// once the search reaches its first await.
        /// </summary>
        public void OnSearchDateOptionChanged(SearchDateOptions selectedOption)
        {
            _modalSearchDateOption = selectedOption;
            GetDateFromModal = true;
            PerformSearchCommand.Execute(null);
            MessengerInstance.Unregister<SearchDateOptions>(this, OnSearchDateOptionChanged);
        }

        public bool GetDateFromModal
        {
            get => _getDateFromModal;
            set
            {
                _getDateFromModal = value;
                RaisePropertyChanged(() => GetDateFromModal);
            }
        }

        /// <summary>
        /// Registers for the modal's SearchDateOptions reply before navigating, and passes the
        /// current option as the navigation parameter.
        /// </summary>
        public ICommand ShowModifiedDatesModalCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    UnfocusTextBox?.Invoke();
                    MessengerInstance.Register<SearchDateOptions>(this, OnSearchDateOptionChanged);
                    
                    _navigationService.NavigateTo(
                        ViewModelLocator.SearchModifiedDateOptionsModalPage,
                        SelectedSearchDateOption);
                });
            }
        }

        public bool IsSearchCompleted
        {
            get => _isSearchCompleted;
            set
            {
                _isSearchCompleted = value;
                RaisePropertyChanged(() => IsSearchCompleted);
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

        /// <summary>
        /// Recomputed from the distinct item count after each search and reset by ClearSearch.
        /// </summary>
        public bool IsMaxResultsReached
        {
            get => _isMaxResultsReached;
            set
            {
                _isMaxResultsReached = value;
                RaisePropertyChanged(() => IsMaxResultsReached);
            }
        }

        public string ItemsFoundText
        {
            get => _itemsFoundText;
            set
            {
                _itemsFoundText = value;
                RaisePropertyChanged(() => ItemsFoundText);
            }
        }

        /// <summary>
        /// A non-null selection runs FileSelectedCommand, which navigates and then sets this back
        /// to null. That nested set raises the change but does not navigate again.
        /// </summary>
        public FileItem SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                _selectedDocument = value;
                RaisePropertyChanged(() => SelectedDocument);

                if (_selectedDocument != null)
                    FileSelectedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Navigates only while the page is visible; otherwise the selection stays set.
        /// SourceDimension records which search mode produced the document, and an index-value
        /// search takes precedence.
        /// </summary>
        public ICommand FileSelectedCommand => new RelayCommand(() =>
        {
            if (IsVisible)
            {
                IsBusy = true;

                _navigationService.NavigateTo(ViewModelLocator.DocumentPageKey, new DocumentActionRequest
                {
                    Document = SelectedDocument,
                    SourceIntray = null,
                    SourceDimension = IsIndexValueSearch ? SourceRepo.KeyIndexSearch : IsKeywordSearch ? SourceRepo.KeywordSearch : SourceRepo.Undefined
                });

                SelectedDocument = null;
                IsBusy = false;
            }
        }, () => SelectedDocument != null);

        /// <summary>
        /// Ungrouped items from the last search or cache hit, and null after ClearSearch. This
        /// array, not the groups, is what gets cached.
        /// </summary>
        public FileItemDto[] RawSearchResults { get; set; }

        public ObservableCollection<GroupedSearchResults> GroupedSearchResults
        {
            // Returns a fresh empty collection while unset, so Any is false before the first
            // search; items added to it are not kept.
            get => _groupedSearchResults ?? new ObservableCollection<GroupedSearchResults>();
            set
            {
                _groupedSearchResults = value;
                RaisePropertyChanged(() => GroupedSearchResults);
            }
        }

        /// <summary>
        /// Converts RawSearchResults into FileItems using the cabinet's group-by preference and
        /// sorts them. It then buckets them by upper-cased group title into a new collection.
        /// Groups appear in the order of each title's first item in the sorted list.
        /// </summary>
        private void PopulateSearchResults()
        {
            try
            {
                var hasResults = RawSearchResults != null && RawSearchResults.Any();
                // groupBy is null when no preference matches the request's cabinet, or when
                // SearchRequest is null.
                var groupBy = _platformService.Settings.GroupSearchByPreferences.FirstOrDefault(p =>
                    SearchRequest != null && p.CabinetId == SearchRequest.Cabinet.Id);

                var initialSearchResults = hasResults
                    ? new List<FileItem>(FileItemHelper.ConvertToFileItems(RawSearchResults, groupBy))
                    : new List<FileItem>();

                // Replaced rather than cleared, so bindings get a change notification for the new
                // collection.
                GroupedSearchResults = new ObservableCollection<GroupedSearchResults>();

                var sortedResult = FileItemHelper.SortResultsByIndex(initialSearchResults, groupBy);


                var currentItem = 0;
                var resultTotal = sortedResult.Count;
                // Precomputes each heading's total, so the separator rule below knows how many
                // items each group will end with.
                var groupHeaderData = sortedResult
                    .GroupBy(s => s.GroupHeader.Title.ToUpper())
                    .Select(grp => new GroupHeaderDataItem
                    {
                        Count = grp.Count(),
                        Header = grp.Key
                    })
                    .ToList();

                foreach (var nextFileItem in sortedResult)
                {
                    currentItem++;
                    var grpHeading = nextFileItem.GroupHeader.Title.ToUpper();
                    var found = GroupedSearchResults.FirstOrDefault(g =>
                        g.Heading.Equals(grpHeading, StringComparison.InvariantCultureIgnoreCase));
                    // Single expects exactly one matching heading and throws otherwise; the catch
                    // below rethrows that exception.
                    var headerCount = groupHeaderData.Single(g =>
                            g.Header.Equals(grpHeading, StringComparison.InvariantCultureIgnoreCase)).Count;

                    if (found == null)
                    {
                        // The first item of a new group is marked when its heading has more than
                        // one item in total, or when it is the last result overall. Example: with
                        // a total of 1 it is marked only if it is the last result overall.
                        nextFileItem.ShowSeparator = headerCount > 1 && headerCount > 1 || currentItem == resultTotal;

                        var newGroup = new GroupedSearchResults
                        {
                            nextFileItem
                        };
                        // Heading is set after the collection initializer, so FirstOrDefault can
                        // match this group for later items with the same title.
                        newGroup.Heading = grpHeading;
                        GroupedSearchResults.Add(newGroup);
                    }
                    else
                    {
                        // Marked when the heading total exceeds found.SearchResults.Count + 1, or
                        // for the final result. Example: total 3 and a count of 1 gives 3 > 2, so
                        // the item is marked.
                        nextFileItem.ShowSeparator =
                            headerCount > found.SearchResults.Count + 1 || currentItem == resultTotal;

                        found.Add(nextFileItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Written to the console and passed on, so the search fails instead of showing,
                // counting and caching partly filled groups.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// True after an index-value search ends with no groups; cleared when a search starts.
        /// </summary>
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
        /// True after a keyword search ends with no groups; reset by ClearSearch.
        /// </summary>
        public bool IsItemsNotFoundKeyWordSearch
        {
            get => _isItemsNotFoundKeyWordSearch;
            set
            {
                _isItemsNotFoundKeyWordSearch = value;
                RaisePropertyChanged(() => IsItemsNotFoundKeyWordSearch);
            }
        }
        /// <summary>
        /// Only CabinetDataDeleted triggers a reload of the key indexes here.
        /// </summary>
        private void OnActionMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                if (message == ActionMessages.CabinetDataDeleted)
                {
                    RefreshToReloadCommand.Execute(null);
                }
            });
        }

        public string SelectedIndexValue
        {
            get => _selectedIndexValue;
            set
            {
                _selectedIndexValue = value;
                RaisePropertyChanged(() => SelectedIndexValue);
            }
        }

        /// <summary>
        /// Copied into SearchRequest.Keyword at the start of every search and every RefreshCommand
        /// run.
        /// </summary>
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                _searchTerm = value;
                RaisePropertyChanged(() => SearchTerm);
            }
        }
    }
}
