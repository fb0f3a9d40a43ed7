using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetConnectionUserControl : ContentView
    {
        public NoInternetConnectionUserControl()
        {
            // Loading fails unless a LanteRexRed resource can be found.
            InitializeComponent();
        }
    }
}
