/*
 * Page for choosing a reason when completing a task action. The given action is stored on the view
 * model only if a binding context exists; otherwise it is dropped.
 */
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTaskReasonPage : GenericBaseContentPage<SelectTaskReasonViewModel>
    {
        public SelectTaskReasonPage()
        {
            InitializeComponent();
        }

        public SelectTaskReasonPage(TaskAction selectedAction) : this()
        {
            if (BindingContext != null)
                this.ViewModel.TaskToComplete = selectedAction;
        }
    }
}
