/*
 * Camera page that reads QR codes with the ZXing scanner view and passes each decoded text to the
 * view model. The constructor asks the platform service which platform is running. Off WPF, it
 * configures the scanner and gives the view model two actions that attach and detach the scan
 * handler, so the view model decides when results arrive. Each result is queued onto the main
 * thread before ReadQrCode is called.
 */
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanCodePage :  PortraitPages<ScanCodeViewModel>
    {
        /// <summary>
        /// Resolved once from the SimpleIoc container, and only its Platform value is read.
        /// </summary>
        private readonly IPlatformService _platformService;

        /// <summary>
        /// Set only while a result is being queued; a result arriving in that window is dropped.
        /// </summary>
        private bool _isScanning;

        /// <summary>
        /// Scanning is wired only off WPF; there the toolbar is cleared and the camera toggled
        /// off through the view model.
        /// </summary>
        public ScanCodePage()
        {
            InitializeComponent();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            if (_platformService.Platform != GoPlatform.WPF)
            {
                InitScanView();
                SettingsToolbarItem.IconImageSource = ImageSource.FromResource("LanteRex.Images.CogIconWhite.png");

                ViewModel.UnsubscribeScanAction = () =>
                    ZXingScannerView.OnScanResult -= OnScanResult;

                ViewModel.SubscribeScanAction = () =>
                    ZXingScannerView.OnScanResult += OnScanResult;
            }
            else
            {
                ToolbarItems.Clear();
                ViewModel.ToggleCameraCommand.Execute(null);
            }
        }

        private void InitScanView ()
        {
            ZXingScannerView.IsAnalyzing = true;

            ViewModel.ShowCamera = true;

            // Only QR codes are decoded, because the format list starts empty and just QR_CODE is
            // added below. The rear camera is used, inverted images are tried, and continuous
            // scans are spaced 2000 ms apart.
            ZXingScannerView.Options = new MobileBarcodeScanningOptions
            {
                UseFrontCameraIfAvailable = false,
                PossibleFormats = new System.Collections.Generic.List<BarcodeFormat> (),
                TryHarder = true,
                AutoRotate = false,
                TryInverted = true,
                DelayBetweenContinuousScans =2000
            };

            ZXingScannerView.Options.PossibleFormats.Add (BarcodeFormat.QR_CODE);

            if (Device.RuntimePlatform == Device.Android)
            {
                this.ManualQrCodeEntryBox.BackgroundColor = Color.White;
            }

            ZXingScannerView.Focus ();
        }

        private void OnScanResult (ZXing.Result result) {
            if (_isScanning) {
                return;
            }
            _isScanning = true;

            Device.BeginInvokeOnMainThread (() => {
                ViewModel.ReadQrCode (result.Text);
            });

            _isScanning = false;
        }
    }
}
