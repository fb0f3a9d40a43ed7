/*
 * Shows a list of file items and opens the document view for whichever one the user picks. Setting
 * SelectedFile to a non-null item runs FileSelectedCommand, which navigates to the document page
 * with that item and the current SourceDimension, then clears the selection so the same item can
 * be picked again. OnAppearing clears any stale selection, subscribes to ActionMessages and sets
 * NoInternetAccess from the service. OnDisappearing sets IsVisible to false and unsubscribes, and
 * the command does nothing while the view is not visible.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public class EmailAttachmentListViewModel : BaseViewModel
    {
        private readonly ILanteRexService _lanteRexService;
        private readonly INavigationService _nav;
        private FileItem _selectedFile;
        private readonly INotificationService _notificationService;
        private readonly IPlatformService _platformService;


        /// <summary>
        /// All four services come from the SimpleIoc default container, so they must be registered
        /// before this view model is created.
        /// </summary>
        public EmailAttachmentListViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _nav = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        public FileItem SelectedFile
        {
            get => _selectedFile;
            set
            {
                _selectedFile = value;
                RaisePropertyChanged(() => SelectedFile);

                // The null check keeps the reset in OnAppearing and the clear at the end of
                // FileSelectedCommand from running the command again.
                if (_selectedFile == null) return;
                FileSelectedCommand.Execute(null);
            }
        }

        public string SourceDimension { get; set; }

        public bool IsRefreshing { get; set; }

        /// <summary>
        /// Examples: null Files gives "0 attachments", one item gives "1 attachment", three give "3
        /// attachments".
        /// </summary>
        public string FooterText => $"{Files?.Count ?? 0} {(Files?.Count == 1 ? "attachment" : "attachments")}";

        private List<FileItem> _files;
        public List<FileItem> Files
        {
            get => _files;
            set
            {
                _files = value;
                RaisePropertyChanged(() => Files);
                // FooterText is computed from Files, so the binding has to be told it changed too.
                RaisePropertyChanged(() => FooterText);
            }
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                //Connectivity checks will be done when the page is appearing
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            SelectedFile = null;
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
            // An unknown (null) connectivity state counts as no access.
            NoInternetAccess = _lanteRexService.HasInternetAccess == null
                               || !_lanteRexService.HasInternetAccess.Value;
        }

        public override void OnDisappearing()
        {
            IsVisible = false;
            base.OnDisappearing();
            MessengerInstance.Unregister<ActionMessages>(this, OnMessageReceived);
        }

        /// <summary>
        /// Each read of this property builds a new Command, and its can-execute test requires a
        /// selection.
        /// </summary>
        public ICommand FileSelectedCommand =>
            new Command(() =>
                {
                    if (!IsVisible) return;

                    IsBusy = true;

                    _nav.NavigateTo(ViewModelLocator.DocumentPageKey, new DocumentActionRequest
                    {
                        Document = SelectedFile, //This opens the document view but doesn't provide any source intray
                        SourceIntray = null,
                        SourceDimension = SourceDimension
                    });

                    // Clearing lets the list select the same item again. The null guard in the
                    // setter keeps this from recursing.
                    SelectedFile = null;
                    IsBusy = false;
                },
                () => SelectedFile != null);
    }
}
