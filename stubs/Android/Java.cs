// Stand-in of the Java/Kotlin runtime types (Java.*, Org.Json, Kotlin) that the app calls: plain .NET objects, no JVM.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Object : IJavaObject, IDisposable
    {
        public Object() { }
        protected Object(IntPtr javaReference, JniHandleOwnership transfer) { }
        /// <summary>
        /// Dispose releases nothing here, whereas Java.Lang.Object in .NET for Android frees its
        /// JNI reference.
        /// </summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Float : Object
    {
        /// <summary>
        /// The value is dropped here, unlike Java.Lang.Float, which keeps it for FloatValue and
        /// ToString.
        /// </summary>
        public Float(float value) { }
    }

    public class ClassLoader : Object { }

    /// <summary>Java class handle: the name comes from [Register] (as the Java name), else the .NET full name.</summary>
    public class Class : Object
    {
        private static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();
        private Class(Type type) { Name = (Attribute.GetCustomAttribute(type, typeof(RegisterAttribute), false) as RegisterAttribute)?.Name ?? type.FullName; }
        public string Name { get; }

        public static Class FromType(Type type) { var c = new Class(type); lock (known) known[c.Name] = type; return c; }

        internal static Type ForName(string name)
        {
            lock (known) if (known.TryGetValue(name, out var t)) return t;
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(Android.App.AndroidHost.TypesOf)
                .FirstOrDefault(t => new Class(t).Name == name) ?? throw new ClassNotFoundException(name);
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
    }

    public class ClassNotFoundException : Throwable { public ClassNotFoundException(string name) : base(name) { } }

    public class Runtime : Object
    {
        public static Runtime GetRuntime() => new Runtime();
        /// <summary>The process "dies": every activity but the one started last is destroyed (statics stay, as in a restarted process they would be rebuilt).</summary>
        public void Exit(int status) => Android.App.AndroidHost.Exit(status);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public string Path { get; }
        public bool IsDirectory => System.IO.Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public string[] List() => IsDirectory ? System.IO.Directory.GetFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;

        public bool Delete()
        {
            try
            {
                if (IsDirectory) System.IO.Directory.Delete(Path); else if (IsFile) System.IO.File.Delete(Path); else return false;
                return true;
            }
            catch (System.IO.IOException) { return false; }
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static readonly Locale English = new Locale("en");
        public Locale(string language) { Language = language; }
        public string Language { get; }
        public string DisplayName => System.Globalization.CultureInfo.GetCultureInfo(Language).DisplayName;
        public override string ToString() => Language;
    }
}

namespace Java.Util.Concurrent.Atomic
{
    public class AtomicInteger : Java.Lang.Object
    {
        private int value;
        public AtomicInteger(int initialValue) { value = initialValue; }
        public int IncrementAndGet() => System.Threading.Interlocked.Increment(ref value);
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly IDictionary<string, string> values;
        public JSONObject(IDictionary<string, string> values) { this.values = values; }
        /// <summary>
        /// A missing name throws a plain Throwable here, where org.json throws a JSONException with
        /// this message.
        /// </summary>
        public string GetString(string name) => values.TryGetValue(name, out var v) ? v : throw new Java.Lang.Throwable("JSONObject[\"" + name + "\"] not found.");
    }
}

namespace Kotlin
{
    public sealed class Unit : Java.Lang.Object
    {
        public static readonly Unit Instance = new Unit();
        private Unit() { }
    }
}

namespace Kotlin.Jvm.Functions
{
    public interface IFunction1 { Java.Lang.Object Invoke(Java.Lang.Object p0); }
}
