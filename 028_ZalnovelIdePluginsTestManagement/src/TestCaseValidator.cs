/*
 * Validates test-case documents against a declarative pattern and a message table, both read as
 * embedded resources from this plugin's assembly.
 */
namespace Zalnovel.Ide.Plugins.TestManagement {
	using System.Reflection;
	using Zalnovel.Ai.Validator;
	using Zalnovel.Model;

	public class TestCaseValidator : DeclarativeValidator
		{
		public TestCaseValidator()
			: base(Assembly.GetExecutingAssembly(), @"Zalnovel.Ide.Plugins.TestManagement.MetaText.testcase.pattern",
			       @"Zalnovel.Ide.Plugins.TestManagement.MetaText.plugin.messages")
			{
			}
		}
	}
