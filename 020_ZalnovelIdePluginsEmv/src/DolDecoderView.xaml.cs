/*
 * Code-behind for a WPF view that decodes TLV-encoded data typed, pasted or loaded into the
 * txtData text box and shows the tags in the trTags tree. The text first goes through
 * ConvertArrayToHexString. If it is JSON-like, the DATA field is cut out of it. Three parsers are
 * then tried in turn until one succeeds. DrawTags turns each tag into a Node row, recursing into
 * complex tags, and shows any unparsed bytes as a FAIL row. Other handlers rewrite the text box in
 * place (brace byte lists to text, hex conversion, paste, dump files) or copy selected rows to the
 * clipboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnovel.Core;
using Zalnovel.Platform;

namespace Zalnovel.Ide.Plugins.Emv
{
	/// <summary>
	/// Interaction logic for DolDecoderView.xaml
	/// </summary>
	public partial class DolDecoderView
	{
        public DolDecoderView()
        {
            InitializeComponent();
            // Multi-selection lets CopyClick gather several rows at once.
            TreeListViewEx.AllowMultiSelection(trTags);
        }

	    private void DecodeClick(object sender, RoutedEventArgs e)
        {
	        // Old rows are cleared first, so the tree shows only the current input, even when
	        // decoding stops early.
	        trTags.Items.Clear();
            var str = txtData.Text.ConvertArrayToHexString();
            // A `"DATA":"` marker is honoured only at a position above 0; the 8 skipped characters
            // are the marker itself. Example: `{"DATA":"9F0206","SIGN":"AB"}` gives ind 1, leaves
            // `9F0206","SIGN":"AB"}`, and is then cut at the SIGN marker to `9F0206`.
            var ind = str.IndexOf("\"DATA\":\"", StringComparison.Ordinal);
            if (ind > 0)
            {
                str = str.Substring(ind + 8);
                ind = str.IndexOf("\",\"SIGN\":\"", StringComparison.Ordinal);
                if (ind > 0)
                    str = str.Substring(0, ind);
                else
                {
                    // Without a SIGN marker the field must end at a DATATYPE marker; if neither is
                    // found the text becomes empty and nothing is decoded.
                    ind = str.IndexOf("\",\"DATATYPE\":\"", StringComparison.Ordinal);
                    str = ind > 0 ? str.Substring(0, ind) : "";
                }
            }
            if (string.IsNullOrEmpty(str))
                return;

            // Parsers are tried in the order ParseDol, ParseTagsVivo, then ParseTagsSafe, each
            // only if the previous one threw. An error message appears only when all three fail,
            // and it shows the last exception.
            try
            {
                var dat = str.ToByteArray();
                int p;
                var tags = TlvData.ParseDol(dat, out p);
                DrawTags(trTags.Items, tags);
                // A non-zero p is used as the offset where parsing stopped; the bytes from p to
                // the end are shown in hex under a FAIL row with length "-".
                if (p != 0)
                {
                    trTags.Items.Add(new Node("FAIL", "",
                        HexString.FromByteArray(dat.Skip(p).ToArray()), "-"));
                }
            }
            catch (Exception)
            {
                try
                {
                    var dat = str.ToByteArray();
                    int p;
                    var tags = TlvData.ParseTagsVivo(dat, out p);
                    DrawTags(trTags.Items, tags);
                    if (p != 0)
                    {
                        trTags.Items.Add(new Node("FAIL", "",
                            HexString.FromByteArray(dat.Skip(p).ToArray()), "-"));
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        var dat = str.ToByteArray();
                        int p;
                        var tags = TlvData.ParseTagsSafe(dat, out p);
                        DrawTags(trTags.Items, tags);
                        if (p != 0)
                        {
                            trTags.Items.Add(new Node("FAIL", "",
                                HexString.FromByteArray(dat.Skip(p).ToArray()), "-"));
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("Parsing error! Details: " + ex);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes bytes with code page 1251, removes NUL characters and trims surrounding
        /// whitespace, so zero-padded text fields display cleanly.
        /// </summary>
        private static string ByteArrayToAscii(byte[] p)
        {
            return Encoding.GetEncoding(1251).GetString(p).Replace("\0", string.Empty).Trim();
        }

	    /// <summary>
	    /// Each tag becomes a Node of tag hex, tag name, displayed value and length, wrapped in an
	    /// expanded tree item added to c. Complex tags recurse into the item's own Items
	    /// collection.
	    /// </summary>
	    private static void DrawTags(IList c, IEnumerable<TlvTag> tags)
        {
            foreach (var tag in tags)
			{
			    var tagstr = HexString.FromByteArray(tag.Tag);
                Node node;
			    // Alpha tags show their value as text. Here the length comes straight from
			    // tag.Value.Length rather than through LengthToString.
			    if (EmvTagsBase.Instance.IsAlpha(tagstr))
			    {
			        var val = ByteArrayToAscii(tag.Value);
                    node = new Node(tagstr, EmvTagsBase.Instance.GetTagName(tagstr),
                        val, tag.Value.Length.ToString());
			    }
			    else
			    {
			        // Only these two tags get a decoded value; every other tag shows its raw value
			        // in hex.
			        switch (tagstr)
			        {
			            case "DFFF00":
			                node = new Node(tagstr, EmvTagsBase.Instance.GetTagName(tagstr),
			                    DecodePseStatus(HexString.FromByteArray(tag.Value)), LengthToString(tag.Value));
			                break;
			            case "1FB002":
			                node = new Node(tagstr, EmvTagsBase.Instance.GetTagName(tagstr),
			                    DecodePacketKind(HexString.FromByteArray(tag.Value)), LengthToString(tag.Value));
			                break;
			            default:
			                node = new Node(tagstr, EmvTagsBase.Instance.GetTagName(tagstr),
			                    HexString.FromByteArray(tag.Value), LengthToString(tag.Value));
			                break;
			        }
			    }
                // The item is added before its children are parsed, so the recursive call fills
                // item.Items of an item already in the tree.
                var item = new TreeListViewItemEx {Header = node};
				c.Add(item);
                item.IsExpanded = true;
			    // A complex tag with an empty value stays a leaf. Otherwise its value is parsed as
			    // nested TLV with ParseTags, and a remainder becomes a FAIL row at that nesting
			    // level.
			    if (EmvTagsBase.Instance.IsComplex(tagstr))
			    {
			        if (tag.Value.Length != 0)
			        {
			            int p;
			            var childs = TlvData.ParseTags(tag.Value, out p);
			            DrawTags(item.Items, childs);
			            if (p != 0)
			                item.Items.Add(new Node("FAIL", "",
			                    HexString.FromByteArray(tag.Value.Skip(p).ToArray()), "-"));
			        }
			    }
			}
        }

	    /// <summary>
	    /// Maps the one-byte hex codes 01 to 05 to a Russian status description with the code
	    /// appended in parentheses; any other value is returned unchanged.
	    /// </summary>
	    private static string DecodePseStatus(string p)
	    {
	        switch (p)
	        {
	            case "01":
	                return "доступен (" + p + ")";
	            case "02":
	                return "заблокирован (" + p + ")";
	            case "03":
	                return "отсутствует (" + p + ")";
	            case "04":
	                return "не поддерживается (" + p + ")";
	            case "05":
	                return "ошибка при чтении PSE (" + p + ")";
	            default:
	                return p;
	        }
	    }

	    /// <summary>
	    /// A null value counts as length "0" instead of failing.
	    /// </summary>
	    private static string LengthToString(byte[] p)
	    {
	        return p == null ? "0" : p.Length.ToString();
	    }

	    /// <summary>
	    /// Needs an exact match on the whole hex string of the value; anything not listed,
	    /// including other lengths, falls through and is shown as plain hex.
	    /// </summary>
	    private static string DecodePacketKind(string p)
	    {
	        switch (p)
	        {
	            case "1FFF81C100":
	                return "Contactless Financial Request (" + p + ")";
	            case "1FFF81C200":
	                return "Contactless Financial Response (" + p + ")";
	            case "1FFF81C300":
	                return "Event Register Request (" + p + ")";
	            case "1FFF81C400":
	                return "Event Register Response (" + p + ")";
	            case "1FFF82C100":
	                return "Financial Request (" + p + ")";
	            case "1FFF82C200":
	                return "Financial Response (" + p + ")";
	            case "1FFF82C300":
	                return "Financial Confirmation Request (" + p + ")";
	            case "1FFF82C400":
	                return "Financial Confirmation Response (" + p + ")";
	            case "1FFF82C500":
	                return "Cancel Request (" + p + ")";
	            case "1FFF82C600":
	                return "Cancel Response (" + p + ")";
	            case "1FFF82C900":
	                return "Financial Advice (" + p + ")";
	            case "1FFF82CA00":
	                return "Financial Advice Response (" + p + ")";
	            case "1FFF82CB00":
	                return "Authorisation Request (" + p + ")";
	            case "1FFF82CD00":
	                return "Authorisation Response (" + p + ")";
	            case "1FFF82CE00":
	                return "Authorisation Confirmation Request (" + p + ")";
	            case "1FFF82CF00":
	                return "Authorisation Confirmation Response (" + p + ")";
	            case "1FFF80C100":
	                return "Processing Error (" + p + ")";
	            case "1FFF80C200":
	                return "Pulse (" + p + ")";
	            case "1FFF80C300":
	                return "Pulse Response (" + p + ")";
	            case "1FFF82C700":
	                return "Prepayed Request (" + p + ")";
	            case "1FFF82C800":
	                return "Prepayed Response (" + p + ")";
	            case "1FFF82D300":
	                return "Reversal Request (" + p + ")";
	            case "1FFF82D400":
	                return "Reversal Response (" + p + ")";
	            case "1FFF83C100":
	                return "Troika Authorisation Request (" + p + ")";
	            case "1FFF83C200":
	                return "Troika Authorisation Response (" + p + ")";
	            case "1FFF83C300":
	                return "Troika Confirmation Request (" + p + ")";
	            case "1FFF83C400":
	                return "Troika Confirmation Response (" + p + ")";
	            case "1FFF83C500":
	                return "Troika Cancel Request (" + p + ")";
	            case "1FFF83C600":
	                return "Troika Cancel Response (" + p + ")";
	            case "1FFF83C700":
	                return "Troika Login Request (" + p + ")";
	            case "1FFF83C800":
	                return "Troika Login Response (" + p + ")";
	            case "1FFF82D100":
	                return "Batch Request (" + p + ")";
	            default:
	                return p;
	        }
	    }

	    /// <summary>
	    /// Converts a brace-wrapped, comma-separated byte list into text in place. Example: `{0x41,
	    /// 0x42}` splits into `0x41` and ` 0x42`, becomes `41 42`, then `4142` once spaces are
	    /// removed, and decodes in code page 1251 to `AB`.
	    /// </summary>
	    private void ConvertClick(object sender, RoutedEventArgs e)
	    {
	        trTags.Items.Clear();
	        var str = txtData.Text;
	        if (str.StartsWith("{") && str.EndsWith("}"))
	        {
	            str = str.Substring(1, str.Length - 2);
	            var s = str.Split(new[] {','});
	            // A list with no comma is left untouched, though the tree has still been cleared.
	            if (s.Length > 1)
	            {
	                var result = "";
	                foreach (var q in s)
	                    result += q.Replace("0x", "");
	                str =
	                    Encoding.GetEncoding(1251).GetString(result.Replace(" ", "")
						.ToByteArray());
	                txtData.Text = str;
	            }
	        }
	    }

	    private void TxtData_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
	    {
	        txtData.SelectAll();
	    }

	    private void TxtData_OnKeyDown(object sender, KeyEventArgs e)
	    {
	        // Ctrl+A is handled explicitly so the whole text is selected.
	        if (e.KeyStates == KeyStates.Down && 
	            e.Key == Key.A &&
	            (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
	            txtData.SelectAll();
	    }

	    private void txtData_MouseDown(object sender, MouseButtonEventArgs e)
	    {
	        txtData.SelectAll();
	    }

	    /// <summary>
	    /// Applies the same conversion DecodeClick starts with and writes the result back, so the
	    /// converted text can be seen before decoding.
	    /// </summary>
	    private void ConvertToHexClick(object sender, RoutedEventArgs e)
	    {
	        trTags.Items.Clear();
	        txtData.Text = txtData.Text.ConvertArrayToHexString();
	    }

	    private void PasteClick(object sender, RoutedEventArgs e)
	    {
	        // Replaces the whole text with the clipboard text rather than inserting at the caret.
	        txtData.Text = Clipboard.GetText();
	    }

	    private void OpenDumpClick(object sender, RoutedEventArgs e)
	    {
	        // The filter offers .card dump files first, with all files as a fallback.
	        var dlg = new Microsoft.Win32.OpenFileDialog {Filter = "Файлы дампов карт (*.card)|*.card|Все файлы (*.*)|*.*"};
	        var result = dlg.ShowDialog();
	        // Only a confirmed dialog loads the file. It is read as code page 1251 text and
	        // decoded straight away, as if Decode had been clicked.
	        if (result == true && result != null)
	        {
	            using (var rdr = new StreamReader(File.OpenRead(dlg.FileName), Encoding.GetEncoding(1251)))
	            {
	                txtData.Text = rdr.ReadToEnd();
	                DecodeClick(sender, e);
	            }
	        }
	    }

	    private void CopyClick(object sender, RoutedEventArgs e)
	    {
	        // Builds one line per selected Node from its string form, each ending in a newline; an
	        // empty selection yields an empty string.
	        var s = trTags.GetSelectedItems<Node>()
				.Aggregate("", (current, nd) => current + nd + Environment.NewLine);
	        ThreadSafeClipboard.SetText(s);
	    }
	}
}
