/*
 * Quick-fix actions bound to one MetaTextLine. The base class holds a caption, an optional icon
 * and the line, and its Run does nothing. Subclasses override Run to edit the text through the
 * ITextDocumentController; the value variant rewrites the text after the line's divider.
 */
using Zalnovel.Model;
 
namespace Zalnovel.Refactoring
{
 public class QuickFix : IQuickFixAction
 {
  public string Icon { get; protected set; }

  /// <summary>
  /// Empty here; subclasses override it to make their edit through the controller.
  /// </summary>
  public virtual void Run(ITextDocumentController controller)
  {
  }

  public QuickFix(string name, MetaTextLine line)
  {
   Name = name;
   Line = line;
  }

  #region Implementation of IEntity
  public string Name { get; set; }

  #endregion

  #region Implementation of IQuickFixAction

  public MetaTextLine Line { get; set; }

  #endregion
 }
 /// <summary>
 /// Маленькое быстрое исправление значения мета-текста - одна строка
 /// </summary>
 public class MetaTextValueQuickFix:QuickFix
 {
  /// <summary>
  /// Маленькое быстрое исправление значения мета-текста - одна строка
  /// </summary>
  public MetaTextValueQuickFix(string name, MetaTextLine line)
   : base(name, line)
  {
  }
  /// <summary>
  /// mark starts one past DividerPosition and moves right until it reaches the first ';' or '|', or
  /// the end of Value. For 'key: old ; note' the divider is 3 and mark stops at 9. The span from
  /// part to mark on line Index becomes ': ' plus newVal, so anything from the ';' or '|' onward is
  /// kept.
  /// </summary>
  protected void ChangeValueTo(ITextDocumentController controller, MetaTextLine script, string newVal)
  {
   var start = script.Index;
   var part = script.DividerPosition;
   var str = script.Value;

   var mark = part + 1;
   while (mark < str.Length && str[mark] != ';' && str[mark] != '|')
   {
    mark++;
   }
   controller.ReplaceText(part, mark, start, ": " + newVal);
  }
 }
 /// <summary>
 /// Замена значения ключа в тексте скрипта
 /// </summary>
 public class ChangeKeyValueQuickFix : MetaTextValueQuickFix
 {
  readonly string FValue;

  public ChangeKeyValueQuickFix(string name, string value, MetaTextLine line)
   : base(name, line)
  {
   FValue = value;
  }

  public override void Run(ITextDocumentController controller)
  {
   ChangeValueTo(controller, Line, FValue);
  }
 }
}
