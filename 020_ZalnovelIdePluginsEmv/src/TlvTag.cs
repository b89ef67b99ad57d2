namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// One BER-TLV data object: the tag bytes, the tag as hex (TagName) and the value bytes.
    /// </summary>
    public class TlvTag
    {
        public TlvTag(byte[] tag, byte[] value)
        {
            Tag = tag;
            Value = value;
        }

        public byte[] Tag { get; private set; }

        public string TagName
        {
            get { return HexString.FromByteArray(Tag); }
        }

        public byte[] Value { get; private set; }
    }
}
