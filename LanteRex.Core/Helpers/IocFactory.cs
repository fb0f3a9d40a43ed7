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
            Replace(() => notificationService);
            Replace(() => navigationService);
        }

        /// <summary>Registers the factory in place of an earlier registration of the same type.</summary>
        public static void Replace<T>(System.Func<T> factory) where T : class
        {
            SimpleIoc.Default.Unregister<T>();
            SimpleIoc.Default.Register(factory);
        }
    }
}
