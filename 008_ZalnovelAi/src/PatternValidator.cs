/*
 * Validates a MetaTextLine tree against a pattern tree written in the same form and sends errors,
 * warnings, markers and regions to a logging stream. Check dispatches on the pattern's value:
 * Explicit, Any, Denied or Collection. The Explicit and Collection branches recurse through Check
 * for each child's Structure sub-pattern. Messages come from the pattern's Error or Warning child,
 * formatted by GetErrorText, with an optional quick fix from GetQuickFix. Subclasses can override
 * those two methods and CallHandler to extend matching and reporting. Nested results are ignored,
 * so most problems are reported through the stream rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Model;
using Zalnovel.Meta;

namespace Zalnovel.Ai
{
    public class PatternValidator
    {
        public bool Check(MetaTextLine pattern, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            // A missing pattern places no constraint on the node, which lets callers pass an
            // absent Structure child straight in.
            if (pattern == null)
            {
                return true;
            }

            switch (pattern.KeyValue)
            {
                case "Explicit":
                    return CheckExplicitStructure(pattern, root, reporter);

                case "Any":
                    return true;

                case "Denied":
                    // Denied allows no children at all, and each child present is reported
                    // separately with the Denied pattern's message.
                    if (root.NodesCount == 0)
                    {
                        return true;
                    }
                    foreach (var node in root.Nodes)
                    {
                        ReportMessage(pattern, node, reporter);
                    }
                    return false;

                case "Collection":
                    return CheckCollection(pattern, root, reporter);
            }

            // An unrecognised pattern kind fails without registering any message.
            return false;
        }

        /// <summary>
        /// Target of "handler:" patterns, called with the name after the prefix. The base version
        /// never matches, so such patterns only succeed in a subclass that overrides this.
        /// </summary>
        protected virtual bool CallHandler(string handler, MetaTextLine root, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            return false;
        }

        /// <summary>
        /// Each child is checked against the first variation that accepts it. A child that no
        /// variation accepts is reported with the collection pattern's own message. Always returns
        /// true.
        /// </summary>
        private bool CheckStructuresCollection(MetaTextLine pattern, MetaTextLine variations, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            foreach (var node in root.Nodes)
            {
                var variation = FindVariation(variations, node, reporter);
                if (variation == null)
                {
                    ReportMessage(pattern, node, reporter);
                }
                else
                {
                    var nStructure = variation.QueryNode("Structure");
                    Check(nStructure, node, reporter);
                }
            }

            return true;
        }

        /// <summary>
        /// Variations are tried in order. One with neither ItemName nor ItemValue accepts every
        /// node, so any variations after it are never reached. Returns null when no variation
        /// matches or when there are none.
        /// </summary>
        MetaTextLine FindVariation(MetaTextLine variations, MetaTextLine l, IMetaTextLoggingStream reporter)
        {
            foreach (var item in variations.Nodes)
            {
                var nItemName = item.QueryNode("ItemName");
                var nItemValue = item.QueryNode("ItemValue");

                if (nItemName != null)
                {
                    if (!Match(l, MetaTextSelectionMode.Key, nItemName.KeyValue, reporter)) continue;
                }
                if (nItemValue != null)
                {
                    if (!Match(l, MetaTextSelectionMode.Value, nItemValue.KeyValue, reporter)) continue;
                }

                return item;
            }

            return null;
        }

        /// <summary>
        /// When ItemVariations is present it decides everything, and ItemName, ItemValue, Structure
        /// and MinCount at this level are not consulted.
        /// </summary>
        private bool CheckCollection(MetaTextLine pattern, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            var nVariations = pattern.QueryNode("ItemVariations");
            if (nVariations != null)
            {
                return CheckStructuresCollection(pattern, nVariations, root, reporter);
            }

            var nItemName = pattern.QueryNode("ItemName");
            var nItemValue = pattern.QueryNode("ItemValue");
            var nStructure = pattern.QueryNode("Structure");

            foreach (var node in root.Nodes)
            {
                if (nItemName != null)
                {
                    // A name mismatch is reported with the ItemName node's message. A value
                    // mismatch is reported with the ItemValue node's message in Value mode, so the
                    // reporter can point at the value rather than the key.
                    if (!Match(node, MetaTextSelectionMode.Key, nItemName.KeyValue, reporter))
                        ReportMessage(nItemName, node, reporter);
                }

                if (nItemValue != null)
                {
                    if (!Match(node, MetaTextSelectionMode.Value, nItemValue.KeyValue, reporter))
                        ReportMessage(nItemValue, node, reporter, MetaTextSelectionMode.Value);
                }

                // The Structure check runs even after a name or value mismatch. A null Structure
                // makes Check return true at once.
                Check(nStructure, node, reporter);
            }

            var nMinCount = pattern.QueryNode("MinCount");
            if (nMinCount != null)
            {
                int minCount;
                // A MinCount that does not parse as an integer is ignored. For example, MinCount 2
                // with one child reports against the collection node itself.
                if (Int32.TryParse(nMinCount.KeyValue, out minCount))
                {
                    if (root.Nodes.Count < minCount)
                    {
                        ReportMessage(nMinCount, root, reporter);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Error takes precedence over Warning. If the pattern has neither, nothing is reported.
        /// For example, Error "12" produces the text "[E12]" through GetErrorText, and the QuickFix
        /// code, if any, is resolved against the offending node.
        /// </summary>
        private void ReportMessage(MetaTextLine pattern, MetaTextLine root, IMetaTextLoggingStream reporter, MetaTextSelectionMode mode = MetaTextSelectionMode.Key)
        {
            var nError = pattern.QueryNode("Error");
            if (nError != null)
            {
                var nQuickFix = pattern.QueryNode("QuickFix");
                if (nQuickFix != null)
                {
                    reporter.RegisterMessage(Severity.Error, mode, root, GetErrorText("Error", nError.KeyValue), GetQuickFix(nQuickFix.KeyValue, root));
                }
                else
                    reporter.RegisterMessage(Severity.Error, mode, root, GetErrorText("Error", nError.KeyValue));

                return;
            }

            nError = pattern.QueryNode("Warning");
            if (nError != null)
            {
                var nQuickFix = pattern.QueryNode("QuickFix");
                if (nQuickFix != null)
                {
                    reporter.RegisterMessage(Severity.Warning, mode, root, GetErrorText("Warning", nError.KeyValue), GetQuickFix(nQuickFix.KeyValue, root));
                }
                else
                    reporter.RegisterMessage(Severity.Warning, mode, root, GetErrorText("Warning", nError.KeyValue));

                return;
            }
        }

        /// <summary>
        /// Each rule child of the pattern claims at most one child of root. The fired list is
        /// passed on so a child already claimed is not selected again. Any root child left
        /// unclaimed is reported with the Explicit pattern's own message.
        /// </summary>
        private bool CheckExplicitStructure(MetaTextLine pattern, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            var firedNodes = new List<MetaTextLine>();

            foreach (var node in pattern.Nodes)
            {
                // "Error", "Warning" and "QuickFix" hold the message for unexpected children, not
                // child rules, so they are not matched.
                if (node.Key == "Error" || node.Key == "Warning" || node.Key == "QuickFix")
                {
                    continue;
                }
                var n = CheckNode(node, root, firedNodes, reporter);
                if (n != null)
                    firedNodes.Add(n);
            }

            // A child counts as claimed even if its Value check failed, because CheckNode returns
            // the selected line regardless of that check.
            foreach (var node in root.Nodes)
            {
                if (!firedNodes.Contains(node))
                    ReportMessage(pattern, node, reporter);
            }

            return true;
        }

        /// <summary>
        /// Needs a Name child in p, since nName is dereferenced without a check. An unfound name is
        /// reported only when p's value is Mandatory. Value mismatches are reported against the
        /// parent root, while markers and regions use the matched line's Index.
        /// </summary>
        private MetaTextLine CheckNode(MetaTextLine p, MetaTextLine root, List<MetaTextLine> fired, IMetaTextLoggingStream reporter)
        {
            // Find correspondence 
            var nName = p.QueryNode("Name");
            var l = Select(root, nName.KeyValue, fired);
            if (l == null)
            {
                if (p.KeyValue == "Mandatory")
                    ReportMessage(p, root, reporter);
                return null;
            }

            var nValue = p.QueryNode("Value");
            if (nValue != null)
            {
                if (!Match(l, MetaTextSelectionMode.Value, nValue.KeyValue, reporter))
                {
                    ReportMessage(nValue, root, reporter);
                }
            }

            var nMarker = p.QueryNode("Marker");
            if (nMarker != null)
            {
                reporter.RegisterMarker(l.Index, nMarker.KeyValue);
            }

            var nRegion = p.QueryNode("Region");
            if (nRegion != null)
            {
                reporter.RegisterRegion(l.Index, nRegion.KeyValue);
            }

            var nStructure = p.QueryNode("Structure");
            if (nStructure != null)
            {
                Check(nStructure, l, reporter);
            }

            return l;
        }

        /// <summary>
        /// Tests run in this order: the "*" wildcard, the "handler:" prefix, an exact comparison,
        /// an exact comparison with surrounding quotes removed, then "regex:". For example,
        /// "\"Title\"" matches the key Title after the quotes are stripped. Because quotes are
        /// stripped first, "\"regex:^A\"" is also treated as a regular expression.
        /// </summary>
        private bool Match(MetaTextLine root, MetaTextSelectionMode mode, string pattern, IMetaTextLoggingStream reporter)
        {
            if (pattern == "*")
                return true;
            if (pattern.StartsWith("handler:"))
                return CallHandler(pattern.Substring(8), root, mode, reporter);

            switch (mode)
            {
                case MetaTextSelectionMode.Key:
                    if (root.Key == pattern)
                        return true;

                    pattern = SimplifyString(pattern);

                    if (root.Key == pattern)
                        return true;

                    if (pattern.StartsWith("regex:"))
                    {
                        return RegexCache.Match(pattern.Substring(6), root.Key);
                    }
                    break;


                case MetaTextSelectionMode.Value:
                    if (root.KeyValue == pattern)
                        return true;

                    pattern = SimplifyString(pattern);

                    if (root.KeyValue == pattern)
                        return true;

                    if (pattern.StartsWith("regex:"))
                    {
                        return RegexCache.Match(pattern.Substring(6), root.KeyValue);
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Removes one pair of enclosing double quotes, for example "\"a b\"" becomes "a b". Any
        /// other string is returned unchanged.
        /// </summary>
        private static string SimplifyString(string pattern)
        {
            if (pattern.StartsWith("\"") && pattern.EndsWith("\""))
                return pattern.Substring(1, pattern.Length - 2);
            return pattern;
        }

        /// <summary>
        /// First looks the raw pattern up directly and takes the result if it is unclaimed.
        /// Otherwise, a regex pattern scans the children in order and takes the first unclaimed
        /// child whose key matches. A quoted plain name is found only if QueryNode accepts it as
        /// written.
        /// </summary>
        private static MetaTextLine Select(MetaTextLine root, string pattern, List<MetaTextLine> fired)
        {
            var n = root.QueryNode(pattern);
            if (n != null && !fired.Contains(n))
            {
                return n;
            }
            pattern = SimplifyString(pattern);
            if (pattern.StartsWith("regex:"))
            {
                var regex = RegexCache.QueryExpression(pattern.Substring(6));
                foreach (var node in root.Nodes)
                {
                    if (!fired.Contains(node) && regex.IsMatch(node.Key))
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first letter of kind and the code in brackets, for example ("Warning", "7")
        /// gives "[W7]".
        /// </summary>
        public virtual string GetErrorText(string kind, string code)
        {
            return "[" + kind.Substring(0, 1) + code + "]";
        }

        /// <summary>
        /// The default offers no quick fix, and ReportMessage passes this value straight to the
        /// reporter.
        /// </summary>
        public virtual IQuickFixAction GetQuickFix(string code, MetaTextLine root) { return null; }
        
    }
}
