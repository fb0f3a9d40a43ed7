/*
 * Runs a modal that uploads one local file to an intray the user picks. LoadData wraps the
 * incoming request in a LocalFileItem and then calls SetSelectedIntray. That method loads the
 * intray list, from the cache first and from the service otherwise, and picks the user's own
 * intray unless an IntraySelectedArgs message names a folder. UploadDocumentCommand changes Title
 * and the view flags for the length of the upload, passes progress through UploadProgressEvent,
 * and closes the modal through CloseModalCommand when it succeeds. The shared IsCancelled flag
 * keeps failures that follow a close from being reported to the user.
 */
using System;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using System.Collections.ObjectModel;
using System.Linq;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.Response;

using static LanteRex.ViewModels.OtherIntraysViewModel;

namespace LanteRex.ViewModels
{
    public class AddFileModalViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ILanteRexService _lanteRexService;
        private readonly IPlatformService _platformService;
        /// <summary>
        /// Null until LoadData runs, and CanExecute stays false while it is null.
        /// </summary>
        private LocalFileItem _documentToSendToIntrayFileItem;
        private string _title;
        private IntrayProfile _selectedIntray;
        private ObservableCollection<IntrayProfile> _intrays;
        private bool _isBusy;
        private bool _isUploading;
        private bool _showUploadButton;
        private bool _isSelectIntrayView;
        private double _processPercentage;
        private ObservableCollection<OtherIntraysCollection> _otherIntrays;
        private bool _intraysLoaded;
        /// <summary>
        /// Set by CloseModalCommand so that an upload still being awaited does not report its
        /// failure after the user has left.
        /// </summary>
        private bool _isCancelled;
        public AddFileModalViewModel()
        {
            this._navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            this._lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            this._platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

            // Registered once in the constructor, not in OnAppearing, so this instance applies any
            // folder id sent in this message for as long as it stays registered.
            this.MessengerInstance.Register<IntraySelectedArgs>(this, args =>
            {
                this.SetSelectedIntray(args.FolderId);
            });

            this.Title = AddFileProperties.AddFileTitle;
            this.IsSelectIntrayView = true;
            this.ShowUploadButton = true;
            // IsCancelled is set before the token is cancelled, so the awaiting upload path
            // already sees the flag when its failure or exception arrives. PreviousPageIsModal is
            // true only around GoBack and is cleared right after it.
            this.CloseModalCommand = new RelayCommand(() =>
            {
                this.IsCancelled = true;
                this._lanteRexService.CancelAddFileCancellationToken();
                FileItemHelper.PreviousPageIsModal = true;
                this._navigationService.GoBack();
                FileItemHelper.PreviousPageIsModal = false;
            });
            // Changing Title away from AddFileTitle makes CanExecute false until the finally block
            // puts the title back.
            this.UploadDocumentCommand = new RelayCommand(async () =>
            {
                this.Title = AddFileProperties.UploadingTitle;
                this.IsSelectIntrayView = false;
                this.ShowUploadButton = false;
                this.IsUploading = true;
                // Clears any cancel flag left by an earlier close, so a failure in this attempt is
                // reported again.
                this.IsCancelled = false;
                try
                {
                    using (var util = new CommonFunctions(this._lanteRexService, this._platformService))
                    {
                        var uploadDocumentResult = await util.UploadDocument(this.DocumentToSendToIntrayFileItem,
                            this.SelectedIntray, this.UploadProgressEvent);
                        if (!uploadDocumentResult.Success)
                        {
                            if (!IsCancelled)
                            {
                                uploadDocumentResult.ResolveFailure();

                                // On a duplicate document the list is fetched fresh from the
                                // service and the selection goes back to the default intray, not
                                // to the one the user picked.
                                if (uploadDocumentResult.Status == StatusCode.DocumentAlreadyExists)
                                {
                                    await this.GetListAsync();

                                    this.SetSelectedIntray();
                                }
                            }

                            // The early return still runs the finally block, so the selection view
                            // and the upload button come back after a failure.
                            return;
                        }

                        // On success the modal closes through the same path as a manual close,
                        // which also sets IsCancelled and cancels the token.
                        this.CloseModalCommand.Execute(null);
                    }
                }
                catch (Exception)
                {
                    // As for a failed result, only a genuine failure is shown.
                    if (!IsCancelled)
                        PredefinedResults.FailedToConnect.ResolveFailure();
                }
                finally
                {
                    // Runs on success, on failure and on exception, and resets Title last among
                    // the effects that feed CanExecute, so the command can run again.
                    this.Title = AddFileProperties.AddFileTitle;
                    this.ShowUploadButton = true;
                    this.IsUploading = false;
                    this.IsSelectIntrayView = true;
                }
            }, () => this.CanExecute);
            this.SelectIntrayCommand = new RelayCommand(() =>
            {
                // The request carries an empty FileItem and the current intray as its source. A
                // folder chosen on the picker page is applied only if it comes back as an
                // IntraySelectedArgs message.
                var request = new DocumentActionRequest()
                {
                    Document = new FileItem(),
                    SourceDimension = string.Empty,
                    SourceIntray = this.SelectedIntray,
                    Intent = DocumentActionType.SendLocalDocumentToIntray
                };

                this._navigationService.NavigateTo(ViewModelLocator.OtherIntraysModalPage, request);
            });
        }
        /// <summary>
        /// Scales the reported fraction to 80 percent of the bar: 0.5 shows as 0.4 and 1.0 shows as
        /// 0.8. Nothing in this class sets the remaining share.
        /// </summary>
        private void UploadProgressEvent(double d)
        {
            this.ProcessPercentage = d * .8;
        }

