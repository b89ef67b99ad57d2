using Zalnovel.Collections;
using Zalnovel.Extensions;
using Zalnovel.IO;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Validator;

namespace Zalnovel.Ide.Plugins.ProjectMetaData {
}
