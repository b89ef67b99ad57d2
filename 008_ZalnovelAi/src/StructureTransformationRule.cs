/*
 * Base transformation rule that matches its pattern against the given node only, not its
 * descendants. On a match it calls Fire with the captures, and subclasses supply GetPattern and
 * Fire.
 */
using Zalnovel.Model;

namespace Zalnovel.Ai
{
    public class StructureTransformationRule : IStructureTransformationRule
    {
        private MetaTextLine FPattern;

        public virtual MetaTextLine GetPattern()
        {
            return null;
        }

        public virtual bool Fire(MetaTextLine root, StructuralMatchResult match)
        {
            return false;
        }

        #region IStructureTransformationRule Members


        public bool TryFire(MetaTextLine root)
        {
            // GetPattern is called on first use and its result is cached for later calls.
            if (FPattern == null)
                FPattern = GetPattern();
            var p = FPattern;
            var m = StructuralMatch.Match(p, root, false);
            return m != null && Fire(root, m);
        }

        #endregion
    }
}
