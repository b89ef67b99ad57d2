/*
 * Text editor for scenario documents. UpdateStyle highlights indented section keywords, the
 * @nonutx marker, messages, enumerations and, once validation has run, known target names. The
 * autocomplete menu combines fixed phrases, validator target names and workspace messages,
 * protocols and enumerations. The E and Q commands insert target templates or step lines, and a
 * context-menu command aligns the '|' columns of a table. ValidateDocument runs the validator,
 * then AfterValidate rebuilds the target-name pattern and redraws the plugin's target tree.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Core;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.DocumentationManagement
{
  public class ScenarioCodeEditor : TextEditorBase
  {
    #region Fields

    /// <summary>
    /// A keyword is styled only when four whitespace characters come right before it, which means
    /// section keywords inside a target body.
    /// </summary>
    private static readonly Regex FKeywordRegex = new Regex(@"\s\s\s\s\b(Описание|Подцели|Комментарий|Исключения|Проверка|Проверки|Контекст|Ссылки)\b", RegexOptions.Multiline);
    private static readonly Regex FModeRegex = new Regex(@"\b(\@nonutx)\b", RegexOptions.Compiled);
    private static readonly String[] FSnippets = new String[] 
    { 
      "Описание : @nonutx\n"
    + "    ^\n"
    + "  Подцели:\n"
    + "    01:\n"
    + "Проверки:\n"
    + "    01:\n"
    + "",
    "Подцели:\n"
    + "  01: ^",
    "Проверки:\n"
    + "  01: ^"};
    
    #endregion
    
    public ScenarioCodeEditor()
    {
      InitializeAutocomplete(FSnippets);
      EnableAutoIndent();
    }
    
    #region Variables

    /// <summary>
    /// Holds the line on which validation last ran; the initial -1 lets the first check pass.
    /// </summary>
    private int FLastEditedLine = -1;
    
    private readonly ScenarioValidator FValidator = new ScenarioValidator();

    /// <summary>
    /// Stays null until the first validation, and UpdateStyle skips target-name styling until then.
    /// </summary>
    private Regex FScenariosRegex;

    #endregion
    
    protected override void UpdateStyle(Zalnovel.Controls.FastColoredTextBox.Range range)
    {
      range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
      range.SetStyle(Styles.Direction, FModeRegex, true);
      range.SetStyle(Styles.MessageStyle, RegularExpressions.MessagesRe, true);
      range.SetStyle(Styles.EnumStyle, RegularExpressions.EnumsRe, true);
      if (FScenariosRegex != null)
        range.SetStyle(Styles.ScenarioNameStyle, FScenariosRegex, true);
    }

    protected override void OnInitializeContextMenu()
    {
      AddMenuItem("Отформатировать таблицу", OnFormatTable);
      base.OnInitializeContextMenu();
    }

    private void OnFormatTable(object sender, EventArgs args)
    {
      // The table runs from the caret line down through consecutive lines whose first non-blank
      // character is '|'. If the caret line is not a table row, no lines are processed.
      int line = SelectedLine;
      int tableLastLine = line;

      // find end of the table block
      while (tableLastLine < Lines.Count && Lines[tableLastLine].TrimStart().StartsWith("|"))
      {
        tableLastLine++;
      }

      // Dividers hold the column each '|' must reach. They start with two zero entries and grow
      // when a row has more dividers.
      List<int> dividers = new List<int>();
      dividers.Add(0);
      dividers.Add(0);

      // pass1, find fields dividers
      for (int lineIndex = line; lineIndex < tableLastLine; lineIndex++)
      {
        FindDividersPositions(dividers, Lines[lineIndex]);
      }

      // pass2, update fields dividers
      for (int lineIndex = line; lineIndex < tableLastLine; lineIndex++)
      {
        // Each row is rebuilt with padding before its pipes and replaces the original line text.
        string newline = UpdateDividersPositions(dividers, Lines[lineIndex]);
        ReplaceText(0, Lines[lineIndex].Length, lineIndex, newline);
      }
    }

    /// <summary>
    /// Copies a row, inserting spaces before each '|' until it reaches its target column. Padding
    /// is only added, never removed. With dividers [0,3,7], "|ab|c|" becomes "|ab|c  |". Every row
    /// must already have been scanned by FindDividersPositions, or dividers[dividerIndex] can run
    /// past the list.
    /// </summary>
    private static string UpdateDividersPositions(IReadOnlyList<int> dividers, String text)
    {
      int dividerIndex = 0;
      string result = "";
      for (int i = 0, n = text.Length; i < n; i++)
      {
        char c = text[i];
        if (c == '|')
        {
          if (dividers[dividerIndex] > result.Length)
          {
            result += new string(' ', dividers[dividerIndex] - result.Length);
          }

          dividerIndex++;
          result += "|";
        }
        else
          result += c;
      }

      return result;
    }

    /// <summary>
    /// Widens the divider columns so each cell of this row fits. For "|a|bcd|" starting from [0,0],
    /// the list becomes [0,2,6]. Scanning "|ab|c|" then pushes divider 1 to 3 and shifts divider 2
    /// by the same 1, giving [0,3,7].
    /// </summary>
    private static void FindDividersPositions(IList<int> dividers, String text)
    {
      int dividerIndex = 0;
      
      int charIndex = 0;
      int currPosInLine = 0;

      for (int n = text.Length; charIndex < n; charIndex++)
      {
        char c = text[charIndex];

        if (c == '|') // found border, update dividers list
        {
          if (dividers.Count > dividerIndex)
          {
            if (dividers[dividerIndex] < currPosInLine)
            {
              int shift = currPosInLine - dividers[dividerIndex];
              dividers[dividerIndex] = currPosInLine;

              // if field has been widened update next dividers positions
              for (int i = dividerIndex + 1; i < dividers.Count; i++)
                dividers[i] += shift;
            }
          }
          else
            dividers.Add(currPosInLine);

          // Position tracking resumes from the aligned divider column, not the raw one, so later
          // cells are measured as they will sit after padding.
          currPosInLine = dividers[dividerIndex];
          dividerIndex++;
        }

        currPosInLine++;
      }
    }

    /// <summary>
    /// Items are grouped by image index: 7 for fixed phrases, 8 for target names, 9 for messages,
    /// 10 for protocols and 11 for enumerations. Messages are offered plain and in angle brackets;
    /// enumerations are offered only in brackets.
    /// </summary>
    protected override void UpdateMenu(List<AutocompleteItem> items)
    {
      AutoCompleteManager.InsertBasicTypes(items);
      items.Add(new AutocompleteItem("Модуль-клиент", 7));
      items.Add(new AutocompleteItem("отправляет", 7));
      items.Add(new AutocompleteItem("сообщение", 7));
      items.Add(new AutocompleteItem("ответ", 7));
      items.Add(new AutocompleteItem("модуль", 7));
      items.Add(new AutocompleteItem("модулю", 7));
      items.Add(new AutocompleteItem("модуля", 7));
      items.Add(new AutocompleteItem("свойств", 7));
      items.Add(new AutocompleteItem("свойства", 7));
      items.Add(new AutocompleteItem("ожидается", 7));
      items.Add(new AutocompleteItem("чтения", 7));
      items.Add(new AutocompleteItem("записи", 7));
      items.Add(new AutocompleteItem("адрес", 7));
      items.Add(new AutocompleteItem("для создания", 7));
      items.Add(new AutocompleteItem("в ответ ожидается сообщение", 7));
      items.Add(new AutocompleteItem("в ответ будет отправлено сообщение", 7));
      items.Add(new AutocompleteItem("будет отправлено ответное сообщение", 7));
      items.Add(new AutocompleteItem("отправляется сообщение", 7));
      items.Add(new AutocompleteItem("отправляет сообщение", 7));
      items.Add(new AutocompleteItem("получит сообщение", 7));
      items.Add(new AutocompleteItem("модуль-клиент", 7));

      foreach (var name in FValidator.QueryTargetNames())
      {
        items.Add(new AutocompleteItem(name, 8));
      }
      
      foreach (var s in WorkspaceData.Messages)
      {
        var name = s;
        items.Add(new MethodAutocompleteItem2(name) { ImageIndex = 9 });
        items.Add(new MethodAutocompleteItem2("<"+name+">") { ImageIndex = 9 });
        items.Add(new AutocompleteItem(name) { ImageIndex = 9 });
      }

      foreach (var s in WorkspaceData.Protocols)
      {
        var name = s;
        items.Add(new MethodAutocompleteItem2(name) { ImageIndex = 10 });
        items.Add(new MethodAutocompleteItem2("<"+name+">") { ImageIndex = 10 });
      }

      foreach (var s in WorkspaceData.Enumerations)
      {
        var name = s;
        items.Add(new MethodAutocompleteItem2("<"+name+">") { ImageIndex = 11 });
        items.Add(new AutocompleteItem("<" + name + ">") { ImageIndex = 11 });
      }
    }

    /// <summary>
    /// E expands the caret line and Q adds a step after it. The method returns false for every key.
    /// </summary>
    protected override bool HandleUserCommand(Keys k)
    {
      switch (k)
      {
        case Keys.E:
          Expand(SelectedLine);
          break;
        case Keys.Q:
          NewStep(SelectedLine);
          break;
      }

      return false;
    }

    protected void Expand(int line)
    {
      if(Lines.Count <= line) return;

      var text = Lines[line];
      var lineBreak = text.Length;
      var el = new MetaTextLine(line, text);
      // The indentation selects the behaviour: 2 is a target header line, 6 is a target reference
      // inside a list, and any other depth expands a message name under the caret.
      switch (el.IdentSize)
      {
        case 2:
        {
          var targetName = ScenarioValidator.GetScenarioName(el);
          var target = FValidator.QueryTarget(targetName);
          // An undefined target gets the template inserted below its header. The caret goes to
          // line+2, column 6, which is the blank description line.
          if (target.Line == -1)
          {
            // insert target and focus to it
            InsertTextAt(lineBreak, line, "\n    Описание : @nonutx\n      \n    Подцели:\n      01:\n    Проверки:\n      01: Позитивная проверка\n      02: Негативная проверка\n");
            SetCursorTo(line + 2, 6);
          }
          else
          {
            // A defined target whose body lines are not all present gets the template. Otherwise
            // the caret jumps to its description line.
            if (Lines.Count <= target.Line + 2)
            {
              InsertTextAt(lineBreak, line, "\n    Описание : @nonutx\n      \n    Подцели:\n      01:\n    Проверки:\n      01: Позитивная проверка\n      02: Негативная проверка\n");
            }
            else
              SetCursorTo(target.Line + 2, 6);
          }
          break;
        }
        case 6:
        {
          //если мы вызываем букву для перехода на проверку 1 уровня
          var targetName = ScenarioValidator.GetScenarioName(el);
          var target = FValidator.QueryTarget(targetName);
          // A defined target is jumped to, and its header is expanded through the recursive call
          // when the next line is not its "    Описание" line.
          if (target.Line != -1)
          {
            line = target.Line;
            SetCursorTo(line, Lines[line].Length);
            if (Lines.Count > line + 1)
            {
              if (!Lines[line + 1].StartsWith("    Описание"))
              {
                Expand(line);
              }
            }
            else
            {
              Expand(line);
            }
          }
          else
          {
            // An undefined target is appended after the last non-empty line: its header at line+1
            // and its template after it. The caret lands at line+3, column 6, the blank
            // description line.
            line = Lines.Count-1;
            if (FallBackToNonEmptyLine(ref line))
            {
              InsertTextAt(Lines[line].Length, line, "\n  " + targetName);
              InsertText("\n    Описание : @nonutx\n      \n    Подцели:\n      01:\n    Проверки:\n      01: Позитивная проверка\n      02: Негативная проверка\n");
              SetCursorTo(line + 3, 6);
            }
          }
          break;
        }
        default:
        {
          int pos;
          var wordUnderCursor = GetSelectedWord(out pos);
          // Only a word that resolves to a known message is replaced. It becomes a sentence
          // listing each argument with an empty value to fill in.
          var message = QueryMessageDescriptor(wordUnderCursor);
          if (!(message is null))
          {
            var snippet = "отправляется сообщение " + wordUnderCursor;
            if (message.Arguments.Count > 0)
            {
              snippet += ", содержащее параметры:\n";
              foreach (var arg in message.Arguments)
              {
                snippet += "          * "+arg.Name+"("+arg.Description+") установленный в значение \n";
              }
            }

            ReplaceText(pos, pos + wordUnderCursor.Length, SelectedLine, snippet);
          }
          break;
        }
      }
    }

    protected MessageDescriptor QueryMessageDescriptor(string message, int generation = 0)
    {
      // The message is resolved in the context of this file's project, passing an empty string and
      // the given generation.
      var context = ProjectInfrastructure.ContextOf(FileName);
      return WorkspaceData.QueryMessageDescriptor(context, message, "", generation);
    }

    protected void NewStep(int line)
    {
      if (!FallBackToNonEmptyLine(ref line))
        return;

      var text = Lines[line];
      var lineBreak = text.Length;
      var el = new MetaTextLine(line, text);
      // At indent 6, the next step key comes from Refactor.IncreaseStep and the new line is
      // indented six spaces. At other depths, IncreaseScenarioStep is used and the current line's
      // indentation is kept.
      switch (el.IdentSize)
      {
        case 6:
        {
          var step = Refactor.IncreaseStep(el.Key);

          InsertTextAt(lineBreak, line, "\n      " + step + ": ");

          break;
        }
        default:
        {
          var step = Refactor.IncreaseScenarioStep(el.Key);

          InsertTextAt(lineBreak, line, "\n" + new String(' ', el.IdentSize) + step + ": ");
          break;
        }
      }
    }

    protected override void OnAutoIndentNeeded(object sender, AutoIndentEventArgs e)
    {
      Zalnovel.Model.MetaTextLine prevLine = new MetaTextLine(0, e.PrevLineText);

      switch (prevLine.Key)
      {
        case "Ссылки":
        case "Описание":
        case "Подцели":
        case "Проверки":
        case "Проверка":
          // After a section header, the new line is shifted to column 6; from indentation 4, for
          // example, the shift is 2. After any other line it is not shifted.
          e.Shift = 6 - e.AbsoluteIndentation;
          e.ShiftNextLines = 2;
          return;
        default:
          e.Shift = 0;
          return;
      }
    }

    /// <summary>
    /// Validation runs only when the base allows it and the caret has moved to another line. Edits
    /// on the same line don't trigger it again.
    /// </summary>
    public override bool ValidationNeeded
    {
      get
      {
        if (!base.ValidationNeeded) return false;

        var line = SelectedLine;
        if (line == FLastEditedLine) return false;

        FLastEditedLine = line;
        return true;
      }
    }
    
    private void AfterValidate(MetaTextLine root, IMetaTextLoggingStream log)
    {
      // Fixed S1–S25 tokens, in both one- and two-digit forms, start the alternation, and the
      // target names from the last validation follow.
      var regexBuffer = @"(?<!\w)(S01|S02|S03|S04|S05|S06|S07|S08|S09|S10|S11|S12|S13|S14|S15|S16|S17|S18|S19|S20|S21|S22|S23|S24|S25|S1|S2|S3|S4|S5|S6|S7|S8|S9|";
      foreach (var s in FValidator.QueryTargetNames())
      {
        var name = s;
        // Names are escaped so that every character in them is matched literally, and the pattern
        // is bounded by look-arounds, since a name may begin or end with a non-word character.
        name = Regex.Escape(name);

        regexBuffer += name;
        regexBuffer += "|";
      }
      // Removes the trailing '|', which comes after S9 when there are no target names and after
      // the last name otherwise.
      regexBuffer = regexBuffer.Substring(0, regexBuffer.Length - 1);
      regexBuffer += @")(?!\w)";

      var firstTime = FScenariosRegex is null;
      FScenariosRegex = new Regex(regexBuffer, RegexOptions.CultureInvariant);
      
      // Styles are refreshed only when the pattern first appears; later rebuilds are picked up by
      // later UpdateStyle calls.
      if (firstTime)
      {
        RefreshTextStyles();
      }
      
      // Needs the plugin to be loaded, since Instance is null before Load and after Unload.
      PlugIn.Instance.DrawScenaries(FValidator.QueryTargets());
    }

    protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
    {
      // The file name is set before validating, and AfterValidate follows so that highlighting and
      // the tree reflect the targets just found.
      FValidator.FileName = FileName;
      FValidator.ValidateRoot(root, log);
      AfterValidate(root, log);
    }
  }
}
