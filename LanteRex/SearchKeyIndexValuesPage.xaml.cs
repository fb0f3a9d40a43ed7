/*
 * Page listing values for one key index; both the constructor and preloading pass the selected
 * index through SetParameter.
 */
using LanteRex.Core.Models;
using LanteRex.Model;
using LanteRex.ViewModels;

namespace LanteRex
{
	public partial class SearchKeyIndexValuesPage: Views.GenericBaseContentPage<SearchKeyIndexValuesViewModel>, IPreloadContentPage
	{
		public SearchKeyIndexValuesPage()
		{
			InitializeComponent();
		}

		public SearchKeyIndexValuesPage(PreferredIndexes selectedKeyIndex):this()
		{
			SetParameter(selectedKeyIndex);
		}

		public void SetParameter(object param)
		{
			// Any other type, including null, is ignored and leaves the title and view model
			// unchanged.
			if(param is PreferredIndexes selectedKeyIndex)
			{
				Title = selectedKeyIndex.IndexLabel;
				ViewModel.SelectedKeyIndex = selectedKeyIndex;
			}
		}
	}
}
