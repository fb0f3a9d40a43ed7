/*
 * Backs a page that lists a task's files and opens a chosen file in the document page. Choosing an
 * item sets SelectedDocument, whose setter runs FileSelectedCommand. The command navigates with a
 * DocumentActionRequest marked as coming from task details, then clears the selection, which
 * passes back through the setter as null and so does not navigate again. Assigning Files
 * recomputes the empty-list prompt, the count text and the max-results flag. Messages are received
 * only between OnAppearing and OnDisappearing.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.GoogleAnalytics.Classes;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public class TaskFilesViewModel : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Both services come from the SimpleIoc container at construction, so they must be
        /// registered before this view model is created.
        /// </summary>
        private readonly ILanteRexService _lanteRexService;
        private readonly INavigationService _navigationService;

        private FileItem _selectedDocument;

        private bool _isBusy;
        private bool _isRepopulatingItems;
        private bool _noInternetAccess;
        private bool _isRefreshToReload;

        private ObservableCollection<FileItem> _files = new ObservableCollection<FileItem>();

        #endregion Private Members

        public TaskFilesViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();

            //These classes will be initialized prior to visibility so we need to set our visibility to true.
            IsVisible = true;
        }

        /// <summary>
        /// Hands each message to the shared HandleMessages helper with an empty callback, so this
        /// page adds no handling of its own.
        /// </summary>
        void OnMessageReceived(ActionMessages message)
        {
            this.HandleMessages(message, () => { });
        }

        #region Properties

        public override bool NoInternetAccess
        {
            get => _noInternetAccess;
            set
            {
                // The repopulation flag is set only when access returns after being lost, while
                // the list is empty, the page is visible and no repopulation is already flagged.
                if (value.Equals(false) && _noInternetAccess.Equals(true) && !Files.Any() && IsVisible && !_isRepopulatingItems)
                {
                    _isRepopulatingItems = true;
                }

                _noInternetAccess = value;
                RaisePropertyChanged(() => NoInternetAccess);
            }
        }

        public override bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Returning early on an unchanged value spares bindings a notification for no
                // change.
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the Unregister in OnDisappearing, so subscriptions do not pile up across
            // repeated appearances.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);

            // A null HasInternetAccess counts as no access; only a known true value clears the
            // flag.
            NoInternetAccess = !_lanteRexService.HasInternetAccess.HasValue || !_lanteRexService.HasInternetAccess.Value;
        }

        public override void OnDisappearing()
        {
            IsVisible = false;

            base.OnDisappearing();

            MessengerInstance.Unregister<ActionMessages>(this, OnMessageReceived);
        }

        public bool IsRefreshToReload
        {
            get => _isRefreshToReload;
            set
            {
                _isRefreshToReload = value;
                RaisePropertyChanged(() => IsRefreshToReload);
            }
        }

        public ObservableCollection<FileItem> Files
        {
            // A null backing field yields a fresh empty collection, so Any and Count on Files do
            // not meet null.
            get => _files ?? new ObservableCollection<FileItem>();
            set
            {
                _files = value;
                RaisePropertyChanged(() => Files);
                // The empty-list prompt shows exactly when the assigned list has no items; the two
                // derived properties are re-announced because they read Files.
                IsRefreshToReload = !Files.Any();
                RaisePropertyChanged(() => FileItemsCount);
                RaisePropertyChanged(() => IsMaxResultsReached);
            }
        }

        /// <summary>
        /// For example, three files under the limit give "3 files " with a trailing space, and one
        /// file gives "1 file ".
        /// </summary>
        public string FileItemsCount => $@"{Files.Count} {(Files.Count == 1 ? "file" : "files")} {(IsMaxResultsReached ? "(max)" : "")}";

        public bool IsMaxResultsReached => SearchHelpers.IsMaxResultsReached(Files.Count);


        #region Refresh To Reload
        public string RefreshText => "No Files to display";
        #endregion Refresh To Reload

        #endregion Properties

        #region Commands
        public ICommand FileSelectedCommand
        {
            get
            {
                // Each read builds a new command; its can-execute check needs a selected document,
                // and its action navigates only while the page is visible.
                return new Command(() =>
                {
                    if (IsVisible)
                    {
                        IsBusy = true;

                        _navigationService.NavigateTo(ViewModelLocator.DocumentPageKey,
                            new DocumentActionRequest()
                            {
                                Document = SelectedDocument,
                                SourceIntray = null,
                                SourceDimension = SourceRepo.TaskDetails
                            });

                        // Clearing the selection lets the same item be chosen again; the setter
                        // sees null and skips the command.
                        SelectedDocument = null;
                        IsBusy = false;
                    }

                }, () => SelectedDocument != null);
            }
        }

        #endregion Commands

        #region SelectedItems
        public FileItem SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                _selectedDocument = value;

                RaisePropertyChanged(() => SelectedDocument);

                //If we set to null, we're clearing for selection, so don't execute the command.
                if (_selectedDocument != null)
                {
                    FileSelectedCommand.Execute(null);
                }
            }
        }

        #endregion SelectedItems
    }
}
