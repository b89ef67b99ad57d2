/*
 * Checks handler template documents with a DeclarativeValidator configured from two resources
 * embedded in this assembly, a handler template pattern and a messages table. The constructor
 * attaches value callbacks to the handlers:root and handlers:handler keys.
 */
using System.Reflection;
using Zalnovel.Ai.Validator;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class HandlerTemplateValidator : DeclarativeValidator
    {
        private bool ValidateUnitNameHandler(MetaTextLine l, MetaTextSelectionMode mode,
            IMetaTextLoggingStream reporter)
        {
            return true;
        }

        private bool ValidateHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            return true;
        }

        public HandlerTemplateValidator() : base(Assembly.GetExecutingAssembly(),
            "Zalnovel.Ide.Plugins.CodeManagement.MetaText.HandlerTemplate.pattern",
            "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
        {
            AddValueValidationHandler("handlers:root", ValidateUnitNameHandler);
            AddValueValidationHandler("handlers:handler", ValidateHandler);
        }
    }
}
