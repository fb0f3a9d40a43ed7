/*
 * Wraps a DocumentsListWithoutHeaderViewModel created for the MyIntray page key and passes
 * appearing and disappearing on to it.
 */
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using LanteRex.Helpers;
using LanteRex.Model;
using LanteRex.MobileService.Shared.Request;
using LanteRex.MobileService.Shared.Response;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public sealed class MyIntrayViewModel : BaseViewModel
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

        public MyIntrayViewModel()
        {
            // The page key tells the shared list view model which page it serves.
            FilesListViewModel = new DocumentsListWithoutHeaderViewModel(ViewModelLocator.MyIntrayPageKey);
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
