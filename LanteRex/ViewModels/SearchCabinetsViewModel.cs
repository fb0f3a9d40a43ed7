/*
 * Shows the list of filing cabinets and opens the search home view for the one the user picks. On
 * the first appearance, InitServices resolves the services from SimpleIoc and runs the refresh
 * command. On that first run, the command shows cabinets saved in platform settings if there are
 * any. Otherwise it checks internet access and starts the asynchronous folder load through
 * CommonFunctions. Once that first run ends, later appearances neither resolve services nor
 * refresh, so further loads come only from pull-to-refresh.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.Model;

namespace LanteRex.ViewModels
{
    public class SearchCabinetsViewModel : BaseViewModel
    {
        #region Fields
        private bool _isRefreshToReload;
        private Cabinet _selectedCabinet;
        private INavigationService _navigationService;
        private ILanteRexService _lanteRexService;
        private IPlatformService _platformService;
        private INotificationService _notificationService;
        /// <summary>
        /// _isFirstTime is cleared only in the refresh command's finally block. It gates service
        /// resolution in InitServices, and it lets the saved cabinets from settings be shown on the
        /// first refresh only.
        /// </summary>
        private bool _isBusy, _isRefreshing, _isFirstTime;
        private ObservableCollection<Cabinet> _cabinets;
        #endregion

        #region ClassMethods

        public SearchCabinetsViewModel()
        {
            _isFirstTime = true;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            InitServices();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the selection lets the same cabinet be picked again on return, and the null
            // guard in SelectedCabinet keeps this from navigating.
            SelectedCabinet = null;
        }

        /// <summary>
        /// The flag is not cleared here but by the refresh command, so both the resolution and the
        /// initial refresh run only on the first appearance.
        /// </summary>
        private void InitServices()
        {
            if (_isFirstTime)
            {
                _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
                _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
                _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
                _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

                RefreshCabinetsCommand.Execute(null);
            }
        }

        /// <summary>
        /// Each read of RefreshCabinetsCommand builds a new RelayCommand, so this alias returns a
        /// fresh command over the same refresh logic.
        /// </summary>
        public ICommand RefreshToReloadCommand => RefreshCabinetsCommand;

        async void RefreshCabinetsListAsync()
        {
            // A second refresh while one is in flight is dropped, not queued, before the finally
            // block, which would end the running refresh's busy state.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // GetCabinets is read after LoadFolderData has been given the folder data and
                // before the helper is disposed.
                using (var commonFunctions = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var folders = await commonFunctions.GetFoldersResponse();

                    if (!folders.Success)
                    {
                        folders.ResolveFailure();
                        // On a failed response, the previous cabinet list is left in place, and
                        // the finally block still clears the flags.
                        return;
                    }

                    commonFunctions.LoadFolderData(folders.Value);

                    Cabinets = new ObservableCollection<Cabinet>(commonFunctions.GetCabinets());
                }

                // This is sent only after a successful load.
                MessengerInstance.Send(ActionMessages.ReloadCabinetIndexes);
            }
            catch (Exception)
            {
                // Any exception from the fetch or the load is reported as a connection failure
                // instead of escaping this async void method.
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;

                // Cabinets never returns null, so after a failed first load this reads an empty
                // collection and shows the empty-list message.
                IsRefreshToReload = !Cabinets.Any();
            }
        }

        #endregion

        public ObservableCollection<Cabinet> Cabinets
        {
            // With no list set, a new empty collection is returned on each read and is not stored.
            get => _cabinets ?? new ObservableCollection<Cabinet>();
            set
            {
                _cabinets = value;
                RaisePropertyChanged(() => Cabinets);
            }
        }

        public string RefreshText => "No filing cabinets found";

        public bool IsRefreshToReload
        {
            get => _isRefreshToReload;
            set
            {
                _isRefreshToReload = value;
                RaisePropertyChanged(() => IsRefreshToReload);

                RaisePropertyChanged(() => RefreshText);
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

        public Cabinet SelectedCabinet
        {
            get => _selectedCabinet;
            set
            {
                _selectedCabinet = value;
                RaisePropertyChanged(() => SelectedCabinet);

                if (_selectedCabinet != null)
                {
                    _navigationService.NavigateTo(ViewModelLocator.SearchResultsHomeView, _selectedCabinet);
                }
            }
        }

        public ICommand RefreshCabinetsCommand => new RelayCommand(() =>
        {
            try
            {
                var checkInternet = _lanteRexService.CheckInternetAccess();
                var internetAccess = checkInternet.Success;

                // On the first run only, cabinets saved in settings are shown without a fetch. The
                // internet check runs before this so that NoInternetAccess reflects the current
                // state. Example: first appearance, two saved cabinets, offline, gives both
                // cabinets listed, NoInternetAccess set to true and no alert.
                if (_isFirstTime && _platformService.Settings.CabinetAndIndexes != null && _platformService.Settings.CabinetAndIndexes.Cabinets.Any())
                {
                    var localCabinetIndexes = _platformService.Settings.CabinetAndIndexes;

                    Cabinets = new ObservableCollection<Cabinet>(localCabinetIndexes.Cabinets);
                    NoInternetAccess = !internetAccess;
                    return;
                }

                IsRefreshToReload = false;

                // When offline with nothing cached to show, the refresh indicator stops and the
                // failed check result is shown as an alert.
                if (!internetAccess)
                {
                    IsRefreshing = false;
                    NoInternetAccess = true;

                    _notificationService.DisplayAlert(checkInternet);

                    return;
                }

                // This call is not awaited, so the finally block below runs once the load reaches
                // its first await, and the load method clears the busy and empty-list flags
                // itself.
                RefreshCabinetsListAsync();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
            finally
            {
                IsRefreshing = false;
                _isFirstTime = false;
            }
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
    }
}
