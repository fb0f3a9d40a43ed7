using Android.Support.Design.Widget;
using Android.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ResolutionGroupName("LanteRex.Go")]
[assembly: Xamarin.Forms.ExportEffect(typeof(LanteRex.Droid.NoShiftEffect), "NoShiftEffect")]

namespace LanteRex.Droid
{
    public class NoShiftEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // This will always return the root layout for the page
            var firstChild = Container.GetChildAt(0) as ViewGroup;
            // If the page layout is not shaped as expected, the effect leaves the view unchanged.
            if (firstChild == null)
            {
                return;
            }

            // This should always be the BottomNavigationView
            var bottomNav = firstChild.GetChildAt(1) as BottomNavigationView;
            if (bottomNav == null)
            {
                return;
            }

            // Turn off shifting mode
            bottomNav.LabelVisibilityMode = 1;
        }

        protected override void OnDetached()
        {
        }
    }
}
