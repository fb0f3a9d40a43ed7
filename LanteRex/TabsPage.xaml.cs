/*
 * Tabbed container bound to TabsViewModel; the constructor only loads its XAML.
 */
using LanteRex.ViewModels;

namespace LanteRex
{
	public partial class TabsPage: Views.GenericBaseTabbedPage<TabsViewModel>
	{
		public TabsPage()
		{
			InitializeComponent();
		}
	}
}
