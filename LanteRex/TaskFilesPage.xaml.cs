/*
 * Shows a task's files: the task constructor chains to the parameterless one to build the layout,
 * titles the page with the task name, then loads the files into the view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LanteRex.Core.Models;
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms;

namespace LanteRex
{
    public partial class TaskFilesPage : GenericBaseContentPage<TaskFilesViewModel>
    {
        public TaskFilesPage()
        {
            InitializeComponent();
        }

        public TaskFilesPage(TaskDetails taskInstance) : this()
        {
            Title = taskInstance.TaskInfo.TaskName;

            if (BindingContext != null)
            {
                // A null file list becomes an empty collection, so the page still gets a list to
                // bind to.
                ViewModel.Files = new ObservableCollection<FileItem>(taskInstance.FileItems ?? new List<FileItem>());
            }
        }
    }
}
