/*
 * Page for SearchCabinetsViewModel that supports preloading but ignores any parameter it is given.
 */
using LanteRex.Model;
using LanteRex.ViewModels;

namespace LanteRex
{
	public partial class SearchCabinetsPage: Views.GenericBaseContentPage<SearchCabinetsViewModel>, IPreloadContentPage
	{
		public SearchCabinetsPage()
		{
			InitializeComponent();
		}


		public void SetParameter(object param)
		{
		}
	}
}
