/*
 * Code-behind for the files page, which only builds its XAML content and is typed to
 * FilesViewModel.
 */
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    public partial class FilesPage : GenericBaseContentPage<FilesViewModel>
    {
        public FilesPage()
        {
            InitializeComponent();
        }
    }
}
