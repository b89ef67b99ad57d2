/*
 * Configures a declarative validator from two embedded resources of this assembly: a
 * scheme-template pattern and the plugin's message table. It adds no logic of its own.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement
{
    using System.Reflection;
    using Zalnovel.Ai.Validator;

    public class SchemeTemplateValidator : DeclarativeValidator
    {
        public SchemeTemplateValidator()
            : base(
                Assembly.GetExecutingAssembly(), 
                "Zalnovel.Ide.Plugins.CodeManagement.MetaText.SchemeTemplate.pattern",
                "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
        {
        }
    }
}
