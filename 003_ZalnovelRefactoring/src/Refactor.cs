/*
 * Static text and tree helpers for script refactoring. They wrap and unwrap '<name>' variables and
 * substitute arguments into values and keys. They compute the next step or section label and
 * navigate MetaTextLine trees by Nodes and Parent to find Places for selecting, deleting or
 * inserting blocks.
 */
using System;
using System.Collections.Generic;
 using System.Globalization;
 using System.Linq;
 using Zalnovel.Model;
 
namespace Zalnovel.Refactoring
{
 public static class Refactor
 {
  /// <summary>
  /// Names starting with '?' and names already in angle brackets are kept, so 'x' becomes
  /// '&lt;x&gt;' but '?x' stays '?x'.
  /// </summary>
  public static string MakeVariableName(this string var)
  {
   if(var.StartsWith("<") && var.EndsWith(">")) return var;
   if (var.StartsWith("?")) return var;
   return "<" + var + ">";
  }

  /// <summary>
  /// Each key is matched as '&lt;key&gt;', or as written if it starts with '?'. If a value is
  /// itself '&lt;name&gt;' and name is another key, that key's value is used instead, one level
  /// deep. With {a: '&lt;b&gt;', b: '5'}, '&lt;a&gt;' becomes '5'. Replacements run in dictionary
  /// order, each on the result of the previous one.
  /// </summary>
  public static string UpdateValue(string s, IDictionary<string, string> arguments)
  {
   string result = s;
   foreach (var kvp in arguments)
   {
    string var = kvp.Key.StartsWith("?")? kvp.Key : "<"+kvp.Key+">";
    var newval = kvp.Value;
    if (newval.Length > 1 && newval[0] == '<' && newval[newval.Length - 1] == '>')
    {
     var nkey = newval.Substring(1, newval.Length - 2);
     if (arguments.ContainsKey(nkey)) newval = arguments[nkey];
    }
     result = Replace(result, var, newval);
   }
   return result;
  }

  /// <summary>
  /// A match counts only at the end of the string or before ' ', ',', '&gt;', '[' or '.'. So
  /// replacing '?x' in '?xy ?x' skips the first hit and replaces only the second.
  /// </summary>
  public static string Replace(string result, string var, string newval)
  {
   int startIndex = 0;
   while (startIndex >= 0)
   {
    startIndex = result.IndexOf(var, startIndex, StringComparison.Ordinal);
    if (startIndex == -1) return result;
    if(result.Length > startIndex + var.Length)
    {
     if (result[(startIndex + var.Length)] != ' ' && result[(startIndex + var.Length)] != ',' 
      && result[(startIndex + var.Length)] != '>' && result[(startIndex + var.Length)] != '[' 
      && result[(startIndex + var.Length)] != '.')
     {
      startIndex++;
      continue;
     }
    }
    string r = result.Substring(0, startIndex);
    r += newval;
    r += result.Substring(startIndex + var.Length);
    result = r;
    // The search resumes after the inserted text, so a newval that contains var is not matched
    // again.
    startIndex += newval.Length;
   }
   return result;
  }

  public static string GetVariableName(this string s)
  {
   // Trims first, then strips one pair of angle brackets: ' <a> ' gives 'a'.
   var var = s.Trim();
   if (var.StartsWith("<", StringComparison.InvariantCulture) && var.EndsWith(">", StringComparison.InvariantCulture))
    var = var.Substring(1, var.Length - 2);
   return var;
  }

  /// <summary>
  /// Оценить значение варианта опции в матрице данных, в плане подстановка переменных, если доступно
  /// </summary>
  public static string Eval(string p, IDictionary<string, string> variables)
  {
   string v;
   // A known name gives its value wrapped in brackets; any other name comes back unchanged.
   if(variables.TryGetValue(p, out v))
    return "<" + v + ">";
   return p;
  }

  public static string IncreaseStep(this string step)
  {
   {
    int number;
    // Numeric labels keep their width: '09' gives '10', '007' gives '008', '99' gives '100'.
    if (int.TryParse(step, out number))
    {
     number++;
     return number.ToString(CultureInfo.InvariantCulture).PadLeft(step.Length,'0');
    }
   }
   {
    // Other labels bump their last character: 'a1b' gives 'a1c', 'a9' gives 'a:'. Past 'z', an 'a'
    // is appended, so 'az' gives 'aza'. An empty label fails the parse and then reads index -1,
    // which throws.
    int count = step.Length;
    var last = step[count - 1];
    last++;
    if(last <= 'z')
     return step.Substring(0, count - 1) + last;
    return step + "a";
   }
  }

