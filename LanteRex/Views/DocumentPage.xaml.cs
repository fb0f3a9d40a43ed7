/*
 * Builds the page from XAML, passes the open request to its view model and titles the page with
 * the requested document's row name.
 */
using Xamarin.Forms;
using LanteRex.ViewModels;
using LanteRex.Model;
using LanteRex.Core.Models;

namespace LanteRex.Views
{
    public partial class DocumentPage : GenericBaseContentPage<DocumentViewModel>
    {
        public DocumentPage(DocumentActionRequest openDocumentRequest)
        {
            InitializeComponent();
            ViewModel.OpenDocumentRequest = openDocumentRequest;
            FileItem document = openDocumentRequest.Document;
            Title = document.NameRow;
        }
    }
}
