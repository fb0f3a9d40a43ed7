/*
 * Runs the connect screen. OnAppearing picks a path each time the screen appears. With a QrCode it
 * validates the code through ScanCodeAsync and either shows the error or moves to the tabs.
 * Without one it shows a pending message, enables Connect when no refresh token is stored, or goes
 * straight to the tabs when a refresh token and a password are both stored.
 * NavigateToTabbedPageCommand prefetches recent files into TemporaryCache before navigating and
 * loads preferences only when that prefetch succeeded.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Models;
using LanteRex.Core.Interfaces;
using LanteRex.Model;
using GalaSoft.MvvmLight.Views;
using System.Threading.Tasks;
using LanteRex.Core.Helpers;

namespace LanteRex.ViewModels
{
    public class ConnectViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once a QR code has been processed here and never reset in this class. After that,
        /// Connect uses GoBack instead of pushing the scan page again.
        /// </summary>
        private bool _hasNavigatedToScanPage;
        private readonly ILanteRexService _lanteRexService;
        private readonly INavigationService _navigationService;
        private readonly IPlatformService _platformService;
        private bool _isBusy;
        private bool _canConnect;
        private string _qrCode;
        private string _messageToDisplay;
        private bool _showMessage;
        private string _subTitle;
        private string _butText;
        public ConnectViewModel(INavigationService nav, ILanteRexService lanteRexService)
        {
            this._navigationService = nav;
            this._lanteRexService = lanteRexService;
            this._platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        public string QrCode
        {
            get => this._qrCode;
            set
            {
                this._qrCode = value;
                this.RaisePropertyChanged(() => this.QrCode);
            }
        }

        #region Lifecycle
        /// <summary>
        /// Async void, so validation finishes after the page's appearing call has returned.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            var hasQrCode = !string.IsNullOrWhiteSpace(this.QrCode);
            // ClearCredentials runs on every appearance before any path is chosen.
            this._lanteRexService.ClearCredentials();

            this.SubTitle = !hasQrCode ? "Access your files securely online" : "Generating Secure Connection";

            this.ButText = "Get Started";

            // Connect stays disabled while a code is being validated and is enabled again only on
            // failure.
            this.CanConnect = !hasQrCode;

            if (hasQrCode)
            {
                this._hasNavigatedToScanPage = true;

                var validateResult = await this.ScanCodeAsync(QrCode);
                if (!validateResult.Success)
                {
                    this.ShowMessage = true;
                    this.MessageToDisplay = validateResult.ErrorMessage;
                    this.CanConnect = true;
                    // On failure the button text is "Retry" on iOS and "Scan Code" on every other
                    // platform.
                    this.ButText = this._platformService.Platform == GoPlatform.iOS ? "Retry" : "Scan Code";
                }
                else
                {
                    this.NavigateToTabbedPageCommand.Execute(null);
                }
            }
            else
            {
                // A message set before the page appears is shown and Connect is enabled, and the
                // stored-token check is skipped.
                if (!string.IsNullOrEmpty(MessageToDisplay))
                {
                    this.ShowMessage = true;
                    this.CanConnect = true;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(this._platformService.Settings.RefreshToken))
                    {
                        this.CanConnect = true;
                    }
                    else
                    {
                        // With a refresh token but no password nothing else happens, and
                        // CanConnect stays true from the earlier assignment because there was no
                        // QR code.
                        if (!string.IsNullOrWhiteSpace(this._platformService.Settings.Password))
                        {
                            NavigateToTabbedPageCommand.Execute(null);
                        }
                    }
                }
            }
        }
        #endregion

        #region Commands
        public override bool IsBusy
        {
            get => this._isBusy;
            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }
        /// <summary>
        /// A new RelayCommand is built on every read. Its CanExecute returns the current IsBusy
        /// negated.
        /// </summary>
        public ICommand ConnectCommand => new RelayCommand(this.Connect, () => !this.IsBusy, false);

        public bool CanConnect
        {
            get => this._canConnect;
            set
            {
                this._canConnect = value;
                this.RaisePropertyChanged(() => this.CanConnect);
            }
        }

        /// <summary>
        /// IsBusy is set and cleared around a synchronous navigation call, so it does not stay true
        /// after Connect returns.
        /// </summary>
        private void Connect()
        {
            this.IsBusy = true;
            if (this._hasNavigatedToScanPage)
            {
                this._navigationService.GoBack();
            }
            else
            {
                _navigationService.NavigateTo(ViewModelLocator.ScanCodePageKey);
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// A new command is built on every access, and callers execute it at once.
        /// </summary>
        private ICommand NavigateToTabbedPageCommand => new Xamarin.Forms.Command(async () =>
        {
            var hasSuccessfullyRetrievedRecentDocuments = false;

            try
            {
                this.IsBusy = true;
                this.CanConnect = false;

                using (var commonUtils = new CommonFunctions(this._lanteRexService, this._platformService))
                {
                    var response = await commonUtils.GetFilesResponse();
                    if (response.Success)
                    {
                        var documents = response.Value;
                        TemporaryCache.AddToCache(ViewModelLocator.RecentsPageKey, documents.ToList());
                        hasSuccessfullyRetrievedRecentDocuments = true;
                    }
                    else
                    {
                        // The failure message is shown only when FileItemHelper.IsAddingFileToVcGo
                        // is false.
                        if (!FileItemHelper.IsAddingFileToVcGo)
                            response.ResolveFailure();
                    }
                }

                // Navigates to the tabs whether or not the fetch succeeded. An exception skips
                // navigation, because there is no catch, but the finally block still runs.
                this._navigationService.NavigateTo(ViewModelLocator.TabsPageKey);
            }
            finally
            {
                this.IsBusy = false;
                // Preferences load after navigation and only after the recent documents were
                // cached.
                if (hasSuccessfullyRetrievedRecentDocuments)
                {
                    using (var commonUtils = new CommonFunctions(this._lanteRexService, this._platformService))
                    {
                        await commonUtils.LoadPreferencesAsync();
                    }
                }
            }
        });
        #endregion

        #region Helper Methods
        /// <summary>
        /// Returns the internet-check failure without validating the code. IsBusy is reset in every
        /// case, but CanConnect stays false, so the caller has to enable it again on failure.
        /// </summary>
        public async Task<Result> ScanCodeAsync(string qrCode)
        {
            try
            {
                this.IsBusy = true;
                this.CanConnect = false;

                var connectionResult = this._lanteRexService.CheckInternetAccess();
                if (!connectionResult.Success)
                {
                    return connectionResult;
                }

                //validate
                var validateResult = await this._lanteRexService.ValidateQrCode(qrCode);

                return validateResult;
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion

        public string MessageToDisplay
        {
            get => this._messageToDisplay;
            set
            {
                this._messageToDisplay = value;
                this.RaisePropertyChanged(() => this.MessageToDisplay);
            }
        }

        public bool ShowMessage
        {
            get => this._showMessage;
            set
            {
                this._showMessage = value;
                this.RaisePropertyChanged(() => this.ShowMessage);
            }
        }

        public string SubTitle
        {
            get => this._subTitle;
            set
            {
                this._subTitle = value;
                this.RaisePropertyChanged(() => this.SubTitle);
            }
        }

        public string ButText
        {
            get => this._butText;
            set
            {
                this._butText = value;
                this.RaisePropertyChanged(() => this.ButText);
            }
        }
    }
}
