// Stand-in for Mono.Android's Java.* and Org.* bindings (Java.Lang, Java.IO, Java.Util, Java.Interop,
// Org.Json, Org.Apache.Http.Conn): only the members 002 calls.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object. Handle is the JNI handle; here there is no JVM, so it is zero.</summary>
    public class Object : IDisposable
    {
        public IntPtr Handle { get; protected set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>java.lang.Class: the Java class bound to a managed type.</summary>
    public sealed class Class : Object
    {
        Class(Type type) { ManagedType = type; }

        /// <summary>The managed type this class stands for (no JVM here).</summary>
        public Type ManagedType { get; }

        public string Name => ManagedType.FullName;

        public static Class FromType(Type type) => new Class(type);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    /// <summary>java.lang.Process: a process Runtime.Exec started.</summary>
    public class Process : Object
    {
        internal System.Diagnostics.Process Inner;

        public int WaitFor()
        {
            Inner.WaitForExit();
            return Inner.ExitCode;
        }
    }

    /// <summary>java.lang.Runtime. Exec looks the program up on Android's PATH (/system/bin, /system/xbin)
    /// as a phone does, and throws Java.IO.IOException when it is not there.</summary>
    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();
        static readonly string[] SystemPath = { "/system/bin", "/system/xbin" };

        public static Runtime GetRuntime() => runtime;

        public Process Exec(string command)
        {
            var parts = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string program = parts.Length > 0 ? parts[0] : string.Empty;
            string path = null;
            if (program.StartsWith("/"))
                path = File.Exists(program) ? program : null;
            else
                foreach (var dir in SystemPath)
                    if (File.Exists(Path.Combine(dir, program)))
                        path = Path.Combine(dir, program);
            if (path == null)
                throw new Java.IO.IOException($"Cannot run program \"{program}\": error=2, No such file or directory");
            var info = new System.Diagnostics.ProcessStartInfo(path, parts.Length > 1 ? parts[1] : string.Empty) { UseShellExecute = false };
            return new Process { Inner = System.Diagnostics.Process.Start(info) };
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    /// <summary>java.io.File: a path on this machine.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}

namespace Java.Net
{
    /// <summary>java.net.UnknownHostException: a request's host can't be reached, as when the phone has no network.</summary>
    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    /// <summary>java.util.Locale. Default follows the current culture, written as Java does ("en_US").</summary>
    public class Locale : Java.Lang.Object
    {
        readonly string name;

        Locale(string name) { this.name = name; }

        /// <summary>The culture's locale; the invariant culture stands for the system's default, en_US.</summary>
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name.Length == 0 ? "en_US" : CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        public override string ToString() => name;
    }
}

namespace Java.Interop
{
    /// <summary>Exports a method to Java under the given name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        /// <summary>org.json.JSONObject.quote: the string as a JSON string literal, quotes included.</summary>
        public static string Quote(string data)
        {
            if (string.IsNullOrEmpty(data))
                return "\"\"";
            var sb = new StringBuilder("\"");
            char last = '\0';
            foreach (char c in data)
            {
                switch (c)
                {
                    case '\\': case '"': sb.Append('\\').Append(c); break;
                    case '/': if (last == '<') sb.Append('\\'); sb.Append(c); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\r': sb.Append("\\r"); break;
                    default:
                        if (c < ' ' || (c >= '\u0080' && c < '\u00a0') || (c >= '\u2000' && c < '\u2100'))
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
                last = c;
            }
            return sb.Append('"').ToString();
        }
    }
}

namespace Org.Apache.Http.Conn
{
    public class ConnectTimeoutException : Java.IO.IOException
    {
        public ConnectTimeoutException() { }
        public ConnectTimeoutException(string message) : base(message) { }
    }
}
