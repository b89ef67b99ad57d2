/*
 * Sets up a DeclarativeValidator for test configurations by passing this plugin's assembly and two
 * resource names; the class adds no logic of its own.
 */
using System.Reflection;
using Zalnovel.Ai.Validator;

namespace Zalnovel.Ide.Plugins.TestManagement
{
    public class TestConfigurationsValidator : DeclarativeValidator
    {
        /// <summary>
        /// The messages name is shared with TestEnvironmentValidator; only the pattern name
        /// differs.
        /// </summary>
        public TestConfigurationsValidator()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.testconfiguration.pattern", "Zalnovel.Ide.Plugins.TestManagement.MetaText.plugin.messages")
        {
        }
    }
}
