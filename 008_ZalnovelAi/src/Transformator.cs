/*
 * Declares the rule contract and a flat runner that applies each registered rule to a node, or to
 * every node of a sequence, and counts the rules that fired. Unlike HierarchicalTransformator, it
 * never descends into children.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ai
{
    public interface IStructureTransformationRule
    {
        MetaTextLine GetPattern();
        bool Fire(MetaTextLine root, StructuralMatchResult match);
        bool TryFire(MetaTextLine root);
    }

    public class Transformator
    {
        private readonly List<IStructureTransformationRule> FRules = new List<IStructureTransformationRule>();

        public void AddRule(IStructureTransformationRule rule)
        {
            FRules.Add(rule);
        }

        /// <summary>
        /// Rules run in the order they were added, against the same root, so each rule sees any
        /// changes made by the rules before it.
        /// </summary>
        public int Fire(MetaTextLine root)
        {
            int result = 0;

            foreach (var rule in FRules)
            {
                var success = rule.TryFire(root);
                if (success) result++;
            }

            return result;
        }

        /// <summary>
        /// Each node in the sequence gets the full rule set, and the per-node counts are summed.
        /// </summary>
        public int Fire(IEnumerable<MetaTextLine> nodes)
        {
            int result = 0;

            foreach (var node in nodes)
            {
                result += Fire(node);
            }

            return result;
        }
    }
}
