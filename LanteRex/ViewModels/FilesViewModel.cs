/*
 * Drives a files screen that adds a local file for upload and navigates to search, the user's own
 * intray or other intrays. AddFileCommand first runs PerformPreUploadChecks, then gets a file
 * through GetFileDataAsync. It copies the picked bytes into the platform's local storage directory
 * and, once the copy exists, opens the add-file modal with its path. The three navigation commands
 * share the IsBusy and IsTapped flags, which both gate CanExecute and are reset in finally blocks.
 * A CancelFileAction message received while the page is registered sets IsFilePickerCancelled,
 * which keeps GetFileDataAsync from opening the picker. The add-file flow clears that flag again
 * when it finishes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;

namespace LanteRex.ViewModels
{
    public class FilesViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IPlatformService _platformService;
        private readonly ILanteRexService _lanteRexService;

        private bool _isBusy;
        private bool _isTapped;
        private bool _isFilePickerCancelled;

        public FilesViewModel()
        {
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();

            AddFileCommand = new RelayCommand(async () =>
            {
                var checkResult = await PerformPreUploadChecks();
                if (!checkResult.Success)
                {
                    // A failing check reports itself and stops the flow before the picker opens.
                    checkResult.ResolveFailure();
                    return;
                }
                
                // If the picker yields null, the using statement skips disposal and the else
                // branch below only logs.
                using (var pickedFile = await GetFileDataAsync())
                {
                    try
                    {
                        IsBusy = true;

                        if (pickedFile != null)
                        {
                            var systemIoWrapper = SimpleIoc.Default.GetInstance<ISystemIoWrapper>();
                            systemIoWrapper.CreateDirectory(_platformService.LocalStorageDirectory);
                            var path = systemIoWrapper.PathCombine(_platformService.LocalStorageDirectory, pickedFile.FileName);
                            
                            // 1048576 is 1024 × 1024 bytes per megabyte. For example, 150,000,000
                            // bytes is about 143.05 MB and is rejected. Exactly 104,857,600 bytes
                            // is 100.0 MB and passes, because the test is strictly greater than.
                            double fileSizeInMb = pickedFile.DataArray.Length / 1048576.0;
                            if (fileSizeInMb > 100)
                            {
                                PredefinedResults.FailedToUploadDocumentLargerThan100Mb.ResolveFailure();
                                // Returning here still runs the finally block, so IsBusy and the
                                // cancel flag are reset.
                                return;
                            }

                            // An earlier copy with the same file name is removed before the new
                            // bytes are written.
                            if (File.Exists(path))
                                File.Delete(path);

                            File.WriteAllBytes(path, pickedFile.DataArray);

                            // The existence check confirms the write before navigating. Otherwise
                            // the user gets the generic access failure.
                            if (File.Exists(path))
                            {
                                var document = new DocumentToSendRequest
                                {
                                    Path = path,
                                    ActionForAnalytic = Actions.UploadFile
                                };
                                _navigationService.NavigateTo(ViewModelLocator.AddFileModalPage, document);
                            }
                            else
                                PredefinedResults.UnableToAccessSelectedFile.ResolveFailure();
                        }
                        else
                            System.Console.WriteLine("file data is null");
                    }
                    catch (Exception ex)
                    {
                        // Any failure while copying is logged and shown to the user as the same
                        // access error.
                        System.Console.WriteLine(ex.ToString());
                        PredefinedResults.UnableToAccessSelectedFile.ResolveFailure();
                    }
                    finally
                    {
                        IsBusy = false;
                        // Clearing the cancel flag lets the next AddFile run open the picker
                        // again.
                        IsFilePickerCancelled = false;
                    }

                }

            }, false);
        }

        /// <summary>
        /// Returns the first failing Result, checked in this order: server support, internet
        /// access, other intrays. IsBusy is true only while the checks run, so it is false again
        /// when the picker opens.
        /// </summary>
        private async Task<Result> PerformPreUploadChecks()
        {
            IsBusy = true;

            try
            {
                if (!_platformService.Settings.SessionInfo.ServerVersion.SupportsAddingFiles())
                    return PredefinedResults.ServerIncompatibleWithFunctionality;

                var internetAccessResult = _lanteRexService.CheckInternetAccess();
                if (!internetAccessResult.Success)
                    return internetAccessResult;
                
                // Other intrays are fetched from the server only when the cached lookup fails or
                // returns an empty list. The CommonFunctions helper is disposed once the lookup is
                // done.
                using (var commonUtils = new CommonFunctions(_lanteRexService, _platformService))
                {
                    var otherIntraysFromDevice = commonUtils.GetOtherIntraysFromCache();
                    if (!otherIntraysFromDevice.Success || !otherIntraysFromDevice.Value.Any())
                    {
                        var getOtherIntraysResult = await commonUtils.GetOtherIntraysAsync();
                        if (!getOtherIntraysResult.Success)
                            return getOtherIntraysResult;
                    }
                }

                return PredefinedResults.Ok;
            }
            finally
            {
                IsBusy = false;
            }
         }

        /// <summary>
        /// The loop body always returns, so this opens the picker once unless a cancel message
        /// arrived first, then yields null. A picker that fails says so and yields null too.
        /// </summary>
        private async Task<FileData> GetFileDataAsync()
        {
            while (!IsFilePickerCancelled)
            {
                try
                {
                    return await CrossFilePicker.Current.PickFile();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                    PredefinedResults.UnableToAccessSelectedFile.ResolveFailure();
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// The setter raises PropertyChanged so bindings see cancellations that arrive through
        /// messages.
        /// </summary>
        public bool IsFilePickerCancelled
        {
            get => _isFilePickerCancelled;
            set
            {
                _isFilePickerCancelled = value;
                RaisePropertyChanged(() => IsFilePickerCancelled);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Registering here and unregistering in OnDisappearing means cancel messages are only
            // handled while the page is showing.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
            // An unknown (null) connectivity state counts as no access.
            NoInternetAccess = _lanteRexService.HasInternetAccess == null 
                               || !_lanteRexService.HasInternetAccess.Value;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            MessengerInstance.Unregister<ActionMessages>(this, OnMessageReceived);
        }

        private void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () =>
            {
                if (message == ActionMessages.CancelFileAction)
                {
                    //User closed the file picker
                    IsFilePickerCancelled = true;
                }
            });
        }

        /// <summary>
        /// Each read builds a new RelayCommand. The IsBusy check guards against re-entry, and the
        /// finally block clears both flags once NavigateTo returns.
        /// </summary>
        public ICommand SearchSelectedCommand => new RelayCommand(() =>
            {
                if (IsBusy)
                    return;
                try
                {
                    IsBusy = true;
                    IsTapped = true;

                    _navigationService.NavigateTo(ViewModelLocator.SearchCabinetsPage);
                }
                finally
                {
                    IsBusy = false;
                    IsTapped = false;
                }
            }, () => !IsTapped && !IsBusy, false);

        public ICommand MyIntraySelectedCommand => new RelayCommand(() =>
            {
                if (IsBusy)
                    return;
                try
                {
                    IsTapped = true;
                    IsBusy = true;
                    
                    // This check is inside the try, so returning here still clears IsBusy and
                    // IsTapped.
                    if (!_platformService.Settings.SessionInfo.ServerVersion.SupportsMyIntrays())
                    {
                        PredefinedResults.ServerIncompatibleWithFunctionality.ResolveFailure();
                        return;
                    }
                    
                    // Prepare intray object
                    var intrayDetails = new IntrayProfile
                    {
                        Name = _platformService.Settings.SessionInfo.UserName,
                        Id = -1,
                        IntrayType = MobileService.Shared.Response.IntrayType.UserIntray
                    };
                    _navigationService.NavigateTo(ViewModelLocator.MyIntrayPageKey, intrayDetails);
                }
                finally
                {
                    IsBusy = false;
                    IsTapped = false;
                }
                
            }, () => !IsTapped && !IsBusy, false);

        public ICommand OtherIntraysSelectedCommand => new RelayCommand(() =>
            {
                if (IsBusy)
                    return;
                try
                {
                    IsTapped = true;
                    IsBusy = true;
                    
                    // Same pattern as the own-intray command, gated on the server's group intray
                    // support.
                    if (!_platformService.Settings.SessionInfo.ServerVersion.SupportsGroupIntrays())
                    {
                        PredefinedResults.ServerIncompatibleWithFunctionality.ResolveFailure();
                        return;
                    }
                        
                    _navigationService.NavigateTo(ViewModelLocator.OtherIntraysPage);
                }
                finally
                {
                    IsBusy = false;
                    IsTapped = false;
                }
                
            }, () => !IsTapped && !IsBusy, false);

        public ICommand AddFileCommand { get; private set; }

        /// <summary>
        /// IsBusy is overridden so that changes raise PropertyChanged for bindings.
        /// </summary>
        public override bool IsBusy { get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            } }

        public bool IsTapped { get => _isTapped;
            set
            {
                _isTapped = value;
                RaisePropertyChanged(() => IsTapped);
            } }
    }
}
