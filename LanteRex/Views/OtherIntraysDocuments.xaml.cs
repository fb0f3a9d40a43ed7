/*
 * Page showing another intray's documents: the parameterless constructor sets a default title,
 * gets the platform service from the default container and creates the list view model, and the
 * intray constructor builds on that.
 */
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.Model;
using LanteRex.ViewModels;
using Xamarin.Forms.Xaml;

namespace LanteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherIntraysDocuments : GenericBaseContentPage<OtherIntraysDocumentsViewModel>
    {
        IPlatformService _platformService;
        public OtherIntraysDocuments()
        {
            InitializeComponent();

            Title = "Other Intrays";
            _platformService = SimpleIoc.Default.GetInstance<IPlatformService>();
            ViewModel.FilesListViewModel = new DocumentsListWithoutHeaderViewModel(ViewModelLocator.OtherIntraysDocumentsPage);
        }

        /// <summary>
        /// Runs after this(), so FilesListViewModel already exists when it is pointed at the given
        /// intray.
        /// </summary>
        public OtherIntraysDocuments(Core.Models.IntrayProfile currentIntray)
            : this()
        {
            Title = currentIntray.Name;
            ViewModel.FilesListViewModel.UpdateCollectionName(currentIntray);
        }
    }
}
