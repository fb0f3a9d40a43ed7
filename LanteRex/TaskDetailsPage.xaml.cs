/*
 * Shows the details of a selected task with an empty title. The task info is given to the view
 * model only when a binding context is set.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDetailsPage : GenericBaseContentPage<TaskDetailsViewModel>
    {
        public TaskDetailsPage()
        {
            InitializeComponent();
        }

        public TaskDetailsPage(TaskInfo taskInfo)
            : this()
        {
            Title = string.Empty;

            if (BindingContext != null)
                this.ViewModel.SelectedTaskInfo = taskInfo;
        }
    }
}
