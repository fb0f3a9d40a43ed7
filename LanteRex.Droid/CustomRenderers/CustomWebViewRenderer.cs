/*
 * Renders CustomWebView as a native Android WebView. The view shows either inline HTML or a file
 * under the platform service's local storage directory, and reloads whenever the Uri or Html
 * property changes. Setting CustomAction to "OpenDocument" instead hands that local file to
 * another app, through a FileProvider content URI and a view intent. The action is then cleared.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Webkit;
using GalaSoft.MvvmLight.Ioc;
using Java.IO;
using LanteRex;
using LanteRex.Core.Helpers;
using LanteRex.Core.Interfaces;
using LanteRex.Droid;
using LanteRex.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace LanteRex.Droid.CustomRenderers
{
	public class CustomWebViewRenderer : ViewRenderer<CustomWebView, WebView>
	{
		Context _localContext;
		/// <summary>
		/// Resolved from the MvvmLight container at construction, so IPlatformService must be
		/// registered before any CustomWebView is rendered.
		/// </summary>
		IPlatformService _platformServices = SimpleIoc.Default.GetInstance<IPlatformService>();
		public CustomWebViewRenderer(Context context) : base(context)
		{
			_localContext = context;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<CustomWebView> e)
		{
			base.OnElementChanged(e);
			if (Control == null)
			{
				var webView = new WebView(_localContext);
				SetNativeControl(webView);
			}

			if (e.NewElement != null)
			{

				// Pages loaded from file URLs may not use scripts to reach other files or other
				// origins. These settings are applied before the first load so they cover it.
				Control.Settings.AllowUniversalAccessFromFileURLs = false;
				Control.Settings.AllowFileAccessFromFileURLs = false;
				LoadUri(Element);
			}
		}
		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == CustomWebView.UriProperty.PropertyName ||
			    e.PropertyName == CustomWebView.HtmlProperty.PropertyName)
			{
				LoadUri(Element);
            }

			if (e.PropertyName == CustomWebView.CustomActionProperty.PropertyName &&
			    Element.CustomAction.Equals("OpenDocument", StringComparison.CurrentCultureIgnoreCase))
			{
				var filePath = System.IO.Path.Combine(_platformServices.LocalStorageDirectory, Element.Uri);
				UseNative(filePath);
				// Resetting to empty lets a later "OpenDocument" raise a property change again.
				// The change raised by this reset fails the comparison above and does nothing.
				Element.CustomAction = string.Empty;
			}
        }

		void LoadUri(CustomWebView customWebView)
		{
			if (customWebView == null || !customWebView.IsSupported)
			{
				return;
			}

			// Html wins: when both Html and Uri are set, only the HTML is shown.
			if (!string.IsNullOrWhiteSpace(customWebView.Html))
			{
                Control.Settings.BuiltInZoomControls = true;
				Control.Settings.DisplayZoomControls = false;
                Control.LoadData(customWebView.Html, "text/html", null);
				return;
			}

			if (!string.IsNullOrWhiteSpace(customWebView.Uri))
			{
				// Uri is taken as a path relative to the local storage directory.
				var filePath = System.IO.Path.Combine(_platformServices.LocalStorageDirectory, customWebView.Uri);
				Control.Settings.BuiltInZoomControls = true;
				Control.Settings.DisplayZoomControls = false;
                Control.LoadUrl("file:///" + filePath);
			}
		}
		void UseNative(string filePath)
		{
			try
			{
				var ext = System.IO.Path.GetExtension(filePath);
				var file = new Java.IO.File(filePath);
				file.SetReadable(true);
				var mime = FileTypesExtension.GetMimeType(ext);
				Android.Net.Uri contentUri = null;
				var authority = "com.LanteRex.provider";
				// GetUriForFile throws when the authority or the file's location isn't configured
				// for a FileProvider, and the catch below handles that.
				contentUri = FileProvider.GetUriForFile(Context, authority, file);
				Intent intent = new Intent(Intent.ActionView);
				intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
				intent.SetDataAndType(contentUri, mime);
				// Lets the receiving app read the content URI without holding file permissions of
				// its own.
				intent.AddFlags(ActivityFlags.GrantReadUriPermission);
				Context.StartActivity(intent);
			}
			catch (Exception e)
			{
				// Failures, including StartActivity finding no app for the MIME type, are only
				// written to the console, and the helper's PreviousPageIsModal flag is cleared.
				System.Console.WriteLine(e.ToString());
				FileItemHelper.PreviousPageIsModal = false;
			}
		}
    }
}
