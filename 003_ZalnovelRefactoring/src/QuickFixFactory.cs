/*
 * One shared factory for each quick-fix type T, which builds an action from a line by reflection.
 */
using System;
using Zalnovel.Model;
 
namespace Zalnovel.Refactoring
{
 public class QuickFixFactory<T>:IQuickFixActionFactory where T:IQuickFixAction
 {
  static readonly QuickFixFactory<T> FInstance = new QuickFixFactory<T>();
  public static QuickFixFactory<T> Instance
  {
   get { return FInstance; }
  }

  public IQuickFixAction Create(MetaTextLine root)
  {
   // Activator passes root as the only constructor argument, so T needs a public constructor that
   // takes one MetaTextLine. Otherwise the call throws at runtime.
   return (T) Activator.CreateInstance(typeof (T), root);
  }
 }
}
