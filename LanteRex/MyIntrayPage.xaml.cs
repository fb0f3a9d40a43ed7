/*
 * Page for MyIntrayViewModel; the profile constructor chains to the parameterless one first.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyIntrayPage : Views.GenericBaseContentPage<MyIntrayViewModel>
	{
		public MyIntrayPage()
		{
			InitializeComponent();
		}
		public MyIntrayPage(IntrayProfile intray) : this()
		{
			// Runs after this(), so the XAML is already loaded.
			ViewModel.FilesListViewModel.UpdateCollectionName(intray);
		}
	}
}
