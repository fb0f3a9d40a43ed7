/*
 * A XAML-compiled page whose generic base ties it to OtherIntraysViewModel, with no logic of its
 * own.
 */
using LanteRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherIntraysPage : GenericBaseContentPage<OtherIntraysViewModel>
    {
        public OtherIntraysPage()
        {
            // Builds the controls declared in the page's compiled XAML markup.
            InitializeComponent();
        }
    }
}
