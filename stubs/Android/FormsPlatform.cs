// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init, the activity base, renderer bases and image handlers; nothing is drawn.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidStandIn;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using EditText = Android.Widget.EditText;
using LinearLayout = Android.Widget.LinearLayout;
using SearchView = Android.Widget.SearchView;
using TextView = Android.Widget.TextView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        /// <summary>The activity given to Init.</summary>
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // Loads what the app references, so their [assembly: ExportRenderer/Dependency] count.
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
                try { System.Reflection.Assembly.Load(name); } catch (IOException) { }
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(Host.Idiom);
            Device.Info = new StandInDeviceInfo { CurrentOrientation = Host.Idiom == TargetIdiom.Tablet ? DeviceOrientation.Landscape : DeviceOrientation.Portrait };
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Host.SubscribeAlerts();
            IsInitialized = true;
        }

        internal static void Reset() { Context = null; IsInitialized = false; }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class StandInDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class StandInTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() { timer = new Timer(_ => Host.Post(() => SendSignals(-1)), null, 16, 16); }
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Host.IsInvokeRequired;
        public string RuntimePlatform => Host.Platform;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);
        public Ticker CreateTicker() => new StandInTicker();
        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage in the Android stand-in");
        public void OpenUriAction(Uri uri) => Host.RecordUri(uri);
        public void QuitApplication() => Host.Write("quit");
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.StartTimer(interval, callback);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            Host.Write("app: " + application.GetType().Name);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started && application != null)
                application.SendStart();
            started = true;
        }

        // Back goes to the top page first; a modal page nobody keeps is popped.
        public override void OnBackPressed()
        {
            var modals = application?.MainPage?.Navigation.ModalStack;
            var top = modals?.Count > 0 ? modals.Last() : application?.MainPage;
            if (top != null && top.SendBackButtonPressed())
                return;
            if (modals?.Count > 0)
                application.MainPage.Navigation.PopModalAsync();
            else
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view) { view.Parent?.RemoveView(view); }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context) { }
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { ElementChanged?.Invoke(this, e); }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer() { }
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        /// <summary>The native view a device's renderer of this kind makes; null leaves it to the subclass.</summary>
        protected virtual TNativeView CreateNativeControl() => null;

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && e.NewElement != null && CreateNativeControl() is TNativeView control)
                SetNativeControl(control);
            base.OnElementChanged(e);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        protected override SearchView CreateNativeControl() => new SearchView(Context);
    }

    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        protected override global::Android.Widget.Switch CreateNativeControl() => new global::Android.Widget.Switch(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class NavigationRenderer : VisualElementRenderer<NavigationPage> { }

    public class TabbedRenderer : VisualElementRenderer<TabbedPage> { }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) => new LinearLayout(context);
    }

    public class TextCellRenderer : CellRenderer
    {
        // A row with the cell's text and detail.
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            var cell = (TextCell)item;
            var row = new LinearLayout(context);
            row.AddView(new TextView(context) { Text = cell.Text });
            row.AddView(new TextView(context) { Text = cell.Detail });
            return row;
        }
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
    }

    /// <summary>A blank bitmap for an app drawable or an existing file; null otherwise.</summary>
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            var file = (imagesource as FileImageSource)?.File;
            var found = !string.IsNullOrEmpty(file)
                && (AppResources.Lookup("drawable", System.IO.Path.GetFileNameWithoutExtension(file).ToLowerInvariant()) != 0 || File.Exists(file));
            return Task.FromResult(found ? new Bitmap(24, 24) : null);
        }
    }

    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            var stream = imagesource is StreamImageSource s && s.Stream != null ? await s.Stream(cancelationToken) : null;
            return stream != null ? new Bitmap(24, 24) : null;
        }
    }

    /// <summary>No downloads here: a URI gives no bitmap.</summary>
    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default) => Task.FromResult<Bitmap>(null);
    }
}
