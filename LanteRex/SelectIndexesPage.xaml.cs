/*
 * Page for choosing a cabinet's preferred indexes. The preference must be non-null because its
 * cabinet name becomes the title, and it reaches the view model only when a binding context is
 * set.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectIndexesPage : GenericBaseContentPage<SelectIndexesViewModel>
    {
        public SelectIndexesPage(PreferredIndexes currentPreference)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            Title = currentPreference.CabinetName;

            if (BindingContext != null)
                ViewModel.CurrentPreference = currentPreference;
        }
    }
}
