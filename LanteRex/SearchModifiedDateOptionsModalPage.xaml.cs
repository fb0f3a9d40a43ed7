/*
 * Modal page for choosing a modified-date option for a search. The constructor that takes a
 * SearchDateOptions hands the current choice to the view model once the page components are built.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchModifiedDateOptionsModalPage : GenericBaseContentPage<SearchModifiedDateOptionsViewModel>
    {
        public SearchModifiedDateOptionsModalPage()
        {
            InitializeComponent();
        }

        public SearchModifiedDateOptionsModalPage(SearchDateOptions selectedDate)
            : this()
        {
            ViewModel.InitialiseDateOptions(selectedDate);
        }
    }
}
