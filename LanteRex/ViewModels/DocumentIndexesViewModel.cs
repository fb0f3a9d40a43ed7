/*
 * Backs a modal that shows a document's indexes. The view supplies two delegates: DrawIndexesTable
 * builds the table, and ShowHideCustomView is told on disappearing whether the current document is
 * an email. OnAppearing sets up the service cancellation token and then runs the draw command.
 * That command does nothing while the view is busy or when no draw delegate is set.
 */
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using System.Threading.Tasks;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;

namespace LanteRex.ViewModels
{
    public class DocumentIndexesViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        /// <summary>
        /// Supplied by the view and called on disappearing with CurrentDocument.IsEmail.
        /// </summary>
        public Action<bool> ShowHideCustomView;
        private bool _isBusy;
        private string _documentNameForIndexInfo;
        private string _icon;
        private FileItem _currentDocument;
        /// <summary>
        /// Supplied by the view. Its Result is awaited but not inspected here.
        /// </summary>
        public Func<Task<Result>> DrawIndexesTable;
        public DocumentIndexesViewModel(INavigationService nav, ILanteRexService lanteRexService)
        {
            this._navigationService = nav;
            this._lanteRexService = lanteRexService;
        }

        public System.Windows.Input.ICommand CloseModalCommand => new RelayCommand(() =>
        {
            this._navigationService.GoBack();
        });

        public override void OnAppearing()
        {
            // The token is set up before drawing starts.
            this._lanteRexService.SetupCancellationToken();

            this.DrawIndexesTableCommand.Execute(null);
            base.OnAppearing();
            // Registered on every appearing, as it is unregistered on disappearing, so a reopened
            // instance still receives messages.
            this.MessengerInstance.Register<ActionMessages>(this, this.OnMessageReceived);
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                if (message == ActionMessages.AppService)
                {
                    this.CloseModalCommand?.Execute(null);
                }
            });
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            // CurrentDocument must be set before the page disappears whenever ShowHideCustomView
            // is assigned, because IsEmail is read without a null check.
            this.ShowHideCustomView?.Invoke(CurrentDocument.IsEmail);
            FileItemHelper.PreviousPageIsModal = false;
            this.MessengerInstance.Unregister<ActionMessages>(this, this.OnMessageReceived);
        }

        public FileItem CurrentDocument
        {
            get => this._currentDocument;
            set
            {
                this._currentDocument = value;
                this.RaisePropertyChanged(() => this.CurrentDocument);
            }
        }
        public string Icon
        {
            get => this._icon;
            set
            {
                this._icon = value;
                this.RaisePropertyChanged(() => this.Icon);
            }
        }

        public string DocumentNameForIndexInfo
        {
            get => this._documentNameForIndexInfo;
            set
            {
                this._documentNameForIndexInfo = value;
                this.RaisePropertyChanged(() => this.DocumentNameForIndexInfo);
            }
        }

        public System.Windows.Input.ICommand DrawIndexesTableCommand => new RelayCommand(async () =>
        {
            // A new command is built on every read, so the IsBusy check is the only thing that
            // prevents overlapping draws.
            if (DrawIndexesTable == null || this.IsBusy == true)
            {
                return;
            }

            this.IsBusy = true;
            try
            {
                await this.DrawIndexesTable.Invoke();
            }
            finally
            {
                this.IsBusy = false;
            }
        });

        public override bool IsBusy
        {
            get => this._isBusy;
            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }
    }
}
