/*
 * Validates DSL documents declaratively from the embedded DSL pattern and the plug-in's shared
 * messages resource.
 */
using System.Reflection;
using Zalnovel.Ai.Validator;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class DslValidator : DeclarativeValidator
	{
		public DslValidator()
			: base(Assembly.GetExecutingAssembly()
			, "Zalnovel.Ide.Plugins.CodeManagement.MetaText.Dsl.pattern"
			, "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
		{}
	}
}
