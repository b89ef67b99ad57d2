/*
 * Keeps one static registry from code to quick-fix factory; Register throws on a duplicate key,
 * and CreateQuickFix throws KeyNotFoundException for a code that was never registered.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ai.Validator
{
  public static class QuickFixFactory
  {
    private static readonly Dictionary<string, IQuickFixActionFactory> FFactory =
      new Dictionary<string, IQuickFixActionFactory>();

    public static void Register(string key, IQuickFixActionFactory factory)
    {
      FFactory.Add(key, factory);
    }

    public static IQuickFixAction CreateQuickFix(string s, MetaTextLine root)
    {
      return FFactory[s].Create(root);
    }

  }
}
