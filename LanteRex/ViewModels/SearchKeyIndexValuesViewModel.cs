/*
 * Lists the recently used values for one key index and opens the search results for the value the
 * user picks. Setting SelectedKeyIndex runs the selection command, which resolves the services the
 * first time. If TemporaryCache holds values for that index, the command shows them. Otherwise it
 * requests recent values for the index's cabinet, caches them and lists them newest first.
 * Pull-to-refresh checks the service's last known internet state, drops the cache entry for the
 * index and reruns the same command. While the page is shown, the view model is registered for
 * ActionMessages and passes them to HandleMessages.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.Request;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.ViewModels
{
    public class SearchKeyIndexValuesViewModel : BaseViewModel
    {
        #region Fields

        private INavigationService _navigationService;
        private ILanteRexService _lanteRexService;
        private IPlatformService _platformService;
        private INotificationService _notificationService;
        private PreferredIndexes _selectedKeyIndex;
        private ObservableCollection<KeyIndexValue> _keyIndexValues;
        /// <summary>
        /// _isFirtTime gates only the service resolution in InitServices and is cleared there on
        /// the first call.
        /// </summary>
        private bool _isBusy, _isRefreshToReload, _isFirtTime;
        private KeyIndexValue _selectedIndexValue;
        private bool _noInternetAccess, _isRefreshing;

        #endregion

        public SearchKeyIndexValuesViewModel()
        {
            _isFirtTime = true;
        }

        public PreferredIndexes SelectedKeyIndex
        {
            get => _selectedKeyIndex;

            set
            {
                _selectedKeyIndex = value;
                RaisePropertyChanged("SelectedKeyIndex");

                // Every assignment reloads the list, even one that repeats the current value. A
                // null value only resolves the services, and it returns before the try block, so
                // no flags change.
                KeyIndexSelectedCommand.Execute(SelectedKeyIndex);
            }
        }

        public string RefreshText => $"No options available based on {Environment.NewLine}your recent activity";

        public ObservableCollection<KeyIndexValue> KeyIndexValues
        {
            get => _keyIndexValues ?? new ObservableCollection<KeyIndexValue>();
            set
            {
                _keyIndexValues = value;
                RaisePropertyChanged(() => KeyIndexValues);
            }
        }

        public KeyIndexValue SelectedIndexValue
        {
            get => _selectedIndexValue;
            set
            {
                _selectedIndexValue = value;
                RaisePropertyChanged(() => SelectedIndexValue);

                if (_selectedIndexValue != null)
                {
                    // The busy flag brackets only the navigation call, whose parameter is a search
                    // request built from the current key index and the picked value.
                    IsBusy = true;

                    _navigationService.NavigateTo(ViewModelLocator.SearchResultsPage, SearchHelpers.GetIndexValueSearchRequest(SelectedKeyIndex, SelectedIndexValue, string.Empty));

                    IsBusy = false;
                }
            }
        }

        public ICommand KeyIndexSelectedCommand => new RelayCommand<PreferredIndexes>(async selectedKeyIndex =>
        {
            // Services are resolved before the null check, so a null selection still resolves
            // them.
            InitServices();

            if (selectedKeyIndex == null)
            {
                return;
            }

            // The list is cleared first so that values of the previously selected index are not
            // shown while the new ones load.
            KeyIndexValues = new ObservableCollection<KeyIndexValue>();

            try
            {
                IsBusy = true;
                IsRefreshToReload = false;

                using (var commonFunctions = new CommonFunctions(_lanteRexService, _platformService))
                {
                    /*RETRIVE CACHED INDEX VALUES FOR INDEX*/
                    if (TemporaryCache.TryGetIndexValues(selectedKeyIndex, out var keyIndexValues))
                    {
                        // Returning from inside the try still runs the finally block, so the
                        // empty-list flag reflects the cached list.
                        KeyIndexValues = new ObservableCollection<KeyIndexValue>(keyIndexValues.OrderByDescending(d => d.LastUsedDate));

                        return;
                    }

                    /*IF CACHED VALUES NOT FOUND LETS CONFIRM REST VALUES*/
                    var request = new GetRecentIndexesRequest
                    {
                        FolderId = selectedKeyIndex.CabinetId,
                        IndexNn = selectedKeyIndex.Index
                    };

                    //WE NEED TO CONFIRM REQUEST TO GET INDEX VALUES
                    var indexValuesResponse = await commonFunctions.GetIndexValuesForCabinet(request);

                    // On a failure, nothing is cached and the list stays empty, so the finally
                    // block shows the empty-list message.
                    if (!indexValuesResponse.Success)
                    {
                        indexValuesResponse.ResolveFailure();
                        return;
                    }

                    // A null value list from the service becomes an empty list. Each item is
                    // tagged with the selected index's cabinet and index number, so the cached
                    // entries carry the folder and index they belong to.
                    keyIndexValues = indexValuesResponse.Value.KeyIndexValues == null
                        ? new List<KeyIndexValue>()
                        : indexValuesResponse.Value.KeyIndexValues
                        .Select(i => new KeyIndexValue
                        {
                            FolderId = selectedKeyIndex.CabinetId,
                            IndexNumber = selectedKeyIndex.Index,
                            IndexValue = i.IndexValue,
                            LastUsedDate = i.LastUsedDate
                        })
                        .ToList();

                    // The values are stored unsorted, and both the cache path and this path sort
                    // by LastUsedDate descending for display. For example, values last used at
                    // times 3, 1 and 5 are listed as 5, 3, 1.
                    TemporaryCache.AddIndexValuesToCache(selectedKeyIndex, keyIndexValues);

                    KeyIndexValues = new ObservableCollection<KeyIndexValue>(keyIndexValues.OrderByDescending(d => d.LastUsedDate));
                }
            }
            finally
            {
                // KeyIndexValues never returns null, so this works even when no list was assigned.
                // An empty list shows RefreshText in place of values.
                IsRefreshToReload = !KeyIndexValues.Any();

                IsRefreshing = false;
                IsBusy = false;
            }
        }, false);

        public ICommand RefreshToReloadCommand => new RelayCommand(() =>
        {
            // A null HasInternetAccess counts as offline, so only a known true value lets the
            // refresh go ahead.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;

            if (NoInternetAccess)
            {
                // IsRefreshing is cleared here because the selection command, which normally
                // clears it, is not run on this path.
                PredefinedResults.NoInternetConnection.ResolveFailure();
                IsRefreshing = false;
                return;
            }

            IsRefreshToReload = false;

            // Removing the cached entry first makes the rerun of the selection command request
            // values from the service instead of reusing the cached ones.
            TemporaryCache.RemoveIndexValuesFromCache(SelectedKeyIndex);
            KeyIndexSelectedCommand.Execute(SelectedKeyIndex);
        });

        public bool IsRefreshToReload
        {
            get => _isRefreshToReload;
            set
            {
                _isRefreshToReload = value;
                RaisePropertyChanged(() => IsRefreshToReload);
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

        private void InitServices()
        {
            if (_isFirtTime)
            {
                _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
                _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
                _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
                _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

                _isFirtTime = false;
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Reads _lanteRexService, which is only assigned once a key index has been selected
            // through KeyIndexSelectedCommand.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;
            // This is paired with the Unregister in OnDisappearing, so messages reach this view
            // model only while its page is shown.
            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);
        }

        private void OnActionMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message);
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

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the selected value lets the same value be picked again, and the null guard
            // in SelectedIndexValue keeps this from navigating.
            SelectedIndexValue = null;
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
        }
    }
}
