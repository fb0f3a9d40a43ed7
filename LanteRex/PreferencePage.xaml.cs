/*
 * Page for configuring a preference; the constructor loads the XAML, picks the title from the
 * preference type and hands that type to the view model.
 */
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
			// Any type other than GroupSearchBy or FileName gets the "Key Indexes" title.
			Title = preferenceType == GroupSearchBy ? "Group Search By" : preferenceType == FileName ? "File Name" : "Key Indexes";
			// Without a binding context the preference type is never stored.
			if (BindingContext == null) return;
			ViewModel.PreferenceToConfigure = preferenceType;
		}
	}
}
