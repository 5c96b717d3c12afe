// Stand-in for Xamarin.Forms.Platform.Android (not served for this SDK): the Forms activity and the
// renderer base classes. The host shows the Forms pages itself; a renderer can be created for an
// element with Platform.CreateRendererWithContext, which uses the renderers exported with
// [assembly: ExportRenderer].
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that hosts a Xamarin.Forms application and tells it when the app starts, goes to
    /// sleep and resumes.
    /// </summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application application;
        private bool created;
        private bool started;

        /// <summary>
        /// Layout resource of the tab bar.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>
        /// Layout resource of the toolbar.
        /// </summary>
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Back goes to the Forms page on top first: the last modal page (which pops itself unless it
        /// handles Back), else the main page (a pushed page is popped); when the page does not handle
        /// it, the activity does.
        /// </summary>
        public override void OnBackPressed()
        {
            var main = this.application?.MainPage;
            var top = main == null ? null : System.Linq.Enumerable.LastOrDefault(main.Navigation.ModalStack) ?? main;
            if (top?.SendBackButtonPressed() == true)
            {
                return;
            }

            base.OnBackPressed();
        }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.created = true;
        }

        /// <summary>
        /// Shows the application: it becomes Application.Current.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (!this.created)
            {
                throw new InvalidOperationException("LoadApplication was called before base.OnCreate of the activity");
            }

            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            application.PropertyChanged += this.OnApplicationPropertyChanged;
        }

        /// <summary>
        /// A new main page replaces what the screen shows, modal pages included, as the phone's
        /// Forms platform does when it sets a new root page.
        /// </summary>
        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var navigation = e.PropertyName == nameof(Application.MainPage) ? this.application.MainPage?.Navigation : null;
            for (var left = navigation?.ModalStack.Count ?? 0; left > 0; left--)
            {
                navigation.PopModalAsync(false);
            }
        }

        /// <summary>
        /// The first start sends the application's start; later ones (after a stop) its resume.
        /// </summary>
        protected internal override void OnStart()
        {
            base.OnStart();
            if (this.application == null)
            {
                return;
            }

            if (!this.started)
            {
                this.started = true;
                this.application.SendStart();
            }
            else
            {
                this.application.SendResume();
            }
        }

        protected internal override void OnResume()
        {
            base.OnResume();
        }

        protected internal override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// The app is no longer visible: the application goes to sleep.
        /// </summary>
        protected internal override void OnStop()
        {
            base.OnStop();
            if (this.application != null && this.started)
            {
                this.application.SendSleep();
            }
        }

        protected internal override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// A view intent with data is an app link, handed to the application.
        /// </summary>
        protected internal override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent?.Action == Intent.ActionView && intent.Data != null && this.application != null
                && System.Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var link))
            {
                this.application.SendOnAppLinkRequestReceived(link);
            }
        }
    }

    /// <summary>
    /// Event data for a renderer's element change.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs
        where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            this.OldElement = oldElement;
            this.NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// The native view that shows a Forms element.
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// Base of the renderers: keeps the element and reports its changes.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => this.Element;

        public AView View => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (element != null && !(element is TElement))
            {
                throw new ArgumentException("Element is not of type " + typeof(TElement), nameof(element));
            }

            this.SetElement((TElement)element);
        }

        /// <summary>
        /// Shows the element: it becomes Element, its property changes reach
        /// OnElementPropertyChanged, and OnElementChanged is called.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = this.Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= this.OnElementPropertyChanged;
            }

            this.Element = element;
            if (element != null)
            {
                element.PropertyChanged += this.OnElementPropertyChanged;
            }

            this.OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.Element != null)
            {
                this.Element.PropertyChanged -= this.OnElementPropertyChanged;
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A renderer that shows a Forms view with one native control.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (this.Control != null)
            {
                this.RemoveView(this.Control);
            }

            this.Control = control;
            if (control != null)
            {
                this.AddView(control);
            }
        }
    }

    /// <summary>
    /// Shows a Forms button as an Android button with its text.
    /// </summary>
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (this.Control == null)
                {
                    this.SetNativeControl(new global::Android.Widget.Button(this.Context));
                }

                this.Control.Text = e.NewElement.Text;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName && this.Control != null)
            {
                this.Control.Text = this.Element.Text;
            }
        }
    }

    /// <summary>
    /// Creates and finds the renderers of elements.
    /// </summary>
    public static class Platform
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>
        /// A renderer of the type exported for the element's type (or its nearest base type), showing
        /// the element; null when none is exported.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            if (renderer != null)
            {
                SetRenderer(element, renderer);
                renderer.SetElement(element);
            }

            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return Renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            Renderers.Remove(element);
            if (renderer != null)
            {
                Renderers.Add(element, renderer);
            }
        }
    }

    public static class ColorExtensions
    {
        /// <summary>
        /// The Forms colour as an Android colour (Color.Default is transparent).
        /// </summary>
        public static AColor ToAndroid(this Color self)
        {
            if (self.IsDefault)
            {
                return AColor.Transparent;
            }

            return new AColor(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }

        private static byte Channel(double value) => (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
    }

    /// <summary>
    /// Loads a file image source: the file at its path (relative paths from the app's folder).
    /// </summary>
    public sealed class FileImageSourceHandler
    {
        public Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file))
            {
                return Task.FromResult<global::Android.Graphics.Bitmap>(null);
            }

            var path = Path.IsPathRooted(file) ? file : Path.Combine(AppContext.BaseDirectory, file);
            if (!File.Exists(path))
            {
                return Task.FromResult<global::Android.Graphics.Bitmap>(null);
            }

            using (var stream = File.OpenRead(path))
            {
                return Task.FromResult(global::Android.Graphics.Bitmap.FromStream(stream));
            }
        }
    }

    /// <summary>
    /// Loads a URI image source from the web.
    /// </summary>
    public sealed class ImageLoaderSourceHandler
    {
        public async Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            if (!(imagesource is UriImageSource uriSource))
            {
                return null;
            }

            using (var stream = await uriSource.GetStreamAsync(cancelationToken).ConfigureAwait(false))
            {
                return global::Android.Graphics.Bitmap.FromStream(stream);
            }
        }
    }

    /// <summary>
    /// Loads a stream image source.
    /// </summary>
    public sealed class StreamImagesourceHandler
    {
        public async Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            if (!(imagesource is IStreamImageSource streamSource))
            {
                return null;
            }

            using (var stream = await streamSource.GetStreamAsync(cancelationToken).ConfigureAwait(false))
            {
                return global::Android.Graphics.Bitmap.FromStream(stream);
            }
        }
    }
}
