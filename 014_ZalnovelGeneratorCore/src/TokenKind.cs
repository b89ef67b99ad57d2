/*
 * Enumerates the kinds a Token can carry; Token stores one of them alongside its untyped
 * parameter.
 */
using System.Collections.Generic;

namespace Zalnovel.Generator.Core
{
    public enum TokenKind
    {
        Variable,
		Upper,
		Lower,
        If,
        Text,
        Collection,
        Asis,
        Has,
        Haveno,
        ToXml,
        ToCamel,
        Eval,
        Inline,
        Restore,
        List
    }
}
