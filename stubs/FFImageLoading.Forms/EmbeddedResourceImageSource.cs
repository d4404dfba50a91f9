// Stand-in for FFImageLoading.Forms.EmbeddedResourceImageSource (FFImageLoading.Forms): an image source for
// "resource://Assembly.Folder.file.ext[?assembly=Name]", read from the manifest resources of the loaded assemblies.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class EmbeddedResourceImageSource : StreamImageSource
    {
        public EmbeddedResourceImageSource(Uri uri)
        {
            Uri = uri;
            Stream = token => Task.FromResult(Open());
        }

        public Uri Uri { get; }

        Stream Open()
        {
            if (Uri == null)
                return null;

            // resource://TelraNia.Svg.x.svg parses with "telrania.svg.x.svg" as its host (lower-cased),
            // so the name is taken from the original text.
            var text = Uri.OriginalString;
            var name = text.Substring(text.IndexOf("://", StringComparison.Ordinal) + 3);
            string assemblyName = null;
            var query = name.IndexOf('?');
            if (query >= 0)
            {
                foreach (var part in name.Substring(query + 1).Split('&'))
                    if (part.StartsWith("assembly=", StringComparison.OrdinalIgnoreCase))
                        assemblyName = Uri.UnescapeDataString(part.Substring("assembly=".Length));
                name = name.Substring(0, query);
            }
            name = name.TrimEnd('/');

            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
            if (assemblyName != null)
                assemblies = assemblies.Where(a => a.GetName().Name == assemblyName);

            foreach (var assembly in assemblies)
            {
                var found = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    return assembly.GetManifestResourceStream(found);
            }
            return null;
        }
    }
}
