// The host's part of the stand-in Android device: like Android, it makes the app's launcher activity
// and runs its OnCreate on the UI thread, then shows the app on the plain-text screen (stdin and
// stdout) until quit or the end of input; the app's own console output goes to the device's log
// (stderr), as Android sends it to logcat. The device's folder comes from LANTEREX_DEVICE_DIR.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

var screen = Console.Out;
Console.SetOut(Console.Error);
Looper.PrepareMainLooper();
new Handler(Looper.MainLooper).Post(() =>
{
    var launcher = Assembly.Load("LanteRex.Droid").GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
    new Instrumentation().CallActivityOnCreate((Activity)Activator.CreateInstance(launcher), null);
    TextScreen.Start(Console.In, screen);
});
Looper.Loop();
