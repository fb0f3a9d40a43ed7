/*
 * Backs the settings tab: it shows the app and server versions and the signed-in user, and offers
 * sign-out plus commands that open the preference page for file name, group-search-by or key
 * indexes. Each time the page appears, and again on every SessionStateChanged message while it is
 * shown, UpdateSessionInfo checks connectivity, copies values from the stored session and saves
 * the settings. Message registration is paired between OnAppearing and OnDisappearing.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private readonly IPlatformService _platformService;
        private string _version;
        private bool _noInternetAccess;
        private string _serverVersion;
        private BaseProfile _userProfile;
        private bool _supportsKeyIndexes;
        private bool _isBusy;

        /// <summary>
        /// Services are resolved from the SimpleIoc default container.
        /// </summary>
        public SettingsViewModel(INavigationService nav, ILanteRexService svc)
        {
            _navigationService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<INavigationService>();

            _lanteRexService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILanteRexService>();

            _platformService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        private void OnActionMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                switch (message)
                {
                    case ActionMessages.SessionStateChanged:
                        UpdateSessionInfo();
                        break;
                }
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);

            // A blank app version is shown as the placeholder "{tbc}".
            Version = string.IsNullOrWhiteSpace(_platformService.AppVersion())
                ? "{tbc}"
                : _platformService.AppVersion();

            UpdateSessionInfo();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // remove unnecessary message receivers
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
        }

        /// <summary>
        /// Steps run in order: names are copied before FullName is raised and used for UserProfile,
        /// because FirstName, LastName and UserName are plain properties that raise no change
        /// notice themselves.
        /// </summary>
        private void UpdateSessionInfo()
        {
            IsBusy = true;

            // Runs on every refresh; a failed check sets NoInternetAccess.
            var internetCheckResult = _lanteRexService.CheckInternetAccess();
            NoInternetAccess = !internetCheckResult.Success;

            var session = _platformService.Settings.SessionInfo;

            // A blank server version is shown as "{tbc}", the same placeholder used for the app
            // version.
            ServerVersion = string.IsNullOrWhiteSpace(session.ServerVersion) ? "{tbc}" : session.ServerVersion;

            FirstName = session.FirstName;
            LastName = session.LastName;
            UserName = session.UserName;
            RaisePropertyChanged(() => FullName);

            UserProfile = new BaseProfile { Name = FullName };

            // Key-index support is derived from the server version stored in the session.
            SupportsKeyIndexes =
                FeatureCompatibility.SupportsKeyIndexes(_platformService.Settings.SessionInfo.ServerVersion);

            // Persists settings after each refresh.
            _platformService.Settings.SaveOtherSettings();

            IsBusy = false;
        }

        public bool SupportsKeyIndexes
        {
            get => _supportsKeyIndexes;
            set
            {
                _supportsKeyIndexes = value;
                RaisePropertyChanged(() => SupportsKeyIndexes);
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

        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        /// <summary>
        /// Each read of the property creates a new command. A sign-out that throws is shown as a
        /// failure, and the spinner ends either way.
        /// </summary>
        public virtual ICommand SignOutCommand => new RelayCommand(async () =>
        {
            IsBusy = true;
            SpinnerText = "Signing out...";
            try
            {
                await _lanteRexService.SignOutAsync();
            }
            catch (Exception)
            {
                // Any exception from sign-out is reported as a connection failure rather than
                // passed on.
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
            SpinnerText = string.Empty;
            IsBusy = false;
        });

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public BaseProfile UserProfile
        {
            get => _userProfile;
            set
            {
                _userProfile = value;
                RaisePropertyChanged(() => UserProfile);
            }
        }

        /// <summary>
        /// Each navigation command ignores taps while IsBusy is set, holds it during NavigateTo and
        /// clears it in finally; the PreferenceTypes value passed as parameter tells the shared
        /// preference page which preference to edit.
        /// </summary>
        public ICommand FileNameCommand => new RelayCommand<string>(item =>
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                _navigationService.NavigateTo(ViewModelLocator.PreferencePageKey, PreferenceTypes.FileName);
            }
            finally
            {
                IsBusy = false;
            }
        });

        public ICommand GroupSearchByCommand => new RelayCommand(() =>
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                _navigationService.NavigateTo(ViewModelLocator.PreferencePageKey, PreferenceTypes.GroupSearchBy);
            }
            finally
            {
                IsBusy = false;
            }
        });

        public ICommand ConfigureKeyIndexesCommand => new RelayCommand(() =>
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                _navigationService.NavigateTo(ViewModelLocator.PreferencePageKey, PreferenceTypes.KeyIndexes);
            }
            finally
            {
                IsBusy = false;
            }
        });

        /// <summary>
        /// Falls back in order: both names joined by a space, then the first name alone, then
        /// UserName. For example, a first name with a blank last name gives just the first name,
        /// and two blank names give the user name.
        /// </summary>
        public string FullName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName))
                {
                    return FirstName + " " + LastName;
                }
                else if (!string.IsNullOrWhiteSpace(FirstName))
                {
                    return FirstName ?? "";
                }

                return UserName;
            }
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }

        public string ServerVersion
        {
            get => _serverVersion;
            set
            {
                _serverVersion = value;
                RaisePropertyChanged(() => ServerVersion);
            }
        }
    }
}
