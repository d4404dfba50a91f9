// Stand-in for the Java runtime types of Mono.Android that the Android part uses (Java.Lang, Java.IO, Java.Util):
// Java.Lang.Object as the base of listeners and system services, the wall clock, files (on this machine's file
// system) and the default locale (this process's culture).
using System;
using System.Globalization;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    /// <summary>A Java string, as the system hands back strings (extras, task results).</summary>
    public sealed class String : Object, ICharSequence, Java.IO.ISerializable
    {
        readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.IO
{
    public interface ISerializable
    {
    }

    /// <summary>A path on this machine's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;

        public File(File parent, string child) => Path = System.IO.Path.Combine(parent.Path, child);

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Mkdirs()
        {
            if (System.IO.Directory.Exists(Path))
                return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly string _name;

        Locale(string name) => _name = name;

        /// <summary>The phone's language: this process's culture, written the Java way ("en_GB").</summary>
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name.Replace("-", "_"));

        public override string ToString() => _name;
    }
}
