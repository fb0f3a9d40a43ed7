/*
 * Tasks page code-behind: XAML compiled at build, with TasksViewModel as the base page's type
 * argument.
 */
using LanteRex.ViewModels;
using LanteRex.Views;
using Xamarin.Forms.Xaml;

namespace LanteRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TasksPage : GenericBaseContentPage<TasksViewModel>
    {
        public TasksPage()
        {
            InitializeComponent();
        }
    }
}
