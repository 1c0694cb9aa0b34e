// Stand-in for the helper library uneX.Hurricane.*: only the members that the plug-in calls,
// written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace uneX.Hurricane
{
    /// <summary>
    /// A registry of one instance per type.
    /// </summary>
    public static class IoC
    {
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            lock (_instances)
            {
                _instances[typeof(T)] = instance;
            }
        }

        /// <summary>
        /// What was registered for T; when nothing is, throws if throwIfMissing, else null.
        /// </summary>
        public static T Get<T>(bool throwIfMissing) where T : class
        {
            object instance;
            lock (_instances)
            {
                _instances.TryGetValue(typeof(T), out instance);
            }
            if (instance == null && throwIfMissing)
            {
                throw new InvalidOperationException("Nothing is registered for " + typeof(T).FullName);
            }
            return (T)instance;
        }
    }
}

namespace uneX.Hurricane.Plugins
{
    /// <summary>
    /// A plug-in's answer that it can handle a message, with the action it offers.
    /// </summary>
    public class CanHandleRequestResult
    {
        public string ActionDescription { get; private set; }

        public CanHandleRequestResult(string actionDescription)
        {
            ActionDescription = actionDescription;
        }
    }
}

namespace uneX.Hurricane.Xaml
{
    public static class ImageSourceHelper
    {
        /// <summary>
        /// A frozen image of the calling assembly's resource at the path, so any thread may use it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetResourceImage(string path)
        {
            var assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri($"pack://application:,,,/{assemblyName};component{path}", UriKind.Absolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }

    public class UiCommandEventArgs<T> : System.EventArgs
    {
        public T Parameter { get; private set; }

        public UiCommandEventArgs(T parameter)
        {
            Parameter = parameter;
        }
    }

    /// <summary>
    /// A command that runs the action given to DoAction and raises OnExecution.
    /// </summary>
    public class UiCommand : ICommand
    {
        private Action<object> _action;

        public event EventHandler<UiCommandEventArgs<object>> OnExecution;

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void DoAction(Action<object> action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action?.Invoke(parameter);
            OnExecution?.Invoke(this, new UiCommandEventArgs<object>(parameter));
        }
    }
}

namespace uneX.Hurricane.Extensions
{
    public static class StringExtensions
    {
        public static T ParseTo<T>(this string value)
        {
            return (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
        }

        public static byte[] ToBytes(this string value, Encoding encoding)
        {
            return encoding.GetBytes(value);
        }
    }

    public static class ByteArrayExtensions
    {
        public static string ToEncodedString(this byte[] data, Encoding encoding)
        {
            return encoding.GetString(data);
        }
    }

    public static class DispatcherObjectExtensions
    {
        /// <summary>
        /// Runs the action on the object's dispatcher; directly when the object is frozen or
        /// already on its thread.
        /// </summary>
        public static void InvokeAction(this DispatcherObject dispatcherObject, Action action)
        {
            var freezable = dispatcherObject as Freezable;
            if ((freezable != null && freezable.IsFrozen) || dispatcherObject.CheckAccess())
            {
                action();
                return;
            }
            dispatcherObject.Dispatcher.Invoke(action);
        }
    }
}

namespace uneX.Hurricane.IO
{
    public static class PathHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetShortPathName(string longPath, StringBuilder shortPath, uint size);

        /// <summary>
        /// The Windows short (8.3) form of an existing path.
        /// </summary>
        public static string Get8Point3Path(string path)
        {
            var size = GetShortPathName(path, null, 0);
            if (size == 0)
            {
                throw new IOException("No short form of " + path, Marshal.GetLastWin32Error());
            }
            var shortPath = new StringBuilder((int)size);
            GetShortPathName(path, shortPath, size);
            return shortPath.ToString();
        }
    }
}

namespace uneX.Hurricane.IO.Parser
{
    public delegate void TailChangedHandler(byte[] buffer, string text);

    /// <summary>
    /// Follows a file while enabled, from where it ended when enabled, and raises OnChange with
    /// each block appended to it.
    /// </summary>
    public class TailParser
    {
        private readonly string _fileName;
        private readonly object _readLock = new object();
        private System.Threading.Timer _timer;
        private long _position;

        public event TailChangedHandler OnChange;

        public TailParser(string fileName)
        {
            _fileName = fileName;
        }

        public bool IsEnabled
        {
            get { return _timer != null; }
            set
            {
                if (value == IsEnabled)
                {
                    return;
                }
                if (value)
                {
                    _position = new FileInfo(_fileName).Length;
                    _timer = new System.Threading.Timer(x => ReadAppended(), null, 500, 500);
                }
                else
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void ReadAppended()
        {
            lock (_readLock)
            {
                try
                {
                    using (var stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        if (stream.Length < _position)
                        {
                            _position = 0;
                        }
                        if (stream.Length == _position)
                        {
                            return;
                        }
                        stream.Position = _position;
                        var buffer = new byte[stream.Length - _position];
                        var read = stream.Read(buffer, 0, buffer.Length);
                        _position += read;
                        Array.Resize(ref buffer, read);
                        OnChange?.Invoke(buffer, Encoding.Default.GetString(buffer));
                    }
                }
                catch (IOException)
                {
                    // The file may be gone or locked for a moment; the next tick tries again.
                }
            }
        }
    }
}
