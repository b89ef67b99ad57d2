/*
 * Pairs a text block with a flag marking it as meta; both are plain mutable properties with no
 * validation.
 */
namespace Zalnovel.Generator.Core
{
    internal sealed class TextSection
    {
        bool isMeta;
        string block;

        public bool IsMeta
        {
            get { return isMeta; }
            set { isMeta = value; }
        }

        public string Block
        {
            get { return block; }
            set { block = value; }
        }
}
}
