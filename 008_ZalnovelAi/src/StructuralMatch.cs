/*
 * Matches a pattern MetaTextLine tree against a data tree, capturing placeholder values into a
 * StructuralMatchResult. Pattern keys and values may hold <sm-*>, <sm-variable(x)>, <sm-node(x)>,
 * <sm-collection(x)> and <sm-optional-section(x)>. Names are cut out by prefix length plus two
 * trailing characters: "<sm-node(x)>" has length 12, and Substring(9, 12 - 11) gives "x". The same
 * name captured twice must bind the same value, or the match fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Model;

namespace Zalnovel.Ai
{
    public class StructuralMatch
    {
        /// <summary>
        /// Tries root first, then, if recursive, each subtree depth-first, returning the first
        /// success. Every attempt starts with a fresh result, so captures from a failed attempt are
        /// discarded.
        /// </summary>
        public static StructuralMatchResult Match(MetaTextLine pattern, MetaTextLine root, bool recursive)
        {
            var result = new StructuralMatchResult
            {
                Node = root
            };
            if (Match(result, pattern, root))
                return result;

            if (recursive)
            {
                foreach (var node in root.Nodes)
                {
                    result = Match(pattern, node, true);
                    if (result != null) return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills result in place and does not undo captures when it returns false. The overload
        /// above throws such a result away.
        /// </summary>
        public static bool Match(StructuralMatchResult result, MetaTextLine pattern, MetaTextLine root)
        {
            if (!Match(pattern.Key, root.Key, result))
                return false;
            if (!Match(pattern.KeyValue, root.KeyValue, result))
                return false;

            // A lone <sm-node> child requires root to have exactly one child, which is captured. A
            // lone <sm-collection> child captures all of root's children, even zero.
            if (pattern.NodesCount == 1)
            {
                if (pattern.Nodes[0].Key.StartsWith("<sm-node("))
                {
                    var s = pattern.Nodes[0].Key.Substring(9, pattern.Nodes[0].Key.Length - 11);
                    return root.Nodes.Count == 1
                        && Match(pattern.Nodes[0].KeyValue, root.Nodes[0].KeyValue, result)
                        && result.TrySetNode(s, root.Nodes[0]);
                }
                if (pattern.Nodes[0].Key.StartsWith("<sm-collection("))
                {
                    var s = pattern.Nodes[0].Key.Substring(15, pattern.Nodes[0].Key.Length - 17);
                    return result.TrySetCollection(s, root.Nodes);
                }
            }

            // n holds the root children claimed by literal or optional-section keys. tails holds
            // the placeholder pattern children still to be paired by position with the leftover
            // children.
            var n = new List<MetaTextLine>();
            var tails = new List<MetaTextLine>();
            foreach (var node in pattern.Nodes)
            {
                var p = root.QueryNode(node.Key);
                if (p != null)
                {
                    // Strict match
                    if (!Match(result, node, p)) return false;
                    n.Add(p);
                }
                else
                {
                    // An optional section looks up the name inside the parentheses. If that name
                    // is absent, the section is skipped without failing.
                    if (node.Key.StartsWith("<sm-optional-section("))
                    {
                        var s = node.Key.Substring(21, node.Key.Length - 23);
                        p = root.QueryNode(s);
                        if (p != null)
                        {
                            // Strict match
                            if (!Match(result, node, p))
                                return false;

                            n.Add(p);
                        }
                    }
                    else
                    {
                        // Any other literal key that root lacks makes the whole match fail.
                        if (node.Key.StartsWith("<sm-node(") || node.Key.StartsWith("<sm-variable(") || node.Key.StartsWith("<sm-optional-section("))
                            tails.Add(node);
                        else
                            return false;
                    }
                }
            }

            // Post-processing
            if (tails.Count > 0)
            {
                // The leftovers keep root's order and must equal the number of tails exactly. For
                // example, with root children A, B, C, one literal A and two <sm-node> tails pair
                // B and C in that order.
                var peers = FilterNodes(root.Nodes, n);
                if (tails.Count != peers.Count) return false;

                int k = 0;
                foreach (var tail in tails)
                {
                    if (tail.Key.StartsWith("<sm-node("))
                    {
                        var s = tail.Key.Substring(9, tail.Key.Length - 11);
                        // An <sm-node> tail matches only the peer's value before capturing the
                        // peer.
                        if (!(Match(tail.KeyValue, peers[k].KeyValue, result) && result.TrySetNode(s, peers[k])))
                            return false;
                        k++;
                    }
                    else if (tail.Key.StartsWith("<sm-variable("))
                    {
                        // Strict match
                        if (!Match(result, tail, peers[k]))
                            return false;
                        k++;
                    }
                    else
                        return false;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns the items of l that are not in toRemove, keeping their original order.
        /// </summary>
        private static List<MetaTextLine> FilterNodes(IEnumerable<MetaTextLine> l, ICollection<MetaTextLine> toRemove)
        {
            var results = new List<MetaTextLine>();
            foreach (var item in l)
            {
                if (!toRemove.Contains(item))
                    results.Add(item);
            }

            return results;
        }

        /// <summary>
        /// Only p1, the pattern side, is interpreted. Exact equality is tested first. &lt;sm-*&gt;
        /// accepts anything, and a variable binds or re-checks its value. In this position an
        /// optional section compares its name with p2.
        /// </summary>
        private static bool Match(string p1, string p2, StructuralMatchResult result)
        {
            if (p1 == p2)
                return true;
            if (p1 == "<sm-*>")
                return true;
            if (p1.StartsWith("<sm-variable("))
            {
                var s = p1.Substring(13, p1.Length - 15);
                return result.TrySetVariable(s, p2);
            }
            else if (p1.StartsWith("<sm-optional-section("))
            {
                var s = p1.Substring(21, p1.Length - 23);
                return s == p2;
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the node where the match started and three capture maps keyed by placeholder name.
    /// </summary>
    public class StructuralMatchResult
    {
        public MetaTextLine Node { get; set; }

        public Dictionary<string, string> Parameters { get; set; } 

        public Dictionary<string, IList<MetaTextLine>> Collections { get; set; }

        public Dictionary<string, MetaTextLine> NamedNodes { get; set; }

        public StructuralMatchResult()
        {
            Parameters = new Dictionary<string, string>();
            Collections = new Dictionary<string, IList<MetaTextLine>>();
            NamedNodes = new Dictionary<string, MetaTextLine>();
        }

        /// <summary>
        /// The first binding wins. Binding n to "5" and later meeting "6" for n fails the match.
        /// </summary>
        internal bool TrySetVariable(string variable, string value)
        {
            string val;
            if (Parameters.TryGetValue(variable, out val))
                return val == value;
            Parameters.Add(variable, value);
            return true;
        }

        /// <summary>
        /// A repeated collection name must hold the same elements in the same order.
        /// </summary>
        internal bool TrySetCollection(string variable, IList<MetaTextLine> value)
        {
            IList<MetaTextLine> val;
            if (Collections.TryGetValue(variable, out val))
                return val.SequenceEqual(value);
            Collections.Add(variable, value);
            return true;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that was never captured.
        /// </summary>
        public string QueryPropertyValue(string p)
        {
            return Parameters[p];
        }

        /// <summary>
        /// A repeated node name must refer to a value equal by == to the one already captured.
        /// </summary>
        internal bool TrySetNode(string variable, MetaTextLine value)
        {
            MetaTextLine val;
            if (NamedNodes.TryGetValue(variable, out val))
                return val == value;
            NamedNodes.Add(variable, value);
            return true;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that was never captured.
        /// </summary>
        public MetaTextLine QueryNamedNode(string p)
        {
            return NamedNodes[p];
        }
    }
}
