/*
 * Extension methods that look up a named subkey through QueryNode and convert its value. An absent
 * subkey gives an empty string, false, 0 or the caller's default, and bool and int conversion goes
 * through KeyValue.
 */
using System.Runtime.CompilerServices;

namespace Zalnovel.Generator.Core {
    public static class SubKeyValue {
        public static string ToString(this IRegistryKey key, string name) {
            var subkey = key.QueryNode(name);
            // Unlike KeyValue.ToString, a found subkey whose Value is null throws
            // NullReferenceException here.
            return subkey != null ? subkey.Value.ToString() : string.Empty;
        }

        public static bool ToBool(this IRegistryKey key, string name) {
            var subkey = key.QueryNode(name);
            return subkey != null && KeyValue.ToBool(subkey);
        }

        public static int ToInt(this IRegistryKey key, string name) {
            var subkey = key.QueryNode(name);
            return subkey != null ? KeyValue.ToInt(subkey) : 0;
        }

        public static string ToString(this IRegistryKey key, string name, string dflt) {
            var subkey = key.QueryNode(name);
            // The direct cast throws InvalidCastException when the found value is not a string.
            return subkey != null ? (string)subkey.Value : dflt;
        }

        public static bool ToBool(this IRegistryKey key, string name, bool dflt) {
            var subkey = key.QueryNode(name);
            return subkey != null ? KeyValue.ToBool(subkey) : dflt;
        }


    }
}
