// Stand-in for Lannetra.Common.Log.Util, the maker's log formatting helper (not available here).
// Only the members the update business layer calls: text dumps of objects and lists for the log.
using System.Collections;
using System.Linq;

namespace Lannetra.Common.Log
{
    public static class Util
    {
        /// <summary>All public properties of an object as "Name=Value", for the log.</summary>
        public static string PrintR(this object obj)
        {
            if (obj == null) return "null";
            var values = obj.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p =>
                {
                    object value;
                    try { value = p.GetValue(obj, null); }
                    catch { value = "?"; }
                    return p.Name + "=" + value;
                });
            return obj.GetType().Name + " {" + string.Join(", ", values) + "}";
        }

        /// <summary>The entries of a list with ToString, separated by commas.</summary>
        public static string PrintAll(this IEnumerable list)
        {
            if (list == null) return "null";
            return "[" + string.Join(", ", list.Cast<object>().Select(o => o?.ToString() ?? "null")) + "]";
        }

        /// <summary>The entries of a list with PrintR.</summary>
        public static string PrintAllR(this IEnumerable list)
        {
            if (list == null) return "null";
            return "[" + string.Join(", ", list.Cast<object>().Select(o => o.PrintR())) + "]";
        }
    }
}
