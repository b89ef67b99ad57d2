using System.IO;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Component that also holds product.requirements; the product descriptor read from it is
	/// registered under the current component context, its goal defaulting to the folder's.
	/// </summary>
	public class ProductElement : ComponentElement
	{
		public void Load(DirectoryInfo info, FileInfo component, FileInfo requirements, ILoggingStream log)
		{
			Load(info, component, log);
			this.Icon = "product.png";
			var descriptor = MetaTextParser.Load<ProductDescriptor>(requirements.FullName, Terminator.Instance);
			if (descriptor == null) return;
			if (string.IsNullOrEmpty(descriptor.Goal)) descriptor.Goal = WorkspaceData.ContextGoal;
			WorkspaceData.RegisterProductDescriptor(descriptor);
		}

		public ProductElement(IWorkspaceItem parent) : base(parent) {}
	}
}
