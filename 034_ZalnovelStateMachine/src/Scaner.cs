/*
 * Splits script text into a tree of tokens. Plain words become Token, bracketed groups become
 * nested TokenList nodes, and text between apostrophes, double quotes or percent signs becomes
 * TokenRange. A stack of open lists tracks nesting, with the root at the bottom; the root is what
 * is returned. The current word collects in t and is flushed into the innermost list when a
 * separator, bracket or dot ends it. Unbalanced brackets make the whole scan return null.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Преобразует строку в список токенов.
    /// </summary>
    public class Scaner
    {
        /// <summary>
        /// Returns the root token list, or null when a bracket is left open or closed without being
        /// opened. Any closing bracket closes the innermost list, whatever bracket opened it.
        /// </summary>
        public TokenList Scan(string s)
        {
            // The root stays at the bottom; the innermost open list is on top and receives every
            // new token.
            Stack<TokenList> stack = new Stack<TokenList>();
            stack.Push(new TokenList());
            int i = 0,
                n = s.Length;
            string t = "";
            while (i < n)
            {
                switch (s[i])
                {
                    // Only space, newline and carriage return end a word. A tab falls to the
                    // default case and becomes part of the word.
                    case ' ':
                    case '\n':
                    case '\r':
                        if (!string.IsNullOrEmpty(t))
                        {
                            stack.Peek().Items.Add(new Token(t));
                            t = "";
                        }
                        i++;
                        break;
                    case '(':
                        {
                            // The word just before a parenthesis goes into the new list, not the
                            // parent, so f(x y) gives one list holding f, x and y. Border is set
                            // to a different value for each kind of opening bracket.
                            TokenList y = new TokenList();
                            y.Border = 0;
                            if (!String.IsNullOrEmpty(t))
                            {
                                y.Items.Add(new Token(t));
                                t = "";
                            }
                            stack.Peek().Items.Add(y);
                            stack.Push(y);
                            i++;
                            break;
                        }
                    case ')':
                    case '}':
                    case ']':
                        // The pending word is flushed into the list being closed, before it is
                        // popped.
                        if (!string.IsNullOrEmpty(t))
                        {
                            stack.Peek().Items.Add(new Token(t));
                            t = "";
                        }
                        // A closing bracket with no open one makes the text invalid.
                        if (stack.Count == 1)
                        {
                            return null;
                        }
                        stack.Pop();
                        i++;
                        break;
                    case '.':
                        {
                            if (!string.IsNullOrEmpty(t))
                            {
                                stack.Peek().Items.Add(new Token(t));
                                t = "";
                            }
                            // A dot is always its own token, so a.b becomes a, . and b.
                            stack.Peek().Items.Add(new Token("."));
                            i++;
                        }
                        break;
                    // A comma is dropped without ending the word. a,b yields the single token ab,
                    // while a, b yields a and b.
                    case ',':
                        i++;
                        break;
                    case '{':
                        {
                            // Unlike a parenthesis, a brace or square bracket first flushes the
                            // preceding word into the enclosing list, so f{x} gives f followed by
                            // a list holding x.
                            if (!string.IsNullOrEmpty(t))
                            {
                                stack.Peek().Items.Add(new Token(t));
                                t = "";
                            }
                            TokenList y = new TokenList();
                            y.Border = 1;
                            stack.Peek().Items.Add(y);
                            stack.Push(y);
                            i++;
                            break;
                        }
                    case '[':
                        {
                            if (!string.IsNullOrEmpty(t))
                            {
                                stack.Peek().Items.Add(new Token(t));
                                t = "";
                            }
                            TokenList y = new TokenList();
                            y.Border = 3;
                            stack.Peek().Items.Add(y);
                            stack.Push(y);
                            i++;
                            break;
                        }
                    case '%':
                        // Percent, double quote and apostrophe each read literal text up to the
                        // matching delimiter, and a doubled delimiter stands for one, e.g. %a%%b%
                        // gives a%b. The pending word is not flushed first, so in ab%c% the range
                        // c is added before ab, which joins the list only at the next separator or
                        // the end.
                        TokenRange lazy = new TokenRange();
                        lazy.RangeKind = 2;
                        i++;
                        string s2 = "";
                        while (i < n)
                        {
                            if (s[i] == '%')
                            {
                                if (i + 1 < n && s[i + 1] == '%')
                                {
                                    s2 += s[i];
                                    i += 2;
                                    continue;
                                }
                                break;
                            }
                            else
                            {
                                s2 += s[i];
                                i++;
                            }
                        }
                        lazy.Value = s2;
                        // Skips the closing delimiter only if there is one. Text that ends inside
                        // a range keeps everything read, and no error is returned.
                        if (i < n) i++;
                        stack.Peek().Items.Add(lazy);
                        break;
                    case '"':
                        TokenRange quot = new TokenRange();
                        quot.RangeKind = 1;
                        i++;
                        string s1 = "";
                        while (i < n)
                        {
                            if (s[i] == '"')
                            {
                                if (i + 1 < n && s[i + 1] == '"')
                                {
                                    s1 += s[i];
                                    i += 2;
                                    continue;
                                }
                                break;
                            }
                            else
                            {
                                s1 += s[i];
                                i++;
                            }
                        }
                        quot.Value = s1;
                        if (i < n) i++;
                        stack.Peek().Items.Add(quot);
                        break;
                    case '\'':
                        TokenRange apos = new TokenRange();
                        apos.RangeKind = 0;
                        i++;
                        string s0 = "";
                        while (i < n)
                        {
                            if (s[i] == '\'')
                            {
                                if (i + 1 < n && s[i + 1] == '\'')
                                {
                                    s0 += s[i];
                                    i += 2;
                                    continue;
                                }
                                break;
                            }
                            else
                            {
                                s0 += s[i];
                                i++;
                            }
                        }
                        apos.Value = s0;
                        if (i < n) i++;
                        stack.Peek().Items.Add(apos);
                        break;
                    default:
                        t += s[i];
                        i++;
                        break;
                }
            }

            // A word that runs to the end of the text is flushed here.
            if (!string.IsNullOrEmpty(t))
            {
                stack.Peek().Items.Add(new Token(t));
            }

            // A list left open, as in (a b, fails the whole scan. An empty string gives an empty
            // root list, not null.
            if (stack.Count > 1)
            {
                return null;
            }
            return stack.Peek();
        }
    }
}
