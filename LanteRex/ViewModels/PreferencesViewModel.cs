/*
 * Shows the preferred indexes for the preference type in PreferenceToConfigure, built by
 * CommonFunctions.GetPreferences. OnAppearing fills the list through InitPreferences and registers
 * for action messages. RefreshCabinetsCommand checks the connection and then starts
 * RefreshCabinetsListAsync, which downloads folders, loads them with LoadFolderData, rebuilds the
 * list and broadcasts refresh messages. Picking an entry through SelectedPreference opens the
 * index selection page for it. The IsBusy check at the start of RefreshCabinetsListAsync drops a
 * refresh while another is running.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public class PreferencesViewModel : BaseViewModel
    {
        private string _name;
        private ObservableCollection<PreferredIndexes> _preferredIndexes;
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private readonly INotificationService _notificationService;
        private readonly IPlatformService _platformService;
        private PreferredIndexes _selectedPreference;
        private PreferenceTypes _preferenceToConfigure;
        private bool _isRefreshing;
        private bool _noInternetAccess;
        private bool _isRefreshToReload;
        private bool _isBusy;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public PreferencesViewModel(INavigationService navigationService, ILanteRexService lanteRexService)
        {
            _lanteRexService = lanteRexService;
            _navigationService = navigationService;
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        /// <summary>
        /// Handles RefreshPreferredIndexes by rebuilding the list and RefreshDocuments by reloading
        /// FileItemHelper's preferred-index data; the callback does nothing for other messages.
        /// </summary>
        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                switch (message)
                {
                    case ActionMessages.RefreshPreferredIndexes:
                        InitPreferences();
                        return;
                    case ActionMessages.RefreshDocuments:
                        FileItemHelper.LoadPreferredIndexes();
                        FileItemHelper.LoadGroupSearchByPreferredIndexes();
                        FileItemHelper.LoadKeyIndexesPreferredIndexes();
                        break;
                }
            });
        }


        /// <summary>
        /// Both InitPreferences and RefreshCabinetsListAsync pass this to GetPreferences, so a
        /// change takes effect on the next load.
        /// </summary>
        public PreferenceTypes PreferenceToConfigure
        {
            get => _preferenceToConfigure;
            set
            {
                _preferenceToConfigure = value;
                RaisePropertyChanged(() => PreferenceToConfigure);
            }
        }

        public ObservableCollection<PreferredIndexes> PreferredIndexes
        {
            get => _preferredIndexes;
            set
            {
                _preferredIndexes = value;
                RaisePropertyChanged(() => PreferredIndexes);
            }
        }

        private void InitPreferences()
        {
            PreferredIndexes = new ObservableCollection<PreferredIndexes>();

            // GetPreferences runs synchronously, so IsBusy is raised and lowered within this one
            // call.
            IsBusy = true;
            using (var commonUtils = new CommonFunctions(_platformService))
                PreferredIndexes = commonUtils.GetPreferences(PreferenceToConfigure);
            IsBusy = false;

            var connectionResult = _lanteRexService.CheckInternetAccess();
            NoInternetAccess = !connectionResult.Success;
        }

        public override void OnAppearing()
        {
            _lanteRexService.SetupCancellationToken();

            InitPreferences();
            base.OnAppearing();
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
            // Overwrites the value InitPreferences just set from CheckInternetAccess; a null
            // HasInternetAccess counts as offline.
            NoInternetAccess = !(_lanteRexService.HasInternetAccess.HasValue && _lanteRexService.HasInternetAccess.Value);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            MessengerInstance.Unregister<ActionMessages>(this, OnMessageReceived);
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

        public PreferredIndexes SelectedPreference
        {
            get => _selectedPreference;
            set
            {
                _selectedPreference = value;
                RaisePropertyChanged(() => SelectedPreference);
                // Navigates on every non-null set; a list that clears its selection opens nothing.
                if (SelectedPreference != null)
                    _navigationService.NavigateTo(ViewModelLocator.SelectIndexesPageKey, SelectedPreference);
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

        /// <summary>
        /// A new command on each read that runs RefreshCabinetsCommand.
        /// </summary>
        public ICommand RefreshToReloadCommand => new RelayCommand(() => RefreshCabinetsCommand.Execute(null));

        #region RefreshCabinets

        /// <summary>
        /// This does not await the refresh; RefreshCabinetsListAsync resets IsRefreshing when the
        /// request ends.
        /// </summary>
        public ICommand RefreshCabinetsCommand => new RelayCommand(() =>
        {
            try
            {
                IsRefreshToReload = false;
                var connectionResult = _lanteRexService.CheckInternetAccess();
                // When offline, this stops the refresh indicator and shows an alert instead of
                // starting the request.
                if (!connectionResult.Success)
                {
                    IsRefreshing = false;
                    NoInternetAccess = true;
                    _notificationService.DisplayAlert(connectionResult);
                    return;
                }

                RefreshCabinetsListAsync();
            }
            catch (Exception e)
            {
                // Only exceptions thrown before RefreshCabinetsListAsync's first await reach here;
                // that method catches its own failures.
                Console.WriteLine(e);
                IsRefreshing = false;
            }
        });

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Raises a change only when the value actually differs.
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// An async void method, so callers cannot await it; it handles its own errors and resets
        /// IsRefreshing, IsBusy and IsRefreshToReload in finally whatever the outcome.
        /// </summary>
        private async void RefreshCabinetsListAsync()
        {
            // Drops a refresh while a cache load or another refresh is still running, before the
            // finally block below, which would end the running one's busy state.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                using (var commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var folderResponseResult = await commonUtils.GetFoldersResponse();
                    if (!folderResponseResult.Success)
                    {
                        // On failure the existing list stays, and the return still runs the
                        // finally block.
                        folderResponseResult.ResolveFailure();
                        return;
                    }

                    // The fetched folders are loaded before the list is rebuilt and before the
                    // messages below are sent.
                    commonUtils.LoadFolderData(folderResponseResult.Value);
                    PreferredIndexes = commonUtils.GetPreferences(PreferenceToConfigure);
                }

                // Sent on the default messenger, so any view model registered for these messages
                // reloads its data.
                Messenger.Default.Send(ActionMessages.RefreshPreferredIndexes);
                Messenger.Default.Send(ActionMessages.RefreshIndexesConfiguration);
            }
            catch (Exception)
            {
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
                // Relies on PreferredIndexes having been set, as InitPreferences does on
                // appearing; an empty list brings back the reload prompt.
                IsRefreshToReload = !PreferredIndexes.Any();
            }
        }

        #endregion
    }
}
