/*
 * Compares two TLV data blobs side by side in a tree list. On decode, PrepareData normalises each
 * text box to a hex string: it pulls a quoted DATA field out of wrapper text and decompresses
 * payloads that start with "IM". PlainParse then flattens each side into one tag list, and
 * CompareTags pairs the tags of the two sides. DrawTags shows one row per pair. Any exception from
 * the standard parser makes the whole decode retry with the Vivo parser, and only a second failure
 * is reported. Other handlers load, convert, select and copy text or rows.
 */
namespace Zalnovel.Ide.Plugins.Emv
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using Zalnovel.Core;
    using Zalnovel.Model;
    using Zalnovel.Platform;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for TlvComparerView.xaml.
    /// </summary>
    public partial class TlvComparerView
    {
        public TlvComparerView()
        {
            InitializeComponent();
            TreeListViewEx.AllowMultiSelection(trTags);
        }

        private static string ByteArrayToAscii(byte[] p)
        {
            // Decodes the bytes with code page 1251, drops every NUL character and trims the ends,
            // so bytes 41 42 00 20 become "AB".
            return Encoding.GetEncoding(1251).GetString(p).Replace("\0", string.Empty).Trim();
        }

        /// <summary>
        /// Adds each pair as its own top-level row, so constructed tags and their children appear
        /// flat and in list order, not nested.
        /// </summary>
        private static void DrawTags(IList c, IEnumerable<TagValues> tags)
        {
            foreach (var tagValuese in tags)
            {
                var tr = new TreeListViewItemEx
                {
                    Header = tagValuese
                };
                c.Add(tr);
                tr.Foreground = tagValuese.GetForeground();
                tr.IsExpanded = true;
            }
        }

        private static string LengthToString(byte[] p)
        {
            // A null value reads as length "0" instead of throwing. The alpha branches in
            // CompareTags read Value.Length directly.
            return p == null ? "0" : p.Length.ToString();
        }

        /// <summary>
        /// Flattens depth-first: each tag is added, and if the tag base marks it complex, its
        /// parsed children follow right after it. The end offset from ParseTags is not used.
        /// </summary>
        private static List<TlvTag> PlainParse(byte[] dataToParse)
        {
            var tags = new List<TlvTag>();
            int p;
            var temp = TlvData.ParseTags(dataToParse, out p);
            foreach (var tlvTag in temp)
            {
                tags.Add(tlvTag);
                if (EmvTagsBase.Instance.IsComplex(tlvTag.TagName))
                {
                    tags.AddRange(PlainParse(tlvTag.Value));
                }
            }

            return tags;
        }

        /// <summary>
        /// Same flattening as PlainParse, but built on ParseTagsVivo, and the recursion stays with
        /// the Vivo parser.
        /// </summary>
        private static List<TlvTag> PlainParseVivo(byte[] dataToParse)
        {
            var tags = new List<TlvTag>();
            int p;
            var temp = TlvData.ParseTagsVivo(dataToParse, out p);
            foreach (var tlvTag in temp)
            {
                tags.Add(tlvTag);
                if (EmvTagsBase.Instance.IsComplex(tlvTag.TagName))
                {
                    tags.AddRange(PlainParseVivo(tlvTag.Value));
                }
            }

            return tags;
        }

        /// <summary>
        /// Clearing first means a failed or empty decode leaves the tree blank. If either side
        /// prepares to an empty string, nothing is drawn.
        /// </summary>
        private void DecodeClick(object sender, RoutedEventArgs e)
        {
            trTags.Items.Clear();
            var dataToParse1 = PrepareData(txtData1.Text);
            if (string.IsNullOrEmpty(dataToParse1)) return;
            var dataToParse2 = PrepareData(txtData2.Text);
            if (string.IsNullOrEmpty(dataToParse2)) return;
            try
            {
                var rr = HexString.ToByteArray(dataToParse1);
                var rr2 = HexString.ToByteArray(dataToParse2);
                var tags1 = PlainParse(rr);
                var tags2 = PlainParse(rr2);
                var res = CompareTags(tags1, tags2);

                DrawTags(trTags.Items, res);
            }
            catch (Exception)
            {
                // Both sides are parsed again from scratch with the Vivo parser, even if only one
                // side made the standard parser throw.
                try
                {
                    var rr = HexString.ToByteArray(dataToParse1);
                    var rr2 = HexString.ToByteArray(dataToParse2);
                    var tags1 = PlainParseVivo(rr);
                    var tags2 = PlainParseVivo(rr2);
                    var res = CompareTags(tags1, tags2);

                    DrawTags(trTags.Items, res);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Parsing error! Details: " + ex);
                }
            }
        }

        /// <summary>
        /// Result rows are every tag of the first list in its order, then every tag of the second
        /// list that found no partner. The inputs are copied because Find removes matched tags from
        /// list2. If the left side holds 9F02 twice and the right side once, the first left 9F02 is
        /// paired and the second becomes a left-only row.
        /// </summary>
        private static List<TagValues> CompareTags(IEnumerable<TlvTag> tags1, IEnumerable<TlvTag> tags2)
        {
            var res = new List<TagValues>();
            var list1 = new List<TlvTag>(tags1);
            var list2 = new List<TlvTag>(tags2);
            foreach (var tag in list1)
            {
                var tagName = HexString.FromByteArray(tag.Tag);
                var tagv = new TagValues
                {
                    Name = tagName,
                    Description = EmvTagsBase.Instance.GetTagName(tagName)
                };
                var another = Find(list2, tag.Tag);
                // An unmatched side gets a null value and an empty length, so the row shows
                // nothing in that column.
                if (another == null)
                {
                    // Tags the tag base marks as alpha are shown as text; all others are shown as
                    // hex.
                    if (EmvTagsBase.Instance.IsAlpha(tagName))
                    {
                        tagv.Value1 = ByteArrayToAscii(tag.Value);
                        tagv.Length1 = tag.Value.Length.ToString();
                        tagv.Value2 = null;
                        tagv.Length2 = "";
                    }
                    else
                    {
                        tagv.Value1 = HexString.FromByteArray(tag.Value);
                        tagv.Length1 = LengthToString(tag.Value);
                        tagv.Value2 = null;
                        tagv.Length2 = "";
                    }
                }
                else
                {
                    if (EmvTagsBase.Instance.IsAlpha(tagName))
                    {
                        tagv.Value1 = ByteArrayToAscii(tag.Value);
                        tagv.Length1 = tag.Value.Length.ToString();
                        tagv.Value2 = ByteArrayToAscii(another.Value);
                        tagv.Length2 = another.Value.Length.ToString();
                    }
                    else
                    {
                        tagv.Value1 = HexString.FromByteArray(tag.Value);
                        tagv.Length1 = LengthToString(tag.Value);
                        tagv.Value2 = HexString.FromByteArray(another.Value);
                        tagv.Length2 = LengthToString(another.Value);
                    }
                }

                res.Add(tagv);
            }

            // By now list2 holds only tags left unclaimed by Find, so each row here is right-only.
            foreach (var tag in list2)
            {
                var tagName = HexString.FromByteArray(tag.Tag);
                var tagv = new TagValues
                {
                    Name = tagName,
                    Description = EmvTagsBase.Instance.GetTagName(tagName)
                };
                if (EmvTagsBase.Instance.IsAlpha(tagName))
                {
                    tagv.Value2 = ByteArrayToAscii(tag.Value);
                    tagv.Length2 = tag.Value.Length.ToString();
                    tagv.Value1 = null;
                    tagv.Length1 = "";
                }
                else
                {
                    tagv.Value2 = HexString.FromByteArray(tag.Value);
                    tagv.Length2 = LengthToString(tag.Value);
                    tagv.Value1 = null;
                    tagv.Length1 = "";
                }

                res.Add(tagv);
            }

            return res;
        }

        /// <summary>
        /// Matches on the raw tag bytes and removes the first match, so each right-side tag is
        /// paired at most once. The removal during the foreach is safe because the method returns
        /// before the enumerator moves on.
        /// </summary>
        private static TlvTag Find(ICollection<TlvTag> temp2, byte[] tagname)
        {
            foreach (var item in temp2)
            {
                if (item.Tag.SequenceEqual(tagname))
                {
                    temp2.Remove(item);
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// The text is first converted to a hex string. If a "DATA":" marker appears after the
        /// first character, only the text after it (marker length 8) is kept, up to the first SIGN
        /// or DATATYPE marker that is found.
        /// </summary>
        private static string PrepareData(string value)
        {
            var tr = MetaText.ConvertArrayToHexString(value);
            var r = tr.IndexOf("\"DATA\":\"", StringComparison.Ordinal);
            if (r > 0)
            {
                tr = tr.Substring(r + 8);
                r = tr.IndexOf("\",\"SIGN\":\"", StringComparison.Ordinal);
                if (r > 0)
                    tr = tr.Substring(0, r);
                else
                {
                    r = tr.IndexOf("\"\"SIGN\":\"", StringComparison.Ordinal);
                    if (r > 0)
                        tr = tr.Substring(0, r);
                    else
                    {
                        r = tr.IndexOf("\",\"DATATYPE\":\"", StringComparison.Ordinal);
                        // When none of the end markers is found, the result becomes empty, and
                        // DecodeClick then stops without drawing.
                        tr = r > 0 ? tr.Substring(0, r) : "";
                    }
                }
            }

            // Only text that starts with "IM" is decompressed, and the two prefix characters are
            // dropped first. If decompression fails, a message is shown and the undecompressed
            // text goes on to parsing.
            if (!tr.StartsWith("IM")) return tr;
            try
            {
                tr = TlvDecoderView.Decompress(tr.Substring(2));
            }
            catch (Exception)
            {
                MessageBox.Show("Ошибка распаковки!");
            }

            return tr;
        }

        /// <summary>
        /// Works only on the first box. Text like "{0x41, 0x42}" is stripped of braces, "0x" and
        /// spaces to give "4142", which is decoded as code page 1251 into "AB". A single element
        /// without commas is left unchanged.
        /// </summary>
        private void ConvertClick(object sender, RoutedEventArgs e)
        {
            trTags.Items.Clear();
            var dt1 = txtData1.Text;
            if (dt1.StartsWith("{") && dt1.EndsWith("}"))
            {
                dt1 = dt1.Substring(1, dt1.Length - 2);
                var spl = dt1.Split(',');
                if (spl.Length > 1)
                {
                    var rs = "";
                    foreach (var s in spl)
                    {
                        rs += s.Replace("0x", "");
                    }

                    dt1 = Encoding.GetEncoding(1251).GetString(HexString.ToByteArray(rs.Replace(" ", string.Empty)));
                    txtData1.Text = dt1;
                }
            }
        }

        private void TxtData1_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtData1.SelectAll();
        }

        private void TxtData2_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            txtData2.SelectAll();
        }

        private void TxtData1_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A while the key is down selects the whole box.
            if (e.KeyStates == KeyStates.Down && e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                txtData1.SelectAll();
        }

        private void TxtData2_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyStates == KeyStates.Down && e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                txtData2.SelectAll();
        }

        /// <summary>
        /// A mouse press also selects the whole box, so a new paste or typing replaces it.
        /// </summary>
        private void txtData1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            txtData1.SelectAll();
        }

        private void txtData2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            txtData2.SelectAll();
        }

        private void ConvertToHex1Click(object sender, RoutedEventArgs e)
        {
            // The tree is cleared because its rows no longer match the converted text.
            trTags.Items.Clear();
            txtData1.Text = MetaText.ConvertArrayToHexString(txtData1.Text);
        }

        private void ConvertToHex2Click(object sender, RoutedEventArgs e)
        {
            trTags.Items.Clear();
            txtData2.Text = MetaText.ConvertArrayToHexString(txtData2.Text);
        }

        private void Paste1Click(object sender, RoutedEventArgs e)
        {
            // Pasting only replaces the text; decoding waits for the user.
            txtData1.Text = Clipboard.GetText();
        }

        private void Paste2Click(object sender, RoutedEventArgs e)
        {
            txtData2.Text = Clipboard.GetText();
        }

        private void OpenDump1Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog {Filter = "Файлы дампов карт (*.card)|*.card|Все файлы (*.*)|*.*"};
            if (dialog.ShowDialog() != true) return;
            // The dump is read as code page 1251 text and decoded at once. Rows appear only if the
            // other box already holds data.
            using (var sr = new StreamReader(File.OpenRead(dialog.FileName), Encoding.GetEncoding(1251)))
            {
                txtData1.Text = sr.ReadToEnd();
                DecodeClick(sender, e);
            }
        }

        private void OpenDump2Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Файлы дампов карт (*.card)|*.card|Все файлы (*.*)|*.*" };
            if (dialog.ShowDialog() != true) return;
            using (var sr = new StreamReader(File.OpenRead(dialog.FileName), Encoding.GetEncoding(1251)))
            {
                txtData2.Text = sr.ReadToEnd();
                DecodeClick(sender, e);
            }
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            // Each selected row's string form goes on its own line, and the text is copied through
            // the thread-safe clipboard helper.
            var sb = "";
            foreach (var o in trTags.GetSelectedItems<TagValues>())
                sb += o + Environment.NewLine;
            ThreadSafeClipboard.SetText(sb);
        }

        private void SelectAllClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Selects every row in the tree, which makes CopyClick take them all.
            trTags.SelectAll();
        }
    }
}
