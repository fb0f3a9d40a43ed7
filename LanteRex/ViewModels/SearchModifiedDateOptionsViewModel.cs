/*
 * Runs the modal in which the user picks a modified-date option for a search. The caller passes
 * the current option to InitialiseDateOptions, which builds the option list from SearchHelpers.
 * Tapping an option rebuilds the list around it. Closing sends the option marked IsSelected over
 * the messenger and navigates back, while cancelling navigates back without sending anything.
 * While the modal is shown, a ForceCloseAllPages message closes it the same way the close command
 * does.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;

namespace LanteRex.ViewModels
{
    public class SearchModifiedDateOptionsViewModel : BaseViewModel
    {
        #region Fields

        private ObservableCollection<SearchDateOptions> _searchDateOptions;
        private SearchDateOptions _selectedSearchDateOption;
        private readonly ILanteRexService _lanteRexService;
        private readonly INavigationService _navigationService;
        private readonly INotificationService _notificationService;
        private readonly IPlatformService _platformService;

        #endregion 

        public SearchModifiedDateOptionsViewModel()
        {
            _lanteRexService = SimpleIoc.Default.GetInstance<ILanteRexService>();
            _navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
            _notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
        }

        #region ClassMethods

        public override void OnAppearing()
        {
            base.OnAppearing();
            // This is paired with the Unregister in OnDisappearing, so the force-close message
            // reaches only a modal that is shown.
            MessengerInstance.Register<ActionMessages>(this, OnMessageReceived);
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
                 if (message == ActionMessages.ForceCloseAllPages)
                 {
                     // A forced close also sends the current selection before going back, just as
                     // a user close does.
                     CloseModalCommand?.Execute(null);
                 }
             });
        }

        public SearchDateOptions SelectedSearchDateOption
        {
            get => _selectedSearchDateOption;

            set
            {
                _selectedSearchDateOption = value;
                RaisePropertyChanged(() => SelectedSearchDateOption);
            }
        }

        public void InitialiseDateOptions(SearchDateOptions selectedDateOption)
        {
            SelectedSearchDateOption = selectedDateOption;
            // selectedDateOption must not be null, because its DisplayName is read to build the
            // list. SearchDateOptions stays null until this runs, so the close command depends on
            // it having run.
            SearchDateOptions = new ObservableCollection<SearchDateOptions>(SearchHelpers.SearchDateOptionRepo(SelectedSearchDateOption.DisplayName));
        }

        public ObservableCollection<SearchDateOptions> SearchDateOptions
        {
            get => _searchDateOptions;
            set
            {
                _searchDateOptions = value;
                RaisePropertyChanged(() => SearchDateOptions);
            }
        }

        #endregion
        #region Commands

        public ICommand SearchDateOptionSelectedCommand => new Xamarin.Forms.Command<SearchDateOptions>(sel =>
        {
            // The list is rebuilt from the tapped option's DisplayName instead of having flags
            // toggled in place.
            SearchDateOptions = new ObservableCollection<SearchDateOptions>(SearchHelpers.SearchDateOptionRepo(sel.DisplayName));
        });

        public ICommand CloseModalCommand => new Xamarin.Forms.Command(() => 
        {
            // If no option is marked as selected, this is null, and null is what gets sent.
            SelectedSearchDateOption = SearchDateOptions.FirstOrDefault(s => s.IsSelected);

            RaisePropertyChanged(() => SelectedSearchDateOption);

            // The option is sent as a SearchDateOptions message, so it reaches whatever is
            // registered for that type.
            MessengerInstance.Send(SelectedSearchDateOption);

            _navigationService.GoBack();
        });

        public ICommand CancelModalCommand => new Xamarin.Forms.Command(() => 
        {
            _navigationService.GoBack();
        });
        #endregion
    }
}
