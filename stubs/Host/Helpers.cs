// Stands in for the host program's helpers and log.
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class HostConvert
    {
        /// <summary>Converts a stored value, including one loaded from JSON, to the type asked for.</summary>
        public static T To<T>(object value) => value switch
        {
            null => default,
            T typed => typed,
            JToken token => token.ToObject<T>(),
            _ => JToken.FromObject(value).ToObject<T>()
        };
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(int r, int g, int b) => unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
    }

    public static class RandomColorGenerator
    {
        /// <summary>The same key always gives the same colour.</summary>
        public static int GetRandomColor(string key)
        {
            var hash = 17;
            foreach (var c in key)
                hash = unchecked(hash * 31 + c);
            var random = new Random(hash);
            return ColorHelper.RgbValuesToColor(random.Next(256), random.Next(256), random.Next(256));
        }
    }

    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset value) => value.ToString("o");
    }

    public static class HelperExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] values) =>
            values.Any(v => string.Equals(value, v, StringComparison.OrdinalIgnoreCase));

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class UriParserHelper
    {
        public static Uri TryParse(string value) => Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri : null;
    }

    /// <summary>Keeps the most recently used values, each for a limited time.</summary>
    public class LruCache<TKey, TValue>(int? maxSize, TimeSpan? expiration, int? initialCapacity, IEqualityComparer<TKey> comparer, Action<TKey, TValue> onRemoved, bool slidingExpiration)
    {
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Stored)> _order = new();
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Stored)>> _nodes = new(initialCapacity ?? 0, comparer);

        public TValue this[TKey key]
        {
            set
            {
                lock (_nodes)
                {
                    if (_nodes.TryGetValue(key, out var old))
                        Remove(old);
                    _nodes[key] = _order.AddFirst((key, value, DateTime.UtcNow));
                    while (maxSize.HasValue && _nodes.Count > maxSize)
                        Remove(_order.Last);
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            lock (_nodes)
            {
                if (key == null || !_nodes.TryGetValue(key, out var node))
                    return default;
                if (expiration.HasValue && DateTime.UtcNow - node.Value.Stored > expiration)
                {
                    Remove(node);
                    return default;
                }
                _order.Remove(node);
                if (slidingExpiration)
                    node.Value = (node.Value.Key, node.Value.Value, DateTime.UtcNow);
                _order.AddFirst(node);
                return node.Value.Value;
            }
        }

        private void Remove(LinkedListNode<(TKey Key, TValue Value, DateTime Stored)> node)
        {
            _order.Remove(node);
            _nodes.Remove(node.Value.Key);
            onRemoved?.Invoke(node.Value.Key, node.Value.Value);
        }
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            displayName.GetPluginDetailsDescription(description);
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The stand-in host's log goes to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine($"[error] {exception}");

        public static void WriteError(string format, params object[] args) => Console.Error.WriteLine("[error] " + string.Format(format, args));

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine("[info] " + string.Format(format, args));
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    using System.Dynamic;
    using Finkit.ManicTime.Shared.Logging;

    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>No COM programs run here: answers as where the program does not run.</summary>
        public static object GetActiveObject(string progId)
        {
            ApplicationLog.WriteInfo("GetActiveObject({0}): no running instance", progId);
            throw new COMException("Operation unavailable (0x800401E3 (MK_E_UNAVAILABLE))", MK_E_UNAVAILABLE);
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsReflectionDynamic(this object target) => new ReflectionDynamicWrapper(target);

        private class ReflectionDynamicWrapper(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = target.GetType().InvokeMember(binder.Name, System.Reflection.BindingFlags.GetProperty, null, target, null);
                return true;
            }
        }
    }
}
