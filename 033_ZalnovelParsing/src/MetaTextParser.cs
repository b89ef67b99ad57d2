/*
 * Builds a tree of MetaTextLine nodes from indented text in which each nesting level sits two
 * columns deeper than its parent. Layout problems, regions and markers are reported to an
 * IMetaTextLoggingStream. The resource and file entry points read the whole text, in code page
 * 1251 unless an encoding is given, and pass it to the character scanner; a second overload builds
 * the same kind of tree from a list of lines. A line ending in @nonutx takes its deeper-indented
 * lines as raw children instead of parsing them. ValidateKeyNames checks a finished tree for
 * repeated sibling keys, and Load parses a file and hands the tree to MetaTextObjectLoader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using Zalnovel.Meta;
using Zalnovel.Platform;


namespace Zalnovel.Parsing
{
    public static class MetaTextParser
    {
        public static MetaTextLine Parse(Assembly assembly, string resource, IMetaTextLoggingStream reporter)
        {
            using (Stream str = assembly.GetManifestResourceStream(resource))
            {
                // A missing resource gives an empty root rather than null, unlike ParseFile, which
                // returns null on failure.
                if (str == null)
                    return new MetaTextLine(0, "");
                using (StreamReader sr = new StreamReader(str,Encoding.GetEncoding(1251)))
                return Parse(sr.ReadToEnd(), reporter);
            }
        }

        public static MetaTextLine ParseFile(string file, IMetaTextLoggingStream reporter = null)
        {
            // A null reporter is replaced by Terminator.Instance, so Parse always receives a
            // non-null reporter from this method.
            if (reporter == null)
                reporter = Terminator.Instance;
            try
            {
                // FileShare.ReadWrite allows the file to be opened even while another handle holds
                // it open for writing.
                TextReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                                                     Encoding.GetEncoding(1251));
                using (reader)
                    if (reader.Peek() != -1)
                        return Parse(reader.ReadToEnd(), reporter);
                return new MetaTextLine(0, "");
            }
            catch
            {
                // Any exception while opening or reading the file yields null, and both Load
                // overloads turn that into default(T).
                return null;
            }
        }



        public static MetaTextLine ParseFile(string file, IMetaTextLoggingStream reporter, Encoding enc)
        {
            if (reporter == null)
                reporter = Terminator.Instance;
            try
            {
                TextReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                                                     enc);
                using (reader)
                    if (reader.Peek() != -1)
                        return Parse(reader.ReadToEnd(), reporter);
                return new MetaTextLine(0, "");
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Each list entry is one line, and node line numbers are list indices. Nodes keep the raw
        /// line text including its indentation, unlike the string overload, which trims it.
        /// </summary>
        public static MetaTextLine Parse(IList<string> data, IMetaTextLoggingStream reporter)
        {
            MetaTextLine root = new MetaTextLine(0, "") { Parent = new MetaTextLine(0, "") };
            // Despite its name, parent always holds the most recently created node. Every
            // placement decision is made relative to it.
            MetaTextLine parent = root;
            int lines = data.Count;
            // The root sits one level above column 0, so top-level lines become its children.
            int prev_position = -2;
            bool was_empty = false;
            for (int line = 0; line < lines; line++)
            {
                string txt = data[line];
                string trimTxt = txt.Trim();
                if (String.IsNullOrEmpty(trimTxt))
                {
                    was_empty = true;
                    continue;
                }
                // The warning is placed on the line just before this one, which is the last blank
                // line seen.
                if (was_empty && reporter != null)
                    reporter.RegisterMessage(Severity.Warning, line - 1, 0, 1,
                                             Errors.E0000007, new IQuickFixAction[0]);
                was_empty = false;

                int len = txt.Length;
                int i = 0;
                while (i < len && txt[i] == ' ') i++;
                // Trimmed lines starting with ';' or '|' never become nodes.
                if (!(trimTxt.StartsWith(";", StringComparison.Ordinal) || trimTxt.StartsWith("|", StringComparison.Ordinal)))
                {
                    if (i > prev_position)
                    {
                        // Only a step of exactly two columns makes a child of the last node. Any
                        // other increase warns and drops the line, leaving prev_position and
                        // parent unchanged: after a line at column 2, a line at 6 gives E0000002
                        // and a line at 5 gives E0000001.
                        if (i == prev_position + 2)
                        {
                            prev_position = i;
                            parent = new MetaTextLine(line, txt, parent);
                        }
                        else if (reporter != null)
                            reporter.RegisterMessage(Severity.Warning, line, 0, i,
                                                     i.IsOdd() ? Errors.E0000001 : Errors.E0000002,
                                                     new IQuickFixAction[] { new QuickFixIdent(new MetaTextLine(line, txt)) });
                    }
                    else if (i < prev_position)
                    {
                        // A shallower indentation for which IsOdd holds is warned about and
                        // dropped without changing the tree.
                        if (i.IsOdd()&&(i != 0))
                        {
                            if (reporter != null)
                                reporter.RegisterMessage(Severity.Warning, line, 0, i, Errors.E0000001,
                                                         new IQuickFixAction[] { new QuickFixIdent(new MetaTextLine(line, txt)) });
                        }
                        else
                        {
                            // The loop climbs diff + 1 steps: one step up to the last node's
                            // parent, then diff more levels. For example, with prev_position 4 and
                            // i 0, diff is 2, and the three steps go from the column-4 node to the
                            // column-2 node, then the column-0 node, then root, so the new line
                            // goes under root.
                            int diff = (prev_position - i)/2;
                            prev_position = i;
                            for (int j = 0; j <= diff; j++)
                                parent = parent.Parent;
                            parent = new MetaTextLine(line, txt, parent);
                        }
                    }
                    else
                    {
                        // At the same indentation, the new line becomes a sibling by being created
                        // under the last node's parent.
                        parent = new MetaTextLine(line, txt, parent.Parent);
                    }
                }
                else if (reporter != null)
                    if (trimTxt.StartsWith("|"))
                    {
                        // Directives are handled only when a reporter exists. Substring(8) skips
                        // the seven-character tag plus one more character, so "Region: Intro"
                        // registers "Intro", and a bare tag registers nothing.
                        trimTxt = trimTxt.Substring(1).TrimStart();
                        if (trimTxt.StartsWith("Region:"))
                        {
                            if (trimTxt.Length > 8)
                                reporter.RegisterRegion(line,trimTxt.Substring(8));
                        }
                        else
                            if(trimTxt.StartsWith("Marker:"))
                            {
                                if (trimTxt.Length > 8)
                                    reporter.RegisterMarker(line, trimTxt.Substring(8));
                            }

                    }
                    

                // The lines that follow and are indented deeper than i are added verbatim,
                // indentation included, as children of the last created node, with no indentation
                // checks and no comment handling.
                if (trimTxt.EndsWith("@nonutx"))
                {
                    int pr;
                    int pt=line;
                    if (line + 1 < lines)
                    {
                        do
                        {
                            // On the first pass line equals pt, so the @nonutx line itself is not
                            // added again. Each later pass adds the line read on the previous
                            // pass.
                            if (line != pt)
                                parent.AddChild(new MetaTextLine(line, txt));
                            line++;
                            txt = data[line];
                        } while (line + 1 < lines && i<(txt.TakeWhile(_ => _ == ' ').Count()));
                        pr = txt.TakeWhile(_ => _ == ' ').Count();
                        // The last line of the input is tested separately, because the loop exits
                        // before it can be added.
                        if (line + 1 == lines && pr > i)
                            parent.AddChild(new MetaTextLine(line, txt));
                    }
                    else pr = 0;
                    // Stepping back one line lets the outer loop's increment land on the first
                    // line after the block, so that line is parsed normally.
                    if (line > pt && pr <= i)
                        line--;
                }
            }
            // The temporary parent given to root is detached, so the returned root has no Parent.
            root.Parent = null;
            return root;
        }
        /// <summary>
        /// Scans the text one character at a time. A space adds 1 to the indentation and a tab adds
        /// 2, '\r' is ignored so CRLF input works, and lin counts '\n' characters to give line
        /// numbers.
        /// </summary>
        public static MetaTextLine Parse(string source,IMetaTextLoggingStream reporter)
        {
            MetaTextLine root = new MetaTextLine(0, "") { Parent = new MetaTextLine(0, "") };
            MetaTextLine parent = root;
            int vl = source.Length;
            // The root sits one level above column 0, so top-level lines become its children.
            int prev_position = -2;
            bool was_empty = false;

            // p marks the start of the current line. noninterpret and niPos track an open @nonutx
            // block and the indentation of the line that opened it.
            int p = 0;
            int nspc = 0;
            int pos = 0;
            int lin = 0;
            bool noninterpret = false;
            int niPos = 0;
            while (pos < vl)
            {
                switch (source[pos])
                {
                    case ' ':
                        nspc++;
                        pos++;
                        break;
                    case '\t':
                        nspc += 2;
                        pos++;
                        break;
                    case '\r':
                        pos++;
                        break;
                    // This case is reached only when the line so far holds nothing but whitespace,
                    // because every other case consumes its own newline. Reaching it therefore
                    // means a blank line.
                    case '\n':
                        was_empty = true;
                        lin++;
                        pos++;
                        nspc = 0;
                        p = pos;
                        break;
                    // ';' counts as a comment only as the first non-whitespace character. The rest
                    // of the line and its newline are skipped.
                    case ';':
                        while (pos < vl && source[pos] != '\n')
                            pos++;
                        pos++;
                        lin++;
                        p = pos;
                        nspc = 0;
                        break;
                    case '|':
                        pos++;
                        while (pos < vl && source[pos] == ' ')
                            pos++;
                        int top = pos;
                        while (pos < vl && source[pos] != '\n')
                            pos++;
                        // The tag is compared on its first seven characters, and the text after
                        // eight characters is trimmed, which also strips a trailing '\r'. For
                        // example, "| Marker: end" registers "end", while a bare "| Region:" is
                        // too short to register anything.
                        if (pos - top > 8 && reporter != null)
                        {
                            if (String.Compare(source, top, "Region:", 0, 7, StringComparison.InvariantCulture) == 0)
                            {
                                reporter.RegisterRegion(lin, source.Substring(top + 8, pos - top - 8).Trim());
                            }
                            else
                                if (String.Compare(source, top, "Marker:", 0, 7, StringComparison.InvariantCulture) == 0)
                                {
                                    reporter.RegisterMarker(lin, source.Substring(top + 8, pos - top - 8).Trim());
                                }
                        }
                        pos++;
                        lin++;
                        p = pos;
                        nspc = 0;
                        break;
                    default:
                        while (pos < vl && source[pos] != '\n')
                            pos++;
                        // While a @nonutx block is open, each line indented deeper than niPos is
                        // added under the marked node with its leading spaces kept (TrimEnd only).
                        // The first line that is not deeper closes the block and is parsed
                        // normally. Blank, ';' and '|' lines inside the block still go through
                        // their own cases.
                        if (noninterpret)
                        {
                            if (nspc > niPos)
                            {
                                parent.AddChild(new MetaTextLine(lin, source.Substring(p, pos - p).TrimEnd()));
                                pos++;
                                lin++;
                                p = pos;
                                nspc = 0;
                                break;
                            }
                            noninterpret = false;
                        }

                        if (was_empty)
                        {
                            // The blank-line warning here passes 0 and the character offset pos -
                            // 1, where the list overload passes the line index and 0.
                            if (reporter != null)
                                reporter.RegisterMessage(Severity.Warning, 0, pos - 1, 1, Errors.E0000007, new IQuickFixAction[0]);
                            was_empty = false;
                        }


                        // Trim also removes a trailing '\r'. Nodes therefore hold text without
                        // indentation.
                        string line = source.Substring(p, pos - p).Trim();
                        // Indentation is placed by the same rules as the list overload: exactly
                        // two columns deeper makes a child, an even shallower step climbs diff + 1
                        // levels, an equal indent makes a sibling, and any other step warns and
                        // drops the line.
                        if (nspc > prev_position)
                        {
                            if (nspc == prev_position + 2)
                            {
                                prev_position = nspc;
                                parent = new MetaTextLine(lin, line, parent);
                            }
                            else if (reporter != null)
                                reporter.RegisterMessage(Severity.Warning, lin, 0, nspc,
                                                         nspc.IsOdd() ? Errors.E0000001 : Errors.E0000002,
                                                         new IQuickFixAction[] { new QuickFixIdent(new MetaTextLine(lin, line)) });


                        }
                        else if (nspc < prev_position)
                        {
                            if (nspc.IsOdd() && (nspc != 0))
                            {
                                if (reporter != null)
                                    reporter.RegisterMessage(Severity.Warning, lin, 0, nspc, Errors.E0000001,
                                                             new IQuickFixAction[] { new QuickFixIdent(new MetaTextLine(lin, line)) });
                            }
                            else
                            {
                                int diff = (prev_position - nspc) / 2;
                                prev_position = nspc;
                                for (int j = 0; j <= diff; j++)
                                    parent = parent.Parent;
                                parent = new MetaTextLine(lin, line, parent);
                            }
                        }
                        else
                        {
                            parent = new MetaTextLine(lin, line, parent.Parent);
                        }
                        // On a final line with no newline this moves pos past vl, which ends the
                        // loop.
                        pos++;
                        lin++;
                        p = pos;
                        // Opening a block records this line's indentation and sets NonUtx on the
                        // node created most recently.
                        if(line.EndsWith("@nonutx"))
                        {
                            noninterpret = true;
                            niPos = nspc;
                            parent.NonUtx = true;
                        }
                        nspc = 0;
                        break;

                }
            }
            root.Parent = null;
            return root;

        }

    /// <summary>
    /// Walks the tree depth-first with an explicit stack and warns about repeated keys among the
    /// children of each node, offering to delete the repeated line. Returns false if any repeat was
    /// found anywhere.
    /// </summary>
    public static bool ValidateKeyNames(MetaTextLine i, IMetaTextLoggingStream reporter)
    {
        bool result = true;
        HashSet<string> values=new HashSet<string>();
        Stack<MetaTextLine> st=new Stack<MetaTextLine>();
        st.Push(i);
        while(st.Count>0)
        {
            i = st.Pop();
            foreach (MetaTextLine j in i.Nodes)
            {
                string key = j.Key;
                // Only children with both a non-empty Key and a non-empty KeyValue are compared,
                // and only those children are descended into.
                if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(j.KeyValue))
                {
                    // For example, if two children of one node both have the Key "name", the
                    // second one is flagged.
                    if (values.Contains(key))
                    {
                        // duplicate key
                        if (reporter != null)
                            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.StringPoint, j,
                                                     Errors.E0000032 + " (дублирование ключа \"" + key+"\").",
                                                     new QuickFixDeleteLine(j));
                        // A flagged child is still pushed if it has children, so its own subtree
                        // is checked too.
                        result = false;
                    }
                    else values.Add(key);
                    if (j.Nodes.Count >= 1)
                        st.Push(j);
                }
            }
            // The set is cleared for each popped node, so keys are compared only among siblings.
            // The same key under different parents is allowed.
            values.Clear();
        }
        return result;
    }



        /// <summary>
        /// Returns default(T) only when the file could not be read; an empty file still produces an
        /// empty root that is deserialized. The stream goes to Deserialize exactly as passed,
        /// possibly null, even though ParseFile substitutes Terminator.Instance for its own use.
        /// </summary>
        public static T Load<T>(string file, IMetaTextLoggingStream stream) where T : new()
        {
            MetaTextLine line = ParseFile(file, stream);
            if (line == null)
                return default(T);
            return MetaTextObjectLoader.Deserialize<T>(line, stream);
        }

        public static T Load<T>(string file) where T : new()
        {
            // Terminator.Instance serves as the logging stream for both parsing and
            // deserialization.
            IMetaTextLoggingStream loggingStream = (IMetaTextLoggingStream)Terminator.Instance;
            MetaTextLine line = ParseFile(file, loggingStream);
            if (line == null)
                return default(T);
            return MetaTextObjectLoader.Deserialize<T>(line, loggingStream);
            
        }







    }
}
