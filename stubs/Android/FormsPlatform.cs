// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init (namespace Xamarin.Forms), FormsAppCompatActivity with
// LoadApplication, the renderer bases that the Android part derives from (they create their native control for the
// element they are given, keep it in step with the element, and draw nothing), PlatformEffect, ExportRenderer and
// the colour conversion. The platform services themselves (Device.PlatformServices, the main thread) belong to the
// phone stand-in (stubs/Phone), which the host sets up before anything runs; Forms.Init registers what the app's
// assemblies export for this platform: renderers, effects and [assembly: Dependency] classes.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static readonly object Gate = new object();

        static readonly MethodInfo RegisterDependency = typeof(DependencyService).GetMethods()
            .Single(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1);

        public static bool IsInitialized { get; private set; }

        // The first constructor argument of each attribute of that type on the assembly.
        static object[] Argument(Assembly assembly, Type attributeType) =>
            assembly.GetCustomAttributesData().Where(a => a.AttributeType == attributeType)
                .Select(a => a.ConstructorArguments[0].Value).ToArray();

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            lock (Gate)
            {
                Context = activity;
                if (IsInitialized)
                    return;
                var assemblies = Device.GetAssemblies();
                var renderers = assemblies.SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()).ToArray();
                Registrar.RegisterRenderers(renderers);
                foreach (var assembly in assemblies)
                {
                    var effects = assembly.GetCustomAttributes<ExportEffectAttribute>().ToArray();
                    var group = Argument(assembly, typeof(ResolutionGroupNameAttribute)).FirstOrDefault() as string;
                    if (effects.Length > 0 && group != null)
                        Registrar.RegisterEffects(group, effects);
                    foreach (Type implementor in Argument(assembly, typeof(DependencyAttribute)))
                        RegisterDependency.MakeGenericMethod(implementor).Invoke(null, null);
                }

                IsInitialized = true;
            }
        }
    }
}

namespace Xamarin.Forms.Platform
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color(unchecked((int)((uint)(self.A * 255) << 24 | (uint)(self.R * 255) << 16 | (uint)(self.G * 255) << 8 | (uint)(self.B * 255))));
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        bool _started;

        /// <summary>The app that LoadApplication was given.</summary>
        public Application LoadedApplication { get; private set; }

        /// <summary>
        /// Only records the app and makes it Application.Current; nothing is put on the screen. The
        /// Xamarin.Forms activity also builds its platform and shows the app's MainPage.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            LoadedApplication = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
        }

        // The app starts when its activity first comes to the front, resumes when it comes back and sleeps when it
        // leaves the screen.
        protected override void OnStart()
        {
            base.OnStart();
            if (LoadedApplication == null)
                return;
            if (_started)
                LoadedApplication.SendResume();
            else
                LoadedApplication.SendStart();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            LoadedApplication?.SendSleep();
        }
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

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }

    /// <summary>The base of the renderers: an Android view for an element; SetElement attaches the element,
    /// raises OnElementChanged and passes its property changes to OnElementPropertyChanged.</summary>
    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected abstract TNativeView CreateNativeControl();

        /// <summary>
        /// Creates the native control and adds it the first time an element is attached, whatever
        /// the derived renderer does. In Xamarin.Forms this base does not do that: each renderer's
        /// own OnElementChanged calls SetNativeControl, and CreateNativeControl is virtual there,
        /// not abstract.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class FormsTextView : global::Android.Widget.TextView
    {
        public FormsTextView(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Uses a plain TextView and sets its text only when an element is attached, so later changes
    /// to Text are not shown. The Xamarin.Forms renderer uses a native button and follows those
    /// changes.
    /// </summary>
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.TextView>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.TextView CreateNativeControl() => new FormsTextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }

    /// <summary>
    /// Only creates the WebView and never loads the element's Source, unlike the Xamarin.Forms
    /// renderer, which loads it and follows its changes.
    /// </summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }
}
