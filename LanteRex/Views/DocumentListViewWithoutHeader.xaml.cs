/*
 * A content view that hosts a list defined in XAML and can scroll it back to its first item.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentListViewWithoutHeader : ContentView
    {
        public DocumentListViewWithoutHeader()
        {
            // Builds the XAML content, which creates RecentsListView before ScrollToTop uses it.
            InitializeComponent();
        }

        public void ScrollToTop()
        {
            // An empty source gives null here.
            var firstItem = RecentsListView.ItemsSource.Cast<object>().FirstOrDefault();
            RecentsListView.ScrollTo(firstItem, ScrollToPosition.Start, true);
        }
    }
}
