/*
 * Checks watermark documents with the declarative validator, loading the watermark pattern and the
 * plug-in's shared message resource from this assembly.
 */
using System.Reflection;
using Zalnovel.Ai.Validator;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class WatermarkValidator : DeclarativeValidator
	{
		public WatermarkValidator() : base(Assembly.GetExecutingAssembly()
											, "Zalnovel.Ide.Plugins.CodeManagement.MetaText.Watermark.pattern"
											, "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
		{}
	}
}
