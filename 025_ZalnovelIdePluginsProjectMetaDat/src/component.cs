using Zalnovel.Collections;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
}
