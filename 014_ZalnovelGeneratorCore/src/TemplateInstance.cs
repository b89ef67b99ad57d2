/*
 * Expands code templates against a tree of registry keys and writes the generated folders and
 * files. SelectTokens parses template text into a tree of tokens, GenerateText renders that tree,
 * and the Preprocess overloads replace each %name% with a value found by Eval, which searches
 * outward from the current context path. That path lives in FCallStack: every Push must be matched
 * by a Pop, and BuildContext turns the stack into a dotted path such as Main[0].Items[1].
 * GenerateSolution drives a run: it saves the settings, adds temporary view subkeys, walks the
 * repository description through Generate, then removes the views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Xml.Xsl;
using Zalnovel.Diagnostics;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// Содержит экземпляр генератора кода.
    /// </summary>
    public class TemplateInstance
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор составного экземпляра генератора.
        /// </summary>
        /// <param name="template">Описание типа генератора.</param>
        /// <param name="templatedata">Данные генератора.</param>
        public TemplateInstance(TemplateDescriptor template, RegistryKey templatedata)
        {
            // The data key becomes the root of every path lookup made through the instance
            // methods, so its top level is where names such as Main and System are looked up.
            Template = template;
            FTemplateData = templatedata;
        }

        /// <summary>
        /// Конструктор нового экземпляра генератора.
        /// </summary>
        /// <param name="descriptor">Описание типа генератора.</param>
        public TemplateInstance(TemplateDescriptor descriptor)
        {
            Template = descriptor;
            // A new instance starts from an empty root key named Main, with no properties under
            // it.
            FTemplateData = new RegistryKey("Main");
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Fixed en-US casing rules, without user overrides, so ConvertToCamelCase gives the same
        /// result whatever the current culture of the process is.
        /// </summary>
        private static readonly TextInfo FTextInfo = new CultureInfo("en-US", false).TextInfo;
        /// <summary>
        /// Root of the property tree; read by every lookup and changed in place by Eval for
        /// AutoRefresh values, by the view subkeys and by the inline and restore tags.
        /// </summary>
        private RegistryKey FTemplateData;

        /// <summary>
        /// Описание типа генератора.
        /// </summary>
        public TemplateDescriptor Template { get; set; }

        /// <summary>
        /// Данные генератора.
        /// </summary>
        public RegistryKey TemplateData
        {
            get { return FTemplateData; }
        }

        #endregion

        #region Доступ к свойствам

        /// <summary>
        /// Стек пути текущего контекста.
        /// </summary>
        private readonly List<string> FCallStack = new List<string>();


        /// <summary>
        /// Возвращает свойство по его имени.
        /// </summary>
        /// <param name="path">Путь к запрашиваемому свойству.</param>
        /// <returns>Свойство или NULL.</returns>
        public IRegistryKey GetProperty(string path)
        {
            // Resolves the path from the root; an empty path returns the root itself and any
            // missing step returns null.
            return GetProperty(FTemplateData, path);
        }


        /// <summary>
        /// Возвращает свойство по его имени.
        /// </summary>
        /// <param name="path">Путь к запрашиваемому свойству.</param>
        /// <returns>Значение сохраненное в свойстве или пустую строку.</returns>
        public string GetPropertyString(string path)
        {
            var property = GetProperty(FTemplateData, path);
            // A missing property reads as an empty string rather than null, so callers can
            // concatenate the result directly.
            return property != null ? KeyValue.ToString(property) : string.Empty;
        }

        /// <summary>
        /// Возвращает свойство по его имени.
        /// </summary>
        /// <param name="path">Путь к запрашиваемому свойству.</param>
        /// <returns>Значение сохраненное в свойстве или пустую строку.</returns>
        public bool GetPropertyBool(string path)
        {
            var property = GetProperty(FTemplateData, path);
            // A missing property counts as false; otherwise KeyValue.ToBool decides from the
            // stored value.
            return property != null && KeyValue.ToBool(property);
        }

        /// <summary>
        /// Проверяет существования свойства по пути относительно корневого элемента.
        /// </summary>
        /// <param name="path">Путь к проверяемому свойству.</param>
        /// <returns>True, если свойство существует.</returns>
        public bool PropertyExists(string path)
        {
            // Same path grammar as GetProperty, but answers only whether the final key exists.
            return PropertyExists(FTemplateData, path);
        }


        #endregion


        #region Статические методы


        /// <summary>
        /// Получение свойства какого-либо узла по его относительному пути.
        /// </summary>
        /// <param name="root">Базовый для пути узел.</param>
        /// <param name="path">Относительный путь о запрашиваемого свойства.</param>
        /// <returns>Запрашиваемое свойство.</returns>
        public static IRegistryKey GetProperty(IRegistryKey root, string path)
        {
            // Paths are dotted names with optional [n] indexes, and each call consumes one step
            // and recurses on the rest. Main[0].Items[2].Name goes GetKey("Main"), child 0,
            // GetKey("Items"), child 2, GetKey("Name"). An empty remainder means the path is used
            // up, so the node reached so far is the answer.
            if (string.IsNullOrEmpty(path))
                return root;

            // A leading dot is what remains after a [n] step, as in [0].Items becoming .Items;
            // dropping it lets the name step below see a plain name.
            if(path[0]=='.')
                path = path.Substring(1);

            // Index step: the number between the brackets selects a child by position, and an
            // index at or past NodesCount yields null instead of a lookup.
            if (path[0] == '[')
            {
                var i = path.IndexOf(']');
                var index = int.Parse(path.Substring(1, i-1));
                return index < root.NodesCount ? GetProperty(root.QueryNode(index), path.Substring(i+1)) : null;
            }

            var p = path.IndexOf('.');
            var i1 = path.IndexOf('[');

            // The name ends at whichever separator comes first, the next dot or the next bracket;
            // with neither present the result is -1.
            var p1 = Min(p, i1);

            // A positive position means a name precedes the separator; that child is looked up and
            // the rest, still starting with '.' or '[', is passed down. Without a separator the
            // whole remainder is the last name.
            if (p1 > 0)
            {
                var s = path.Substring(0, p1);
                var node = root.GetKey(s);
                return node != null ? GetProperty(node, path.Substring(p1)) : null;
            } 
            return root.GetKey(path);
        }

        /// <summary>
        /// Smaller of two IndexOf results with -1 treated as absent: Min(7, 4) is 4, Min(-1, 4) is
        /// 4, and Min(-1, -1) stays -1.
        /// </summary>
        private static int Min(int k1, int k2)
        {
            if (k1 >= 0)
            {
                if (k2 >= 0)
                    return Math.Min(k1, k2);
                
                return k1;
            }
            if (k2 >= 0)
               return k2;

            return Math.Min(k1, k2);
        }

        /// <summary>
        /// Проверяет существования свойства по пути заданному относительно заданного узла.
        /// </summary>
        /// <param name="root">Базовый для пути узел.</param>
        /// <param name="path">Путь к проверяемому свойству.</param>
        /// <returns>True, если свойство существует.</returns>
        public static bool PropertyExists(IRegistryKey root, string path)
        {
            // Mirrors GetProperty step by step, but intermediate names are looked up with
            // QueryNode and the last one is checked with IsNodeExists; an empty path counts as
            // existing because the node reached so far exists.
            if (string.IsNullOrEmpty(path))
                return true;

            if (path[0] == '.')
                path = path.Substring(1);

            if (path[0] == '[')
            {
                var i = path.IndexOf(']');
                int index = int.Parse(path.Substring(1, i - 1));
                // An index at or past NodesCount means the property does not exist; otherwise the
                // check continues under the selected child.
                return index < root.NodesCount && PropertyExists(root.QueryNode(index), path.Substring(i+1));
            }
            
            var p = path.IndexOf('.');
            var i1 = path.IndexOf('[');

            var p1 = Min(p, i1);

            if (p1 > 0)
            {
                var s = path.Substring(0, p1);
                var node = root.QueryNode(s);
                return node != null && PropertyExists(node, path.Substring(p1));
            }
            return root.IsNodeExists(path);
        }

        #endregion

        #region Парсинг

        /// <summary>
        /// Parses the inside of %if(...), starting just after the opening parenthesis. The first
        /// operator found splits the text into LValue and RValue and sets the kind, and parsing
        /// stops on the ')' after the right side. For example A&gt;=2) gives LValue A, kind
        /// GreaterOrEqual, RValue 2, and the returned position is that of the ')'.
        /// </summary>
        private static Pair<Condition, int> SelectCondition(string template, int start, int length)
        {
            // Выражение задается формами:
            // (!<value>) - свойство не равно
            // (<a>=<b>)
            // (<a>><b>)
            // (<a>>=<b>)
            // (<a><<b>)
            // (<a><=<b>)
            // (<a>!=<b>)
            // (<a>||<b>)
            // (<a>&&<b>)
            
            var condition = new Condition(ConditionKind.Equality, "");
            // The kind starts as Equality, so a plain = only has to record the split; every other
            // operator overwrites the kind.
            var pos = start;
            // rvale turns true once an operator has been consumed; after that, operator characters
            // are copied into the right value, so only the first operator in the text counts.
            bool rvale = false;
            var lvalue = string.Empty;
            
            // A leading ! makes a Not condition over everything up to ')': !Visible) gives LValue
            // Visible.
            if (template[pos] == '!')
            {
                pos++;
                condition.Kind = ConditionKind.Not;

                //Выбираем поле выражения.
                while (pos < length)
                {
                    if (template[pos] == ')')
                    {
                        condition.LValue = lvalue;
                        return new Pair<Condition, int>(condition, pos);
                    }

                    lvalue += template[pos];
                    pos++;
                }
                condition.LValue = lvalue;
                return new Pair<Condition, int>(condition, pos);
            }
            //Выбираем левое поле выражения.
            while (pos < length)
            {
                if (!rvale && template[pos] == '=')
                {
                    pos++;
                    condition.LValue = lvalue;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                // The two-character operators are recognised by looking one character ahead, so >=
                // and > (and <= and <) are told apart by whether the next character is =.
                if (!rvale && template[pos] == '>' && template[pos + 1] == '=')
                {
                    pos += 2;
                    condition.LValue = lvalue;
                    condition.Kind = ConditionKind.GreaterOrEqual;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                if (!rvale && template[pos] == '>' && template[pos + 1] != '=')
                {
                    pos++;
                    condition.LValue = lvalue;
                    condition.Kind = ConditionKind.Greater;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                if (!rvale && template[pos] == '<' && template[pos + 1] == '=')
                {
                    pos += 2;
                    condition.LValue = lvalue;
                    condition.Kind = ConditionKind.LessOrEqual;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                if (!rvale && template[pos] == '<' && template[pos + 1] != '=')
                {
                    pos++;
                    condition.LValue = lvalue;
                    condition.Kind = ConditionKind.Less;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                if (!rvale && template[pos] == '!' && template[pos + 1] == '=')
                {
                    pos += 2;
                    condition.Kind = ConditionKind.Inequality;
                    condition.LValue = lvalue;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                if (!rvale && template[pos] == '|' && template[pos + 1] == '|')
                {
                    pos += 2;
                    condition.Kind = ConditionKind.Or;
                    condition.LValue = lvalue;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                if (!rvale && template[pos] == '&' && template[pos + 1] == '&')
                {
                    pos += 2;
                    condition.Kind = ConditionKind.And;
                    condition.LValue = lvalue;
                    rvale = true;
                    lvalue = string.Empty;
                    continue;
                }

                //Выбираем правое поле выражения.
                if (rvale)
                {
                    // The right value ends at the first ')', and the position of that ')' is
                    // returned; the caller steps over the closing "){%" from there.
                    if (template[pos] == ')')
                    {
                        condition.RValue = lvalue;
                        return new Pair<Condition, int>(condition, pos);
                    }

                    lvalue += template[pos];
                    pos++;
                    continue;
                }

                lvalue += template[pos];
                pos++;
            }
            // Reached only when the text ends before a closing ')': whatever was collected becomes
            // the right value and the returned position equals length.
            condition.RValue = lvalue;
            return new Pair<Condition, int>(condition, pos);
        }


        /// <summary>
        /// Reads the balanced argument of tags such as %ifdef( and %collection( through the shared
        /// parser, returning the argument text and a position; every caller then adds 2 to that
        /// position before the body starts.
        /// </summary>
        private static Tuple<string, int> SelectToBrace(string template, int start, int length)
        {
            return Parser.SelectBalancedToken(template, start, length, BalancedSelectorOptions.BracketSelectorOptions, Bundles.BracketsBundle);
        }


        /// <summary>
        /// Recursive descent over template text. Each call collects tokens until it meets the
        /// closing %}% of its block, or an %}else{%, and returns the tokens with the position where
        /// it stopped. idepth starts at 0 in every call; the ++ and -- around each nested call
        /// cancel out, and the closing tag drops it to -1, which ends the loop. The top-level call
        /// normally runs to length.
        /// </summary>
        private static Pair<LinkedList<Token>, int> SelectTokens(string template, int start, int length)
        {
            var tokens = new LinkedList<Token>();

            var tokenpos = start;
            var idepth = 0;
            var text = string.Empty;

            while (tokenpos < length && idepth >= 0)
            {
                if (template[tokenpos] == '%')
                {
                    // Pending literal text is flushed before any tag so the tokens stay in source
                    // order.
                    if (!string.IsNullOrEmpty(text))
                    {
                        tokens.AddLast(new Token(TokenKind.Text, text));
                        text = string.Empty;
                    }

                    // CheckTokenInPosition moves tokenpos past the tag when it matches, which is
                    // why each branch can simply continue. %% yields one literal percent sign;
                    // since text was just flushed, a%%b becomes the text tokens a and %b.
                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%%"))
                    {
                        text += '%';
                        continue;
                    }
                    // Разбор тегов.

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%asis{%"))
                    {
                        // Block tags such as %asis{%, %lower{% and %upper{% parse their body with
                        // a nested call, which returns just after the matching %}%; the body's
                        // token list becomes the token's parameter.
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.Asis, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%lower{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.Lower, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%eval{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.Eval, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%upper{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.Upper, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%toxml{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.ToXml, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%inline{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.Inline, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%restore{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.Restore, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%CamelCase{%"))
                    {
                        idepth++;
                        var nested = SelectTokens(template, tokenpos, length);
                        tokens.AddLast(new Token(TokenKind.ToCamel, nested.First));
                        tokenpos = nested.Second;
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%}%"))
                    {
                        // Closing tag of the current block. A CRLF right after it is swallowed so
                        // the tag line leaves no blank line, and an empty Text token is left as a
                        // marker of that swallowed break; the If branches below move such a marker
                        // out of the then part.
                        idepth--;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                        {
                            tokenpos += 2;
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        continue;
                    }

                    if (template.Length >= (tokenpos + 8) && template.Substring(tokenpos, 8) == "%}else{%")
                    {
                        // An else tag is seen twice. Inside a then part that does not end with an
                        // If, the call drops a trailing empty marker and ends without advancing,
                        // leaving the tag in place. Back in the enclosing list the last token is
                        // the If just added, so the tag is consumed and the following body, up to
                        // its %}%, becomes that If's else part.
                        if (tokens.Last != null)
                        {
                            if (tokens.Last.Value.Kind == TokenKind.If)
                            {
                                tokenpos += 8;
                                if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                                    tokenpos += 2;
                                var t = (IfThenElseTokenParam)tokens.Last.Value.Param;
                                var nested = SelectTokens(template, tokenpos, length);
                                t.ElseSection = nested.First;
                                tokenpos = nested.Second;
                                tokens.Last.Value.Param = t;
                            }
                            else
                            {
                                if (tokens.Last.Value.Kind == TokenKind.Text &&
                                    string.IsNullOrEmpty(tokens.Last.Value.Param.ToString()))
                                {
                                    tokens.RemoveLast();
                                }
                                idepth--;
                            }
                        }
                        else idepth--;
                        continue;
                    }

                    //Поиск выражений в общем виде.
                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%if("))
                    {
                        idepth++;
                        var expression = SelectCondition(template, tokenpos, length);
                        tokenpos = expression.Second;
                        // SelectCondition returns the position of ')', so adding 3 steps over
                        // "){%": in %if(A=B){%x, tokenpos then points at x.
                        tokenpos += 3;

                        //Отбрасываем перевод строки после скобки.
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        // The then part is parsed up to its %}% or up to an %}else{%, which the
                        // loop then handles at this level.
                        var nested = SelectTokens(template, tokenpos, length);

                        var kind = new IfThenElseTokenParam();
                        kind.ConditionSection = expression.First;
                        kind.ThenSection = nested.First;

                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.If, kind));
                        // The empty marker left by a swallowed line break is moved from the end of
                        // the then part to the outer token list.
                        if (kind.ThenSection.Last != null && kind.ThenSection.Last.Value.Kind == TokenKind.Text && string.IsNullOrEmpty(kind.ThenSection.Last.Value.Param.ToString()))
                        {
                            kind.ThenSection.RemoveLast();
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%ifdef("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new IfThenElseTokenParam();
                        // %ifdef(X){% is true when X renders as true, t or defined; CheckCondition
                        // tests each kind.
                        kind.ConditionSection = new Condition(ConditionKind.Defined, exp.Item1);

                        // Steps over the rest of the opening tag after the argument; every tag
                        // read with SelectToBrace uses the same +2.
                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.ThenSection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.If, kind));
                        if (kind.ThenSection.Last != null && kind.ThenSection.Last.Value.Kind == TokenKind.Text && string.IsNullOrEmpty(kind.ThenSection.Last.Value.Param.ToString()))
                        {
                            kind.ThenSection.RemoveLast();
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        idepth--;
                        continue;
                    }
                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%ifndef("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new IfThenElseTokenParam();
                        // %ifndef is the negation of %ifdef for the same argument.
                        kind.ConditionSection = new Condition(ConditionKind.Notdefined, exp.Item1);

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.ThenSection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.If, kind));

                        if (kind.ThenSection.Last != null && kind.ThenSection.Last.Value.Kind == TokenKind.Text && string.IsNullOrEmpty(kind.ThenSection.Last.Value.Param.ToString()))
                        {
                            kind.ThenSection.RemoveLast();
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%isempty("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new IfThenElseTokenParam();
                        // %isempty and %notempty test whether the rendered argument is an empty
                        // string.
                        kind.ConditionSection = new Condition(ConditionKind.Empty, exp.Item1);

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.ThenSection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.If, kind));

                        if (kind.ThenSection.Last != null && kind.ThenSection.Last.Value.Kind == TokenKind.Text && string.IsNullOrEmpty(kind.ThenSection.Last.Value.Param.ToString()))
                        {
                            kind.ThenSection.RemoveLast();
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%notempty("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new IfThenElseTokenParam();
                        kind.ConditionSection = new Condition(ConditionKind.NotEmpty, exp.Item1);

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.ThenSection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.If, kind));
                        if (kind.ThenSection.Last != null && kind.ThenSection.Last.Value.Kind == TokenKind.Text && string.IsNullOrEmpty(kind.ThenSection.Last.Value.Param.ToString()))
                        {
                            kind.ThenSection.RemoveLast();
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%ifdefatleastone("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new IfThenElseTokenParam();
                        // %ifdefatleastone takes a Collection.Property argument, tested by the
                        // Definedatleastoneof case of CheckCondition.
                        kind.ConditionSection = new Condition(ConditionKind.Definedatleastoneof, exp.Item1);

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.ThenSection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.If, kind));
                        if (kind.ThenSection.Last != null && kind.ThenSection.Last.Value.Kind == TokenKind.Text && string.IsNullOrEmpty(kind.ThenSection.Last.Value.Param.ToString()))
                        {
                            kind.ThenSection.RemoveLast();
                            tokens.AddLast(new Token(TokenKind.Text, string.Empty));
                        }
                        idepth--;
                        continue;
                    }

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%collection("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new CollectionTokenParam();
                        // %collection(Items){% repeats its body for each item of Items; the name
                        // is stored as written and resolved only when rendering.
                        kind.CollectionName = exp.Item1;

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.CollectionEntrySection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.Collection, kind));
                        idepth--;
                        continue;
                    }

					if (Parser.CheckTokenInPosition(template, ref tokenpos, "%has("))
					{
						idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        // %has and %haveno share the collection parameter type and differ only in
                        // token kind: GenerateText renders the body once when the item count is
                        // above zero or exactly zero.
                        var kind = new CollectionTokenParam();
                        kind.CollectionName = exp.Item1;

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.CollectionEntrySection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.Has, kind));
						idepth--;
						continue;
					}

					if (Parser.CheckTokenInPosition(template, ref tokenpos, "%haveno("))
					{
						idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new CollectionTokenParam();
                        kind.CollectionName = exp.Item1;

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.CollectionEntrySection = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.Haveno, kind));
						idepth--;
						continue;
					}

                    if (Parser.CheckTokenInPosition(template, ref tokenpos, "%list("))
                    {
                        idepth++;
                        var exp = SelectToBrace(template, tokenpos, length);
                        tokenpos = exp.Item2;

                        var kind = new ListTokenParam();
                        // %list(A, B){% takes a comma-separated list of collection names, trimmed
                        // of spaces, and always joins rendered items with a comma.
                        kind.Divider = ",";

                        var cols = exp.Item1.Split(',');
                        foreach (var col in cols)
                            kind.AddCollection(col.Trim());

                        tokenpos += 2;
                        if (template.Length > tokenpos + 1 && template[tokenpos] == '\r' && template[tokenpos + 1] == '\n')
                            tokenpos += 2;

                        var nested = SelectTokens(template, tokenpos, length);

                        kind.ItemTemplate = nested.First;
                        tokenpos = nested.Second;

                        tokens.AddLast(new Token(TokenKind.List, kind));
                        idepth--;
                        continue;
                    }

                    //Обработка свойств.
                    var s = string.Empty;
                    // Any other tag is a property reference: the opening % is skipped, the name
                    // runs to the next %, and that % is skipped too, so %Name% becomes a Variable
                    // token Name. A name with no closing % runs to the end of the text.
                    tokenpos++;
                    while (tokenpos < length && template[tokenpos] != '%')
                    {
                        s += template[tokenpos];
                        tokenpos++;
                    }

                    tokenpos++;
                    tokens.AddLast(new Token(TokenKind.Variable, s));
                    continue;
                }
                text += template[tokenpos];
                tokenpos++;
            }
            // Text after the last tag is kept as a final token.
            if (!string.IsNullOrEmpty(text))
            {
                tokens.AddLast(new Token(TokenKind.Text, text));
            }
            // For a nested call the position is just past the closing tag, or at an else tag; for
            // the top level it is normally length.
            return new Pair<LinkedList<Token>, int>(tokens, tokenpos);
        }

        #endregion

        #region Обработка


        /// <summary>
        /// Обработка входных данных по описанным в шаблоне правилам.
        /// </summary>
        /// <param name="template">
        /// Входной шаблон.
        /// </param>
        /// <returns>Результат обработки.</returns>
        public string Preprocess(string template)
        {
            // Rendering entry point: tokenize, render against the current call stack, then apply
            // the final pass. It is re-entered during rendering for collection names, conditions
            // and %eval{%, so all of those see the same context.
            var tokens = SelectTokens(template, 0, template.Length);
            string text = GenerateText(tokens.First);
            return RunTransformations(text);
        }

        private static string RunTransformations(string text)
        {
            // Returns its input as is.
            return text;
        }


        private string GenerateText(IEnumerable<Token> innerFormat)
        {
            string text = string.Empty;

            // A null list renders as an empty string, which covers an If without an else part.
            if (innerFormat == null)
                return text;

            foreach (var token in innerFormat)
            {
                switch (token.Kind)
                {
                    // Case and XML tags render their body first and then transform the whole
                    // result; ToLower and ToUpper use the current culture.
                    case TokenKind.Lower:
                        var lowerString = GenerateText((LinkedList<Token>)token.Param);
                        text += lowerString.ToLower();
                        break;
                    case TokenKind.Upper:
                        var upperString = GenerateText((LinkedList<Token>)token.Param);
                        text += upperString.ToUpper();
						break;
                    case TokenKind.ToXml:
                        var str = GenerateText((LinkedList<Token>)token.Param);
                        text += ConvertToXml(str);
                        break;
                    case TokenKind.Inline:
                		// %inline{%path%}% writes no text. Its body renders to a property path of
                		// a source node; the current level comes from the call stack, and the
                		// repository node at MakeCollectionPath of that level lists its
                		// sub-collections. For each sub-collection name, every item under the
                		// source's child of that name is cloned into the level's child of that
                		// name unless a structurally equal item is already there.
                		var s1 = GenerateText((LinkedList<Token>)token.Param);
                		var pt = BuildContext();
						IRegistryKey prop = this.GetProperty(s1);
						IRegistryKey level = this.GetProperty(pt);
						var s = MakeCollectionPath(pt);
						var src = Template.Repository.GetKey(s);
						int count0 = src.NodesCount;
						for (int i = 0; i < count0; ++i)
						{
							var node1 = src.QueryNode(i);
							var node = prop.QueryNode(node1.Name);
							var dst = level.QueryNode(node1.Name);
							int k = node.NodesCount;
							for (int j = 0; j < k; ++j)
							{
								var src1 = node.QueryNode(j);
								if (!FindMatch(src1, dst))
								MakeClone(src1, dst);
						}
						}
						break;
                    case TokenKind.Restore:
                		// %restore{%path%}% reverses the inline step for the same source: for each
                		// source item it deletes the first structurally equal item from the
                		// matching collection of the current level, so at most one deletion per
                		// source item.
                		var s2 = GenerateText((LinkedList<Token>)token.Param);
                		var pt1 = BuildContext();
                		IRegistryKey prop1 = this.GetProperty(s2);
                		IRegistryKey level1 = this.GetProperty(pt1);
						var s3 = MakeCollectionPath(pt1);
                		var src2 = Template.Repository.GetKey(s3);
                		int count1 = src2.NodesCount;
                		for (int i = 0; i < count1; ++i)
                		{
							var node1 = src2.QueryNode(i);
							var node = prop1.QueryNode(node1.Name);
							var dst = level1.QueryNode(node1.Name);
							int k = node.NodesCount;
							for (int j = 0; j < k; ++j)
							{
								var src1 = node.QueryNode(j);
								int l;
								if ((l=IndexOf(src1, dst))>-1)
								dst.DeleteNodeAt(l);
                			}
                		}
						break;
                    case TokenKind.ToCamel:
                        var str1 = GenerateText((LinkedList<Token>)token.Param);
                        text += ConvertToCamelCase(str1);
                        break;
                    case TokenKind.Eval:
                        // %eval{% renders its body, wraps it in percent signs if it has none, and
                        // renders the result again as a template; a body rendering to Title
                        // becomes %Title% and then that property's value.
                        var str2 = GenerateText((LinkedList<Token>)token.Param);
                        text += Preprocess(Update(str2));
                        break;
                    case TokenKind.Asis:
                        // %asis{% emits its body as template source again instead of rendering it.
                        text += GenerateCode((LinkedList<Token>)token.Param);
                        break;
                    case TokenKind.Text:
                        text += (string)token.Param;
                        break;
                    case TokenKind.Variable:
                        // Variables resolve relative to the context built from the call stack at
                        // this moment.
                        text += EvaluateProperty((string) token.Param);
                        break;
                    case TokenKind.If:
                        var i1 = (IfThenElseTokenParam) token.Param;
                        // The condition is evaluated at render time, so the same token tree can
                        // render differently for each collection item.
                        if (CheckCondition(i1.ConditionSection))
                        {
                            text += GenerateText(i1.ThenSection);
                        }
                        else
                        {
                            text += GenerateText(i1.ElseSection);
                        }
                        break;
					case TokenKind.Has:
						{var prm = (CollectionTokenParam)token.Param;
						// Count is read with the collection pushed, so EvaluateProperty counts the
						// children of the collection's own node; a count that does not parse as an
						// integer becomes 0.
						Push(Preprocess(prm.CollectionName));
						var countString = EvaluateProperty("Count");
						Pop();
						int count;
						int.TryParse(countString, out count);
						if (count>0)
						{
							text += GenerateText(prm.CollectionEntrySection);
						}
						break;}
					case TokenKind.Haveno:
						{var prm = (CollectionTokenParam)token.Param;
						Push(Preprocess(prm.CollectionName));
						var countString = EvaluateProperty("Count");
						Pop();
						int count;
						int.TryParse(countString, out count);
						if (count==0)
						{
							text += GenerateText(prm.CollectionEntrySection);
						}
						break;}

					case TokenKind.Collection:
                        {var prm = (CollectionTokenParam) token.Param;
                        // The count uses the preprocessed name, but each item is pushed under the
                        // name as written: for Items with three nodes the body renders with
                        // Items[0], Items[1] and Items[2] appended to the context in turn.
                        Push(Preprocess(prm.CollectionName));
                        var countString = EvaluateProperty("Count");
                        Pop();
                        int count;
                        int.TryParse(countString, out count);
                        for (int i = 0; i < count; ++i)
                        {
                            Push(prm.CollectionName + '[' + i.ToString() + ']');
                            text += GenerateText(prm.CollectionEntrySection);
                            Pop();
                        }
                        break;}

                    case TokenKind.List:
                        {var prm = (ListTokenParam)token.Param;

                        // Items of all listed collections are rendered in order into one string
                        // with the divider placed only between items: collections A with two items
                        // and B with one give x,y,z.
                        string part = "";
                        int divider = 0;
                        
                        for (int i = 0; i < prm.CollectionsCount; ++i)
                        {
                            var colName = prm.QueryCollectionAt(i);
                            Push(Preprocess(colName));
                            var countString = EvaluateProperty("Count");
                            Pop();
                            int count;
                            int.TryParse(countString, out count);
                            for (int j = 0; j < count; ++j)
                            {
                                Push(colName + '[' + j.ToString() + ']');
                                if (divider > 0) part += prm.Divider;
                                part += GenerateText(prm.ItemTemplate);
                                ++divider;
                                Pop();
                            }
                        }
                        text += part;
                        break;}
                }
            }
            return text;
        }


        /// <summary>
        /// Maps a data path to the repository path that describes its collections: dots become
        /// backslashes and each [n] becomes \Collections after its name. Main[0] gives
        /// Main\Collections, and Main[0].Items[1] gives Main\Collections\Items\Collections after
        /// two recursive passes; a path without brackets is only converted.
        /// </summary>
        private static string MakeCollectionPath(string instance)
        {
            var i1 = instance.IndexOf('[');
            var i2 = instance.IndexOf(']');
            
            if (i2 > i1)
            {
                i2++;
                return MakeCollectionPath(instance.Substring(0, i1).Replace('.', '\\') + "\\Collections" +
                                          instance.Substring(i2).Replace('.', '\\'));
            }
            return instance.Replace('.', '\\');
        }
		
        /// <summary>
        /// TextInfo.ToTitleCase leaves words that are entirely upper case unchanged, so "XML file"
        /// becomes "XMLFile".
        /// </summary>
        private static string ConvertToCamelCase(string innerText)
        {
            // Each word is title-cased, then spaces, dots and colons are removed: "my item.x"
            // becomes "MyItemX".
            innerText = FTextInfo.ToTitleCase(innerText);

            return innerText.Replace(" ", "").Replace(".", "").Replace(":", "");
        }

        /// <summary>
        /// Turns a token list back into template source for %asis{%. Lower, Upper, ToXml, Asis,
        /// Text, Variable, If and Collection are written out; every other kind, such as Eval, Has,
        /// List or CamelCase, produces nothing. A literal percent parsed from %% comes back as a
        /// single %.
        /// </summary>
        private static string GenerateCode(IEnumerable<Token> l)
        {
            string s = string.Empty;
            foreach (var t in l)
            {
                switch (t.Kind)
                {
                    case TokenKind.Lower:
                        s += "%lower{%";
                        s += GenerateCode((LinkedList<Token>)t.Param);
                        s += "%}%";
                        break;

                    case TokenKind.Upper:
                        s += "%upper{%";
                        s += GenerateCode((LinkedList<Token>)t.Param);
                        s += "%}%";
                        break;

                    case TokenKind.ToXml:
                        s += "%toxml{%";
                        s += GenerateCode((LinkedList<Token>)t.Param);
                        s += "%}%";
                        break;

                    case TokenKind.Asis:
                        s += "%asis{%";
                        s += GenerateCode((LinkedList<Token>)t.Param);
                        s += "%}%";
                        break;

                    case TokenKind.Text:
                        s += (string)t.Param;
                        break;

                    case TokenKind.Variable:
                        s += "%" + (string) t.Param + "%";
                        break;

                    case TokenKind.If:
                        var t1 = (IfThenElseTokenParam)t.Param;
                        // The if form is rebuilt with the text from ConditionToString between the
                        // parentheses, and an else part only when it holds tokens.
                        s += "%if(";
                        s += ConditionToString(t1.ConditionSection);
                        s += "){%";
                        s += GenerateCode(t1.ThenSection);
                        if (t1.ElseSection != null && t1.ElseSection.Count > 0)
                        {
                            s += "%}else{%";
                            s += GenerateCode(t1.ElseSection);
                        }
                        s += "%}%";
                        break;

                    case TokenKind.Collection:
                        var prm = (CollectionTokenParam)t.Param;
                        s += "%collection(";
                        s += prm.CollectionName;
                        s += "){%";
                        s += GenerateCode(prm.CollectionEntrySection);
                        s += "%}%";
                        break;
                }
            }

            return s;
        }

        private static string ConditionToString(Condition c)
        {
            // Returns an empty string for any condition.
            return string.Empty;
        }

        private bool CheckCondition(Condition cond)
        {
            // Each operand is wrapped in percent signs when it has none and then rendered, so a
            // bare name is read as a property while text with its own % tags is expanded as a
            // template. Equality compares the rendered strings exactly; the ordering kinds compare
            // them as numbers.
            switch (cond.Kind)
            {
                // Not, Or, And, Defined and Notdefined test truth with IsTrue, so only true, t or
                // defined in any case count as true; Or and And short-circuit on the left operand.
                case ConditionKind.Not:
                    return !IsTrue(Preprocess(Update(cond.LValue)));

                case ConditionKind.Or:
                    return IsTrue(Preprocess(Update(cond.LValue))) || IsTrue(Preprocess(Update(cond.RValue)));

                case ConditionKind.And:
                    return IsTrue(Preprocess(Update(cond.LValue))) && IsTrue(Preprocess(Update(cond.RValue)));

                case ConditionKind.Equality:
                    return Preprocess(Update(cond.LValue)) == Preprocess(Update(cond.RValue));

                // Non-numeric text compares as 0, so Count>abc behaves like Count>0.
                case ConditionKind.Greater:
                    return TryCastToDouble(Preprocess(Update(cond.LValue))) > TryCastToDouble(Preprocess(Update(cond.RValue)));

                case ConditionKind.GreaterOrEqual:
                    return TryCastToDouble(Preprocess(Update(cond.LValue))) >= TryCastToDouble(Preprocess(Update(cond.RValue)));

                case ConditionKind.Less:
                    return TryCastToDouble(Preprocess(Update(cond.LValue))) < TryCastToDouble(Preprocess(Update(cond.RValue)));

                case ConditionKind.LessOrEqual:
                    return TryCastToDouble(Preprocess(Update(cond.LValue))) <= TryCastToDouble(Preprocess(Update(cond.RValue)));

                case ConditionKind.Inequality:
                    var lv = Preprocess(Update(cond.LValue));
                    // With an empty right side the operand is not rendered, because wrapping would
                    // turn it into %% and that renders as a single %; the left value is compared
                    // with the right value itself, so Name!= is true whenever Name is non-empty.
                    return !string.IsNullOrEmpty(cond.RValue) ? lv != Preprocess(Update(cond.RValue)) : lv != cond.RValue;

                case ConditionKind.Defined:
                    return IsTrue(Preprocess(Update(cond.LValue)));

                case ConditionKind.Notdefined:
                    return !IsTrue(Preprocess(Update(cond.LValue)));

                case ConditionKind.Empty:
                    return string.IsNullOrEmpty(Preprocess(Update(cond.LValue)));

                case ConditionKind.NotEmpty:
                    return !string.IsNullOrEmpty(Preprocess(Update(cond.LValue)));

                case ConditionKind.Definedatleastoneof:
                    {
                        // "Coll.Prop" is true when any item of Main[0].Coll has a true Prop. With no
                        // dot, the single property is tested instead.
                        var dot = cond.LValue.LastIndexOf('.');
                        if (dot != -1)
                        {
                            var collection = cond.LValue.Substring(0, dot);
                            var output = GetProperty("Main[0]."+collection);
                            var count = output!=null? output.NodesCount : 0;

                            // propName keeps the leading dot, so for Items.Enabled the tested
                            // paths are Main[0].Items[0].Enabled, Main[0].Items[1].Enabled and so
                            // on; a missing collection has a count of 0 and gives false.
                            var propName = cond.LValue.Substring(dot);
                            for (var i = 0; i < count; ++i)
                            {
                                var subName = collection + '[' + i.ToString() + ']' + propName;
                                if (IsTrue(Preprocess("%Main[0]." + subName + '%')))
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                        return IsTrue(Preprocess('%' + cond.LValue + '%'));
                    }
                default:
                    // Condition kinds not listed are false.
                    return false;
            }
        }


        /// <summary>
        /// double.TryParse uses the current culture; any text it rejects, including an empty
        /// string, counts as 0.
        /// </summary>
        private static double TryCastToDouble(string expr)
        {
            double result;
            return double.TryParse(expr, out result) ? result : 0.0;
        }

        /// <summary>
        /// Case-insensitive match against true, t or defined; anything else, including null, is
        /// false.
        /// </summary>
        internal static bool IsTrue(string p)
        {
            return string.Compare(p, "true", true) == 0 || string.Compare(p, "t", true) == 0 || string.Compare(p, "defined", true) == 0;
        }

        /// <summary>
        /// Used for the Condition entries of folders and files: an empty condition always passes,
        /// and any other is rendered as a template and handed to BooleanEvaluator.
        /// </summary>
        internal bool CheckCondition(string cond)
        {
            if(string.IsNullOrEmpty(cond))
                return true;
            
            var s = Preprocess(cond);
            return BooleanEvaluator.Evaluate(s);
        }


        internal string GetFileName(string fileName, string contentFile)
        {
            // The name template is rendered, one <...> segment is cut out when it does not start
            // the name, remaining angle brackets are removed, and the template file's extension is
            // appended when the name's differs. With content Form.cs, Main<x> gives Main and then
            // Main.cs, while <Name>.cs keeps its text and gives Name.cs.
            var s1 = Preprocess(fileName);

            var ext = Path.GetExtension(contentFile);

            var start = s1.IndexOf("<", StringComparison.Ordinal);
            var end = s1.IndexOf(">", StringComparison.Ordinal);
            
            if (end > start && start > 0)
            {
                s1 = s1.Substring(0, start) + s1.Substring(end + 1);
            }

            s1 = s1.Replace("<", "").Replace(">", "");

            return Path.GetExtension(s1)!=ext ? s1 + ext : s1;
        }


        /// <summary>
        /// Removes the newest context entry; each Pop must follow a matching Push, and on an empty
        /// stack RemoveAt throws.
        /// </summary>
        private void Pop()
        {
            FCallStack.RemoveAt(FCallStack.Count - 1);
        }


        /// <summary>
        /// Resolves a %name% variable against the stack context. now() gives the local time in the
        /// current culture's default format. Count gives the child count of the context node
        /// itself, which is how collection tags count items; if that node is missing it falls
        /// through to a normal lookup. Everything else is rendered as %name% by the context
        /// overload of Preprocess.
        /// </summary>
        private string EvaluateProperty(string p)
        {
            switch (p)
            {
                case "now()":
                    return DateTime.Now.ToString();
                case "Count":
                    {
                        var level = GetProperty(BuildContext());
                        if (level != null) 
                            return level.NodesCount.ToString();
                        break;
                    }
            }
            return Preprocess(BuildContext(), '%' + p + '%'); 
        }

        /// <summary>
        /// Скомпоновать путь из текущего стека обработки.
        /// </summary>
        /// <returns>Путь к текущему свойству.</returns>
        public string BuildContext()
        {
            // Joins stack entries with dots. An entry starting with Main[0]. is absolute and
            // replaces what came before: the stack Main[0], Items[1] gives Main[0].Items[1], while
            // pushing Main[0].Other on top gives Main[0].Other. An empty stack gives an empty
            // path.
            string result = string.Empty;
            foreach (var s in FCallStack)
            {
                if (s.StartsWith("Main[0]."))
                   result = '.' + s;
                else
                   result += '.' + s;
            }
            return !string.IsNullOrEmpty(result) ? result.Substring(1) : string.Empty;
        }

        /// <summary>
        /// Rebuilds the dotted path of prop relative to level by walking parents upward and turning
        /// numeric names into [n]: for the chain Main, 0, Items, 1 below level it builds
        /// .Main[0].Items[1] and drops the first dot. level must be an ancestor of prop; when prop
        /// is a direct child of level the result is empty.
        /// </summary>
        public static string BuildContext(IRegistryKey level, IRegistryKey prop)
        {
        	IRegistryKey prop1 = prop;
        	if (prop.Parent!=level)
        	{
        		var result = new StringBuilder();
        		do
        		{
        			if (int.TryParse(prop1.Name, out var id))
        			{
        				result.Insert(0, '[' + prop1.Name + ']');
					}
					else
					{
        				result.Insert(0, prop1.Name);
        				result.Insert(0, '.');
					}
        			prop1 = prop1.Parent;
				}
        		while (prop1 != level);

        		return result.ToString(1, result.Length-1);
        	}
            return string.Empty;
        }


        /// <summary>
        /// Appends a context entry: a name such as Items, an indexed name such as Items[2], or an
        /// absolute path starting with Main[0].; BuildContext decides how each one joins.
        /// </summary>
        private void Push(string p)
        {
            FCallStack.Add(p);
        }

        /// <summary>
        /// Рекурсивная разрешение свойств в выходных файлах. 
        /// Выражения рекурсивного разрешения всегда заключаются в знаки процента и,
        /// в отличии от выражений где применяется императивная подстановка - %{...}%, 
        /// не содержат фигурных скобочек. В этих выражениях первым разрешаются имена 
        /// функций, потом - имена свойств.
        /// 
        /// Список настраиваемых функций:
        /// <islast()> - Текущий объект является последним, если True.
        /// <isfirst()> - Текущий объект является первым, если True.
        /// <id()> - Возвращает идентификатор текущего объекта.
        /// <now()> - Возвращает текущее время.
        /// </summary>
        /// <param name="key">Свойство генератора.</param>
        /// <param name="p">Исходная строка.</param>
        /// <returns>Обработанная строка.</returns>
        public string Preprocess(IRegistryKey key, string p)
        {
            // Only the first %...% pair is handled per call; after replacing it the method calls
            // itself on the new string, so replacement repeats until no pair is left and a
            // substituted value that itself contains a pair is expanded too. Function names are
            // matched exactly before property names.
            int i1 = p.IndexOf('%');
            if (i1 != -1)
            {
                var i2 = p.IndexOf('%', i1 + 1);
                if (i2 != -1)
                {
                    var ss = p.Substring(i1 + 1, i2 - i1 - 1);
                    switch (ss)
                    {
                        case "asis{":
                            {
                                // asis{ ends processing: the text between this tag and the last
                                // %}% in the string is returned, and anything before or after is
                                // dropped.
                                var j = p.LastIndexOf("%}%", StringComparison.Ordinal);
                                return p.Substring(i2+1, j - i2 - 1);
                            }
                        case "now()":
                            {
                                var s = DateTime.Now.ToString();
                                // Further replacements continue in the string overload, with the
                                // key's path relative to the root as context.
                                var c = BuildContext(FTemplateData, key);
                                return Preprocess(c, p.Substring(0, i1) + s + p.Substring(i2 + 1));
                            }
                        case "id()":
                            {
                                // id() is the name of the nearest ancestor, or the key itself,
                                // whose name is a number, that is the item's index in its
                                // collection. When the tag is the whole string that index is
                                // returned directly; otherwise it is spliced in and the rest is
                                // processed.
                                var o = FallbackToCollection(key);
                                var s = o.Name;
                                var prefix = p.Substring(0, i1);
                                var suffix = p.Substring(i2 + 1);
                                bool doResult;
                                if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix))
                                    doResult = true;
                                else
                                    doResult = false;

                                if(doResult)
                                {
                                    return s;
                                }
                                var c = BuildContext(FTemplateData, key);
                                return Preprocess(c, prefix + s + suffix);
                            }
                        case "islast()":
                            {
                                var o = FallbackToCollection(key);
                                // islast() and isfirst() compare that item with the last or first
                                // child of its collection and insert True or False.
                                var s = o.Parent.QueryNode(o.Parent.NodesCount - 1) == o ? "True" : "False";
                                var c = BuildContext(FTemplateData, key);
                                return Preprocess(c, p.Substring(0, i1) + s + p.Substring(i2 + 1));
                            }
                        case "isfirst()":
                            {
                                var o = FallbackToCollection(key);
                                var s = o.Parent.QueryNode(0) == o ? "True" : "False";
                                var c = BuildContext(FTemplateData, key);
                                return Preprocess(c, p.Substring(0, i1) + s + p.Substring(i2 + 1));
                            }
                    }
                    // Any other name is a property path resolved by Eval from the key's context
                    // outward.
                    var ctx = BuildContext(FTemplateData, key);
                    var expr = Eval(ctx, ss);
                    return Preprocess(ctx, p.Substring(0, i1) + expr + p.Substring(i2 + 1));
                }
            }
            return p;
        }


        /// <summary>
        /// Рекурсивная разрешение свойств в выходных файлах. 
        /// Выражения рекурсивного разрешения всегда заключаются в знаки процента и,
        /// в отличии от выражений где применяется императивная подстановка - %{...}%, 
        /// не содержат фигурных скобочек. В этих выражениях первым разрешаются имена 
        /// функций, потом - имена свойств.
        /// 
        /// Список настраиваемых функций:
        /// <islast()> - Текущий объект является последним, если True.
        /// <isfirst()> - Текущий объект является первым, если True.
        /// <id()> - Возвращает идентификатор текущего объекта.
        /// <now()> - Возвращает текущее время.
        /// </summary>
        /// <param name="context">текущий контекст.</param>
        /// <param name="p">Исходная строка.</param>
        /// <returns>Обработанная строка.</returns>
        public string Preprocess(string context, string p)
        {
            // Same tag handling as the key overload, but the context is a dotted path and the
            // collection item for id(), islast() and isfirst() is found through
            // GetCollectionProperty.
            int i1 = p.IndexOf('%');
            if (i1 != -1)
            {
                var i2 = p.IndexOf('%', i1 + 1);
                if (i2 != -1)
                {
                    var ss = p.Substring(i1 + 1, i2 - i1 - 1);
                    switch (ss)
                    {
                        case "asis{":
                            {
                                var j = p.LastIndexOf("%}%", StringComparison.Ordinal);
                                return p.Substring(i2 + 1, j - i2 - 1);
                            }
                        case "now()":
                            {
                                var s = DateTime.Now.ToString();
                                return Preprocess(context, p.Substring(0, i1) + s + p.Substring(i2 + 1));
                            }
                        case "id()":
                            {
                                var o = GetCollectionProperty(context);
                                var s = o.Name;
                                var prefix = p.Substring(0, i1);
                                var suffix = p.Substring(i2 + 1);
                                bool doResult;
                                if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix))
                                    doResult = true;
                                else
                                    doResult = false;

                                if (doResult)
                                {
                                    return s;
                                }
                                return Preprocess(context, prefix + s + suffix);
                            }
                        case "islast()":
                            {
                                var o = GetCollectionProperty(context);
                                var s = o.Parent.QueryNode(o.Parent.NodesCount - 1) == o ? "True" : "False";
                                return Preprocess(context, p.Substring(0, i1) + s + p.Substring(i2 + 1));
                            }
                        case "isfirst()":
                            {
                                var o = GetCollectionProperty(context);
                                var s = o.Parent.QueryNode(0) == o ? "True" : "False";
                                return Preprocess(context, p.Substring(0, i1) + s + p.Substring(i2 + 1));
                            }
                    }
                    // Eval searches outward from the context, and unresolved names come back
                    // unchanged, so %Unknown% turns into the plain text Unknown.
                    var expr = Eval(context, ss);
                    return Preprocess(context, p.Substring(0, i1) + expr + p.Substring(i2 + 1));
                }
            }
            return p;
        }

        public IRegistryKey GetCollectionProperty(string context)
        {
            // Looks the context path up and walks to the nearest numerically named key, the
            // collection item that owns the property.
            var key = GetProperty(context);
            return FallbackToCollection(key);
        }

        public static IRegistryKey FallbackToCollection(IRegistryKey key)
        {

            // Returns the key itself when its name parses as an integer, otherwise repeats the
            // test on its parent: for a Name key under Items, 1, it returns node 1.
            return int.TryParse(key.Name, out var t) ? key : FallbackToCollection(key.Parent);
        }

        private static string ContextOf(string p)
        {
            // Drops the last dotted segment: Main[0].Items[1].Name gives Main[0].Items[1], and
            // Main[0], having no dot, gives an empty string.
            var i = p.LastIndexOf('.');
            return i != -1 ? p.Substring(0, i) : string.Empty;
        }

        private string Eval(string context, string s)
        {
            // Looks s up under the context, then under each shorter context, then at the root, so
            // a name inside a collection item falls back to properties of enclosing items. For
            // context Main[0].Items[1] and ProjectName it tries Main[0].Items[1].ProjectName, then
            // Main[0].ProjectName, then ProjectName; if nothing matches, s comes back unchanged.
            string newContext;
            if (!string.IsNullOrEmpty(context))
                newContext = context + '.' + s;
            else
                newContext = s;

            if (PropertyExists(newContext))
                return Eval(newContext);

            // A path ending in .Count that is not a stored property gives the child count of the
            // collection it names, or 0 when absent; removing 6 characters drops .Count, so
            // Main[0].Items.Count counts Main[0].Items.
            if (newContext.EndsWith(".Count"))
            {
                var colName = newContext.Remove(newContext.Length - 6);
                var key = GetProperty(colName);
                return key != null ? key.NodesCount.ToString()
                                                  : "0";
            }

            context = ContextOf(context);
            if (!string.IsNullOrEmpty(context))
                return Eval(context, s);
                
            return PropertyExists(s) ? Eval(s) : s;// do not touch unrecognized properties.
        }

        public string Eval(string p)
        {
            // Returns the stored value at p, or p itself when the path does not exist. A property
            // whose AutoRefresh subkey is true is recomputed on every read: its first value is
            // saved under Pattern, and each read renders Pattern in the context of the property's
            // parent path and stores the result as the new value.
            var prop = GetProperty(p);
            if (prop == null)
                return p;

            if (SubKeyValue.ToBool(prop, "AutoRefresh"))
            {
                if(!prop.IsNodeExists("Pattern"))
                    prop.SetSubKey("Pattern", prop.Value);
                prop.SetKey(Preprocess(ContextOf(p), SubKeyValue.ToString(prop, "Pattern")));
            }
            return KeyValue.ToString(prop);
        }

        internal int EvalInt32(string p)
        {
            var ret = Eval(p);
            // Convert.ToInt32 throws FormatException when the value is not a whole number,
            // including when the path is missing and the path text itself comes back.
            return Convert.ToInt32(ret);
        }
        internal bool EvalBool(string p)
        {
            var ret = Eval(p);
            // Only the exact text True counts; true or t give false here, unlike IsTrue.
            return ret == "True";
        }


        private void GenerateFile(string pathToFile, string contentFile, string enc, ILoggingStream log)
        {
            // Renders a template file into a new output file. The template is read in code page
            // 1251 and the result written in the encoding named by enc; a missing template is
            // logged and skipped, and a write failure is logged with the exception instead of
            // being thrown.
            log.RegisterMessage(Severity.Trace, "Запись: " + pathToFile);

            // Encoding.GetEncoding throws for an unknown name, before any file is touched.
            var fileenc = Encoding.GetEncoding(enc);

            //Extract template from templates folder.
            contentFile = contentFile.Replace(@"\\", @"\");
            if(!File.Exists(contentFile))
            {
                log.RegisterMessage(Severity.Error, "[ERROR] Не найден файл-шаблон " + contentFile + ". Ошибка в описателе шаблона?");
                return;
            }

            var contentText = File.ReadAllText(contentFile, Encoding.GetEncoding(1251));
            var outputData = Preprocess(contentText);

            try
            {
                File.WriteAllText(pathToFile, outputData, fileenc);
            }
            catch (Exception ex)
            {
                log.RegisterMessage(Severity.Error, "[ERROR] Не удалось записать файл: " + pathToFile + ". Details:" + ex);
            }
        }

        private void UpdateFile(string pathToFile, string contentFile, string enc, ILoggingStream log)
        {
            // Regenerates an existing output file while keeping its manual sections: the template
            // is rendered as in GenerateFile, and if the target exists Update copies its manual
            // blocks into the new text by position. A missing template returns silently, and write
            // errors reach the caller.
            log.RegisterMessage(Severity.Trace, "Запись: " + pathToFile);
            var fileenc = Encoding.GetEncoding(enc);

            //Extract template from templates folder.
            if (!File.Exists(contentFile))
                return;

            var contentText = File.ReadAllText(contentFile, Encoding.GetEncoding(1251));
            var outputData = Preprocess(contentText);

            if (File.Exists(pathToFile))
            {
                var updateData = File.ReadAllText(pathToFile, fileenc);
                outputData = Update(outputData, updateData);
            }

            File.WriteAllText(pathToFile, outputData, fileenc);
        }


        private static List<TextSection> MakeBlocks(string text)
        {
            // Splits text into sections at lines holding the markers -manual-> and <-manual-. Each
            // cut is made at the newline before the marker, so a marker's line starts the next
            // section. Text before an opening marker line is ordinary; the section from that line
            // to the closing marker's line is flagged IsMeta and holds the opening marker line and
            // the manual text.
            var sections = new List<TextSection>();
            var i = 0;
            var j = 0;
            var n = text.Length;
            while (i < n)
            {
                // A marker is recognised only when at least one character follows its nine
                // characters.
                if (i + 9 < n)
                {
                    var substr = text.Substring(i, 9);
                    switch (substr)
                    {
                        case "-manual->":
                            {
                                var j1 = i;
                                while (text[j1] != '\n' && j1>0) --j1;
                                // When the marker's line starts where the previous section ended,
                                // no empty section is made and the scan just moves on.
                                if (j1 != j)
                                {
                                    var s = new TextSection();
                                    s.IsMeta = false;
                                    s.Block = text.Substring(j, j1 - j);
                                    sections.Add(s);
                                    j = j1;
                                    i += 9;
                                }
                                break;
                            }
                        case "<-manual-":
                            {
                                var j1 = i;
                                while (text[j1] != '\n' && j1>0) --j1;
                                if (j1 != j)
                                {
                                    var s = new TextSection();
                                    s.IsMeta = true;
                                    s.Block = text.Substring(j, j1 - j);
                                    sections.Add(s);
                                    j = j1;
                                    i += 9;
                                }
                                break;
                            }
                    }
                }
                i++;
            }
            // Whatever follows the last cut, including the closing marker's line, is an ordinary
            // section.
            if (j < n)
            {
                var s = new TextSection();
                s.IsMeta = false;
                s.Block = text.Substring(j, n - j);
                sections.Add(s);
            }
            return sections;
        }

        public static string Update(string text, string updated)
        {
            // Merges by section position: each IsMeta section of the new text is replaced with the
            // section at the same index in the old text, whatever that section is. New [gen,
            // manual, gen] with old [gen', manual', gen'] gives gen + manual' + gen, so both texts
            // must keep the same marker layout for the blocks to line up.
            var sections = MakeBlocks(text);
            var upsctions = MakeBlocks(updated);
            
            int n = sections.Count;
            int i = 0;
            var u = new StringBuilder("", text.Length);
            while (i < n)
            {
                if (sections[i].IsMeta && i < upsctions.Count)
                {
                    sections[i].Block = upsctions[i].Block;
                }
                u.Append(sections[i].Block);
                i++;
            }
            return u.ToString();
        }


        /// <summary>
        /// Генерация решения.
        /// </summary>
        /// <param name="log">Журнал диагностики.</param>
        /// <returns>Имя файла с определениями решения.</returns>
        public string GenerateSolution(ILoggingStream log)
        {
            //Get project path.
            var path = Preprocess(string.Empty, "%System[0].OutputFolder%");
            // The project name also names the saved settings file; an empty name falls back to
            // settings, giving settings.xgproj in the output folder.
            var sln = Preprocess("%Main[0].ProjectName%");

            //Save generation parameters.
            if(string.IsNullOrEmpty(sln))
                sln = "settings";
            // Settings are written before views are added, so the saved file holds no view
            // subkeys.
            WriteProjectFile(path + '\\' + sln + ".xgproj", log);

            var cls = Template.Repository.QueryNode("Main");

            log.RegisterMessage(Severity.Trace, "Генерация представлений");

            // Views exist only for the run: UpdateViews adds them to each Main item, the stack is
            // seeded with Main[0] so top-level lookups resolve there, and ClearViews removes them
            // afterwards.
            UpdateViews(cls, FTemplateData.QueryNode("Main"));
            Push("Main[0]");
            Generate("Main[0]", path, cls, log);
            Pop();

            log.RegisterMessage(Severity.Trace, "Очистка представлений");
            ClearViews(cls, FTemplateData.QueryNode("Main"));

            return sln;
        }


        private static void UpdateViews(IRegistryKey main, IRegistryKey data)
        {
            // For each entry under the repository node's Views, adds a view subkey of that name to
            // every data item. The entry's value merged turns on duplicate removal, and its
            // Selector subkey lists collection selectors separated by semicolons. A null
            // repository node or data node does nothing.
            if (main == null || data == null)
                return;

            var views = main.QueryNode("Views");
            if (views != null)
            {
                var n = views.NodesCount;
                for (var i = 0; i < n; ++i)
                {
                    var item = views.QueryNode(i);
                    var part = item.Name;
                    var isMerged = KeyValue.ToString(item) == "merged";

                    var selector = SubKeyValue.ToString(item, "Selector");
                    var vws = selector.Split(';');
                    var ni = data.NodesCount;

                    for (int j = 0; j < ni; ++j)
                    {
                        var localdata = data.QueryNode(j);
                        CreateView(part, isMerged, localdata, vws);
                    }
                }
            }
        }


        private static void ClearViews(IRegistryKey main, IRegistryKey data)
        {
            // Deletes, by the same view names, the subkeys that UpdateViews added to every data
            // item.
            if (main == null || data == null)
                return;

            var views = main.QueryNode("Views");
            if (views != null)
            {
                var n = views.NodesCount;
                for (var i = 0; i < n; ++i)
                {
                    var item = views.QueryNode(i);
                    var part = item.Name;

                    var ni = data.NodesCount;
                    for (int j = 0; j < ni; ++j)
                    {
                        var localdata = data.QueryNode(j);
                        localdata.DeleteKey(part);
                    }
                }
            }
        }

        private static void CreateView(string name, bool isMerged, IRegistryKey instance, IEnumerable<string> selectors)
        {
            // Rebuilds one view from scratch: the old subkey is removed, then each selector adds
            // its items in order. A selector such as Items where !Hidden keeps only items whose
            // Hidden flag is not true. In merged mode an item structurally equal to one already in
            // the view is skipped; otherwise every selected item is cloned.
            instance.DeleteKey(name);
            var top = instance.GetOrCreateSubKey(name);
            var ki = new List<IRegistryKey>();
            foreach (var v1 in selectors)
            {
                var j = v1.IndexOf(" where");
                if (j > 0)
                {
                    var col = v1.Substring(0, j);
                    // The condition is whatever follows the six characters of " where", trimmed
                    // later by CheckWhere.
                    var cond = v1.Substring(j+6);
                    var tmpc = QueryCollectionInstances(col, instance);

                    foreach (var tmmo in tmpc.Where(tmmo => CheckWhere(tmmo, cond)))
                        ki.Add(tmmo);
                }
                else ki.AddRange(QueryCollectionInstances(v1, instance));
            }

            if (isMerged)
            {
                foreach (var key in ki)
                {
                    if (!FindMatch(key, top))
                        MakeClone(key, top);
                }
            }
            else
            {
                foreach (var key in ki)
                    MakeClone(key, top);
            }
        }

        private static bool CheckWhere(IRegistryKey inst, string condition)
        {
            // Each leading ! inverts the test once, so !!Flag equals Flag; the remaining name is
            // read as a boolean subkey of the item.
            condition = condition.Trim();
            if (condition.StartsWith("!"))
                return !CheckWhere(inst, condition.Substring(1));
            
            return SubKeyValue.ToBool(inst, condition);
        }


        private static bool FindMatch(IRegistryKey key, IRegistryKey view)
        {
            // True when the view already has a child structurally equal to key, as CheckMatch
            // decides.
            var n = view.NodesCount;
            for (var i = 0; i < n; i++)
            {
                var k1 = view.QueryNode(i);
                if (CheckMatch(key, k1))
                    return true;
            }
            return false;
        }


        private static int IndexOf(IRegistryKey key, IRegistryKey view)
        {
            // Position of the first child of view structurally equal to key, or -1.
            var n = view.NodesCount;
            for (var i = 0; i < n; i++)
            {
                var k1 = view.QueryNode(i);
                if (CheckMatch(key, k1))
                    return i;
            }
            return -1;
        }

        private static bool CheckMatch(IRegistryKey k1, IRegistryKey k2)
        {
            // Deep equality that ignores the two keys' own names: both need the same number of
            // children and the same value text, and every child of k1 needs a same-named child in
            // k2 that matches recursively. Child order does not matter, because children of k2 are
            // looked up by name.
            var n = k1.NodesCount;
            if (n != k2.NodesCount)
                return false;
            
            if (!ValueCompare(k1.Value, k2.Value))
                return false;

            for (var i = 0; i < n; i++)
            {
                var n0 = k1.QueryNode(i);
                var n1 = k2.QueryNode(n0.Name);
                if (n1 == null)
                    return false;
                
                if (!CheckMatch(n0, n1))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Two nulls are equal, a null and a non-null are not, and otherwise the ToString texts
        /// must be equal, so the number 1 and the string "1" match.
        /// </summary>
        private static bool ValueCompare(object p1, object p2)
        {
            // ReSharper disable once PossibleNullReferenceException
            return (p1 == null && p2 == null) || (p1 != null && p2 != null && p1.ToString() == p2.ToString());
        }

        private static void MakeClone(IRegistryKey key, IRegistryKey view)
        {
            view.ObfuscateSubkeyNames();
            // The copy goes under a new child named by the current child count, so a view with two
            // items gets child 2 and its items stay indexable like a collection.
            var n = view.NodesCount;
            var node = view.GetOrCreateSubKey(n.ToString());
            key.CloneTo(node);
        }

        private static IEnumerable<IRegistryKey> QueryCollectionInstances(string selector, IRegistryKey instance)
        {
            // A plain name returns the children of that collection under instance; A.B splits at
            // the first dot and gathers the B items of every A item, recursing for deeper paths,
            // so Orders.Lines returns all Lines items of all Orders in order.
            var i = selector.IndexOf('.');
            var s0 = string.Empty;
            var s1 = string.Empty;
            if (i > 0)
            {
                s0 = selector.Substring(0, i);
                s1 = selector.Substring(i+1);
            }

            if (!string.IsNullOrEmpty(s0))
            {
                var collection = instance.QueryNode(s0);
                var m = new List<IRegistryKey>();
                var n = collection.NodesCount;
                for (var j = 0; j < n; j++)
                    m.AddRange(QueryCollectionInstances(s1, collection.QueryNode(j)));
                return m;
            }
            else
            {
                var collection = instance.QueryNode(selector);
                var m = new List<IRegistryKey>();
                var n = collection.NodesCount;
                for (var j = 0; j < n; j++)
                    m.Add(collection.QueryNode(j));
                return m;
            }
        }





        /// <summary>
        /// Сохранить генераци, генерирующую решение.
        /// </summary>
        /// <param name="fname">Имя файла решения.</param>
        private void WriteProjectFile(string fname, ILoggingStream log)
        {
            // Saves the data tree as an XML settings file. If the target folder cannot be created
            // the error is logged and nothing is written; the header names code page 1251 to match
            // the writer's encoding, and the root element carries the template and output folder
            // read through Eval.
            log.RegisterMessage(Severity.Trace, "Сохранение " + fname);

            string path = Path.GetDirectoryName(fname);

            if (!Directory.Exists(path))
            {
                try
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Directory.CreateDirectory(path);
                }
                catch(Exception ex)
                {
                    log.RegisterMessage(Severity.Error, ex.ToString());
                    return;
                }
            }
            
            using (var sw = new StreamWriter(fname, false, Encoding.GetEncoding(1251)))
            {
                sw.WriteLine(@"<?xml version=""1.0"" encoding=""Windows-1251"" ?>");
                sw.WriteLine(@"<properties template=""" + Eval("System[0].Template") +
                             @""" path=""" + Eval("System[0].OutputFolder") + @""">");
                SerializableToXml(string.Empty, FTemplateData.QueryNode("Main"), sw);
                sw.WriteLine(@"</properties>");
            }
        }


        /// <summary>
        /// Export a part of XML output into stream.
        /// </summary>
        /// <param name="root">Root propery.</param>
        /// <param name="p">Current propery.</param>
        /// <param name="w">The stream to output.</param>
        private static void SerializableToXml(string root, IRegistryKey p, TextWriter w)
        {
            // One property element per node, named by its full path, then the children with that
            // path. Numeric names become indexes, so Main, 0, ProjectName yields Main, Main[0] and
            // Main[0].ProjectName. A node without a name, or named AutoRefresh, writes no element,
            // and its children keep the current path; the flag shows up as the owner's autorefresh
            // attribute.
            if (p.Name != null && p.Name != "AutoRefresh")
            {
                w.Write(@" <property name=""");
                if (int.TryParse(p.Name, out var j))
                    root += '[' + p.Name + ']';
                else
                {
                    if (!string.IsNullOrEmpty(root))
                        root += '.' + p.Name;
                    else
                        root = p.Name;
                }
                w.Write(root);
                w.Write(@""" value=""");
                w.Write(ConvertToXml(KeyValue.ToString(p)));
                w.Write(@""" autorefresh=""");
                if (p.IsNodeExists("AutoRefresh"))
                    w.Write(SubKeyValue.ToBool(p, "AutoRefresh"));
                else
                    w.Write("False");
                w.WriteLine(@"""/>");
            }
            var n = p.NodesCount;
            for (var i = 0; i < n; i++)
            {
                var prop = p.QueryNode(i);
                SerializableToXml(root, prop, w);
            }
        }


        /// <summary>
        /// Приводит объектов к виду, готовому для записи в XML-поток.
        /// </summary>
        /// <param name="p">Объект.</param>
        /// <returns>Представление объекта.</returns>
        private static string ConvertToXml(string p)
        {
            // Ampersands are escaped first so the entities added afterwards are not escaped again:
            // a<b&c becomes a&lt;b&amp;c. A null input gives an empty string.
            return p == null ? string.Empty : p.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Сгенерировать структуру каталогов, и создать выходные файлы.
        /// </summary>
        /// <param name="context">Текущий контекст генерации.</param>
        /// <param name="root">Корневая папка для сгенерированных файлов.</param>
        /// <param name="cls">Описание типа данных и файлов-шаблонов для генерации.</param>
        private void Generate(string context, string root, IRegistryKey cls, ILoggingStream log)
        {
            // Generates one level of the repository description for the data item named by
            // context: folders first, then files, then each sub-collection recursively, so an
            // item's folders exist before its files and before anything nested below it. Entries
            // whose Condition renders false are skipped.
            var folders = cls.GetKey("Folders", true);

            //Создать папки дерева.
            var n = folders.NodesCount;
            for (var i = 0; i < n; i++)
            {
                var f = folders.QueryNode(i);
                if (!CheckCondition(SubKeyValue.ToString(f, "Condition")))
                    continue;

                // Folder names are rendered with Main[0] as context, whatever level is being
                // generated.
                var p = Preprocess("Main[0]", SubKeyValue.ToString(f, "Name"));
                var pathToDir = root + '\\' + p;

                log.RegisterMessage(Severity.Trace, "Создание папки: " + pathToDir);
                // Directory.CreateDirectory also creates missing parent folders and does nothing
                // when the folder already exists.
                Directory.CreateDirectory(pathToDir);
            }

            // ReSharper disable ConditionIsAlwaysTrueOrFalse

            //Генерировать файлы.
            var files = cls.GetKey("Files", true);
            n = files.NodesCount;
            for (var i = 0; i < n; i++)
            {
                //Проверить условие генерации файла.
                var f = files.QueryNode(i);
                if (!CheckCondition(SubKeyValue.ToString(f, "Condition")))
                    continue;

                var contentFile = SubKeyValue.ToString(f, "Content");
                // The entry's value is the output name template, and Content names its template
                // file relative to the template's RootPath.
                var fileName = GetFileName(KeyValue.ToString(f), contentFile);
                var pathToFile = root + '\\' + fileName;
                // Only entries with Preprocess set produce output; an existing output file is
                // merged through UpdateFile so its manual sections survive, a new one is written
                // by GenerateFile, and the encoding defaults to Windows-1251.
                if (SubKeyValue.ToBool(f, "Preprocess"))
                {
                    var encName = SubKeyValue.ToString(f, "Encoding", "Windows-1251");
                    var path = Template.RootPath + '\\' + contentFile;
                    if (File.Exists(pathToFile))
                        UpdateFile(pathToFile, path, encName, log);
                    else
                        GenerateFile(pathToFile, path, encName, log);
                    continue;
                }
            }

            var subCollections = cls.GetOrCreateSubKey("Collections");
            n = subCollections.NodesCount;
            for (var i = 0; i < n; i++)
            {
                var subCollection = subCollections.QueryNode(i);
                var modeldata = this.GetProperty(context + "." + subCollection.Name);
                // A sub-collection whose value is true is a single nested object, generated once
                // with its name pushed. Otherwise it is a list: views are built on its items, each
                // item is generated with Name[j] pushed, and the views are cleared again.
                if (KeyValue.ToBool(subCollection))
                {
                        Push(subCollection.Name);
                        Generate(context + "." + subCollection.Name, root, subCollection, log);
                        Pop();
                }
                else
                {
                    var nm = modeldata != null ? modeldata.NodesCount : 0;
                    UpdateViews(subCollection, modeldata);
                    for (var j = 0; j < nm; j++)
                    {
                        Push(subCollection.Name + '[' + j + ']');
                        Generate(context + '.' + subCollection.Name + '[' + j + ']',
                            root, subCollection, log);
                        Pop();
                    }
                    ClearViews(subCollection, modeldata);
                }
            }
        }
        // ReSharper restore ConditionIsAlwaysTrueOrFalse


        /// <summary>
        /// Обрамляет строку знаками процента, если она их не содержит.
        /// </summary>
        /// <param name="s">Исходные данные.</param>
        /// <returns>Обработанные данные.</returns>
        public static string Update(string s)
        {
            // Wraps s in percent signs only when it contains none: Count becomes %Count%, %A%-x is
            // left alone, and an empty string becomes %%.
            return s.IndexOf('%') != -1 ? s : string.Concat('%', s, '%');
        }

        #endregion
    }
}
