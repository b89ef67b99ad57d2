using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// Decoding shared by the Emv views and the IFX simulators: hex TLV text into a tag tree, and
    /// unpacking of compressed dumps.
    /// </summary>
    public static class TlvDecoderView
    {
        /// <summary>
        /// Replaces the rows of items with the tags of the hex text; an undecoded tail or an error
        /// becomes a FAIL row.
        /// </summary>
        public static void DecodeTlv(string text, ItemCollection items)
        {
            items.Clear();
            try
            {
                var data = text.Trim().ToByteArray();
                int p;
                DrawTags(items, TlvData.ParseTags(data, out p));
                if (p != 0)
                    items.Add(new Node("FAIL", "", HexString.FromByteArray(data.Skip(p).ToArray()), "-"));
            }
            catch (Exception ex)
            {
                items.Add(new Node("FAIL", "", ex.Message, "-"));
            }
        }

        private static void DrawTags(IList c, IEnumerable<TlvTag> tags)
        {
            foreach (var tag in tags)
            {
                var name = tag.TagName;
                var value = EmvTagsBase.Instance.IsAlpha(name)
                    ? Encoding.GetEncoding(1251).GetString(tag.Value).Replace("\0", string.Empty).Trim()
                    : HexString.FromByteArray(tag.Value);
                var item = new TreeListViewItemEx
                {
                    Header = new Node(name, EmvTagsBase.Instance.GetTagName(name), value, tag.Value.Length.ToString())
                };
                c.Add(item);
                item.IsExpanded = true;
                if (EmvTagsBase.Instance.IsComplex(name) && tag.Value.Length != 0)
                {
                    int p;
                    DrawTags(item.Items, TlvData.ParseTags(tag.Value, out p));
                    if (p != 0)
                        item.Items.Add(new Node("FAIL", "", HexString.FromByteArray(tag.Value.Skip(p).ToArray()), "-"));
                }
            }
        }

        /// <summary>
        /// The packed text (after its "IM" prefix) is base64 of a GZip stream; the unpacked bytes come
        /// back as hex.
        /// </summary>
        public static string Decompress(string packed)
        {
            using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(packed)), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return HexString.FromByteArray(output.ToArray());
            }
        }
    }
}
