/*
 * Form page for completing a chosen task action. Taps on the priority and due-by rows move focus
 * to their pickers, so tapping anywhere on the row opens the control.
 */
using System;
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewTaskFormPage : GenericBaseContentPage<NewTaskFormViewModel>
    {
        public NewTaskFormPage()
        {
            InitializeComponent();
        }

        public NewTaskFormPage(TaskAction selectedAction) : this()
        {
            Title = selectedAction.Name;
            // The action goes to the view model only when one is bound, and the returned result is
            // passed to HandleResult instead of being awaited.
            ViewModel?.OnTaskToCompleteSelected(selectedAction).HandleResult();
        }

        private void OnTappedPriorityPicker (object sender, EventArgs e)
        {
            this.PriorityPicker.Focus ();
        }

        private void OnTappedDueByLabel (object sender, EventArgs e)
        {
            this.DueByDatePicker.Focus ();
        }
    }
}
