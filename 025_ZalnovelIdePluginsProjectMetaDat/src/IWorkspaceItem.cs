/*
 * Contract for one node of the workspace tree: its path, display data, children, parent link and
 * selection/expansion state, which it can reload from disk.
 */
using System.IO;
using System.Collections.ObjectModel;
using Zalnovel.Diagnostics;


namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public interface IWorkspaceItem {
		
		IWorkspaceItem Parent { get; set; }
		string MetaInfo {get;}
		void Load(string path, ILoggingStream log);
		bool IsSelected {get; set; }
		bool IsExpanded {get; set; }
		string QueryCommandLine();
		void Update();
		string Path {get;}
		string Title {get;}
		string Icon {get;}
		ObservableCollection<IWorkspaceItem> Nodes { get; }
	}
}