  /// <summary>
  /// Запросить следующий уровень секции символов – увеличить нумерацию
  /// </summary>
  public static string QueryNextSectionIndex(MetaTextLine root)
  {
   // Returns '00' with no children; otherwise it advances the key of the last child, taken at
   // NodesCount - 1.
   if (root.Nodes.Count == 0) return "00";
   var map = root.Nodes[root.NodesCount - 1];
   return IncreaseStep(map.Key);
  }

  /// <summary>
  /// Вычисление метки сценария по предыдущей
  /// </summary>
  public static string IncreaseScenarioStep(string step)
  {
   {
    int number;
    if (int.TryParse(step, out number))
    {
     number++;
     return number.ToString(CultureInfo.InvariantCulture).PadLeft(step.Length,'0');
    }
   }
   string s = step;
   // Only the first two characters pick a bullet label. '* item' gives '*', while '*x' falls
   // through and gets its last character incremented.
   if (s.Length > 2) s = s.Substring(0, 2);
   switch (s)
   {
    case "* ":
    case "*":
     return "*";
    case "- ":
    case "-":
     return "-";
   }
    
   {
    int count = step.Length;
    var last = step[count - 1];
    last++;
    if(last <= 'z')
     return step.Substring(0, count - 1) + last;
    return step + "a";
   }
  }
  /// <summary>
  /// Инвертирование до НЕ (не) первой буквы 
  /// </summary>
  public static string DecapitalizeFirstLetter(this string p)
  {
   // Single-character strings are returned as they are; ToLower follows the current culture.
   if(p.Length > 1)
   {
    return p.Substring(0, 1).ToLower() + p.Substring(1);
   }
   return p;
  }

  /// <summary>
  /// Выделить последний узел в рамках данного контейнера – для Tab перехода
  /// </summary>
  public static Place SelectLastLine(MetaTextLine l)
  {
   // Descends through last children until a leaf, then returns the end of that leaf's line as the
   // Place.
   while(true)
   {
    int count = l.Nodes.Count;
    if (l.Nodes.Count == 0)
     return new Place(l.Length, l.Index);
    l = l.Nodes[count - 1];
   }
  }
  /// <summary>
  /// Выделить последний лист - самую последнюю строку от данного узла
  /// </summary>
  public static MetaTextLine FindLatestChildrenLine(MetaTextLine s)
  {
   // The recursive twin of SelectLastLine that returns the deepest last node itself.
   var count = s.Nodes.Count;
   if(count > 0)
   {
    count--;
    return FindLatestChildrenLine(s.Nodes[count]);
   }
   return s;
  }
  /// <summary>
  /// Сгенерить строку пробелов в указанном количестве
  /// </summary>
  public static string MakeSpace(int p)
  {
   // A negative count makes PadRight throw ArgumentOutOfRangeException.
   return "".PadRight(p, ' ');
  }
  /// <summary>
  /// Выделить блоки – которые нужно удалить
  /// </summary>
  public static Place SelectBlocks(IList<string> lines, MetaTextLine start, int count)
  {
   var c = start.Parent;
   int i = 0;
   var cnt = c.Nodes.Count;
   // Finds start among its siblings by reference. If it is not found, i equals cnt and the
   // end-of-parent branch is taken.
   while (i < cnt && c.Nodes[i] != start)
    i++;
   if(i + count < cnt)
   {
    int index = c.Nodes[i + count].Index;
    // Begins at column 0 of the sibling count places after start. It then moves up over the lines
    // just above that sibling that begin with ';' or '|', so those lines stay outside the block.
    while (index > 0 && (
     lines[index -1].Trim().StartsWith(";") 
     || lines[index -1].Trim().StartsWith("|")))
     index--;
    return new Place(0, index);
   }
   // With no such sibling, the block runs to the end of the deepest last line under the parent.
   return Refactor.SelectLastLine(c.Nodes[cnt - 1]);
  }
  /// <summary>
  /// Выделить блоки – которые нужно удалить (если скрипт многострочный!)
  /// </summary>
  public static Place SelectBlocks(MetaTextLine start, int count)
  {
   var c = start.Parent;
   int i = 0;
   var cnt = c.Nodes.Count;
   while (i < cnt && !MetaTextLine.IsEqual(c.Nodes[i], start))
    i++;
   // Ends at the last line of the count-th block, with start itself counted as the first, so count
   // 1 ends within start's own subtree. Past the last sibling it clamps to the parent's last
   // child.
   if(i + count - 1 < cnt)
   {
    return Refactor.SelectLastLine(c.Nodes[i + count - 1]);
   }
   return Refactor.SelectLastLine(c.Nodes[cnt - 1]);
  }
  /// <summary>
  /// Найти предыдущий шаг Ц или получить указатель на шаг как таковой
  /// </summary>
  public static MetaTextLine FindStep(MetaTextLine l)
  {
   while (l != null)
   {
    int n;
    if (Int32.TryParse(l.Key, out n))
     return l;
    // A node that is its own parent would loop forever, so the walk stops there with null.
    if (l == l.Parent) return null;
    l = l.Parent;
   }
   return null;
  }

