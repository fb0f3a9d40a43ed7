/*
 * Settings page whose constructor only loads its XAML; logic sits in SettingsViewModel.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using Xamarin.Forms;

namespace LanteRex
{
	public partial class SettingsPage : Views.GenericBaseContentPage<SettingsViewModel>
	{

		public SettingsPage()
		{
			InitializeComponent();
		}
	}
}
