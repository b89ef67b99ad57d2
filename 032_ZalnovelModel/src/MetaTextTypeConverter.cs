/*
 * Converts a line's value text to a property's type: List<> targets get a List<string> of
 * comma-separated parts, and bool, int and string are handled directly.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.Model
{
    public static class MetaTextTypeConverter
    {
        public static object Convert(Type t, string value)
        {
            object result;
            // Any List<> builds a List<string>; "a, ,b" gives ["a", "b"], and text without a comma
            // gives one trimmed item, even if empty.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                List<string> list = new List<string>();
                if (value.Contains(","))
                {
                    string[] parts = value.Split(new char[]
                    {
                        ','
                    });
                    for (int i = 0; i < parts.Length; i++)
                    {
                        string part = parts[i];
                        if (!string.IsNullOrEmpty(part.Trim()))
                        {
                            list.Add(part.Trim());
                        }
                    }
                }
                else
                {
                    list.Add(value.Trim());
                }
                result = list;
            }
            else
            {
                TypeCode typeCode = Type.GetTypeCode(t);
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        // Only the exact text "True" is true; "true" gives false.
                        result = (value == "True");
                        return result;
                    case TypeCode.Int32:
                        // Throws on text that is not an integer or does not fit in an int.
                        result = int.Parse(value);
                        return result;
                    case TypeCode.String:
                        result = value;
                        return result;
                    default:
                        // Any other type is rejected.
                        throw new InvalidCastException();
                }
            }
            return result;
        }
    }
}
