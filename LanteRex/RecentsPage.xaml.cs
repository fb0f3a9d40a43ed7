/*
 * Page backed by the recents view model. ScrollToTop lets callers reset DocumentListView to its
 * first item and does nothing when that view is null.
 */
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentsPage : GenericBaseContentPage<RecentsViewModel>
    {
        public RecentsPage()
        {
            InitializeComponent();
        }

        public void ScrollToTop()
        {
            DocumentListView?.ScrollToTop();
        }
    }
}
