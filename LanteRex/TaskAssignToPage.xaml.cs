/*
 * Page for assigning work; the request overload chains to the plain constructor, then sets the
 * title and request.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;

namespace LanteRex
{
	public partial class TaskAssignToPage : Views.GenericBaseContentPage<TaskAssignToViewModel>
	{
		public TaskAssignToPage()
		{
			InitializeComponent();
		}

		public TaskAssignToPage(AssignToWorkerRequest request):this()
		{
			Title = "Assign to";
			// Without a binding context the request is dropped.
			if(BindingContext != null)
			{
				ViewModel.AssignToWorkerRequest = request;
			}
		}
	}
}
