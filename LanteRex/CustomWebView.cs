/*
 * Extends the Xamarin.Forms WebView with four bindable properties, Uri, Html, CustomAction and
 * IsSupported, so they can be set through data binding. Each CLR property only reads and writes
 * its backing BindableProperty.
 */
using Xamarin.Forms;

namespace LanteRex
{
	public class CustomWebView : WebView
	{
		/// <summary>
		/// The name passed to Create matches the wrapper property name. The string properties
		/// declare no default, so they start as null.
		/// </summary>
		public static readonly BindableProperty UriProperty =
			BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView));

		public static readonly BindableProperty HtmlProperty =
			BindableProperty.Create("Html", typeof(string), typeof(CustomWebView));

		public static readonly BindableProperty CustomActionProperty =
			BindableProperty.Create("CustomAction", typeof(string), typeof(CustomWebView));

		/// <summary>
		/// An explicit false default keeps the (bool) cast in the getter from meeting null.
		/// </summary>
		public static readonly BindableProperty IsSupportedProperty =
			BindableProperty.Create("IsSupported", typeof(bool), typeof(CustomWebView), defaultValue: false);

		public string Uri
		{
			get => (string) GetValue(UriProperty);
			set => SetValue(UriProperty, value);
		}

		public string Html
		{
			get => (string) GetValue(HtmlProperty);
			set => SetValue(HtmlProperty, value);
		}

		public bool IsSupported
		{
			get => (bool)GetValue(IsSupportedProperty);
			set => SetValue(IsSupportedProperty, value);
		}

		public string CustomAction
		{
			get => (string) GetValue(CustomActionProperty);
			set => SetValue(CustomActionProperty, value);
		}
	}
}
