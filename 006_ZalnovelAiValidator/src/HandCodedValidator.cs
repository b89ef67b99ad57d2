/*
 * Gives validators written in code helpers that register errors on meta-text lines through the
 * inherited Reporter. The simple checks flag children, empty or filled key values and missing
 * subkeys. MatchStructure looks for one named child and applies an EntityPattern's existence and
 * structure rules to it. For Explicit structures, MatchExplicitStructure and MatchEntity walk the
 * nested Elements recursively, taking each matched pattern out of its list so that mandatory
 * patterns left over can be reported. SetContext only stores FContext for subclasses to read.
 */
using System;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ai.Validator
{
  public class HandCodedValidator : Validator
  {
    protected string FContext;

    public HandCodedValidator(IMetaTextLoggingStream reporter)
      : base(reporter)
    {
    }

    protected void ReportErrorOnAllChildren(MetaTextLine l, MetaTextSelectionMode mode, string error,
      IQuickFixActionFactory action = null)
    {
      if (action == null)
      {
        foreach (MetaTextLine tn in l.Nodes)
          Reporter.RegisterMessage(Severity.Error, mode, tn, error);
      }
      else
      {
        foreach (MetaTextLine tn in l.Nodes)
          Reporter.RegisterMessage(Severity.Error, mode, tn, error, action.Create(tn));
      }
    }

    protected void ReportErrorOnChidrensFrom(MetaTextLine l, int start, string error)
    {
      // Reports the children from index start to the end; a start at or past Count reports
      // nothing, and start must not be negative.
      if (l.Nodes.Count > start)
        for (int i = start; i < l.Nodes.Count; i++)
          Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, l.Nodes[i], error);
    }

    protected void ReportErrorIfKeyValueEmpty(MetaTextLine l, string error, IQuickFixAction action = null)
    {
      // A key value of only whitespace counts as empty, and the whole line is marked.
      if (string.IsNullOrEmpty(l.KeyValue.Trim()))
        Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, l, error, action);
    }


    protected void ReportErrorIfKeyValueNotEmpty(MetaTextLine l, string error, IQuickFixAction action = null)
    {
      // Only the value part is marked here, while the empty check marks the whole line.
      if (!string.IsNullOrEmpty(l.KeyValue.Trim()))
        Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, error, action);
    }


    protected void ReportErrorIfNoSubkey(MetaTextLine l, string child, MetaTextSelectionMode mode, string error, IQuickFixAction action = null)
    {
      MetaTextLine c = l.QueryNode(child);
      if (c == null) Reporter.RegisterMessage(Severity.Error, mode, l, error, action);
    }



    protected void ReportErrorIfNoSubkeys(MetaTextLine l, string error,IQuickFixAction action = null)
    {
      if (l.Nodes.Count == 0) Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, l, error, action);
    }

    protected MetaTextLine MatchStructure(MetaTextLine l, EntityPattern entityPattern, bool isExplicit, string message, 
      IQuickFixAction action = null
      )
    {
      // If several children share the name, the last one becomes result; for example, two "A"
      // children leave the second one as result.
      MetaTextLine result = null;
      foreach (MetaTextLine tn in l.Nodes)
      {
        // Only a child with the pattern's name is matched. Other children are reported when
        // isExplicit is set, and skipped otherwise.
        if (tn.Key == entityPattern.Name) result = tn;
        else if (isExplicit)
          Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, tn, message, action);
      }
      // Optional returns the match with no structure check. Prohibited reports the found child and
      // returns null. Mandatory returns the child only when it is found, after its structure
      // check.
      switch (entityPattern.CheckMode)
      {
        case EntityExistanceCheckMode.Mandatory:
          if (result == null)
          {
            // A missing mandatory child is reported on the parent line, and its fix is built for
            // the parent.
            Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, l, entityPattern.Message, 
              entityPattern.ActionFactory == null ? null : entityPattern.ActionFactory.Create(l)
              );
          }
          else
          {
            switch (entityPattern.StructureCheck)
            {
              case StructureCheckMode.Explicit:
                MatchExplicitStructure(result, entityPattern.Elements, entityPattern.StructureMessage, entityPattern.StructureAction);
                break;
              case StructureCheckMode.Prohibited:
                ReportErrorOnAllChildren(result, MetaTextSelectionMode.All, entityPattern.StructureMessage, 
                  entityPattern.StructureAction
                  );
                break;
              case StructureCheckMode.None:
                break;
              default:
                throw new ArgumentOutOfRangeException();
            }
            return result;
          }
          break;
        case EntityExistanceCheckMode.Optional:
          return result;
        case EntityExistanceCheckMode.Prohibited:
          if (result != null)
            Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, result, entityPattern.Message, 
              entityPattern.ActionFactory == null ? null : entityPattern.ActionFactory.Create(result)
              );
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      return null;
    }

    protected void MatchExplicitStructure(MetaTextLine line, System.Collections.Generic.List<EntityPattern> list,
      string error,
      IQuickFixActionFactory action)
    {
      foreach (MetaTextLine l in line.Nodes)
      {
        // A child whose key matches no remaining pattern is flagged. So a repeated key is flagged
        // too: two "B" children against one "B" pattern flag the second one.
        if (!MatchEntity(l, list))
          Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, l, error,
            action == null ? null : action.Create(l));
      }

      // Patterns still in the list were matched by no child, so each mandatory one is reported on
      // the parent line.
      foreach (EntityPattern entityPattern in list)
      {
        if (entityPattern.CheckMode == EntityExistanceCheckMode.Mandatory)
          Reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.All, line, entityPattern.Message,
            entityPattern.ActionFactory == null ? null : entityPattern.ActionFactory.Create(line)
            );
      }
    }

    private bool MatchEntity(MetaTextLine l, System.Collections.Generic.ICollection<EntityPattern> list)
    {
      foreach (EntityPattern p in list)
      {
        if (p.Name == l.Key)
        {
          switch (p.StructureCheck)
          {
            case StructureCheckMode.Explicit:
              MatchExplicitStructure(l, p.Elements, p.StructureMessage, p.StructureAction);      
              break;
            case StructureCheckMode.Prohibited:
              ReportErrorOnAllChildren(l, MetaTextSelectionMode.All, p.StructureMessage, p.StructureAction);
              break;
            case StructureCheckMode.None:
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }
          // Removing p inside the foreach works only because the method returns at once; going on
          // with the loop would throw InvalidOperationException. The removal changes the caller's
          // list, which is the pattern's Elements.
          list.Remove(p);
          return true;
        }
      }

      return false;
    }

    public void SetContext(string context)
    {
      FContext = context;
    }


  }
}
