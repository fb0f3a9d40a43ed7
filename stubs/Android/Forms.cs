// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init, the
// activity that shows the app, the renderer and effect bases LanteRex.Droid derives from, and the
// headless platform under them: one UI thread, the page lifecycle on every navigation, alerts that
// the text screen answers, and the head's renderers and effects attached to stand-in native views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        /// <summary>Sets up Forms on this platform and registers the loaded assemblies' renderers and effects.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new ScreenInfo { CurrentOrientation = DeviceOrientation.Portrait };
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application) => Platform.Show(this, application);
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>A view's renderer: a native group holding its native control.</summary>
    public class ViewRenderer<TView, TNativeView> : AViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
            Element.EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(Control);
            }
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        public SearchBarRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new SearchView(Context));
        }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    /// <summary>
    /// The native group of an element that has no renderer from the app's head but has effects or
    /// is a tabbed page: for a tabbed page, child 0 lays out the pages (child 0) over the bottom
    /// navigation bar (child 1).
    /// </summary>
    internal sealed class ElementContainer : AViewGroup, IEffectControlProvider
    {
        public ElementContainer(Context context, bool tabbed) : base(context)
        {
            if (!tabbed)
                return;
            var layout = new AViewGroup(context);
            layout.AddView(new AViewGroup(context));
            layout.AddView(Bar = new BottomNavigationView(context));
            AddView(layout);
        }

        public BottomNavigationView Bar { get; }

        void IEffectControlProvider.RegisterEffect(Effect effect) => (effect as PlatformEffect)?.SetContainer(this);
    }

    /// <summary>
    /// The platform under the shown app: keeps the chain of current pages (top modal or main page,
    /// then each container's current page), raises Disappearing and Appearing as it changes, readies
    /// shown pages (platform-enabled, laid out on a phone-sized screen), holds the alerts waiting for
    /// an answer, gives elements their native views and moves the focus between input views.
    /// </summary>
    internal sealed class Platform
    {
        internal const double ScreenWidth = 360, ScreenHeight = 640;

        private readonly Activity _activity;
        private readonly Application _application;
        private readonly ConditionalWeakTable<Element, AView> _natives = new ConditionalWeakTable<Element, AView>();
        private VisualElement _focused;

        private Platform(Activity activity, Application application)
        {
            _activity = activity;
            _application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName,
                (page, alert) => Device.BeginInvokeOnMainThread(() => Dialogs.Add(alert)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName,
                (page, sheet) => Device.BeginInvokeOnMainThread(() => Dialogs.Add(sheet)));
        }

        internal static Platform Current { get; private set; }

        /// <summary>The shown pages, outermost first.</summary>
        internal List<Page> Shown { get; private set; } = new List<Page>();

        /// <summary>Alerts and action sheets waiting for an answer, oldest first.</summary>
        internal List<object> Dialogs { get; } = new List<object>();

        internal static void Show(Activity activity, Application application)
        {
            Current = new Platform(activity, application);
            Current.Refresh();
        }

        /// <summary>Brings the shown pages up to date with the app's navigation and readies their elements.</summary>
        internal void Refresh()
        {
            var chain = new List<Page>();
            for (var page = _application.NavigationProxy.ModalStack.LastOrDefault() ?? _application.MainPage;
                 page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            var kept = 0;
            while (kept < chain.Count && kept < Shown.Count && chain[kept] == Shown[kept])
                kept++;
            var left = Shown.Skip(kept).Reverse().ToList();
            Shown = chain;
            foreach (var page in left)
                page.SendDisappearing();
            var shown = chain.Skip(kept).ToList();
            // Hidden elements have their native views too, as on Android.
            foreach (var element in chain.Take(1).Concat(chain.FirstOrDefault()?.Descendants() ?? Enumerable.Empty<Element>()))
            {
                if (element is VisualElement visual)
                    visual.IsPlatformEnabled = true;
                NativeView(element);
            }
            foreach (var page in shown)
                page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            foreach (var page in shown)
                page.SendAppearing();
        }

        /// <summary>Another app covers this one and is left: as on Android, the current page disappears, then appears again.</summary>
        internal void PauseAndResume() => Device.BeginInvokeOnMainThread(() =>
        {
            Shown.FirstOrDefault()?.SendDisappearing();
            Shown.FirstOrDefault()?.SendAppearing();
        });

        /// <summary>Hardware back: the page may handle it, else the top modal closes, else the app closes.</summary>
        internal void BackPressed()
        {
            if (Shown.Count == 0 || Shown[0].SendBackButtonPressed())
                return;
            if (_application.NavigationProxy.ModalStack.Count > 0)
            {
                _application.NavigationProxy.PopModalAsync();
                return;
            }
            TextScreen.Print("(the app closed)");
            Device.PlatformServices.QuitApplication();
        }

        /// <summary>
        /// The element's native view, made on first sight: the renderer the app's head registered for
        /// its type, or a container for a tabbed page or an element with effects; null for others.
        /// </summary>
        internal AView NativeView(Element element)
        {
            if (_natives.TryGetValue(element, out var native))
                return native;
            var rendererType = Registrar.Registered.GetHandlerType(element.GetType());
            if (rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                native = (AView)Activator.CreateInstance(rendererType, _activity);
            else if (element is TabbedPage || element.Effects.Count > 0)
                native = new ElementContainer(_activity, element is TabbedPage);
            _natives.Add(element, native);
            if (element is InputView input)
                ((IVisualElementController)input).FocusChangeRequested += OnFocusChangeRequested;
            if (native is IVisualElementRenderer renderer)
                renderer.SetElement((VisualElement)element);
            else if (native is ElementContainer container)
                element.EffectControlProvider = container;
            return native;
        }

        /// <summary>Focus as Android gives it: one input view holds it at a time.</summary>
        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus && _focused != null && _focused != sender)
                ((IElementController)_focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = e.Focus ? (VisualElement)sender : null;
            ((IElementController)sender).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }
    }

    /// <summary>Forms' platform services on the stand-in device: the UI thread is the main looper's.</summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Handler _handler = new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _handler.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        public void OpenUriAction(Uri uri) =>
            global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView).SetDataAndType(global::Android.Net.Uri.Parse(uri.AbsoluteUri), null));

        /// <summary>Runs the callback on the UI thread after each interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _handler.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Looper.MainLooper.Quit();

        /// <summary>Every native view asks for the width it is offered (at most the screen's) and one line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, Platform.ScreenWidth), Math.Min(heightConstraint, 40)));

        private sealed class LooperTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals(-1)), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>The app's isolated storage: a folder on the device.</summary>
    internal sealed class IsolatedStorage : IIsolatedStorageFile
    {
        private static string Full(string path) => Path.Combine(Context.DeviceFolder, "isolated-storage", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    /// <summary>The stand-in phone's screen, in device-independent pixels.</summary>
    internal sealed class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Platform.ScreenWidth, Platform.ScreenHeight);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
