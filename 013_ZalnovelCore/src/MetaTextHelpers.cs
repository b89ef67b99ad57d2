/*
 * Classifies MetaText keys and names: a fixed keyword set, local names starting with "?",
 * two-character "$" registers, links, and wrapping non-variable names in angle brackets.
 * FindActivatorsInSection uses the keyword test to keep only non-keyword child keys, and
 * FallbackToReceiveSection climbs the line tree toward a "Receive" parent.
 */
using System.Collections.Generic;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Zalnovel.Core
{
    public static class MetaTextHelpers
    {
        public static bool IsKeyword(this string p)
        {
            return p == "Send" || p == "Set" || p =="Store" || 
                   p == "Raise" || p == "Receive" ||
                   p == "Ignore" || p == "Continue" || p == "Await" ||
                   p == "Invoke";
        }

        public static bool IsLocalVariable(string p)
        {
            return p.StartsWith("?");
        }

        public static string MakeGlobalVariableName(string p)
        {
            if (MetaText.IsVariable(p))
                return p;
            return "<" + p + ">";
        }

        public static bool IsRegister(string p)
        {
            return p.Length == 2 && p[0] == '$';
        }
        
        public static bool IsConfigReference(string p )
        {
            return MetaText.IsLink(p);
        }

        public static class Registers
        {
            public static string Self
            {
                get { return "$Z"; }
            }
        }

        /// <summary>
        /// Only direct children are checked, in their order, with duplicates kept; a section with
        /// no children gives an empty list.
        /// </summary>
        public static IList<string> FindActivatorsInSection(MetaTextLine section)
        {
            var activators = new List<string>();

            foreach (var subnode in section.Nodes)
            {
                if (!IsKeyword(subnode.Key))
                    activators.Add(subnode.Key);
            }
            return activators;
            
        }
        /// <summary>
        /// Returns the line whose parent is keyed "Receive", not that parent itself; with no such
        /// ancestor it returns the topmost line, and null stays null.
        /// </summary>
        public static MetaTextLine FallbackToReceiveSection(MetaTextLine l)
        {
            while (l != null && l.Parent != null && l.Parent.Key != "Receive")
                l = l.Parent;

            return l;
        }
    }
}
