/*
 * Holds one line of an indented key/value text format as a tree node. The raw text in FValue
 * splits into three parts: a key before the first ':', ';' or '|' that sits outside quotes and <>
 * brackets, a value running up to the next unquoted ';' or '|', and comment text after that. Key
 * and KeyValue are parsed on first read and cached in FKeyName and FKeyValue. The Value setter
 * clears both caches and asks the parent to move its index entry under the new key. Children sit
 * in the inherited FNodes list and FNodesIndex map, which AddChild, Insert and RebuildIndex keep
 * in step. Serialize writes the tree back as indented text, and the static helpers compare,
 * deduplicate and search trees by key and value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalnovel.Model
{
    public class MetaTextLine : Node<string, MetaTextLine>, IComparable<MetaTextLine>
    {
        /// <summary>
        /// Full raw text of the line, including key, divider, value and comment; the key and value
        /// caches are derived from it.
        /// </summary>
        private string FValue;
        /// <summary>
        /// Cached key; an empty string means it has not been parsed yet, so Key parses it again.
        /// </summary>
        private string FKeyName;
        /// <summary>
        /// Cached value; an empty string makes the next KeyValue read parse it from FValue.
        /// </summary>
        private string FKeyValue;
        public override string Value
        {
            get
            {
                return FValue;
            }
            set
            {
                // The old key is read before FValue is replaced, so the parent can drop the index
                // entry stored under it.
                string val = Key;
                FValue = value;
                // Clearing both caches makes Key and KeyValue parse the new text.
                FKeyName = string.Empty;
                FKeyValue = string.Empty;
                if (Parent != null)
                {
                    // A line with no parent just takes the new text; otherwise the parent indexes
                    // it under the freshly parsed Key.
                    Parent.RenameKey(val, Key, this);
                }
            }
        }
        /// <summary>
        /// The indexer overwrites, so renaming to a sibling's key keeps only this line in the index, as AddChild does.
        /// </summary>
        private void RenameKey(string oldKey, string newKey, MetaTextLine l)
        {
            FNodesIndex.Remove(oldKey);
            FNodesIndex[newKey] = l;
        }
        /// <summary>
        /// Stores the text unparsed; key and value are worked out on first read.
        /// </summary>
        public MetaTextLine(int index, string data)
        {
            Index = index;
            FValue = data;
        }
        /// <summary>
        /// The whole text is the key and the value is empty, so Serialize writes it without " : ".
        /// </summary>
        public MetaTextLine(string key)
        {
            Index = 0;
            FKeyName = key;
            FKeyValue = "";
            FValue = key;
        }
        /// <summary>
        /// Builds the text as "key : value", so ("a", "1") gives "a : 1", with both caches set and
        /// no parse needed.
        /// </summary>
        public MetaTextLine(int index, string key, string value)
        {
            Index = index;
            FValue = key + " : " + value;
            FKeyName = key;
            FKeyValue = value;
        }
        public MetaTextLine(string key, string value, MetaTextLine parent)
        {
            Index = 0;
            FValue = key + " : " + value;
            FKeyName = key;
            FKeyValue = value;
            // AddChild reads this line's Key, so the caches set above must already be in place;
            // Parent is assigned only after registration.
            parent.AddChild(this);
            Parent = parent;
        }
        public MetaTextLine(int index, string data, MetaTextLine parent)
        {
            Index = index;
            FValue = data;
            // The key is parsed from data when AddChild reads it.
            parent.AddChild(this);
            Parent = parent;
        }
        public MetaTextLine(string data, MetaTextLine parent)
        {
            Index = 0;
            FValue = data;
            parent.AddChild(this);
            Parent = parent;
        }
        public MetaTextLine GetNext()
        {
            // Needs a non-null Parent; finds this line in the parent's list by linear search and
            // returns null for the last child.
            int next = Parent.FNodes.IndexOf(this) + 1;
            return (Parent.FNodes.Count <= next) ? null : Parent.FNodes[next];
        }
        public void AddChild(MetaTextLine l)
        {
            // When this line's NonUtx is set, children are kept in order but not entered in the
            // key index.
            if (!NonUtx)
            {
                // The indexer overwrites, so among children with the same key, the one added last
                // is the one indexed.
                FNodesIndex[l.Key] = l;
            }
            FNodes.Add(l);
        }
        public int DividerPosition
        {
            get
            {
                // Gives the index of the first unquoted, unbracketed ':', ';' or '|', or the text
                // length if there is none.
                return FindDivider(FValue);
            }
        }
        public int CommentPosition
        {
            get
            {
                string fValue = FValue;
                // The comment search starts at the divider, so when the divider is itself ';' or
                // '|', the comment position equals it.
                return FindComment(fValue, FindDivider(fValue));
            }
        }
        /// <summary>
        /// Scans from startPos and returns the first ';' or '|' outside quotes at bracket depth 0,
        /// or the string length if there is none.
        /// </summary>
        private static int FindComment(string v, int startPos)
        {
            bool inQuotes = false;
            int depth = 0;
            int length = v.Length;
            while (startPos < length)
            {
                switch (v[startPos])
                {
                    case '"':
                        inQuotes = !inQuotes;
                        break;
                    case ';':
                    case '|':
                        {
                            if (!inQuotes && depth == 0)
                            {
                                return startPos;
                            }
                            break;
                        }
                    case '<':
                        depth++;
                        break;
                    case '>':
                        {
                            // A '>' after '-', as in "->", does not close a bracket, and neither
                            // does one at index 0 or 1.
                            if (startPos > 1 && v[startPos - 1] != '-')
                            {
                                depth--;
                            }
                            break;
                        }
                    case '=':
                        break;
                }
                startPos++;
            }
            return length;
        }
        /// <summary>
        /// Gives the first ':', ';' or '|' outside quotes and &lt;&gt; brackets, or the length; for
        /// `name : "a:b"` it returns 5. Unlike FindComment, every '&gt;' lowers the depth here.
        /// </summary>
        private static int FindDivider(string v)
        {
            bool inQuotes = false;
            int depth = 0;
            int pos = 0;
            int length = v.Length;
            while (pos < length)
            {
                switch (v[pos])
                {
                    case ':':
                    case ';':
                    case '|':
                        {
                            if (!inQuotes && depth == 0)
                            {
                                return pos;
                            }
                            break;
                        }
                    case '"':
                        inQuotes = !inQuotes;
                        break;
                    case '<':
                        depth++;
                        break;
                    case '>':
                        depth--;
                        break;
                    case '=':
                        break;
                }
                pos++;
            }
            return length;
        }
        public int IdentSize
        {
            get
            {
                // Counts leading characters whose code is at most a space, so a tab or a control
                // character counts as one each.
                int i = 0;
                int length = FValue.Length;
                while (i < length)
                {
                    if (FValue[i] > ' ')
                    {
                        break;
                    }
                    i++;
                }
                return i;
            }
        }
        public override string Name
        {
            get
            {
                return Key;
            }
            // Assignments are ignored; the key is changed through Key.
            set
            {
            }
        }
        public string Key
        {
            get
            {
                // A key that parses to an empty string is parsed again on every read.
                if (string.IsNullOrEmpty(FKeyName))
                {
                    string fValue = FValue;
                    if (string.IsNullOrEmpty(fValue))
                    {
                        return "";
                    }
                    int startIndex = FindDivider(fValue);
                    // The key is the trimmed text before the divider, or the whole trimmed text
                    // when there is no divider; "  speed : 4 ; fast" gives "speed".
                    FKeyName = fValue.Substring(0, startIndex).Trim();
                }
                return FKeyName;
            }
            set
            {
                // Replaces only the key part and keeps the divider and the rest; "old : 5" set to
                // "new" finds the divider at 4 and gives "new: 5".
                string fValue = FValue;
                if (string.IsNullOrEmpty(fValue))
                {
                    // With empty text, the new key becomes the whole line.
                    Value = value;
                    FKeyName = value.Trim();
                }
                else
                {
                    int divider = FindDivider(fValue);
                    if (divider > 0)
                    {
                        Value = value + fValue.Substring(divider);
                    }
                    else
                    {
                        Value = value;
                    }
                    // This is assigned after Value because the Value setter clears FKeyName;
                    // unlike the empty-text branch, it is not trimmed here.
                    FKeyName = value;
                }
            }
        }
        public string KeyValue
        {
            get
            {
                string result;
                if (string.IsNullOrEmpty(FKeyValue))
                {
                    string fValue = FValue;
                    int divider = FindDivider(fValue);
                    // For `name : "a;b" ; note`, the divider is at 5 and the comment at 13, so the
                    // value is `"a;b"`.
                    int comment = FindComment(fValue, divider);
                    if (comment > divider)
                    {
                        divider++;
                        FKeyValue = fValue.Substring(divider, comment - divider).Trim();
                        // Extracted text containing this marker is returned as an empty value.
                        if (FKeyValue.Contains("; num00?"))
                        {
                            result = "";
                        }
                        else
                        {
                            result = FKeyValue;
                        }
                    }
                    else
                    {
                        // No text between the divider and the comment, or no divider at all, gives
                        // an empty value.
                        result = "";
                    }
                }
                else
                {
                    result = FKeyValue;
                }
                return result;
            }
            set
            {
                // The text is rewritten directly rather than through Value; the key part stays the
                // same, so the parent's index entry is still valid.
                FKeyValue = value;
                int dividerPosition = DividerPosition;
                string fValue = FValue;
                if (string.IsNullOrEmpty(value))
                {
                    // With an empty value, the text before the divider is kept and the divider and
                    // comment are dropped; a divider at position 0 leaves the whole text, trimmed
                    // at the end.
                    FValue = ((dividerPosition > 0) ? fValue.Substring(0, dividerPosition) : FValue.TrimEnd(new char[0]));
                }
                else
                {
                    // "a : 1 ; note" set to "2" gives "a : 2"; any trailing comment is dropped.
                    FValue = (((dividerPosition > 0) ? fValue.Substring(0, dividerPosition).TrimEnd(new char[0]) : FValue.TrimEnd(new char[0])) + " : " + value);
                }
            }
        }
        public static string RemoveComments(string s)
        {
            // Looks for the first ':' anywhere, ignoring quotes. Without one, the text is cut at
            // the first ';' or '|'.
            int pos = s.IndexOf(":", StringComparison.Ordinal);
            string result;
            if (pos < 0)
            {
                int semicolon = s.IndexOf(";", StringComparison.Ordinal);
                if (semicolon < 0)
                {
                    semicolon = s.Length;
                }
                int bar = s.IndexOf("|", StringComparison.Ordinal);
                if (bar < 0)
                {
                    bar = s.Length;
                }
                int length = Math.Min(semicolon, bar);
                result = s.Substring(0, length);
            }
            else
            {
                pos++;
                while (pos < s.Length && s[pos] <= ' ')
                {
                    pos++;
                }
                // Skips one or more adjacent quoted strings after the colon; a quote after a
                // backslash does not end a string.
                bool atQuote = pos < s.Length && s[pos] == '"';
                while (atQuote)
                {
                    pos++;
                    int open = 1;
                    while (pos < s.Length && open > 0)
                    {
                        if (!(s[pos - 1] == '\\') && s[pos] == '"')
                        {
                            open--;
                        }
                        pos++;
                    }
                    atQuote = (pos < s.Length && s[pos] == '"');
                }
                // Skips <...> groups, tracking nesting and jumping over quoted strings inside
                // them, so a ';' or '|' in them does not end the line.
                bool atBracket = pos < s.Length && s[pos] == '<';
                while (atBracket)
                {
                    pos++;
                    int depth = 1;
                    while (pos < s.Length && depth > 0)
                    {
                        if (!(s[pos - 1] == '\\') && s[pos] == '>')
                        {
                            depth--;
                        }
                        if (!(s[pos - 1] == '\\') && s[pos] == '<')
                        {
                            depth++;
                        }
                        int before = pos;
                        while (pos < s.Length && s[pos] == '"')
                        {
                            pos++;
                            int open = 1;
                            while (pos < s.Length && open > 0)
                            {
                                if (!(s[pos - 1] == '\\') && s[pos] == '"')
                                {
                                    open--;
                                }
                                pos++;
                            }
                        }
                        // Steps one character when no quoted string was consumed, so the scan
                        // always moves forward.
                        if (before == pos)
                        {
                            pos++;
                        }
                    }
                    atBracket = (pos < s.Length && s[pos] == '<');
                }
                // Only a ';' or '|' after the skipped value cuts the line, and the result is not
                // trimmed; `k : "a;b" ; c` gives `k : "a;b" `.
                int semicolon = s.IndexOf(";", pos, StringComparison.Ordinal);
                if (semicolon < 0)
                {
                    semicolon = s.Length;
                }
                int bar = s.IndexOf("|", pos, StringComparison.Ordinal);
                if (bar < 0)
                {
                    bar = s.Length;
                }
                int length = Math.Min(semicolon, bar);
                result = s.Substring(0, length);
            }
            return result;
        }
        /// <summary>
        /// Rebuilds each line from Key and KeyValue, so comments and original spacing are not
        /// written back; "a:1 ; x" is written as "a : 1".
        /// </summary>
        public string Serialize(string ident = "")
        {
            string text = ident;
            string childIndent;
            if (string.IsNullOrEmpty(FValue))
            {
                // A line with empty text writes only the indent and a newline, and its children
                // keep the same indent.
                childIndent = "";
            }
            else
            {
                if (string.IsNullOrEmpty(KeyValue))
                {
                    text += Key;
                }
                else
                {
                    text = text + Key + " : " + KeyValue;
                }
                // Children of a "<root>" line are not indented; all others get two more spaces.
                childIndent = ((Key != "<root>") ? "  " : "");
            }
            text += Environment.NewLine;
            // Under "@nonutx", children are written verbatim with "\n", not indented, and their
            // own children are skipped.
            bool raw = KeyValue == "@nonutx";
            foreach (MetaTextLine current in FNodes)
            {
                if (raw)
                {
                    text += current.Value;
                    text += "\n";
                }
                else
                {
                    text += current.Serialize(ident + childIndent);
                }
            }
            return text;
        }
        public string Documentation
        {
            get
            {
                int commentPosition = CommentPosition;
                string fValue = FValue;
                // Returns the text from the last '|' at or after the comment position, trimmed, or
                // an empty string when there is no such bar.
                if (commentPosition > 0)
                {
                    commentPosition = fValue.IndexOf("|", commentPosition, StringComparison.Ordinal);
                }
                if (commentPosition < 0)
                {
                    commentPosition = fValue.Length;
                }
                int lastBar = fValue.LastIndexOf("|", StringComparison.Ordinal);
                int start = (lastBar < 0 || lastBar < commentPosition) ? commentPosition : lastBar;
                return fValue.Substring(start).Trim();
            }
        }
        public void Replace(string token, string value)
        {
            // Goes through Value at every level, so each descendant's caches and its parent's
            // index follow the replaced text.
            Value = FValue.Replace(token, value);
            foreach (MetaTextLine current in FNodes)
            {
                current.Replace(token, value);
            }
        }
        public IList<string> GetChildKeyNames()
        {
            // Lists the keys of the direct children in list order, duplicates included.
            List<string> list = new List<string>(FNodes.Count);
            foreach (MetaTextLine current in FNodes)
            {
                list.Add(current.Key);
            }
            return list;
        }
        public static bool IsEqual(MetaTextLine h1, MetaTextLine h2)
        {
            bool result;
            // Trees match when key, value and child count agree and each child of h1 has a
            // recursively equal counterpart from h2.QueryNode, whatever the child order.
            if (h1.Key != h2.Key || h1.KeyValue != h2.KeyValue || h1.Nodes.Count != h2.Nodes.Count)
            {
                result = false;
            }
            else
            {
                foreach (MetaTextLine current in h1.Nodes)
                {
                    MetaTextLine h3 = h2.QueryNode(current.Key);
                    if (h3 == null || !IsEqualInternal(current, h3))
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
            }
            return result;
        }
        public static bool IsEqualInternal(MetaTextLine h1, MetaTextLine h2)
        {
            bool result;
            // The key is not compared here because the caller already matched the child by key.
            if (h1.KeyValue != h2.KeyValue || h1.Nodes.Count != h2.Nodes.Count)
            {
                result = false;
            }
            else
            {
                foreach (MetaTextLine current in h1.Nodes)
                {
                    MetaTextLine h3 = h2.QueryNode(current.Key);
                    if (h3 == null || !IsEqualInternal(current, h3))
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
            }
            return result;
        }
        public string GetSubkeyValue(string name, string dflt = "")
        {
            MetaTextLine metaTextLine = QueryNode(name);
            // The default is returned only when no child is found; a found child with an empty
            // value gives "".
            return (metaTextLine == null) ? dflt : metaTextLine.KeyValue;
        }
        public void Insert(int p, MetaTextLine l)
        {
            // Unlike AddChild, an existing index entry is kept, so the first child with a key
            // stays indexed; NonUtx is not checked, and indexing is skipped when FNodesIndex is
            // null.
            FNodes.Insert(p, l);
            if (FNodesIndex != null)
            {
                if (!FNodesIndex.ContainsKey(l.Key))
                {
                    FNodesIndex.Add(l.Key, l);
                }
            }
        }
        public void SetChildren(IEnumerable<MetaTextLine> list)
        {
            // Children are added with AddChild, which does not change their Parent.
            Clear();
            foreach (MetaTextLine current in list)
            {
                AddChild(current);
            }
        }
        public MetaTextLine AddNode(string p)
        {
            // The text is stored raw and its key is parsed on first read.
            MetaTextLine metaTextLine = new MetaTextLine(0, p);
            AddChildren(metaTextLine);
            return metaTextLine;
        }
        public MetaTextLine AddChildren<T>(string key, T value)
        {
            // The value is formatted with Convert.ToString, so ("speed", 4) gives "speed : 4".
            MetaTextLine metaTextLine = new MetaTextLine(0, key, Convert.ToString(value));
            AddChildren(metaTextLine);
            return metaTextLine;
        }
        public void AddChildren(MetaTextLine l)
        {
            // Uses the inherited AddNode and then points the child back at this line.
            AddNode(l);
            l.Parent = this;
        }
        public void AddRange(IEnumerable<MetaTextLine> list)
        {
            foreach (MetaTextLine current in list)
            {
                AddChildren(current);
            }
        }
        public MetaTextLine Clone()
        {
            // Deep copy rebuilt from the raw text; Index, HasTimeOut, TimeOut, NonUtx and
            // Parameter are not copied.
            MetaTextLine metaTextLine = new MetaTextLine(0, FValue);
            foreach (MetaTextLine current in Nodes)
            {
                metaTextLine.AddChildren(current.Clone());
            }
            return metaTextLine;
        }
        public void AddOrMergeChildren(MetaTextLine l)
        {
            // When a child with the same key exists, l's children are merged into it and l's own
            // text is dropped; otherwise l itself, not a copy, is attached.
            MetaTextLine metaTextLine = QueryNode(l.Key);
            if (metaTextLine != null)
            {
                foreach (MetaTextLine current in l.Nodes)
                {
                    metaTextLine.AddOrMergeChildren(current);
                }
            }
            else
            {
                AddChildren(l);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string SelectPart(MetaTextSelectionMode mode)
        {
            switch (mode)
            {
                case MetaTextSelectionMode.Key:
                    return Key;
                case MetaTextSelectionMode.Value:
                    return KeyValue;
                case MetaTextSelectionMode.AllText:
                    return Value;
                case MetaTextSelectionMode.Ident:
                    // Gives one space per leading whitespace character, so leading tabs come back
                    // as spaces.
                    return new string(' ', IdentSize);
                default:
                    return "";
            }
        }
        public void RebuildIndex()
        {
            // Later duplicates overwrite earlier ones as in AddChild, but NonUtx is not consulted.
            FNodesIndex.Clear();
            foreach (MetaTextLine current in FNodes)
            {
                FNodesIndex[current.Key] = current;
            }
        }
        public static bool IsEqual(IList<MetaTextLine> nodes)
        {
            // Lists of zero or one line count as equal; otherwise every line is compared with the
            // first.
            if (nodes.Count >= 2)
            {
                MetaTextLine h = nodes[0];
                for (int i = 1; i < nodes.Count; i++)
                {
                    if (!IsEqual(h, nodes[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        public static IList<MetaTextLine> FindUniqueNodes(IList<MetaTextLine> nodes)
        {
            // Keeps the first line of each IsEqual group in input order; each line is compared
            // with all lines kept so far.
            List<MetaTextLine> list = new List<MetaTextLine>(nodes.Count);
            foreach (MetaTextLine current in nodes)
            {
                if (!Contains(list, current))
                {
                    list.Add(current);
                }
            }
            return list;
        }
        public static bool Contains(IEnumerable<MetaTextLine> nodes, MetaTextLine node)
        {
            foreach (MetaTextLine current in nodes)
            {
                if (IsEqual(current, node))
                {
                    return true;
                }
            }
            return false;
        }
        public MetaTextLine Select(string var)
        {
            // Splits "group\key" at the first backslash only; a leading backslash (separator 0)
            // sends the whole string as one key.
            int separator = var.IndexOf("\\", StringComparison.Ordinal);
            MetaTextLine result;
            if (separator > 0)
            {
                MetaTextLine metaTextLine = QueryNode(var.Substring(0, separator));
                if (metaTextLine != null)
                {
                    result = metaTextLine.QueryNode(var.Substring(separator + 1));
                    return result;
                }
                result = null;
            }
            else
            {
                result = QueryNode(var);
            }
            return result;
        }
        public MetaTextLine QueryOrCreateNode(string name)
        {
            MetaTextLine metaTextLine = QueryNode(name);
            MetaTextLine result;
            if (metaTextLine != null)
            {
                result = metaTextLine;
            }
            else
            {
                // A missing child is appended as "name : " with an empty value.
                metaTextLine = AddChildren(name, "");
                result = metaTextLine;
            }
            return result;
        }
        public static MetaTextLine FindNodeWithKey(MetaTextLine node, string key)
        {
            MetaTextLine result;
            // Searches depth-first, checking the node itself before its children, and returns null
            // when no key matches.
            if (node.Key == key)
            {
                result = node;
            }
            else
            {
                foreach (MetaTextLine current in node.Nodes)
                {
                    MetaTextLine metaTextLine = FindNodeWithKey(current, key);
                    if (metaTextLine != null)
                    {
                        result = metaTextLine;
                        return result;
                    }
                }
                result = null;
            }
            return result;
        }
        public List<MetaTextLine> FilterNodes(Func<MetaTextLine, bool> predicate)
        {
            // Tests only the direct children, in list order.
            List<MetaTextLine> list = new List<MetaTextLine>();
            foreach (MetaTextLine current in Nodes)
            {
                if (predicate(current))
                {
                    list.Add(current);
                }
            }
            return list;
        }
        /// <summary>
        /// Set only by the constructors; Clone and the key-only constructor use 0.
        /// </summary>
        public int Index
        {
            get;
            private set;
        }
        public bool HasTimeOut
        {
            get;
            set;
        }
        public string TimeOut
        {
            get;
            set;
        }
        public bool NonUtx
        {
            get;
            set;
        }
        public string Parameter
        {
            get;
            set;
        }
        public bool IsNumericKey
        {
            get
            {
                return Zalnovel.Platform.Math.IsNumber(Key);
            }
        }
        public int Length
        {
            get
            {
                return FValue.Length;
            }
        }
        public void SortChildren()
        {
            // Orders the children by CompareTo; keys do not change, so the index stays valid.
            FNodes.Sort();
        }
        public void Clear()
        {
            ClearNodes();
        }
        public int CompareTo(MetaTextLine other)
        {
            // Ordinal comparison, so "B" sorts before "a".
            return string.CompareOrdinal(Key, other.Key);
        }
    }
}
