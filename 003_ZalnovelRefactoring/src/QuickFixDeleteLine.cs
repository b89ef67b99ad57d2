/*
 * A quick fix that deletes its line through the controller, using the lamp icon and either a
 * default or a given caption.
 */
using Zalnovel.Model;
 
namespace Zalnovel.Refactoring
{
 public class QuickFixDeleteLine : QuickFix 
 {
  public QuickFixDeleteLine(MetaTextLine line)
   : base("Удалить линию", line)
  {
   Icon = "lamp.png";
  }

  public QuickFixDeleteLine(MetaTextLine line, string caption):base(caption, line)
  {
   Icon = "lamp.png";
  }

  public override void Run(ITextDocumentController controller)
  {
   controller.DeleteLine(Line.Index);
  }
 }
}
