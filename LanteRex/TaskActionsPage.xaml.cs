/*
 * Lists the actions available for a task under the fixed title "Action". The array goes to the
 * view model if one is bound, and its result is passed to HandleResult without being awaited.
 */
using System;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Response;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskActionsPage : GenericBaseContentPage<TaskActionsViewModel>
    {
        public TaskActionsPage()
        {
            InitializeComponent();
        }

        public TaskActionsPage(TaskAction[] actions) : this()
        {
            Title = "Action";
            ViewModel?.SetTaskActions(actions).HandleResult();
        }
    }
}
