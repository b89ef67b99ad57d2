/*
 * Extension methods that turn a registry key's raw Value into bool, string or int. A value already
 * of the wanted type passes through and a string is parsed. Anything else, null included, gives
 * false, an empty string or 0.
 */
namespace Zalnovel.Generator.Core {
    public static class KeyValue {
        public static bool ToBool(this IRegistryKey key) {
            var obj = key.Value;
            if (obj is bool) return (bool)obj;
            var str = obj as string;
            if (str != null) {
                // Matching is exact and case-sensitive, so "true" or "1" give false.
                return str == "True";
            }
            var i = obj as int?;
            return i.GetValueOrDefault() > 0 && i.HasValue;
        }

        public static string ToString(this IRegistryKey key) {
            var value = key.Value;
            return value != null ? value.ToString() : string.Empty;
        }

        public static int ToInt(this IRegistryKey key) {
            var obj = key.Value;
            if (obj is int) return (int)obj;
            var str = obj as string;
            if (str != null) {
                int i;
                if (int.TryParse(str, out i))
                    return i;
            }
            return 0;
        }

    }
}
