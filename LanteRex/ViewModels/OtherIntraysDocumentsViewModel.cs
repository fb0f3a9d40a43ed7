/*
 * Wraps a DocumentsListWithoutHeaderViewModel created for the other-intrays documents page key and
 * passes appearing and disappearing on to it.
 */
using LanteRex.Core.Models;
using LanteRex.Model;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public class OtherIntraysDocumentsViewModel : BaseViewModel
    {
        private DocumentsListWithoutHeaderViewModel _filesListViewModel;
        
        public DocumentsListWithoutHeaderViewModel FilesListViewModel
        {
            get => _filesListViewModel;
            set
            {
                _filesListViewModel = value;
                RaisePropertyChanged(() => FilesListViewModel);
            }
        }
        
        public OtherIntraysDocumentsViewModel()
        {
            // The page key tells the shared list view model which page it serves.
            FilesListViewModel = new DocumentsListWithoutHeaderViewModel(ViewModelLocator.OtherIntraysDocumentsPage);
        }
        
        /// <summary>
        /// Lifecycle calls go only to the inner list. The base overrides are not called here.
        /// </summary>
        public override void OnDisappearing()
        {
            FilesListViewModel.OnDisappearing();
        }

        public override void OnAppearing()
        {
            FilesListViewModel.OnAppearing();
        }
    }
}
