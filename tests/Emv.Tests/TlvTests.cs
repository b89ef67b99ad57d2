/*
 * Tests of the TLV parsing behind the EMV views. They cover BER tags of two and three bytes,
 * long-form lengths, the one-byte length of ParseTagsVivo, ParseDol, and what each parser does
 * with input cut short. Padding skipped by ParseTagsSafe, hex conversion both ways, and the
 * gzip-then-Base64 unpacking of TlvDecoderView.Decompress are checked as well. The out parameter p
 * ends as 0 when all bytes were read, and as the offset of the first unread byte when a parser
 * stops early.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;
using Zalnovel.Core;
using Zalnovel.Ide.Plugins.Emv;

public class TlvTests
{
    // Flattens the tree the way the views walk it: a tag, then its children when the tag is constructed.
    static string Tree(byte[] data)
    {
        int p;
        // Each tag prints as name and value length; a constructed tag has its value parsed again
        // as TLV and shown in brackets.
        return string.Join(" ", TlvData.ParseTags(data, out p).Select(t =>
            t.TagName + ":" + t.Value.Length +
            (EmvTagsBase.Instance.IsComplex(t.TagName) ? "(" + Tree(t.Value) + ")" : "")));
    }

    [Fact]
    public void NestedDumpParsesIntoTree()
    {
        // 6F holds 26 bytes: 84 with 7 value bytes (9 in all) plus A5 with 15 (17 in all). A5's 15
        // are 50 with 4 (6), 87 with 1 (3) and 9F38 with 3 (6).
        var dump = "6F1A" + "8407A0000000031010" + "A50F" + "500456495341" + "870101" + "9F3803" + "9F6604";
        Assert.Equal("6F:26(84:7 A5:15(50:4 87:1 9F38:3))", Tree(dump.ToByteArray()));
        Assert.True(EmvTagsBase.Instance.IsAlpha("50"));
        Assert.Equal("Message Kind", EmvTagsBase.Instance.GetTagName("1FB002"));
    }

    [Fact]
    public void MultiByteTagsAndLongLengths()
    {
        var value = new string('A', 0x81 * 2);
        int p;
        // 1F opens a multi-byte tag, B0 has its high bit set so one more byte follows, and 02 ends
        // the tag "1FB002" with 5 value bytes. In DF0181 the tag is DF01, and the 81 says one
        // length byte follows: 0x81, which is 129 bytes.
        var tags = TlvData.ParseTags(("1FB002051FFF82C100" + "DF018181" + value).ToByteArray(), out p).ToList();
        Assert.Equal(0, p);
        Assert.Equal(new[] { "1FB002", "DF01" }, tags.Select(t => t.TagName));
        Assert.Equal("1FFF82C100", HexString.FromByteArray(tags[0].Value));
        Assert.Equal(0x81, tags[1].Value.Length);
        // Vivo writes the same length in one byte.
        tags = TlvData.ParseTagsVivo(("DF0181" + value).ToByteArray(), out p).ToList();
        Assert.Equal(0, p);
        Assert.Equal(0x81, tags.Single().Value.Length);
    }

    [Fact]
    public void DolParsesIntoTagsAndLengths()
    {
        var data = "{0x9F, 0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0x10, 0x00, 0x95, 0x02, 0x80, 0x00}"
            .ConvertArrayToHexString().ToByteArray();
        int p;
        var tags = TlvData.ParseDol(data, out p).ToList();
        Assert.Equal(0, p);
        Assert.Equal(new[] { "9F02:6", "95:2" }, tags.Select(t => t.TagName + ":" + t.Value.Length));
    }

    [Fact]
    public void TruncatedDump()
    {
        // The second element declares 6 value bytes but only 3 follow.
        var data = ("9F020100" + "9F0306000000").ToByteArray();
        int p;
        // ParseDol throws on the short tail; ParseTags returns the complete first element and
        // stops at offset 4.
        Assert.Throws<InvalidDataException>(() => TlvData.ParseDol(data, out p));
        var tags = TlvData.ParseTags(data, out p).ToList();
        Assert.Equal("9F02", tags.Single().TagName);
        Assert.Equal(4, p);
        // Nothing fits at all.
        Assert.Throws<InvalidDataException>(() => TlvData.ParseTags("9F0306".ToByteArray(), out p));
        // A lone first byte of a two-byte tag also throws, so the failure is not only about
        // missing values.
        Assert.Throws<InvalidDataException>(() => TlvData.ParseTags("9F".ToByteArray(), out p));
    }

    [Fact]
    public void SafeParseSkipsPadding()
    {
        // A 00 byte leads the element and two FF bytes trail it.
        var data = "009F020105FFFF".ToByteArray();
        int p;
        Assert.Throws<InvalidDataException>(() => TlvData.ParseTags(data, out p));
        // The safe parser passes over the 00 and FF bytes and still consumes everything, so p is
        // 0.
        Assert.Equal("9F02", TlvData.ParseTagsSafe(data, out p).Single().TagName);
        Assert.Equal(0, p);
    }

    [Fact]
    public void HexRoundTrip()
    {
        var bytes = new byte[] { 0x00, 0x9F, 0xA5, 0xFF };
        Assert.Equal("009FA5FF", HexString.FromByteArray(bytes));
        // Lower-case hex digits are accepted on input, while output is upper-case.
        Assert.Equal(bytes, "009fa5ff".ToByteArray());
        // An odd count of digits and a non-hex digit are both rejected with FormatException.
        Assert.Throws<FormatException>(() => HexString.ToByteArray("9F0"));
        Assert.Throws<FormatException>(() => HexString.ToByteArray("9G"));
    }

    [Fact]
    public void DecompressGivesHex()
    {
        var packed = new MemoryStream();
        // The gzip stream is disposed before packed.ToArray(), because GZipStream writes its last
        // block and trailer on disposal.
        using (var gz = new GZipStream(packed, CompressionMode.Compress))
            gz.Write(new byte[] { 0x9F, 0x02, 0x01, 0x05 }, 0, 4);
        Assert.Equal("9F020105", TlvDecoderView.Decompress(Convert.ToBase64String(packed.ToArray())));
    }
}
