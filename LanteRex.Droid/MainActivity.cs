using Android.App;
using Android.OS;
using GalaSoft.MvvmLight.Messaging;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Services;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms.Platform.Android;

namespace LanteRex.Droid
{
    [Activity(Label = "LanteRex", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Registers the platform's services before the app is built, replacing those of an earlier
        /// start: the platform service needs the file wrapper, and the LanteRex service needs all the
        /// others.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            IocFactory.Replace<ISystemIoWrapper>(() => new CoreSystemIoWrapper());
            IocFactory.Replace<IPlatformService>(() => new AndroidPlatformService(FilesDir.AbsolutePath));
            IocFactory.Replace<IMessenger>(() => Messenger.Default);
            IocFactory.Replace<IConnectivity>(() => CrossConnectivity.Current);
            // LanteRexService has two constructors, so the container is given a factory.
            IocFactory.Replace<ILanteRexService>(() => new LanteRexService());

            LoadApplication(new App());
        }
    }
}
