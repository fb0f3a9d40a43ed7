/*
 * Lists the in-trays other than the signed-in user's own, grouped under a Groups heading and, when
 * the server version supports user in-trays, a Users heading. On appearing, GetItems shows cached
 * in-trays first. It goes to the server through GetListAsync only when the cache gives nothing to
 * show and a connection is available. Every assignment to ItemsCollection rebuilds the grouped
 * OtherIntrays through LoadIntrayData. Setting SelectedGroup runs ItemSelectedCommand, which opens
 * the chosen in-tray's documents page. IsBusy is shared, so a selection made while a load holds it
 * is ignored, and a load is skipped while another holds it.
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
using LanteRex.MobileService.Shared.Response;
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public class OtherIntraysViewModel : BaseViewModel
    {
        private readonly ILanteRexService _lanteRexService;
        private readonly INavigationService _navigationService;
        private readonly INotificationService _notificationService;
        private readonly IPlatformService _platformService;
        private ObservableCollection<IntrayProfile> _itemsCollection;
        private bool _isRefreshing;
        private bool _isBusy;
        private bool _isRefreshToReload;
        private IntrayProfile _selectedItem;
        private bool _noInternetAccess;
        private ObservableCollection<OtherIntraysCollection> _otherIntrays;

        public OtherIntraysViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        public string RefreshText => "No Intrays found";

        /// <summary>
        /// Builds a new command on each read that simply runs RefreshCommand, so a reload tap goes
        /// through the same GetListAsync path.
        /// </summary>
        public ICommand RefreshToReloadCommand => new RelayCommand(() => RefreshCommand.Execute(null));

        public override void OnAppearing()
        {
            // Clearing the selection runs ItemSelectedCommand through the setter, but that command
            // returns at once on null, so nothing navigates.
            SelectedGroup = null;
            base.OnAppearing();

            GetItems.Execute(null);

            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);
            // A null HasInternetAccess counts as no access, so the offline state stays on until a
            // check has reported access.
            NoInternetAccess = !(_lanteRexService.HasInternetAccess.HasValue && _lanteRexService.HasInternetAccess.Value);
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

        public ObservableCollection<IntrayProfile> ItemsCollection
        {
            get => _itemsCollection;
            set
            {
                _itemsCollection = value;
                RaisePropertyChanged(() => ItemsCollection);
                // Rebuilds the grouped OtherIntrays from the new list; ItemsCollection must not be
                // null here, as LoadIntrayData enumerates it.
                LoadIntrayData();
            }
        }

        /// <summary>
        /// Treats an in-tray as a group in-tray unless it is marked otherwise and the server
        /// version supports user in-trays; for example, a user in-tray on a server without that
        /// support maps to GroupIntray.
        /// </summary>
        private IntrayType GetIntrayType(IntrayProfile intrayProfile)
        {
            if (intrayProfile.IntrayType != IntrayType.GroupIntray && FeatureCompatibility.SupportsUserIntrays(
                _platformService.Settings.SessionInfo.ServerVersion))
            {
                return intrayProfile.IntrayType;
            }
            return IntrayType.GroupIntray;
        }

        private void LoadIntrayData()
        {
            OtherIntrays = new ObservableCollection<OtherIntraysCollection>();
            // Starts with the visible group in-trays and appends user in-trays after them only
            // when the server supports them, so when both kinds exist the Groups section is
            // created first.
            var intrays = new List<IntrayProfile>(ItemsCollection.Where(i => i.IntrayType == IntrayType.GroupIntray && ShowIntray(i).Equals(true)).ToList());
            if (FeatureCompatibility.SupportsUserIntrays(_platformService.Settings.SessionInfo.ServerVersion))
            {
                intrays.AddRange(ItemsCollection.Where(i => i.IntrayType == IntrayType.UserIntray && ShowIntray(i).Equals(true)));
            }

            // Skips the signed-in user's own in-tray; IsMyIntray matches on both the session user
            // id and the UserIntray type, so a group in-tray with that id still shows.
            foreach (var intray in intrays.Where(i => IsMyIntray(i).Equals(false)))
            {
                var intrayProfileType = GetIntrayType(intray);
                // Picks Groups for anything GetIntrayType maps to a group, Users for a user
                // in-tray, and an empty heading for any other type.
                var heading = intrayProfileType == IntrayType.GroupIntray ? OtherIntraysHeaders.Groups : intray.IntrayType == IntrayType.UserIntray ? OtherIntraysHeaders.Users : string.Empty;
                var collection = OtherIntrays.FirstOrDefault(i => i.Heading == heading);
                // This counts the in-trays of this type that are added, so not the signed-in user's
                // own.
                var intraysCount = intrays.Count(i => i.IntrayType == intrayProfileType && IsMyIntray(i).Equals(false));
                // ShowSeparator marks every in-tray except the last in its section. With three
                // groups, the first gets 3 > 1, true; the second gets 3 > 1 + 1, true; the third
                // gets 3 > 2 + 1, false. A section's lone item gets a separator only when intrays
                // holds nothing else.
                if (collection == null)
                {
                    intray.ShowSeparator = intraysCount > 1 || intraysCount == intrays.Count;
                    var newCollection = new OtherIntraysCollection { intray };
                    newCollection.Heading = heading;
                    OtherIntrays.Add(newCollection);
                }
                else
                {
                    intray.ShowSeparator = intraysCount > collection.OtherIntraysList.Count + 1;
                    collection.Add(intray);
                }
            }
        }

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
        /// A grouped list section: the collection itself holds the section's in-trays and Heading
        /// labels it. OtherIntraysList returns the same instance, so its Count is the section size
        /// used for separators.
        /// </summary>
        public class OtherIntraysCollection : ObservableCollection<IntrayProfile>
        {
            public string Heading { get; set; }
            public ObservableCollection<IntrayProfile> OtherIntraysList => this;
        }

        /// <summary>
        /// Fetches in-trays from the server, keeps those ShowIntray allows and assigns them to
        /// ItemsCollection, which regroups them; unlike the cache path in GetItems, the order is
        /// not sorted by name.
        /// </summary>
        private async Task GetListAsync()
        {
            // Guards against overlapping loads when refresh and initial load fire together, before
            // the finally block, which would end the running load's busy state.
            if (IsBusy)
                return;

            try
            {
                IsRefreshToReload = false;
                IsBusy = true;
                using (var commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var folderResponse = await commonUtils.GetOtherIntraysAsync();
                    if (!folderResponse.Success)
                    {
                        // On a failed response the previous ItemsCollection and groups stay as
                        // they were; the return still passes through the finally block.
                        folderResponse.ResolveFailure();
                        return;
                    }

                    ItemsCollection = new ObservableCollection<IntrayProfile>(folderResponse.Value
                        .Where(i => ShowIntray(i).Equals(true)));
                }
            }
            catch (Exception)
            {
                // Any exception here, including one from the grouping that runs inside the
                // ItemsCollection setter, is reported as a connection failure.
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
            finally
            {
                // Shows the reload prompt when no section was built, whether the load failed or
                // the server returned no visible in-trays.
                IsRefreshToReload = OtherIntrays == null || !OtherIntrays.Any();
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        private bool ShowIntray(IntrayProfile intray)
        {
            if (!FeatureCompatibility.SupportsUserIntrays(_platformService.Settings.SessionInfo.ServerVersion))
                return true;
            return intray.CanView;
        }

        private bool IsMyIntray(IntrayProfile intray)
        {
            var id = _platformService.Settings.SessionInfo.UserId;
            return intray.Id == id && intray.IntrayType == IntrayType.UserIntray;
        }

        /// <summary>
        /// Cached in-trays are sorted by name and grouped first; when that yields at least one
        /// section, the server is not contacted. Otherwise an offline device gets the reload prompt
        /// and an alert, and an online one loads from the server.
        /// </summary>
        public ICommand GetItems => new RelayCommand(async () =>
        {
            IsRefreshToReload = false;

            var connectionResult = _lanteRexService.CheckInternetAccess();
            // Only marks the offline state here; the alert waits until the cache has been tried,
            // so cached in-trays can still show offline.
            if (!connectionResult.Success)
                NoInternetAccess = true;

            using (var commonUtils = new CommonFunctions(_lanteRexService, _platformService))
            {
                var cacheResult = commonUtils.GetOtherIntraysFromCache();
                if (cacheResult.Success)
                {
                    ItemsCollection =
                        new ObservableCollection<IntrayProfile>(cacheResult.Value.OrderBy(i => i.Name));
                    if (OtherIntrays != null && OtherIntrays.Any())
                        return;
                }
            }

            if (!connectionResult.Success)
            {
                IsRefreshToReload = OtherIntrays == null || !OtherIntrays.Any();
                _notificationService.DisplayAlert(connectionResult);
                return;
            }

            await GetListAsync();
        });

        public ICommand RefreshCommand => new RelayCommand(async () => { await GetListAsync(); });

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

        public ICommand ItemSelectedCommand => new RelayCommand(() =>
        {
            // Ignored while a load holds IsBusy or when the selection has been cleared.
            if (IsBusy || SelectedGroup == null)
                return;
            try
            {
                IsBusy = true;
                _navigationService.NavigateTo(ViewModelLocator.OtherIntraysDocumentsPage, SelectedGroup);
            }
            finally
            {
                IsBusy = false;
            }
        });

        public override void OnDisappearing()
        {
            IsVisible = false;
            base.OnDisappearing();
            // Starts the same cache-first load that runs on appearing, without waiting for it
            // before unregistering below.
            GetItems.Execute(null);
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
        }

        private void OnActionMessageReceived(ActionMessages message)
        {
            // Passes messages to the shared HandleMessages helper with no page-specific action,
            // unlike the preferences page.
            this.HandleMessages(message);
        }
    }
}
