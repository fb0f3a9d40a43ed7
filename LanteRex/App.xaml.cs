/*
 * Starts the application. It loads the XAML resources, turns on an experimental Xamarin.Forms
 * flag, maps each navigation key to its page type, and registers the notification and navigation
 * services. It then makes sign-out return to the connect page and opens that page. A single
 * NavigationService instance is configured here, registered with the container and captured by the
 * sign-out callback.
 */
using LanteRex.Core.Helpers;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.Model;
using LanteRex.Services;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Flags are read when features are first used, so this is set before navigation
            // creates any page.
            Device.SetFlags(new[] { "Brush_Experimental" });
            NavigationService navigationService = new NavigationService();
            // Keys are mapped before the instance is registered or used, so the first NavigateTo
            // below already finds ConnectPage.
            ConfigureNavigation(navigationService);
            // Runs before the container is asked for ILanteRexService on the next statement.
            IocFactory.RegisterInstances(new NotificationService(), navigationService);

            //Implement post signout event
            SimpleIoc.Default.GetInstance<ILanteRexService>().PostSignOutEvent = () =>
            {
                // Runs whenever the service raises sign-out and uses the same navigationService
                // captured from the constructor.
                navigationService.NavigateTo(ViewModelLocator.ConnectPageKey);
            };

            // This opens the first page on launch, and sign-out uses the same key, so both paths
            // end on the connect page.
            navigationService.NavigateTo(ViewModelLocator.ConnectPageKey);
        }

        /// <summary>
        /// Each call maps a ViewModelLocator key to the page type that navigation creates for it. A
        /// key that is not listed here is not mapped by this method.
        /// </summary>
        public void ConfigureNavigation(NavigationService navigationService)
        {
            //Home
            navigationService.Configure(ViewModelLocator.ConnectPageKey, typeof(ConnectPage));
            navigationService.Configure(ViewModelLocator.ScanCodePageKey, typeof(ScanCodePage));
            navigationService.Configure(ViewModelLocator.TabsPageKey, typeof(TabsPage));
            navigationService.Configure(ViewModelLocator.RecentsPageKey, typeof(RecentsPage));
            navigationService.Configure(ViewModelLocator.MyTasksPageKey, typeof(TasksPage));
            navigationService.Configure(ViewModelLocator.TasksDetailsPageKey, typeof(TaskDetailsPage));
            navigationService.Configure(ViewModelLocator.TaskActionsPageKey, typeof(TaskActionsPage));
            navigationService.Configure(ViewModelLocator.NewTaskFormPage, typeof(NewTaskFormPage));
            navigationService.Configure(ViewModelLocator.SelectTaskReasonPage, typeof(SelectTaskReasonPage));
            navigationService.Configure(ViewModelLocator.TaskAssignToPage, typeof(TaskAssignToPage));
            navigationService.Configure(ViewModelLocator.TaskFilesPage, typeof(TaskFilesPage));
            //Document Details
            navigationService.Configure(ViewModelLocator.DocumentPageKey, typeof(Views.DocumentPage));
            navigationService.Configure(ViewModelLocator.SettingsPageKey, typeof(SettingsPage));
            navigationService.Configure(ViewModelLocator.SearchCabinetsPage, typeof(SearchCabinetsPage));
            navigationService.Configure(ViewModelLocator.SearchResultsHomeView, typeof(SearchResultsPage));
            // SearchResultsHomeView and SearchResultsPage are two keys for the same
            // SearchResultsPage type, so either key opens that page.
            navigationService.Configure(ViewModelLocator.SearchResultsPage, typeof(SearchResultsPage));
            navigationService.Configure(ViewModelLocator.SearchKeyIndexValuesPage, typeof(SearchKeyIndexValuesPage));
            navigationService.Configure(ViewModelLocator.SearchModifiedDateOptionsModalPage, typeof(SearchModifiedDateOptionsModalPage));
            navigationService.Configure(ViewModelLocator.DocumentIndexesPageKey, typeof(DocumentIndexesModal));
            navigationService.Configure(ViewModelLocator.PreferencePageKey, typeof(PreferencePage));
            navigationService.Configure(ViewModelLocator.SelectIndexesPageKey, typeof(SelectIndexesPage));

            navigationService.Configure(ViewModelLocator.FilesPageKey, typeof(FilesPage));
            navigationService.Configure(ViewModelLocator.MyIntrayPageKey, typeof(MyIntrayPage));
            navigationService.Configure(ViewModelLocator.EmailAttachmentListPageKey, typeof(Views.EmailAttachmentListView));
            navigationService.Configure(ViewModelLocator.OtherIntraysPage, typeof(Views.OtherIntraysPage));
            navigationService.Configure(ViewModelLocator.OtherIntraysModalPage, typeof(Views.OtherIntraysModal));
            navigationService.Configure(ViewModelLocator.OtherIntraysDocumentsPage, typeof(Views.OtherIntraysDocuments));
            // This is mapped by type only, and only the page's DocumentToSendRequest constructor
            // calls LoadData, so the parameterless constructor leaves the view model without that
            // data.
            navigationService.Configure(ViewModelLocator.AddFileModalPage, typeof(AddFileModalPage));
        }
    }
}
