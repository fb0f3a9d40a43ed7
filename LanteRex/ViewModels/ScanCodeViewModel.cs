/*
 * Lets the user connect with a QR code that is scanned, pasted by hand or, on WPF, fetched through
 * the platform service's GetQrCodeViaCabiBond. ReadQrCode passes any code that is not blank to the
 * connect page as a ValidateQrCode request. SubscribeScanAction and UnsubscribeScanAction run as
 * the page appears and disappears. On WPF, appearing also clears the field and tries the automatic
 * fetch, falling back to manual entry when it fails.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public class ScanCodeViewModel : BaseViewModel
    {
        /// <summary>
        /// Invoked with a null check, so an unset action simply does nothing.
        /// </summary>
        public System.Action UnsubscribeScanAction;
        public System.Action SubscribeScanAction;
        private readonly INavigationService _navigationService;
        private readonly IPlatformService _platformService;
        private string _qrData;
        private bool _showManualEntry;
        private bool _showCamera = true;
        private string _fillInQrCodeText;
        private string _fillInQrCodeTagLine;
        private bool _isBusy;

        public ScanCodeViewModel(INavigationService nav, ILanteRexService svc)
        {
            _navigationService = nav;
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            // WPF gets no prompt text and a tag line that explains pasting the code; other
            // platforms get the scan prompt.
            FillInQrCodeText = _platformService.Platform == GoPlatform.WPF ? string.Empty :
            "Open LanteRex on your computer, choose LanteRex Go from the Home tab, and scan your QR code.";
            FillInQrCodeTagLine = _platformService.Platform == GoPlatform.WPF ?
            "Open LanteRex on your computer, choose LanteRex Go from the Home tab, then copy and paste the code in to the box below." :
            "Copy and paste the value of the QR code:";
        }

        public string FillInQrCodeTagLine
        {
            get => _fillInQrCodeTagLine;
            set
            {
                _fillInQrCodeTagLine = value;
                RaisePropertyChanged(() => FillInQrCodeTagLine);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            SubscribeScanAction?.Invoke();

            if (_platformService.Platform != GoPlatform.WPF)
                return;

            // Busy stays on until GetQrCodeViaCabiBondCommand finishes; the command is not awaited
            // here.
            IsBusy = true;
            QrData = string.Empty;
            ShowManualEntry = false;
            GetQrCodeViaCabiBondCommand.Execute(null);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeScanAction?.Invoke();
        }

        public string QrData
        {
            get => _qrData;
            set
            {
                _qrData = value;
                RaisePropertyChanged(() => QrData);
            }
        }

        public bool ShowCamera
        {
            get => _showCamera;
            set
            {
                _showCamera = value;
                RaisePropertyChanged(() => ShowCamera);
            }
        }

        public string FillInQrCodeText
        {
            get => _fillInQrCodeText;
            set
            {
                _fillInQrCodeText = value;
                RaisePropertyChanged(() => FillInQrCodeText);
            }
        }

        public bool ShowManualEntry
        {
            get => _showManualEntry;
            set
            {
                _showManualEntry = value;
                RaisePropertyChanged(() => ShowManualEntry);
            }
        }

        /// <summary>
        /// Flips each flag on its own rather than setting one from the other, so they stay opposite
        /// only if they were opposite before.
        /// </summary>
        public ICommand ToggleCameraCommand => new RelayCommand(() =>
        {
            ShowManualEntry = !ShowManualEntry;
            ShowCamera = !ShowCamera;
        });

        public ICommand AuthenticateManualQrCodeCommand => new RelayCommand(() => { ReadQrCode(QrData); });

        public ICommand GetQrCodeViaCabiBondCommand => new RelayCommand(async () =>
        {
            var result = await _platformService.GetQrCodeViaCabiBond();
            if (result.Success)
            {
                QrData = result.Value;
                ReadQrCode(QrData);
            }
            else
                ShowManualEntry = true;
            // Reached on both a successful and a failed result, so the busy state set in
            // OnAppearing ends either way.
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

        public void ReadQrCode(string qrCode)
        {
            // Blank or whitespace codes, such as an empty manual field, are ignored without
            // feedback.
            if (string.IsNullOrWhiteSpace(qrCode))
                return;

            _navigationService.NavigateTo(ViewModelLocator.ConnectPageKey, new RedirectRequest
            {
                Value = qrCode,
                Perform = TaskToExecute.ValidateQrCode
            });
        }
    }
}
