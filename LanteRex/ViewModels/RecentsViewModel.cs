/*
 * Wraps a documents list created for the recents page key and forwards appearing and disappearing
 * to it, without calling the base class's own hooks.
 */
using LanteRex.Model;

namespace LanteRex.ViewModels
{
    public sealed class RecentsViewModel : BaseViewModel
    {
        public DocumentsListWithoutHeaderViewModel FilesListViewModel { get; set; }

        public RecentsViewModel()
        {
            FilesListViewModel = new DocumentsListWithoutHeaderViewModel(ViewModelLocator.RecentsPageKey);
        }

        public override void OnAppearing()
        {
            FilesListViewModel?.OnAppearing();
        }

        public override void OnDisappearing()
        {
            FilesListViewModel?.OnDisappearing();
        }
    }
}
