/*
 * Variant.CastTo converts values by looking up a cached converter for each type pair: the shared
 * VariantCast when it implements that pair, otherwise one that throws NotSupportedException.
 * Built-in conversions are string identity, bool to string, and string to bool.
 */
using System;

namespace Zalnovel.Model
{
    internal class VariantCast : IVariantCast<string,string>, IVariantCast<string,bool>, IVariantCast<bool,string>
    {
        public static VariantCast P = new VariantCast();

        public string CastTo(string value) => value;
        public string CastTo(bool value) => value ? "True" : "False";

        /// <summary>
        /// Matching is exact and case-sensitive, so "true" gives false.
        /// </summary>
        bool IVariantCast<bool, string>.CastTo(string value) => value == "True";
    }

    public class VariantCast<TX, TY> : IVariantCast<TX, TY>
    {
        /// <summary>
        /// The as-cast honours the interface's variance, so a request for an object result from a
        /// string still reuses the string identity cast.
        /// </summary>
        public static readonly IVariantCast<TX, TY> P = VariantCast.P as IVariantCast<TX,TY>  ?? new VariantCast<TX, TY>();

        TX IVariantCast<TX, TY>.CastTo(TY value) => throw new NotSupportedException();
    }

    public static class Variant
    {
        public static TX CastTo<TX,TY>(TY value) => VariantCast<TX,TY>.P.CastTo(value);
    }

    public interface IVariantCast<out TX, in TY>
    {
        TX CastTo(TY value);
    }
}
