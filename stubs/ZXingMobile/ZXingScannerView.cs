// Stand-in for ZXing.Net.Mobile(.Forms): the scanner view has no camera; the device's screen
// delivers what its camera would read through RaiseScanResult.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? UseFrontCameraIfAvailable { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? TryInverted { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public event ScanResultDelegate OnScanResult;

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>A code in front of the camera: delivered while the view analyses and reads QR codes.</summary>
        public void RaiseScanResult(Result result)
        {
            if (IsAnalyzing && (Options.PossibleFormats.Count == 0 || Options.PossibleFormats.Contains(result.BarcodeFormat)))
                OnScanResult?.Invoke(result);
        }
    }
}
