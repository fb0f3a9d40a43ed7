/*
 * Page listing email attachments: the DTO constructor chains to the parameterless one so the XAML
 * is built, then hands the DTO's files and source page to the view model; ScrollToTop animates to
 * the list's first item.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanteRex.Model;

namespace LanteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailAttachmentListView : GenericBaseContentPage<ViewModels.EmailAttachmentListViewModel>
	{
		public EmailAttachmentListView ()
		{
			InitializeComponent ();
		}

        public EmailAttachmentListView(EmailAttachmentsDto attachmentsDto) : this()
        {
            // ToList copies the files into a list.
            ViewModel.Files = attachmentsDto.Files.ToList();
            ViewModel.SourceDimension = attachmentsDto.SourcePage;
        }

        public void ScrollToTop()
        {
            // Cast to object so any item type works; yields null when the list is empty.
            var firstItem = AttachmentsListView.ItemsSource.Cast<object>().FirstOrDefault();
            AttachmentsListView.ScrollTo(firstItem, ScrollToPosition.Start, true);
        }
    }
}
