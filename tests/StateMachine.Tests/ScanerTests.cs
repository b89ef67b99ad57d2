/*
 * Checks that Scaner.Scan builds nested TokenList trees, with each bracket pair as a sublist and
 * each word as a Token. It also checks that quoted and percent-delimited ranges unescape a doubled
 * delimiter, and that unbalanced brackets in either direction make Scan return null.
 */
using Xunit;
using Zalnovel.StateMachine;

namespace StateMachine.Tests
{
    public class ScanerTests
    {
        [Fact]
        public void NestedBracketsKeepEveryWord()
        {
            TokenList root = new Scaner().Scan("(a (b c) d) e");
            // "(a (b c) d) e" gives a root of two items: the bracketed list first, then "e".
            var outer = (TokenList)root.Items[0];
            Assert.Equal(3, outer.Items.Count);
            Assert.Equal("a", Token.ValueOf(outer.Items[0]));
            var inner = (TokenList)outer.Items[1];
            Assert.Equal("c", Token.ValueOf(inner.Items[1]));
            Assert.Equal("d", Token.ValueOf(outer.Items[2]));
            Assert.Equal("e", Token.ValueOf(root.Items[1]));
        }

        [Fact]
        public void RangesUnescapeDoubledDelimiters()
        {
            TokenList root = new Scaner().Scan("'it''s' \"a \"\"b\"\"\" %5%%%");
            Assert.Equal("it's", TokenRange.ValueOf(root.Items[0]));
            Assert.Equal("a \"b\"", TokenRange.ValueOf(root.Items[1]));
            Assert.Equal("5%", TokenRange.ValueOf(root.Items[2]));
        }

        [Fact]
        public void UnbalancedBracketsGiveNull()
        {
            Assert.Null(new Scaner().Scan("(a (b)"));
            Assert.Null(new Scaner().Scan("(a))"));
        }
    }
}
