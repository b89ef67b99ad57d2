using System.Collections.Generic;
using System.IO;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Wiki pages of the protocols declared in a protocol file, for the publishing actions.
	/// </summary>
	public static class Protocol
	{
		public const string WikiRoot = "ulr:productlist:Eldavel:InterchangeFormats:";

		/// <summary>
		/// One entry per protocol (the line after a Kernel\Protocols marker, as in
		/// WorkspaceData.LoadProtocol). A missing file gives one entry named after the folder meant
		/// to hold it. The scenario file, when given, names the scheme page.
		/// </summary>
		public static IList<ProtocolUri> GetProtocolUri(string protocolFile, string scenario)
		{
			var result = new List<ProtocolUri>();
			var parsed = File.Exists(protocolFile) ? MetaTextParser.ParseFile(protocolFile) : null;
			if (parsed != null)
				for (int i = 0; i + 1 < parsed.Nodes.Count; i++)
					if (parsed.Nodes[i].KeyValue == "Kernel\\Protocols")
						result.Add(new ProtocolUri(parsed.Nodes[++i].Key, scenario));
			if (result.Count == 0)
				result.Add(new ProtocolUri(Path.GetFileName(Path.GetDirectoryName(protocolFile)), scenario));
			return result;
		}
	}

	/// <summary>
	/// For protocol A.B: Uri "...:A:B", ScenarioName and generated file names "A_B", and the
	/// scheme, scenario and checklist pages under Uri.
	/// </summary>
	public class ProtocolUri
	{
		public ProtocolUri(string protocol, string scenario)
		{
			UniDocName = protocol;
			ScenarioName = protocol.Replace(".", "_");
			Uri = Protocol.WikiRoot + protocol.Replace(".", ":");
			SchemeUri = Uri + ":" + (string.IsNullOrEmpty(scenario) ? "scheme" : Path.GetFileNameWithoutExtension(scenario));
			ScenarioUri = Uri + ":scenarios";
			CheckListUri = Uri + ":checklist";
		}

		public string UniDocName { get; private set; }
		public string ScenarioName { get; private set; }
		public string Uri { get; private set; }
		public string SchemeUri { get; private set; }
		public string ScenarioUri { get; private set; }
		public string CheckListUri { get; private set; }
	}
}
