/*
 * Applies every registered transformation rule to a MetaTextLine node, then repeats the same pass
 * on each child, depth-first, parent before children. It returns the total number of successful
 * rule firings across the whole tree.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ai
{
    public class HierarchicalTransformator
    {
        private readonly List<IStructureTransformationRule> FRules = new List<IStructureTransformationRule>();

        public void AddRule(IStructureTransformationRule rule)
        {
            FRules.Add(rule);
        }

        public int Fire(MetaTextLine root)
        {
            int result = 0;

            foreach (var rule in FRules)
            {
                var success = rule.TryFire(root);
                if (success) result++;
            }

            // Children are read only after the rules have run on this node, so the walk visits
            // whatever children those rules left in place.
            foreach (var node in root.Nodes)
            {
                result += Fire(node);
            }

            return result;
        }
    }
}
