using System.CodeDom.Compiler;
using Android.Runtime;

[assembly: global::Android.Runtime.ResourceDesignerAttribute("LanteRex.Droid.Resource", IsApplication=true)]

// ReSharper disable once CheckNamespace
namespace LanteRex.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// aapt resource value: 0x7f020000
			public const int CheckIcon = 2130837504;

			// aapt resource value: 0x7f020001
			public const int Chevron = 2130837505;

			// aapt resource value: 0x7f020002
			public const int DocumentIcon = 2130837506;

			// aapt resource value: 0x7f020003
			public const int EmailIcon = 2130837507;

			// aapt resource value: 0x7f020004
			public const int ic_close_clear_cancel_gray_24dp = 2130837508;

			// aapt resource value: 0x7f020005
			public const int ImageIcon = 2130837509;

			// aapt resource value: 0x7f020006
			public const int TIFIcon = 2130837510;

			// aapt resource value: 0x7f020007
			public const int UnsupportedIcon = 2130837511;

			// aapt resource value: 0x7f020008
			public const int VideoIcon = 2130837512;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
		public partial class Styleable
		{
			static Styleable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Styleable()
			{
			}
		}
		public partial class Xml
		{
			// aapt resource value: 0x7f070000
			public const int provider_paths = 2131755008;

			// aapt resource value: 0x7f070001
			public const int xamarin_essentials_fileprovider_file_paths = 2131755009;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
