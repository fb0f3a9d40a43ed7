/*
 * Replaces the Android renderer for every Xamarin.Forms SearchBar. Once the native control exists,
 * it gives the control's clear button a white background and swaps its icon for a gray close
 * drawable from the app's resources.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using LanteRex.Droid;
using LanteRex.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(CustomSearchBarRenderer))]

namespace LanteRex.Droid.CustomRenderers
{
    public class CustomSearchBarRenderer : SearchBarRenderer
    {
        readonly Context context;

        public CustomSearchBarRenderer(Context context) : base(context)
        {
            this.context = context;
        }


		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.SearchBar> e)
		{
			base.OnElementChanged(e);
			if (Control != null)
			{
				// The close button is looked up by its framework id name. The resolved id is then
				// searched for inside this control's own view tree.
				int resId = Control.Resources.GetIdentifier("android:id/search_close_btn", null, null);
			    var closeButton = Control.FindViewById(resId);
			    closeButton.SetBackgroundColor(Color.White);
                //set custom image
                    (closeButton as ImageView)?.SetImageResource(Resource.Drawable.ic_close_clear_cancel_gray_24dp);
            }
		}


    }
}
