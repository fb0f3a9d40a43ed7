/*
 * Sets up a connect screen with no navigation bar and no back button. The overload taking a
 * RedirectRequest first runs the parameterless setup. It then copies the request value into the
 * view model as a QR code or as an error message, depending on the requested task.
 */
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.ViewModels;
using Xamarin.Forms;

namespace LanteRex.Views
{
	public partial class ConnectPage : PortraitPages<ConnectViewModel>
	{
		private readonly IPlatformService _platformService;

		public ConnectPage(RedirectRequest request) : this()
		{
			// Any other Perform value leaves the view model unchanged.
			if (request.Perform == TaskToExecute.ValidateQrCode)
				ViewModel.QrCode = request.Value;

			if (request.Perform == TaskToExecute.DisplayErrorMessage)
				ViewModel.MessageToDisplay = request.Value;
		}

		public ConnectPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

			_platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
		}
	}
}
