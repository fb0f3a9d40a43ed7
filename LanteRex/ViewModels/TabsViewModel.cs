/*
 * Builds the main tab pages once, when the view model is constructed, with icons loaded as
 * embedded resources. The Tasks tab is dropped when the session has no server version or that
 * version does not support tasks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using Xamarin.Forms;

namespace LanteRex.ViewModels
{
    public class TabsViewModel : BaseViewModel
    {
        private ObservableCollection<Page> _tabs;
        private bool _isPageCreated = false;

        public ObservableCollection<Page> Tabs
        {
            get => _tabs;
            set
            {
                _tabs = value;
                RaisePropertyChanged(() => Tabs);
            }
        }

        public TabsViewModel()
        {
            CreateTabs();
        }

        private void CreateTabs()
        {
            // The guard makes a second call a no-op, so the tab pages are never recreated.
            if (_isPageCreated)
                return;
            // Sets a shared flag on FileItemHelper that the tab pages exist.
            FileItemHelper.TabPagesCreated = true;

            _isPageCreated = true;
            var tabs = new List<Page>
            {
                new RecentsPage
                {
                    IconImageSource =
                        ImageSource.FromResource("LanteRex.Images.ClockIcon.png", typeof(TabsViewModel)),
                    Title = "Recents"
                },
                new TasksPage()
                {
                    IconImageSource = ImageSource.FromResource("LanteRex.Images.MyTasksIcon.png", typeof(TabsViewModel)),
                    Title = "Tasks"
                },
                new FilesPage()
                {
                    IconImageSource = ImageSource.FromResource("LanteRex.Images.FilesIcon.png", typeof(TabsViewModel)),
                    Title = "Files"
                },
                new SettingsPage
                {
                    IconImageSource = ImageSource.FromResource("LanteRex.Images.CogIcon.png", typeof(TabsViewModel)),
                    Title = "Settings"
                }
            };

            var platformService = SimpleIoc.Default.GetInstance<IPlatformService>();

            // The null-conditional chain means a missing service, settings or session counts as a
            // blank version, and SupportsTasks is called only with a non-blank version.
            if (string.IsNullOrWhiteSpace(platformService?.Settings?.SessionInfo?.ServerVersion) ||
                !FeatureCompatibility.SupportsTasks(platformService?.Settings?.SessionInfo?.ServerVersion))
            {
                tabs.RemoveAll(t => t is TasksPage);
            }

            Tabs = new ObservableCollection<Page>(tabs);
        }
    }
}
