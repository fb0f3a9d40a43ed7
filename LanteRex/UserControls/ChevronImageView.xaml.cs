/*
 * Code-behind for a XAML-compiled content view whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChevronImageView : ContentView
	{

		public ChevronImageView()
		{
			InitializeComponent();
		}
	}
}
