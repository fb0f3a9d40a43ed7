/*
 * Code-behind for a content view whose layout is built only from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefreshView : ContentView
    {
        public RefreshView()
        {
            InitializeComponent();
        }
    }
}
