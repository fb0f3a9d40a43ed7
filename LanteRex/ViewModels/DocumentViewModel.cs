/*
 * Drives a Xamarin.Forms screen that shows one selected file, either a plain document or an email,
 * and offers commands to share it, move it to another intray, list its indexes, show email
 * attachments and open it outside the app. Setting OpenDocumentRequest fills SourceIntray and
 * SelectedFile. OnAppearing then starts FileSelectedCommand, which checks connectivity and calls
 * HandleDocument or HandleMailDocument; those use GetDocument and GetMailDocument to read the file
 * from the device cache or download it. When loading ends, the indexes, action bar and analytics
 * are set, and _hasLoaded is raised so the commands begin to act. OnDisappearing undoes the
 * message registration and cancels pending service work, except when the screen is leaving for the
 * move dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using Xamarin.Forms;
using LanteRex.Core.Helpers;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using LanteRex.MobileService.Shared.Model;
using Device = Xamarin.Forms.Device;

namespace LanteRex.ViewModels
{
    public class DocumentViewModel : BaseViewModel
    {
        private bool _hasAttachments;
        private FileItem _selectedFile;
        /// <summary>
        /// Becomes true once FileSelectedCommand finishes without throwing, whether or not the file
        /// was found. Until then most commands do nothing, and OnAppearing will not start a second
        /// load.
        /// </summary>
        private bool _hasLoaded;
        /// <summary>
        /// Set by MoveDocumentCommand so that the next OnDisappearing keeps the service's pending
        /// tokens alive while the move dialog is shown; OnDisappearing clears it again.
        /// </summary>
        private bool _isNavigatingToAnotherPage;
        private bool _isAttachment;
        private INavigationService _navigationService;
        private ILanteRexService _lanteRexService;
        private IPlatformService _platformService;
        private bool _showHeader;
        private bool _showInfoBox;
        private string _subject;
        private string _to;
        private string _from;
        private string _date;
        private string _body;
        private string _fileName;
        private string _info;
        private bool _isBusy;
        private bool _isDocument;
        private bool _isEmail;
        private bool _isDeleted;
        private string _progressReport;
        private double _processPercentage;
        private bool _isDownloading;
        private string _documentName;
        private string _icon;
        private string _noDocumentFound;
        private List<DataItem> _documentIndexes;
        private List<DataItem> _systemIndexes;
        private List<DataItem> _emailIndexes;
        /// <summary>
        /// Analytics label for the current view: FromCache or Downloaded is set by GetDocument, and
        /// DoAnalytics switches it to FromCache after the first event.
        /// </summary>
        private string _viewDocumentType = string.Empty;
        private bool _showLoadingDetails;
        private bool _showDownloadDocumentButton;
        private bool _isFileTypeSupported;
        private string _customAction;
        private string _progressText;
        private bool _showHideCustomView;
        private bool _isActionBarVisible;
        private bool _documentCanBeMoved;
        private IntrayProfile _sourceIntray;
        private DocumentActionRequest _openDocumentRequest;
        private List<FileItem> _attachments;
        private bool _hasIndexesToShow;

        /// <summary>
        /// All three services come from the SimpleIoc default container, so they must be registered
        /// before this view model is built. The service flag reset here is set back to true by
        /// OnDisappearing.
        /// </summary>
        public DocumentViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

            IsDeleted = false;
            _lanteRexService.IsNavigatingBackFromDocumentView = false;
            IsAttachment = false;
            HasAttachments = false;
            HasIndexesToShow = false;

            ShowAttachmentsCommand = new RelayCommand(() =>
                                                      {
                                                          // Does nothing when the loaded email had no
                                                          // attachments. Otherwise the attachment list is
                                                          // handed to the list page together with the source
                                                          // dimension of the request.
                                                          if(!HasAttachments) return;
                                                          _navigationService.NavigateTo(ViewModelLocator.EmailAttachmentListPageKey,
                                                                                        new EmailAttachmentsDto {SourcePage = OpenDocumentRequest.SourceDimension, Files = Attachments});
                                                      }, false);

            ShowIndexesCommand = new RelayCommand(async () =>
                                                  {
                                                      // Requires a finished load. The next guard blocks
                                                      // only the case where the type cannot be shown in
                                                      // the app and the load failed, because
                                                      // ShowDownloadDocumentButton is true only for an
                                                      // unsupported type that loaded.
                                                      if (!_hasLoaded) return;
                                                      if (!ShowDownloadDocumentButton && !IsFileTypeSupported) return;
                                                      if (IsEmail)
                                                      {
                                                          // The email's custom view is hidden while the
                                                          // indexes page is open; the ShowCustomControl
                                                          // callback passed below lets that page turn it back
                                                          // on.
                                                          ShowHideCustomView = false;
                                                      }
                                                      using (var utils = new CommonFunctions(_lanteRexService, _platformService))
                                                      {
                                                          // Records the index view with the request's source
                                                          // dimension and an empty label, before the
                                                          // navigation happens.
                                                          await utils.TrackEvent(SelectedFile.ToDocumentEvent(Actions.ViewIndexes, _platformService),
                                                                                 FileItemHelper.ToCustomDefinition(_openDocumentRequest.SourceDimension, ""));
                                                      }

                                                      _navigationService.NavigateTo(ViewModelLocator.DocumentIndexesPageKey,
                                                                                    new DocumentIndexesRequest
                                                                                    {
                                                                                        SystemIndexes = SystemIndexes,
                                                                                        DocumentIndexes = DocumentIndexes,
                                                                                        EmailIndexes = EmailIndexes,
                                                                                        CurrentDocument = SelectedFile,
                                                                                        ShowCustomControl = show =>
                                                                                            { ShowHideCustomView = show; }
                                                                                    });

                                                  }, false);

            ShareCommand = new RelayCommand(async () =>
                                            {
                                                if (!_hasLoaded) return;
                                                // Sharing needs a loaded file that has a non-empty
                                                // save path on the device; otherwise the command
                                                // returns silently.
                                                if (SelectedFile == null) return;
                                                var path = _platformService.GetSavePath(SelectedFile);
                                                if (string.IsNullOrEmpty(path)) return;

                                                // Xamarin.Essentials keeps ShareFileRequest behind
                                                // this experimental flag, so the flag has to be
                                                // enabled before RequestAsync is called.
                                                Xamarin.Essentials.ExperimentalFeatures.Enable("ShareFileRequest_Experimental");
                                                await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest(new Xamarin.Essentials.ShareFile(path)));

                                                using (var utils = new CommonFunctions(_lanteRexService, _platformService))
                                                {
                                                    await utils.TrackEvent(SelectedFile.ToDocumentEvent(Actions.Share, _platformService), FileItemHelper.ToCustomDefinition(_openDocumentRequest.SourceDimension, ""));
                                                }
                                            }, false);

            MoveDocumentCommand = new RelayCommand(() =>
                                                   {
                                                       // Moving needs a finished load and
                                                       // DocumentCanBeMoved, which FileSelectedCommand sets
                                                       // in its finally block, plus the same load check
                                                       // used by ShowIndexesCommand.
                                                       if (!_hasLoaded || !DocumentCanBeMoved) return;
                                                       if (!ShowDownloadDocumentButton && !IsFileTypeSupported) return;
                                                       _isNavigatingToAnotherPage = true;
                                                       // The shared request object is changed in place, so
                                                       // its Intent stays MoveDocumentBetweenIntrays after
                                                       // the modal page returns.
                                                       OpenDocumentRequest.Intent = DocumentActionType.MoveDocumentBetweenIntrays;
                                                       _navigationService.NavigateTo(ViewModelLocator.OtherIntraysModalPage, OpenDocumentRequest);
                                                   }, false);

            OpenDocumentCommand = new RelayCommand(async () =>
                                                   {
                                                       if (!ShowDownloadDocumentButton) return;
                                                       // Marks the next OnAppearing as a return from a
                                                       // modal page, so it clears the flag and skips
                                                       // reloading the file.
                                                       FileItemHelper.PreviousPageIsModal = true;
                                                       // Setting CustomAction raises a property change that
                                                       // the bound view can react to; DoAnalytics then
                                                       // records a view event for the file.
                                                       CustomAction = "OpenDocument";
                                                       await DoAnalytics();
                                                   }, false);
        }

        public bool HasAttachments
        {
            get => _hasAttachments;
            set
            {
                _hasAttachments = value;
                RaisePropertyChanged(() => HasAttachments);
            }
        }

        public List<FileItem> Attachments
        {
            get => _attachments;
            set
            {
                _attachments = value;
                RaisePropertyChanged(() => Attachments);
            }
        }

        /// <summary>
        /// Attachment state is cleared each time the page is hidden, and the service is told the
        /// user is leaving the document view.
        /// </summary>
        public override void OnDisappearing()
        {
            IsAttachment = false;
            HasAttachments = false;
            _lanteRexService.IsNavigatingBackFromDocumentView = true;
            if (!_isNavigatingToAnotherPage)
            {
                // Pending service requests are cancelled only when the page is really being left,
                // not when the move dialog is shown on top of it.
                _lanteRexService.CancelAllPreviousTokens();
            }
            MessengerInstance.Unregister<ActionMessages>(this, OnActionMessageReceived);
            _isNavigatingToAnotherPage = false;
        }

        public override void OnAppearing()
        {
            // The custom view starts visible only for emails; a null SelectedFile counts as not an
            // email.
            ShowHideCustomView = SelectedFile?.IsEmail ?? false;
            HasAttachments = Attachments != null && Attachments.Any();
            // A null HasInternetAccess counts as offline, the same as false.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;
            // Registered before the early returns below, as OnDisappearing unregisters it on every
            // exit.
            MessengerInstance.Register<ActionMessages>(this, OnActionMessageReceived);
            base.OnAppearing();
            // No reload happens when returning from a modal page or after a load has already run;
            // the modal flag is cleared so a later return reloads normally.
            if (FileItemHelper.PreviousPageIsModal || _hasLoaded)
            {
                FileItemHelper.PreviousPageIsModal = false;
                return;
            }
            if (SelectedFile != null)
            {
                // IsBusy stops a second load from starting while one is still running;
                // FileSelectedCommand clears it in its finally block.
                if(IsBusy) return;
                IsBusy = true;
                ShowLoadingDetails = true;
                // The load is started without being awaited, and its Result is passed on to
                // HandleResult.
                FileSelectedCommand().HandleResult();
            }
        }

        private void OnActionMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message);
        }

        public FileItem SelectedFile
        {
            get => _selectedFile;
            set
            {
                _selectedFile = value;
                RaisePropertyChanged(() => SelectedFile);
            }
        }

        public ICommand ShowAttachmentsCommand { get; }
        public ICommand ShowIndexesCommand { get; }
        public ICommand ShareCommand { get; }
        public ICommand MoveDocumentCommand { get; }
        public ICommand OpenDocumentCommand { get; }

        /// <summary>
        /// A null request sets SourceIntray and SelectedFile to null as well.
        /// </summary>
        public DocumentActionRequest OpenDocumentRequest
        {
            get => _openDocumentRequest;
            set
            {
                _openDocumentRequest = value;
                RaisePropertyChanged(() => OpenDocumentRequest);
                SourceIntray = _openDocumentRequest?.SourceIntray;
                SelectedFile = _openDocumentRequest?.Document;
            }
        }

        public IntrayProfile SourceIntray
        {
            get => _sourceIntray;
            set
            {
                _sourceIntray = value;
                RaisePropertyChanged(() => SourceIntray);
            }
        }

        public bool DocumentCanBeMoved
        {
            get => _documentCanBeMoved;
            set
            {
                // The value is stored only if the server version in the saved session supports
                // moving to an intray, so setting true can still leave this false.
                _documentCanBeMoved = value && _platformService.Settings.SessionInfo.ServerVersion.SupportsMoveToIntray();
                RaisePropertyChanged(() => DocumentCanBeMoved);
            }
        }

        public bool IsActionBarVisible
        {
            get => _isActionBarVisible;
            set
            {
                _isActionBarVisible = value;
                RaisePropertyChanged(() => IsActionBarVisible);
            }
        }

        public bool ShowHideCustomView
        {
            get => _showHideCustomView;
            set
            {
                _showHideCustomView = value;
                RaisePropertyChanged(() => ShowHideCustomView);
            }
        }

        public string CustomAction
        {
            get => _customAction;
            set
            {
                _customAction = value;
                RaisePropertyChanged(() => CustomAction);
            }
        }

        /// <summary>
        /// Called from the service's ReportProgressEvent. For example, totalBytes 2048 and
        /// donePercentage 45 give IsDownloading true, a report of the BytesToString text for 2048
        /// followed by " - 45%", and ProcessPercentage 0.45; at 100 the downloading flag turns off.
        /// </summary>
        public void ReportProgress(long totalBytes, int donePercentage)
        {
            IsDownloading = donePercentage < 100;
            ProgressReport = $"{totalBytes.BytesToString()} - {donePercentage}%";
            ProcessPercentage = donePercentage / 100.0;
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                _isDownloading = value;
                RaisePropertyChanged(() => IsDownloading);
            }
        }

        public string DocumentName
        {
            get => _documentName;
            set
            {
                _documentName = value;
                RaisePropertyChanged(() => DocumentName);
            }
        }

        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }

        public double ProcessPercentage
        {
            get => _processPercentage;
            set
            {
                _processPercentage = value;
                RaisePropertyChanged(() => ProcessPercentage);
            }
        }

        public string ProgressReport
        {
            get => _progressReport;
            set
            {
                _progressReport = value;
                RaisePropertyChanged(() => ProgressReport);
            }
        }

        public string NoDocumentFound
        {
            get => _noDocumentFound;
            set
            {
                _noDocumentFound = value;
                RaisePropertyChanged(() => NoDocumentFound);
            }
        }

        public List<DataItem> DocumentIndexes
        {
            // The getter swaps a null backing list for an empty one and stores it without raising
            // a change, so readers never get null; SystemIndexes and EmailIndexes work the same
            // way.
            get => _documentIndexes = _documentIndexes ?? new List<DataItem>();
            set
            {
                _documentIndexes = value;
                RaisePropertyChanged(() => DocumentIndexes);
            }
        }

        public List<DataItem> SystemIndexes
        {
            get => _systemIndexes = _systemIndexes ?? new List<DataItem>();
            set
            {
                _systemIndexes = value;
                RaisePropertyChanged(() => SystemIndexes);
            }
        }


        public List<DataItem> EmailIndexes
        {
            get => _emailIndexes = _emailIndexes ?? new List<DataItem>();
            set
            {
                _emailIndexes = value;
                RaisePropertyChanged(() => EmailIndexes);
            }
        }

        public bool IsAttachment
        {
            get => _isAttachment;
            set
            {
                _isAttachment = value;
                RaisePropertyChanged(() => IsAttachment);
            }
        }

        public bool HasIndexesToShow
        {
            get => _hasIndexesToShow;
            set
            {
                _hasIndexesToShow = value;
                RaisePropertyChanged(() => HasIndexesToShow);
            }
        }

        /// <summary>
        /// Loads SelectedFile and sets up every display flag. It assumes SelectedFile is not null,
        /// which OnAppearing checks before calling. On any exit the finally block clears IsBusy,
        /// removes the progress handler and sets the move and index flags.
        /// </summary>
        async Task<Result> FileSelectedCommand()
        {
            ShowLoadingDetails = true;
            // Cached files older than a day are removed before the cache is checked, so a stale
            // copy is fetched again.
            _platformService.DeleteCachedFilesOlderThan24Hours();
            try
            {

                // Clearing the label makes the analytics label come from this load's
                // cache-or-download outcome.
                _viewDocumentType = string.Empty;
                IsActionBarVisible = false;
                // A positive AttachmentNumber marks an email attachment that is read locally
                // instead of downloaded.
                IsAttachment = SelectedFile.AttachmentNumber > 0;
                IsDownloading = false;
                IsEmail = SelectedFile.IsEmail;
                IsDocument = SelectedFile.IsDocument;
                Icon = SelectedFile.Icon;
                DocumentName = SelectedFile.NameRow;
                ProgressReport = SelectedFile.FileSize.BytesToString();
                // Emails are always shown in the app; other files only if the platform can render
                // them in its web viewer.
                IsFileTypeSupported = IsEmail || _platformService.IsRenderedInWebViewer(SelectedFile);

                var internetAccessResult = _lanteRexService.CheckInternetAccess();
                NoInternetAccess = !internetAccessResult.Success;
                // When offline, a non-attachment file that is not cached cannot be shown, so the
                // page marks it deleted, goes back and returns the connectivity failure.
                // Attachments and cached files carry on offline.
                if (!internetAccessResult.Success && !_platformService.IsCached(SelectedFile) && !IsAttachment)
                {
                    IsDeleted = true;
                    NoDocumentFound = internetAccessResult.ErrorMessage;
                    _navigationService.GoBack();

                    return internetAccessResult;
                }

                if(!IsAttachment)
                {
                    // Download progress is shown only for files fetched through the service.
                    // Removing the handler in finally is harmless for attachments, because
                    // removing a handler that was never added does nothing.
                    _lanteRexService.ReportProgressEvent += ReportProgress;
                }
                var result = IsEmail
                                     ? await HandleMailDocument(SelectedFile)
                                     : await HandleDocument(SelectedFile);

                // The download button and loading details stay up only when the load worked but
                // the type cannot be shown in the app; for a supported type both become false.
                ShowDownloadDocumentButton = !IsFileTypeSupported && result.Success;
                ShowLoadingDetails = !IsFileTypeSupported && result.Success;
                if (result.Success)
                {
                    DocumentIndexes = SelectedFile.GetDocumentIndexes(_platformService.Settings);

                    SystemIndexes = SelectedFile.GetSystemIndexes();
                    IsActionBarVisible = true;

                    // For a type that cannot be shown here, the file is opened outside the app at
                    // once. The command runs synchronously up to its first await, so its analytics
                    // event takes this load's real label, and the DoAnalytics call below then
                    // sends FromCache.
                    if (ShowDownloadDocumentButton)
                    {
                        OpenDocumentCommand.Execute(null);
                    }
                    await DoAnalytics();
                    
                }
                else
                {
                    // On failure the selection is dropped and the not-found message is shown.
                    // _hasLoaded is still set below, so OnAppearing will not retry the load.
                    SelectedFile = null;
                    IsDeleted = true;
                    NoDocumentFound = "Document not found!";
                    result.ResolveFailure();
                }

                _hasLoaded = true;
                return result;
            }
            catch (Exception)
            {
                // The same not-found state is set before the exception is rethrown to the caller's
                // HandleResult; in this case _hasLoaded stays false.
                SelectedFile = null;
                IsDeleted = true;
                NoDocumentFound = "Document not found!";
                throw;
            }
            finally
            {
                IsBusy = false;
                _lanteRexService.ReportProgressEvent -= ReportProgress;
                // With SelectedFile cleared, both comparisons are against null and give false.
                // Otherwise moving needs Version 0 and a non-attachment, and indexes are shown
                // only for AttachmentNumber 0.
                DocumentCanBeMoved = SelectedFile?.Version == 0 && !IsAttachment;
                HasIndexesToShow = SelectedFile?.AttachmentNumber == 0;
            }
        }

        async Task DoAnalytics()
        {
            if (SelectedFile != null)
            {
                // Attachments are logged with the ViewAttachment action and an empty label; other
                // files are logged with View and the current _viewDocumentType.
                var isAttachment = SelectedFile.AttachmentNumber > 0;
                using (var utils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var action = isAttachment ? Actions.ViewAttachment : Actions.View;
                    var label = isAttachment ? string.Empty : _viewDocumentType;
                    // The first View event keeps the real source (Downloaded or FromCache). Every
                    // later event from this screen, such as OpenDocument, is labelled FromCache,
                    // because the file is on the device by then; it is set before the event is
                    // sent, so an event that starts while this one is sending already reads it.
                    _viewDocumentType = DocumentViewTypes.FromCache;
                    await utils.TrackEvent(SelectedFile.ToDocumentEvent(action, _platformService), FileItemHelper.ToCustomDefinition(_openDocumentRequest.SourceDimension, label));
                }
            }
        }

        /// <summary>
        /// The backing field for this override is declared after ProgressText.
        /// </summary>
        public override bool NoInternetAccess
        {
            get => _noInternetAccess;
            set
            {
                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        public string ProgressText
        {
            get => _progressText;
            set
            {
                _progressText = value;
                RaisePropertyChanged(() => ProgressText);
            }
        }

        private bool _noInternetAccess;

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                _isDeleted = value;
                RaisePropertyChanged("IsDeleted");
            }
        }

        public bool ShowHeader
        {
            get { return _showHeader; }
            set
            {
                _showHeader = value;
                RaisePropertyChanged(() => ShowHeader);
            }
        }

        public bool ShowInfoBox
        {
            get { return _showInfoBox; }
            set
            {
                _showInfoBox = value;
                RaisePropertyChanged(() => ShowInfoBox);
            }
        }

        public bool IsEmail
        {
            get => _isEmail;
            set
            {
                _isEmail = value;
                RaisePropertyChanged(() => IsEmail);
            }
        }

        public bool IsDocument
        {
            get => _isDocument;
            set
            {
                _isDocument = value;
                RaisePropertyChanged(() => IsDocument);
            }
        }

        /// <summary>
        /// Returns Ok at once for a cached file. Otherwise it downloads the file through the
        /// DOCUMENT API request and saves it. The result starts as FailedToConnect and, on failure,
        /// takes the response's Status.
        /// </summary>
        public async Task<Result> GetDocument(FileItem fileItem)
        {
            var results = PredefinedResults.FailedToConnect;
            if (_platformService.IsCached(fileItem))
            {
                _viewDocumentType = DocumentViewTypes.FromCache;
                return PredefinedResults.Ok;
            }
            var documentRequestData = new DocumentRequestArgs
            {
                Document = fileItem,
                CognitoIdentitySub = await _lanteRexService.GetCognitoIdentityAsync(),
                CognitoUserName = _platformService.Settings.MobileUserName.FromEncrypted(),
            };

            var apiRequest = new ApiRequestModel(_platformService, "DOCUMENT", documentRequestData);
                                              
            // The conversion message is shown only for TIF files on platforms that convert TIF to
            // PDF, and it is cleared as soon as the response arrives.
            if (fileItem.Extension.IsType(FileTypesExtension.FileType.TIF) && _platformService.SupportsTifToPdfConversion)
            {
                ProgressText = "Converting to PDF...";
            }
            var response = await _lanteRexService.GetApiResponseAsync(apiRequest);
            ProgressText = string.Empty;
            if (response.Success)
            {
                _viewDocumentType = DocumentViewTypes.Downloaded;
                // Each response carries session info as JSON. A changed server version is saved
                // and broadcast as SettingsUpdated, which can change later checks such as
                // SupportsMoveToIntray.
                var sessionInfo = JsonConvert.DeserializeObject<SessionInfo>(response.Value.SessionInfo);
                if (sessionInfo.ServerVersion != _platformService.Settings.SessionInfo.ServerVersion)
                {
                    _platformService.Settings.SessionInfo = sessionInfo;
                    _platformService.Settings.SaveOtherSettings();
                    Messenger.Default.Send(ActionMessages.SettingsUpdated);
                }
                // On success, the final result is whatever saving the payload to the device
                // returns.
                results = await _lanteRexService.SaveFile(fileItem, response.Value.Payload);
            }
            else
            {
                results.Status = response.Status;
            }
            return results;
        }

        /// <summary>
        /// A failed download is wrapped with an empty MailItem rather than null, so callers that
        /// read Value still get an object. On success the mail is parsed by the service from the
        /// saved file.
        /// </summary>
        public async Task<Result<MailItem>> GetMailDocument(FileItem fileItem)
        {
            var document = await GetDocument(fileItem);
            if (!document.Success) return new Result<MailItem>
                                          {
                                              Value = new MailItem(),
                                              Success = false,
                                              Status = document.Status,
                                              ErrorMessage = document.ErrorMessage
                                          };

            return _lanteRexService.SaveMailDocument(fileItem);
        }

        public override bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public bool ShowLoadingDetails
        {
            get => _showLoadingDetails;
            set
            {
                _showLoadingDetails = value;
                RaisePropertyChanged(() => ShowLoadingDetails);
            }
        }

        public bool ShowDownloadDocumentButton
        {
            get => _showDownloadDocumentButton;
            set
            {
                _showDownloadDocumentButton = value;
                RaisePropertyChanged(() => ShowDownloadDocumentButton);
            }
        }

        /// <summary>
        /// Attachments come from SaveAttachment with no download; other files go through
        /// GetDocument. A failed result is returned unchanged, before any file name is set.
        /// </summary>
        async Task<Result> HandleDocument(FileItem fileItem)
        {
            ShowHeader = false;
            var document = IsAttachment ? _platformService.SaveAttachment(SelectedFile) : await GetDocument(SelectedFile);
            if (!document.Success) return document;
            if (!IsAttachment)
            {
                // On iOS without PDF conversion, only the first page of a TIF is shown, so an info
                // note is displayed.
                if (fileItem.Extension.IsType(FileTypesExtension.FileType.TIF) && !_platformService.SupportsTifToPdfConversion && Device.RuntimePlatform == Device.iOS)
                {
                    ShowInfoBox = true;
                    Info = "Note: Only the first page of this file is shown.";
                }
                // Converted TIF files are shown under a .pdf name. For example, "scan.tiff"
                // becomes "scan.pdf" because ".tiff" is replaced first; doing ".tif" first would
                // give "scan.pdff". Replace is case-sensitive, so "SCAN.TIF" keeps its name.
                FileName = fileItem.Extension.IsType(FileTypesExtension.FileType.TIF) && _platformService.SupportsTifToPdfConversion
                               ? fileItem.FileName.Replace(".tiff", ".pdf").Replace(".tif", ".pdf")
                               : fileItem.FileName;
            }
            else
            {
                // An attachment's name is its AttachmentIdentifier and file name joined with a
                // slash.
                FileName = $"{SelectedFile.AttachmentIdentifier}/{SelectedFile.FileName}";
            }

            return PredefinedResults.Ok;
        }

        /// <summary>
        /// Attachments are parsed straight from the device, while other emails are downloaded first
        /// through GetMailDocument. A failure returns early, with the header still hidden.
        /// </summary>
        async Task<Result> HandleMailDocument(FileItem fileItem)
        {
            var mailItemResult = IsAttachment
                                     ? _lanteRexService.SaveMailDocument(fileItem)
                                     : await GetMailDocument(fileItem);

            if (!mailItemResult.Success) return mailItemResult;
            ShowHeader = true;
            ShowInfoBox = false;
            var mailItem = mailItemResult.Value;
            // The FileId and Version of the file item are copied onto the parsed mail item.
            mailItem.FileId = fileItem.FileId;
            mailItem.Version = fileItem.Version;
            Subject = mailItem.Subject;
            To = mailItem.To;
            From = mailItem.From;
            Date = mailItem.Date;
            ReceivedDate = mailItem.ReceivedDate;
            Cc = mailItem.Cc;
            Body = mailItem.Body;
            Attachments = mailItem.Attachments?.ToList();
            HasAttachments = Attachments != null && Attachments.Any();
            // Attachments get no email indexes; other emails read theirs from the parsed mail
            // item.
            EmailIndexes = IsAttachment ? new List<DataItem>() : mailItem.GetEmailIndexes();

            return PredefinedResults.Ok;
        }

        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                RaisePropertyChanged(() => Subject);
            }
        }

        public string To
        {
            get { return _to; }
            set
            {
                _to = value;
                RaisePropertyChanged(() => To);
            }
        }

        public string From
        {
            get { return _from; }
            set
            {
                _from = value;
                RaisePropertyChanged(() => From);
            }
        }

        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        /// <summary>
        /// ReceivedDate and Cc raise no PropertyChanged when set, unlike the other mail fields.
        /// </summary>
        public string ReceivedDate { get; set; }

        public string Cc { get; set; }

        public string Body
        {
            get { return _body; }
            set
            {
                _body = value;
                RaisePropertyChanged(() => Body);
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        public bool IsFileTypeSupported
        {
            get => _isFileTypeSupported;
            set
            {
                _isFileTypeSupported = value;
                RaisePropertyChanged(() => IsFileTypeSupported);
            }
        }

        public string Info
        {
            get { return _info; }
            set
            {
                _info = value;
                RaisePropertyChanged(() => Info);
            }
        }
    }
}
