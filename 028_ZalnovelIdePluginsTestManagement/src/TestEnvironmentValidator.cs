/*
 * Same shape as TestConfigurationsValidator but bound to the TestEnvironment pattern name;
 * TestEnvironmentCodeEditor creates and uses one.
 */
using System.Reflection;

using Zalnovel.Model;
using Zalnovel.Ai.Validator;

namespace Zalnovel.Ide.Plugins.TestManagement
{
    public class TestEnvironmentValidator : DeclarativeValidator
    {
        /// <summary>
        /// GetExecutingAssembly yields the assembly that contains this type.
        /// </summary>
        public TestEnvironmentValidator()
			: base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.TestEnvironment.pattern", "Zalnovel.Ide.Plugins.TestManagement.MetaText.plugin.messages")
        {
        }
    }
}