  /// <summary>
  /// Returns the end of the line just before the next sibling of s. If s is the last child, it
  /// returns the end of its deepest last descendant. With no parent, or if s is not found by
  /// reference, it returns the end of s's own line.
  /// </summary>
  public static Place FindPlaceToInsertAfterBlock(IList<MetaTextLine> lines, MetaTextLine s)
  {
   if(s.Parent != null)
   {
    int count = s.Parent.Nodes.Count;
    for (int i = 0; i < count; i++)
    {
     if(s.Parent.Nodes[i] == s)
     {
      i++;
      if(i < count)
      {
       int line = s.Parent.Nodes[i].Index;
       line--;
       int displ = lines[line].Length;
       return new Place(displ, line);
      }
      else if(i == count)
      {
       MetaTextLine x = FindLatestChildrenLine(s.Parent.Nodes[i - 1]);
       int line = x.Index;
       int displ = lines[line].Length;
       return new Place(displ, line);
      }
      break;
     }
    }
   }
   return new Place(s.Length, s.Index);
  }

  public static string NameOf(string protocol)
  {
   int index = protocol.IndexOf(".", StringComparison.Ordinal);
   // Keeps the text after the first dot, unless the dot is at position 0.
   return CheckNameComplexity(index > 0 ? protocol.Substring(index + 1) : protocol);
  }

  static string CheckNameComplexity(string p)
  {
   // Two or more capitals collapse to the capitals alone, the first kept and the rest lowercased:
   // 'MyName' gives 'Mn'. With one capital or none, p is returned whole.
   string[] pResult= GetCamelCaseLetters(p);
   if (pResult.Length > 1)
   {
    string pPhrase = pResult[0];
    for (int i = 1; i < pResult.Length; i++)
    {
     pPhrase += pResult[i].ToLower();
    }
    return pPhrase;
     
   }

   return p;
  }

  static string[] GetCamelCaseLetters(string p)
  {
   List<string> pResult = new List<string>();

   foreach (char x in p)
   {
    if (Char.IsUpper(x))
     pResult.Add(new string(x, 1));

   }

   return pResult.ToArray();
  }

  public static string SimplifyString(this string pattern)
  {
   // Strips one pair of surrounding double quotes; a lone '"' is left as it is.
   if(pattern.Length > 1 && pattern.StartsWith("\"")&&pattern.EndsWith("\""))
    return pattern.Substring(1, pattern.Length - 2);
   return pattern;
  }

  public static void UpdateProcedureBody(MetaTextLine body, Dictionary<string, string> arguments)
  {
   var original = new List<string>();
   // Keys are collected before any rename, so renaming does not disturb this walk. Each child's
   // value is substituted before recursing into it.
   foreach (MetaTextLine node in body.Nodes)
   {
    original.Add(node.Key);
    string result = UpdateValue(node.KeyValue, arguments);
    node.KeyValue = result;
    UpdateProcedureBody(node, arguments);
   }
   // body.KeyValue was already substituted by the caller's loop, so this test sees the substituted
   // value.
   bool setblock = body.KeyValue == "Set";
   foreach (var key in original)
   {
    string result = UpdateValue(key, arguments);
    if (result != key)
    {
     // Renamed in place, so the node keeps its place, value and children.
     body.QueryNode(key).Key = result;
    }
    else
    {
     // In a Set block, a bare key that matches an argument name is replaced by that argument's
     // value, without needing brackets.
     if (setblock && arguments.ContainsKey(key))
     {
      body.QueryNode(key).Key = arguments[key];
     }
    }
   }
  }

  [Obsolete]
  public static string UnwindVariableName(string var)
  {
   // Strips one pair of angle brackets like GetVariableName, but without trimming.
   if (var.StartsWith("<") && var.EndsWith(">"))
    return var.Substring(1, var.Length - 2);
   return var;
  }

  public static string CapitalizeFirstLetter(this string p)
  {
   // Mirrors DecapitalizeFirstLetter: single characters are unchanged, and ToUpper follows the
   // current culture.
   if(p.Length > 1)
   {
    return p.Substring(0, 1).ToUpper() + p.Substring(1);
   }
   return p;
  }

 }
}