        #region Command
        public System.Windows.Input.ICommand CloseModalCommand { get; }

        public System.Windows.Input.ICommand UploadDocumentCommand { get; }

        public System.Windows.Input.ICommand SelectIntrayCommand { get; }
        #endregion

        public string Title
        {
            get => this._title;
            set
            {
                this._title = value;
                this.RaisePropertyChanged(() => this.Title);
                // CanExecute reads Title, so bindings on CanExecute are refreshed whenever the
                // title changes.
                this.RaisePropertyChanged(() => this.CanExecute);
            }
        }

        /// <summary>
        /// A plain auto-property that raises no change notification.
        /// </summary>
        public bool ShowIntrays { get; set; }

        public ObservableCollection<OtherIntraysCollection> OtherIntrays
        {
            get =>
                this._otherIntrays;
            set
            {
                this._otherIntrays = value;
                this.RaisePropertyChanged(() => this.OtherIntrays);
            }
        }

        public double ProcessPercentage
        {
            get => this._processPercentage;
            set
            {
                this._processPercentage = value;
                this.RaisePropertyChanged(() => this.ProcessPercentage);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the Unregister in OnDisappearing, so repeated appearances do not stack
            // handlers.
            this.MessengerInstance.Register<ActionMessages>(this, this.OnMessageReceived);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            FileItemHelper.PreviousPageIsModal = false;
            this.MessengerInstance.Unregister<ActionMessages>(this, this.OnMessageReceived);
            FileItemHelper.IsAddingFileToVcGo = false;
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                // Only the AppService message closes the modal here.
                if (message == ActionMessages.AppService)
                {
                    this.CloseModalCommand?.Execute(null);
                }
            });
        }

        /// <summary>
        /// The finally block runs SetSelectedIntray even if building the LocalFileItem throws, and
        /// the exception still propagates. Because SetSelectedIntray is async void, LoadData
        /// returns before the intrays are loaded.
        /// </summary>
        public void LoadData(DocumentToSendRequest request)
        {
            this.IsBusy = true;

            try
            {
                this.DocumentToSendToIntrayFileItem = new LocalFileItem(request);
            }
            finally
            {
                this.IsBusy = false;
                this.SetSelectedIntray();
            }
        }

        /// <summary>
        /// Uses the cached list, sorted by name, when it loads and is not empty. Otherwise it falls
        /// back to GetListAsync, whose list keeps the service order.
        /// </summary>
        private async System.Threading.Tasks.Task LoadIntray()
        {
            using (var util = new CommonFunctions(this._lanteRexService, this._platformService))
            {
                var result = util.GetOtherIntraysFromCache();
                if (result.Success)
                {
                    this.Intrays = new ObservableCollection<IntrayProfile>(result.Value.OrderBy(i => i.Name));

                    if (Intrays.Any())
                    {
                        return;
                    }
                }
            }

            await this.GetListAsync();
        }

        /// <summary>
        /// Being async void, callers cannot await it. The selection shows up later through the
        /// SelectedIntray and IntraysLoaded notifications.
        /// </summary>
        private async void SetSelectedIntray(int selectedFolderId = 0)
        {
            //set user folder only as default
            await this.LoadIntray();

            // Zero means no explicit choice. The default is the intray whose Id equals the session
            // UserId and whose type is MyIntray or UserIntray. Any other value matches on
            // FolderId, for example 42 picks the intray with FolderId 42, or null if there is
            // none.
            var isDefaultIntray = selectedFolderId == 0;
            this.SelectedIntray = isDefaultIntray
                    ? this.Intrays.FirstOrDefault(i =>
                    i.Id == this._platformService.Settings.SessionInfo.UserId &&
                    (i.IntrayType == IntrayType.MyIntray || i.IntrayType == IntrayType.UserIntray))
                    : this.Intrays.FirstOrDefault(i => i.FolderId == selectedFolderId);

            // True only when an intray was found and its FolderId is positive. A match with
            // FolderId 0 leaves IsIntrayDisabled true.
            this.IntraysLoaded = this.SelectedIntray != null && this.SelectedIntray.FolderId > 0;
        }

        public bool IsIntrayDisabled => !IntraysLoaded;

        public bool IntraysLoaded
        {
            get => this._intraysLoaded;
            set
            {
                this._intraysLoaded = value;
                this.RaisePropertyChanged(() => IntraysLoaded);
                this.RaisePropertyChanged(() => IsIntrayDisabled);
            }
        }

        public override bool IsBusy
        {
            get => this._isBusy;
            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsSelectIntrayView
        {
            get => this._isSelectIntrayView;
            set
            {
                this._isSelectIntrayView = value;
                this.RaisePropertyChanged(() => IsSelectIntrayView);
            }
        }

        public bool IsCancelled
        {
            get => this._isCancelled;
            set
            {
                this._isCancelled = value;
                this.RaisePropertyChanged(() => IsCancelled);
            }
        }

        public bool IsUploading
        {
            get => this._isUploading;
            set
            {
                this._isUploading = value;
                this.RaisePropertyChanged(() => IsUploading);
            }
        }

        /// <summary>
        /// Needs a document, the idle title and a selected intray. It is false during an upload
        /// because Title then holds UploadingTitle.
        /// </summary>
        public bool CanExecute => this.DocumentToSendToIntrayFileItem != null &&
                                  this.Title == AddFileProperties.AddFileTitle && this.SelectedIntray != null;

        public bool ShowUploadButton
        {
            get => this._showUploadButton;
            set
            {
                this._showUploadButton = value;
                this.RaisePropertyChanged(() => ShowUploadButton);
            }
        }
        public LocalFileItem DocumentToSendToIntrayFileItem
        {
            get => this._documentToSendToIntrayFileItem;
            set
            {
                this._documentToSendToIntrayFileItem = value;
                this.RaisePropertyChanged(() => DocumentToSendToIntrayFileItem);
                this.RaisePropertyChanged(() => CanExecute);
            }
        }

        public IntrayProfile SelectedIntray
        {
            get => this._selectedIntray;
            set
            {
                this._selectedIntray = value;
                this.RaisePropertyChanged(() => this.SelectedIntray);
                this.RaisePropertyChanged(() => this.CanExecute);
            }
        }

        /// <summary>
        /// A failed result or an exception is reported to the user and leaves Intrays unchanged.
        /// IsBusy is cleared in every case.
        /// </summary>
        private async System.Threading.Tasks.Task GetListAsync()
        {
            try
            {
                this.IsBusy = true;

                using (var commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var result = await commonUtils.GetOtherIntraysAsync();

                    if (!result.Success)
                    {
                        result.ResolveFailure();
                        return;
                    }

                    this.Intrays = new ObservableCollection<IntrayProfile>(result.Value);
                }
            }
            catch (Exception)
            {
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public ObservableCollection<IntrayProfile> Intrays
        {
            // A null backing field yields a new empty collection, so the LINQ calls in
            // SetSelectedIntray return null instead of throwing. Items added to that collection
            // are not kept, because every read returns a fresh one.
            get => this._intrays ?? new ObservableCollection<IntrayProfile>();
            set
            {
                this._intrays = value;
                this.RaisePropertyChanged(() => this.Intrays);
            }
        }
    }
}
