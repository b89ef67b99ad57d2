/*
 * Declarative validator for data format specifications; its rules and message texts are embedded
 * resources of the executing assembly.
 */
using System.Reflection;
using Zalnovel.Ai.Validator;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class DataFormatSpecificationValidator : DeclarativeValidator
	{
		public DataFormatSpecificationValidator()
			: base( Assembly.GetExecutingAssembly()
				  , "Zalnovel.Ide.Plugins.CodeManagement.MetaText.DataFormatSpecification.pattern"
				  , "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages" )
        {}
	}
}
