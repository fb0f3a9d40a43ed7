/*
 * Code-behind for a Xamarin.Forms page bound to OtherIntraysModalViewModel through its base class,
 * and it can optionally pass a document request to that view model.
 */
using LanteRex.Model;
using LanteRex.ViewModels;
using Xamarin.Forms.Xaml;

namespace LanteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherIntraysModal : GenericBaseContentPage<OtherIntraysModalViewModel>
    {
        public OtherIntraysModal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before the request is stored on the view
        /// model.
        /// </summary>
        public OtherIntraysModal(DocumentActionRequest openDocumentRequest):this()
        {
            ViewModel.DocumentRequest = openDocumentRequest;
        }
    }
}
