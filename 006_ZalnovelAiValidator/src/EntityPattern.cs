/*
 * Describes one expected child entry for the hand-coded structure checks. It says whether the
 * entry must, may or must not appear, with its own message and fix factory. It also says how the
 * entry's children are checked, with a second message, a second fix factory and the nested
 * patterns.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ai.Validator
{
  public enum StructureCheckMode {Explicit, Prohibited, None}

  public enum EntityExistanceCheckMode
  {
    Mandatory, Optional, Prohibited
  }

  public class EntityPattern : Entity
  {
    /// <summary>
    /// A name plus an error makes the entry mandatory with no children allowed, but
    /// StructureMessage is left unset.
    /// </summary>
    public EntityPattern(string name, string error)
    {
      Name = name;
      Message = error;
      CheckMode = EntityExistanceCheckMode.Mandatory;
      StructureCheck = StructureCheckMode.Prohibited;
    }

    public EntityPattern(string name)
    {
      Name = name;
      Message = "";
      CheckMode = EntityExistanceCheckMode.Optional;
      StructureCheck = StructureCheckMode.Prohibited;
    }

    /// <summary>
    /// Only this constructor fills Elements, as a new list copied from children; matching later
    /// removes entries from this list.
    /// </summary>
    public EntityPattern(string name, IEnumerable<EntityPattern> children)
    {
      Name = name;
      Message = "";
      CheckMode = EntityExistanceCheckMode.Optional;
      StructureCheck = StructureCheckMode.Explicit;
      Elements = new List<EntityPattern>(children);
    }

    public EntityPattern(string name, StructureCheckMode mode, string error, IQuickFixActionFactory action)
    {
      Name = name;
      Message = "";
      CheckMode = EntityExistanceCheckMode.Optional;
      StructureCheck = mode;
      StructureMessage = error;
      StructureAction = action;
    }

    /// <summary>
    /// Sets both checks at once; Elements is not set here.
    /// </summary>
    public EntityPattern(string name,
      EntityExistanceCheckMode mode1, string error1, IQuickFixActionFactory action1,
      StructureCheckMode mode2, string error2, IQuickFixActionFactory action2)
    {
      Name = name;
      Message = error1;
      ActionFactory = action1;
      CheckMode = mode1;
      StructureCheck = mode2;
      StructureMessage = error2;
      StructureAction = action2;
    }

    public EntityExistanceCheckMode CheckMode { get; set; }
    public string Message { get; set; }
    public IQuickFixActionFactory ActionFactory { get; set; }

    public StructureCheckMode StructureCheck { get; set; }
    public string StructureMessage { get; set; }
    public IQuickFixActionFactory StructureAction { get; set; }
    public List<EntityPattern> Elements { get; set; }

  }
}
