/*
 * Plain data holder for a procedure argument that adds an optional default value and a description
 * to what Entity provides. Nothing here validates or parses these values.
 */
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class ProcedureArgument:Entity
    {
        #region Member data
        string FDefaultValue;
        string FDescription;
        #endregion

        #region Properties
        public string DefaultValue { get => FDefaultValue;
            set => FDefaultValue = value;
        }

        public string Description { get => FDescription;
            set => FDescription = value;
        }
        #endregion
    }
}
