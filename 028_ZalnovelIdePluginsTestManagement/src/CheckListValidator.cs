/*
 * Declarative validator for check lists, built from a pattern and a message set embedded as
 * resources in this assembly and looked up by name.
 */
using System.Reflection;
using Zalnovel.Ai.Validator;

namespace Zalnovel.Ide.Plugins.TestManagement
{
   public class CheckListValidator : DeclarativeValidator
   {
      public CheckListValidator() : base(Assembly.GetExecutingAssembly(),
         "Zalnovel.Ide.Plugins.TestManagement.MetaText.CheckList.pattern",
         "Zalnovel.Ide.Plugins.TestManagement.MetaText.plugin.messages")
      {
      }
   }
}
