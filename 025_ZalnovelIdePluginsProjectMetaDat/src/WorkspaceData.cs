/*
 * Keeps a static in-memory model of the workspace: a tree of items indexed by full path, plus
 * indexes of protocols, messages, enumerations, modules, schemes and components read from metadata
 * files. Load captures the UI dispatcher, scans the root directory and then starts a file watcher
 * whose events are marshalled back to that dispatcher to patch the index and tree. Lookups take a
 * context directory and resolve a goal through component dependencies, then query the hive
 * collections by name, goal and generation. Editing and running are delegated to controller
 * handlers chosen by an item's Icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Zalnovel.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Meta;
using ProductDescriptor=Zalnovel.Model.ProductDescriptor;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public static class WorkspaceData
	{
		/// <summary>
		/// Maps an item's Path to the item; Select, rename, delete and open-for-editing all look
		/// items up by that exact string.
		/// </summary>
		private static readonly IDictionary<string, IWorkspaceItem> FIndex = new Dictionary<string, IWorkspaceItem>();
		private static readonly RootFolder FRoot = new RootFolder(null);
		private static readonly HiveCollection<ProductDescriptor> FProducts = new HiveCollection<ProductDescriptor>();

		/// <summary>
		/// All static field initializers run before this body, so the Clear calls act on
		/// collections that already exist; the HashSet properties and ProtocolDescriptors have no
		/// initializer and are created only here.
		/// </summary>
		static WorkspaceData()
		{
			ProtocolDescriptors = new List<ProtocolDescriptor>();
			FProtocolIndex.Clear();
			Messages = new HashSet<string>();
			Enumerations = new HashSet<string>();
			Protocols = new HashSet<string>();
			FMessages.Clear();
			FEnumerations.Clear();
			FFlags.Clear();
		}

		public static IWorkspaceItem Select(string x) {
		  IWorkspaceItem item;
		  return FIndex.TryGetValue(x, out item)? item : null;
		}

		internal static void Register(IWorkspaceItem item) {
			FIndex[item.Path] = item;
		}

		public static ObservableCollection<IWorkspaceItem> Nodes {
			get
			{
				return FRoot.Nodes;
			}
		}

		/// <summary>
		/// Recursion does not descend into an item that already matches T, so a matching item's
		/// children are not searched.
		/// </summary>
		public static IList<T> Select<T>() {
			return Select<T>(FRoot.Nodes);
		}

		public static IList<T> Select<T>(ICollection<IWorkspaceItem> items)
		{
			List<T> result = new List<T>();
			foreach (IWorkspaceItem item in items) {
				if(item is T) result.Add((T)item);
				else result.AddRange(Select<T>(item.Nodes));
			}
			return result;
		}

		private static FileSystemWatcher FWatcher = new FileSystemWatcher();
		private static System.Windows.Threading.Dispatcher FDispatcher;
		private static IIdeController FController;
		public static HiveCollection<ProductDescriptor> Products { get { return FProducts; } }
		public static string ContextComponent { get; set; }
		public static string ContextGoal { get; set; }
		public static string Root { get; set; }


		/// <summary>
		/// Steps are ordered on purpose: the dispatcher is captured before the watcher can fire,
		/// Root is set before the tree scan (GetComponentNameAndTarget measures paths against it),
		/// and watching starts only after the scan completes.
		/// </summary>
		public static void Load(IIdeController controller, string path, ILoggingStream log)
		{
			FDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			log.RegisterMessage(Severity.Info, "Активация локальных источников данных");
			FController = controller;
			StatusCache.Instance.Load(FController);
			log.RegisterMessage(Severity.Info, "Сканирование рабочего пространства");
			Root = path;
			DateTime t0 = DateTime.Now;
			DirectoryInfo dir = new DirectoryInfo(path);
			FRoot.Load(dir, log);
			// Only the tree scan is timed; the elapsed milliseconds go to the final log message.
			double t = (DateTime.Now - t0).TotalMilliseconds;
			RegularExpressions.RebuildRegularExpressions();
			log.RegisterMessage(Severity.Info, "Активация мониторинга");
			FWatcher.Path = Root;
			FWatcher.IncludeSubdirectories = true;
			FWatcher.Filter = "*.*";
			FWatcher.Created += FWatcher_Created;
			FWatcher.Deleted += FWatcher_Deleted;
			FWatcher.Renamed += FWatcher_Renamed;
			FWatcher.EnableRaisingEvents = true;
			log.RegisterMessage(Severity.Info, "Время загрузки: " + t.ToString(System.Globalization.CultureInfo.InvariantCulture) + " миллисекунд");
		}

		/// <summary>
		/// Invoke is synchronous, so the watcher thread waits while the index and node collections
		/// are changed on the dispatcher thread.
		/// </summary>
		private static void FWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			FDispatcher.Invoke(delegate() {
				RenameItem(e.OldFullPath, e.FullPath);
			});
		}

		/// <summary>
		/// The old entry is dropped from the index and its parent's children, then the new path is
		/// treated as a newly created entry.
		/// </summary>
		private static void RenameItem(string oldName, string newName)
		{
			IWorkspaceItem item;
			if(FIndex.TryGetValue(oldName, out item)) {
				FIndex.Remove(oldName);
				item.Parent.Nodes.Remove(item);
			}
			RegisterNewItem(newName);
		}

		/// <summary>
		/// Walks up the new path's ancestors. An indexed ComponentElement ancestor is reloaded from
		/// its directory and component.config and the walk continues upward; the first other
		/// indexed ancestor is reloaded with Load(path) and the walk stops. An ancestor ending in
		/// "\Temp" stops the walk with nothing reloaded.
		/// </summary>
		private static void RegisterNewItem(string path)
		{
			while(path.Length > 0) {
				path = Path.GetDirectoryName(path);
				if(path.EndsWith(Path.DirectorySeparatorChar + "Temp")) return;
				IWorkspaceItem item;
				if(FIndex.TryGetValue(path, out item)) {
					ComponentElement comp = item as ComponentElement;
					if(comp != null) {
						DirectoryInfo info1 = new DirectoryInfo(path);
						FileInfo info = new FileInfo(path + "/component.config");
						comp.Load(info1, info, FController.MainLoggingStream);
					}
					else {
					    item.Load(path, FController.MainLoggingStream);
						return;
					}
				}
			}
		}

		private static void FWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
			// Only a deleted path that itself ends in "\Temp" is ignored here, unlike the Created
			// handler.
			if(e.FullPath.EndsWith(Path.DirectorySeparatorChar + "Temp")) return;
			FDispatcher.Invoke(delegate() {
				RemoveItem(e.FullPath);
			});
		}

		private static void RemoveItem(string path)
		{
			IWorkspaceItem item;
			if(FIndex.TryGetValue(path, out item)) {
				FIndex.Remove(path);
				item.Parent.Nodes.Remove(item);
			}
		}

		/// <summary>
		/// Skips any path containing "\Temp" anywhere; exceptions thrown while registering are
		/// caught and discarded.
		/// </summary>
		private static void FWatcher_Created(object sender, FileSystemEventArgs e)
		{
			if(e.FullPath.Contains(Path.DirectorySeparatorChar + "Temp")) return;
			try {
				FDispatcher.Invoke(delegate() {
					RegisterNewItem(e.FullPath);
				});
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Keyed by ContextComponent, so that property must be set to the owning component before
		/// this is called.
		/// </summary>
		public static void RegisterProductDescriptor(ProductDescriptor descriptor)
		{
			FProducts.Add(ContextComponent, descriptor);
		}
		public static EditorInfo ExecuteOpenForEditing(string file)
		{
			IWorkspaceItem item;
			return FIndex.TryGetValue(file, out item)? ExecuteOpenForEditing(item) : null;
		}

		/// <summary>
		/// The editor factory is chosen by the item's Icon. On success the file is added to the
		/// recent list with Plugin set to the icon name minus ".png" (for "x.png", "x"). Returns
		/// null when no factory handles that icon.
		/// </summary>
		public static EditorInfo ExecuteOpenForEditing(IWorkspaceItem item)
		{
		    IIdeEditorFactory handler = FController.QueryEditingHandler(item.Icon);
			if(handler != null) {
			  EditorInfo result = FController.AddDocument(item.Path, handler);
			  RecentFile fileDescriptor = new RecentFile();
			  fileDescriptor.Name = item.Path;
			  fileDescriptor.Plugin = item.Icon.Replace(".png", "");
			  fileDescriptor.MetaInfo = item.MetaInfo;
			  fileDescriptor.Icon = "pack://application:,,,/Zalnovel.Ide.Plugins.WorkspaceManagement;component/" + item.Icon;
			  FController.AddToRecentFileList(fileDescriptor);
			  return result;
			}
			return null;
		}
		
		private static Dictionary<string, string> FRequirements = new Dictionary<string, string>();
		
		public static void AddRequirement(string id, string name)
		{
			FRequirements[id] = name;
		}

		/// <summary>
		/// Unknown ids yield an empty string, not null.
		/// </summary>
		public static string QueryRequirementDescription(string id)
		{
			string result;
			if(FRequirements.TryGetValue(id, out result)) return result;
			return "";
		}
		public static HashSet<string> Messages {get; private set;}
		public static HashSet<string> Enumerations {get; private set;}
		public static HashSet<string> Protocols {get; private set;}
		private static readonly HiveCollection<ProtocolDescriptor> FProtocolIndex = new HiveCollection<ProtocolDescriptor>();
		private static readonly HiveCollection<ComponentDescriptor> FComponentsIndex = new HiveCollection<ComponentDescriptor>();
		private static readonly Dictionary<string, ComponentDescriptor> FComponentRoots = new Dictionary<string, ComponentDescriptor>();
		
		private static readonly HiveCollection<MessageDescriptor> FMessages = new HiveCollection<MessageDescriptor>();
		private static readonly HiveCollection<EnumDescriptor> FEnumerations = new HiveCollection<EnumDescriptor>();
		private static readonly HiveCollection<FlagDescriptor> FFlags = new HiveCollection<FlagDescriptor>();
		private static readonly List<string> FUnitNames = new List<string>();
		private static readonly HiveCollection<ModuleDescriptor> FModules = new HiveCollection<ModuleDescriptor>();
		private static readonly HiveCollection<SchemeDescriptor> FSchemes = new HiveCollection<SchemeDescriptor>();

		/// <summary>
		/// The component root is the part of the path before "\modules\", if that occurs past the
		/// start. Files whose component has no goal, or whose name and goal are listed as obsolete,
		/// are skipped.
		/// </summary>
		public static void LoadProtocol(string s)
		{
			string root = s;
			int ix = s.IndexOf(Path.DirectorySeparatorChar + "modules" + Path.DirectorySeparatorChar, StringComparison.Ordinal);
			if(ix > 0) root = s.Substring(0, ix);
			string name;
			string goal;
			GetComponentNameAndTarget(root, out name, out goal);
			if(string.IsNullOrEmpty(goal)) return;
			if(IsObsolete(name, goal)) return; //не рассматриваем устаревшие компоненты
			MetaTextLine parsed = MetaTextParser.ParseFile(s);
			int count = parsed.Nodes.Count;
			for(int i = 0; i < count; i++) {
				// The node after a "Kernel\Protocols" marker is the protocol namespace. i is
				// advanced so that node is not examined again as a marker.
				if(parsed.Nodes[i].KeyValue == "Kernel\\Protocols" && i + 1 < count) {
					i++;
					ProtocolDescriptor protocol = new ProtocolDescriptor();
					protocol.Path = s;
					protocol.Goal = goal;
					var protocolNamespace = parsed.Nodes[i];
					protocol.Name = protocolNamespace.Key;
					FProtocolIndex.Add(protocol.Name, protocol);
					ProtocolDescriptors.Add(protocol);
					if(!Protocols.Contains(protocol.Name)) Protocols.Add(protocol.Name);
					// The namespace node's KeyValue is the numeric protocol id; Convert.ToInt32
					// throws on a non-numeric value.
					protocol.ProtocolId = Convert.ToInt32(protocolNamespace.KeyValue);
					protocol.LoadNamespace(protocolNamespace.QueryNode("Namespace"));
					protocol.LoadEnumerations(protocolNamespace.QueryNode("Enumerations"), Enumerations, FEnumerations);
					protocol.LoadFlags(protocolNamespace.QueryNode("Flags"), Enumerations, FFlags);
					protocol.LoadMessages(protocolNamespace.QueryNode("Messages"), Messages);
					// Every item of every message is indexed globally under that message's key, so
					// QueryMessageDescriptor finds it by name and goal.
					foreach (var it1 in protocol.Messages) {
						foreach (var it2 in it1.Value.Items) {
							string md = it1.Key;
							FMessages.Add(md, it2);
						}
					}
				}
			}
		}

		/// <summary>
		/// A module whose name ends in ".Scheme" also has its scheme file loaded from the same
		/// directory under the module's goal.
		/// </summary>
		public static void LoadModuleDescriptor(string s)
		{
			ModuleDescriptor descriptor = IdeCache.QueryDescriptor<ModuleDescriptor>(s);
			string name = descriptor.Name;
			if(name != null) {
				FModules.Add(name, descriptor);
				if(name.EndsWith(".Scheme")) {
					LoadSchemeDescriptor(Path.GetDirectoryName(s), name, descriptor.Goal);
				}
			}
		}
		public static IList<string> UnitNames
		{
			get
			{
				return FUnitNames;
			}
		}
		public static List<ProtocolDescriptor> ProtocolDescriptors{ get; private set;}
		/// <summary>
		/// The obsolete list is a tree of unit nodes with goal children; with no list loaded
		/// nothing counts as obsolete.
		/// </summary>
		internal static bool IsObsolete(string unit, string goal)
		{
			if(FObsolete == null) return false;
			var item = FObsolete.QueryNode(unit);
			return item != null && item.QueryNode(goal) != null;
		}

		private static MetaTextLine FObsolete;
		internal static void LoadObsoleteComponentsList(string path)
		{
			FObsolete =  MetaTextParser.ParseFile(path + "\\Products\\obsolete.utx", Terminator.Instance);
		}

		/// <summary>
		/// Example: with Root "C:\ws" and p "C:\ws\Kernel\Net\dev", start is 6, goal is "dev" and
		/// name is "Kernel.Net". When the last separator is not past start, goal is empty and name
		/// is p itself, or the tail from the separator (separator included).
		/// </summary>
		public static void GetComponentNameAndTarget(string p, out string name, out string goal)
		{
			int ix = p.LastIndexOf(Path.DirectorySeparatorChar);
			int start = Root.Length + 1;
			if(ix > start) {
				goal = p.Substring(ix + 1);
				name = p.Substring(start, ix - start).Replace(Path.DirectorySeparatorChar, '.');
			}
			else {
				goal = "";
				name = ix < 0 ? p : p.Substring(ix);
			}
		}
		/// <summary>
		/// A goal resolved from the context wins; otherwise the first goal key in the module's hive
		/// is used, or an empty string when the module is unknown.
		/// </summary>
		public static string QueryModuleGoal(string context, string p)
		{
			string result = DetectContext(context, p);
			if(!string.IsNullOrEmpty(result)) return result;
			Hive<ModuleDescriptor> hive = FModules.QueryHive(p);
			if(hive == null) return string.Empty;
			foreach (var it in hive) {
				return it.Key;
			}
			return string.Empty;
		}

		public static ModuleDescriptor QueryModuleDescriptor(string context, string p, string goal = "", int generation = 0)
		{
			if(string.IsNullOrEmpty(goal)) goal = DetectContext(context, p);
			return FModules.Query(p, goal, generation);
		}

		public static MessageDescriptor QueryMessageDescriptor(string context, string message, string goal = "", int generation = 0)
		{
			if(string.IsNullOrEmpty(goal)) goal = DetectContext(context, ProjectInfrastructure.ComponentNameOf(ProjectInfrastructure.ProtocolOf(message)));
			MessageDescriptor descriptor = FMessages.Query(message, goal, generation);
			return descriptor;
		}

		/// <summary>
		/// Up to three lookups. Example for "GetItemsResult": first the name itself; then the last
		/// 6 chars are cut to "GetItems", ReduceCamelCase gives "Get", trying "GetAnswer"; then
		/// "Answer" is cut to "Get", reduced to "" and "Answer" is tried.
		/// </summary>
		public static MessageDescriptor QueryAnswer(string context, string s, string goal = "", int generation = 0 )
		{
		  MessageDescriptor result = QueryMessageDescriptor(context, s, goal, generation);
		  if(result != null) return result;
		  s = ReduceCamelCase(s.Substring(0, s.Length - 6)) + "Answer";
		  result = QueryMessageDescriptor(context, s, goal, generation);
		  if(result != null) return result;
		  s = ReduceCamelCase(s.Substring(0, s.Length - "Answer".Length)) + "Answer";
		  return QueryMessageDescriptor(context, s, goal, generation);
		}

		/// <summary>
		/// Strips the last camel-case word: first the trailing lowercase letters, then the
		/// uppercase letters before them ("GetItems" becomes "Get").
		/// </summary>
		private static string ReduceCamelCase(string p)
		{
			int x = p.Length;
			while(x > 0 && Char.IsLower(p[x - 1])) x--;
			while(x > 0 && Char.IsUpper(p[x - 1])) x--;
			return p.Substring(0, x);
		}

		/// <summary>
		/// The context is a directory holding a loaded component file (see LoadComponent); an
		/// unknown directory yields an empty goal.
		/// </summary>
		public static string DetectContext(string context, string protocol)
		{
			ComponentDescriptor value;
			if(FComponentRoots.TryGetValue(context, out value)) {
				return DetectContext(value, protocol);
			}
			return "";
		}

		/// <summary>
		/// Checks the component itself, then its direct dependencies, then searches depth-first
		/// through each dependency resolved at generation 0; the first non-empty goal found is
		/// returned.
		/// </summary>
		public static string DetectContext(ComponentDescriptor value, string protocol)
		{
			if(value.Name == protocol) return value.Goal;
			
			foreach (DependencyInfo it in value.Dependencies) {
				if(it.Component == protocol) return it.Goal;
			}
			foreach (DependencyInfo it in value.Dependencies) {
				ComponentDescriptor hiveValue = FComponentsIndex.Query(it.Component, it.Goal, 0) ;
				if(hiveValue != null) {
					string result = DetectContext(hiveValue, protocol);
					if(!string.IsNullOrEmpty(result)) return result;
				}		
			}
			return "";
		}

		/// <summary>
		/// The "Dependencies" node's children give dependency component names (Key) and goals
		/// (KeyValue). The descriptor is indexed by component name and also by its file's
		/// directory, which DetectContext uses as the context; a later file in the same directory
		/// replaces the earlier one.
		/// </summary>
		public static void LoadComponent(string s)
		{
			MetaTextLine parsed = MetaTextParser.ParseFile(s);
			if(parsed != null) {
				ComponentDescriptor newDescriptor = new ComponentDescriptor();
				string name = parsed.GetSubkeyValue("Component", "");
				string goal = parsed.GetSubkeyValue("Goal", "");
				newDescriptor.Name = name;
				newDescriptor.Goal = goal;
				MetaTextLine retryPolicy = parsed.QueryNode("Dependencies");
				if(retryPolicy != null) {
					foreach (var it in retryPolicy.Nodes) {
						newDescriptor.AddDependency(it.Key, it.KeyValue);
					}
				}
				FComponentsIndex.Add(name, newDescriptor);
				FComponentRoots[Path.GetDirectoryName(s)] = newDescriptor;
			}
		}

		public static void RegisterUnit(string x)
		{
			if(!UnitNames.Contains(x)) UnitNames.Add(x);
		}

		/// <summary>
		/// Example: "Eldavel.InterchangeFormats.Foo " becomes "Foo" before the lookup.
		/// </summary>
		public static bool IsProtocol(string p)
		{
			if(p.StartsWith("Eldavel.InterchangeFormats.")) p = p.Substring("Eldavel.InterchangeFormats.".Length);
			return Protocols.Contains(p.Trim());
		}

		public static bool IsMessage(string p)
		{
			return Messages.Contains(p);
		}

		public static bool IsEnumeration(string v)
		{
			return Enumerations.Contains(v);
		}

		/// <summary>
		/// "scheme.utx" in the module directory is preferred, then "&lt;module name&gt;.utx"; if
		/// neither exists nothing is registered. A scheme without a name takes the module's name.
		/// </summary>
		private static void LoadSchemeDescriptor(string path, string moduleName, string goal)
		{
			string fileName3 = path + "\\scheme.utx";
			if(!File.Exists(fileName3)) {
				fileName3 = path + "\\" + moduleName + ".utx";
				if(!File.Exists(fileName3)) return;
			}
			SchemeDescriptor descriptor = IdeCache.QueryDescriptor<SchemeDescriptor>(fileName3);
			descriptor.Goal = goal;
			if(string.IsNullOrEmpty(descriptor.Name)) descriptor.Name = moduleName;
			FSchemes.Add(descriptor.Name, descriptor);
		}

		public static SchemeDescriptor QuerySchemeDescriptor(string context, string name, string goal = "")
		{
			if(string.IsNullOrEmpty(goal)) goal = DetectContext(context, name);
			return FSchemes.Query(name, goal);
		}

		public static ProtocolDescriptor QueryProtocolDescriptor(string context, string protocol, string goal = "")
		{
			if(string.IsNullOrEmpty(goal)) goal = DetectContext(context, protocol);
			return FProtocolIndex.Query(protocol, goal);
		}

		public static ProtocolDescriptor QueryProtocolDescriptorByMessage(string context, string msg)
		{
			// The protocol is everything before the last dot; a message with no dot makes
			// Substring throw ArgumentOutOfRangeException.
			int dot = msg.LastIndexOf(".", StringComparison.Ordinal);
			string protocol = msg.Substring(0, dot);
			return QueryProtocolDescriptor(context, protocol);
		}

		/// <summary>
		/// The protocol's own enumeration table is tried first, with the generation; otherwise the
		/// global enumeration index is queried by name and goal.
		/// </summary>
		public static EnumDescriptor QueryEnumeration(string context, string protocol, string s, string goal = "", int gen = 0 )
		{
			if(string.IsNullOrEmpty(goal)) goal = DetectContext(context, protocol);
			var protocolDescriptor = QueryProtocolDescriptor(context, protocol, goal);
			EnumDescriptor enumeration;
			return protocolDescriptor != null && protocolDescriptor.FEnumerations.TryQueryDescriptor(s, gen, out enumeration)? enumeration : FEnumerations.Query(s, goal);
		}

		/// <summary>
		/// Execute, ResetStatus and ExecuteNotExecuted share this pattern: the handler is chosen by
		/// Icon, nothing happens without one, and a returned action is queued on the controller.
		/// </summary>
		public static void Execute(IWorkspaceItem item)
		{
			IBackgroundActionFactory handler = FController.QueryRunningHandler(item.Icon);
			if(handler != null) {
			  IBackgroundAction action = handler.Run(FController, item.Path);
			  if(action != null) FController.AddBackgroundAction(action);
			}
		}

		public static void ResetStatus(IWorkspaceItem item)
		{
			IBackgroundActionFactory handler = FController.QueryRunningHandler(item.Icon);
			if(handler != null) {
			  IBackgroundAction action = handler.ResetStatus(FController, item.Path);
			  if(action != null) FController.AddBackgroundAction(action);
			}		
		}

		public static void ExecuteNotExecuted(IWorkspaceItem item)
		{
			IBackgroundActionFactory handler = FController.QueryRunningHandler(item.Icon);
			if(handler != null) {
			  IBackgroundAction action = handler.RunFailedOrNotExecuted(FController, item.Path);
			  if(action != null) FController.AddBackgroundAction(action);
			}
		}

		/// <summary>
		/// True only when the message's protocol part is a known protocol and its message name is
		/// exactly "Default".
		/// </summary>
		public static bool IsDefaultMessage(string context, string message, string goal, int generation)
		{
			string p = ProjectInfrastructure.ProtocolOf(message);
			if(!IsProtocol(p)) return false;
			string mn = ProjectInfrastructure.MessageNameOf(message);
				 
			return mn == "Default";
		}
	}
}
