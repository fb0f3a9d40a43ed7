/*
 * Code-behind for a modal page that builds its XAML content and, when given a document request,
 * passes it to the view model's LoadData.
 */
using LanteRex.Core.Models;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    public partial class AddFileModalPage : GenericBaseContentPage<ViewModels.AddFileModalViewModel>
    {
        public AddFileModalPage()
        {
            InitializeComponent();
        }

        public AddFileModalPage(DocumentToSendRequest documentToSendRequest) : this()
        {
            // The chained this() call has already run InitializeComponent before the request is
            // loaded.
            ViewModel.LoadData(documentToSendRequest);
        }
    }
}
