// Stand-in for Lannetra.Common.Log.Util, the maker's log formatting helper (not available here).
// Only the members the update business layer calls: text dumps of objects and lists for the log.
using System.Collections;
using System.Linq;

namespace Lannetra.Common.Log
{
    public static class Util
    {
        /// <summary>Alle öffentlichen Eigenschaften eines Objekts als "Name=Wert" für das Log.</summary>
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

        /// <summary>Die Einträge einer Liste mit ToString, durch Komma getrennt.</summary>
        public static string PrintAll(this IEnumerable list)
        {
            if (list == null) return "null";
            return "[" + string.Join(", ", list.Cast<object>().Select(o => o?.ToString() ?? "null")) + "]";
        }

        /// <summary>Die Einträge einer Liste mit PrintR.</summary>
        public static string PrintAllR(this IEnumerable list)
        {
            if (list == null) return "null";
            return "[" + string.Join(", ", list.Cast<object>().Select(o => o.PrintR())) + "]";
        }
    }
}
