using LanteRex.Core.Models;
using LanteRex.ViewModels;
using Xamarin.Forms;
using static LanteRex.Core.Models.PreferenceTypes;

namespace LanteRex
{
	public partial class PreferencePage : Views.GenericBaseContentPage<PreferencesViewModel>
	{
		public PreferencePage(PreferenceTypes preferenceType)
		{
			InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, string.Empty);
			// Any type other than GroupSearchBy or DocumentName gets the "Key Indexes" title.
			Title = preferenceType == GroupSearchBy ? "Group Search By" : preferenceType == DocumentName ? "File Name" : "Key Indexes";
			// The title is set even without a binding context; only the view model assignment is
			// skipped.
			if (BindingContext == null) return;
			ViewModel.PreferenceToConfigure = preferenceType;
		}
	}
}
