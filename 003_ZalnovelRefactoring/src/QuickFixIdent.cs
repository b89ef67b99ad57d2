/*
 * A quick fix that carries only its caption and line; Run is the inherited empty one.
 */
using Zalnovel.Model;
 
namespace Zalnovel.Refactoring
{
 public class QuickFixIdent : QuickFix
 {
  public QuickFixIdent(MetaTextLine line):base("Исправить отступ", line)
  {
  }
 }
}
