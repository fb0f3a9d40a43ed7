using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using LanteRex.Core.Interfaces;

namespace LanteRex.Core.Helpers
{
    public static class IocFactory
    {
        /// <summary>Registers the app's notification and navigation services, replacing those of an earlier start.</summary>
        public static void RegisterInstances(INotificationService notificationService, INavigationService navigationService)
        {
            SimpleIoc.Default.Unregister<INotificationService>();
            SimpleIoc.Default.Register(() => notificationService);
            SimpleIoc.Default.Unregister<INavigationService>();
            SimpleIoc.Default.Register(() => navigationService);
        }
    }
}
