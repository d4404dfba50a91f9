// Stand-in for Android.Content.Res (Resources, Configuration, UiMode) and Android.Runtime's resource designer hooks:
// the app's resources are the files under its Resources/ folder, carried in its assembly as "Resources/<type>/<file>"
// embedded resources, and its ids are the constants of the Resource class that its assembly names with
// [assembly: ResourceDesigner(..., IsApplication = true)]. Layouts are inflated into the stand-in's views (nothing
// is drawn); colours come from values/*.xml; raw resources open as streams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Views;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Android updates the ids of library resources here; the app's ids are already final, and no
        /// library brings resources of its own.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content.Res
{
    public enum UiMode
    {
        NightUndefined = 0x0,
        NightNo = 0x10,
        NightYes = 0x20,
        NightMask = 0x30,
        TypeNormal = 0x1
    }

    public class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; } = UiMode.NightNo | UiMode.TypeNormal;
    }

    public class Resources : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly object _gate = new object();
        Assembly _assembly;
        Dictionary<int, (string Type, string Name)> _byId;
        Dictionary<(string Type, string Name), int> _byName;

        /// <summary>The phone's configuration (night mode); a test can switch it.</summary>
        public Configuration Configuration { get; } = new Configuration();

        public sealed class Theme : Java.Lang.Object
        {
        }

        public sealed class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// This stub matches only a bare entry name under defType and ignores defPackage, giving 0
        /// when nothing matches; Android also accepts a name in the "package:type/entry" form and
        /// looks in the named package.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Load();
            return _byName.TryGetValue((defType, name), out var id) ? id : 0;
        }

        public string GetResourceEntryName(int id) => Entry(id).Name;

        public Stream OpenRawResource(int id)
        {
            var (type, name) = Entry(id);
            var resource = Find(type, name) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " has no file");
            return _assembly.GetManifestResourceStream(resource);
        }

        /// <summary>
        /// Only color elements in Resources/values/ are searched, by entry name alone; unlike
        /// Android, qualified folders such as values-night are never chosen, so
        /// Configuration.UiMode does not change the colour returned.
        /// </summary>
        public int GetColor(int id)
        {
            var (_, name) = Entry(id);
            foreach (var values in Files("values"))
            {
                var element = Xml(values).Root?.Elements("color").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (element != null)
                    return Android.Graphics.Color.ParseColor(element.Value.Trim()).ToArgb();
            }

            throw new NotFoundException("Color resource " + name + " is not defined");
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            var (type, name) = Entry(id);
            if (type != "drawable" || Find("drawable", name) == null)
                throw new NotFoundException("Drawable resource " + name + " has no file");
            return new Android.Graphics.Drawables.Drawable { ResourceName = name };
        }

        /// <summary>Builds the views of a layout, as the layout inflater does, with the ids of android:id.</summary>
        public View InflateLayout(int id, Context context)
        {
            var (_, name) = Entry(id);
            var resource = Find("layout", name) ?? throw new NotFoundException("Layout resource " + name + " has no file");
            using var stream = _assembly.GetManifestResourceStream(resource);
            return Inflate(XDocument.Load(stream).Root, context);
        }

        View Inflate(XElement element, Context context)
        {
            var view = CreateView(element.Name.LocalName, context);
            var idAttribute = (string)element.Attribute(AndroidNs + "id");
            if (idAttribute != null)
            {
                var idName = idAttribute.Substring(idAttribute.IndexOf('/') + 1);
                view.Id = GetIdentifier(idName, "id", null);
            }

            var text = (string)element.Attribute(AndroidNs + "text");
            if (text != null && view is Android.Widget.TextView textView)
                textView.Text = text;

            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Inflate(child, context));
            return view;
        }

        static View CreateView(string tag, Context context)
        {
            var type = tag.Contains('.')
                ? FindType(tag)
                : typeof(View).Assembly.GetType("Android.Widget." + tag) ?? typeof(View).Assembly.GetType("Android.Views." + tag);
            if (type == null)
                throw new InvalidOperationException("Binary XML: error inflating class " + tag);
            // The view gets a null attribute set, and only android:id and android:text are applied
            // to it; Android's layout inflater hands every attribute of the element to the view's
            // constructor.
            var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            return withAttributes != null
                ? (View)withAttributes.Invoke(new object[] { context, null })
                : (View)Activator.CreateInstance(type, context);
        }

        // A class named in a layout by its Java name (androidx.constraintlayout.widget.ConstraintLayout) or its C# name.
        static Type FindType(string name) =>
            Android.StandIn.AndroidSystem.LoadedTypes()
                .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));

        (string Type, string Name) Entry(int id)
        {
            Load();
            return _byId.TryGetValue(id, out var entry) ? entry : throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        string Find(string type, string name) =>
            Files(type).FirstOrDefault(r => Path.GetFileNameWithoutExtension(r.Substring(r.LastIndexOf('/') + 1)) == name);

        IEnumerable<string> Files(string folder) =>
            _assembly.GetManifestResourceNames().Where(r => r.StartsWith("Resources/" + folder + "/", StringComparison.Ordinal));

        XDocument Xml(string resource)
        {
            using var stream = _assembly.GetManifestResourceStream(resource);
            return XDocument.Load(stream);
        }

        // The app's Resource class, found through its ResourceDesigner attribute: each nested class is a resource type
        // (Drawable -> drawable) and each constant an id.
        void Load()
        {
            lock (_gate)
            {
                if (_byId != null)
                    return;
                _byId = new Dictionary<int, (string, string)>();
                _byName = new Dictionary<(string, string), int>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    var designer = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                    if (designer == null || !designer.IsApplication)
                        continue;
                    _assembly = assembly;
                    var resource = assembly.GetType(designer.FullName, true);
                    foreach (var nested in resource.GetNestedTypes())
                    {
                        var type = nested.Name.ToLowerInvariant();
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetValue(null);
                            _byId[id] = (type, field.Name);
                            _byName[(type, field.Name)] = id;
                        }
                    }
                    return;
                }

                throw new InvalidOperationException("No assembly names its Resource class with [assembly: ResourceDesigner(..., IsApplication = true)]");
            }
        }
    }
}
