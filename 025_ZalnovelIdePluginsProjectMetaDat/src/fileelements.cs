using System.IO;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Leaf node for scenarios.utx.
	/// </summary>
	public class ScenarioElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "scenario.png";
		}

		public ScenarioElement(IWorkspaceItem parent) : base(parent) {}
	}

	/// <summary>
	/// Leaf node for scheme.utx.
	/// </summary>
	public class SchemeElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "scheme.png";
		}

		public SchemeElement(IWorkspaceItem parent) : base(parent) {}
	}

	/// <summary>
	/// Leaf node for protocol.utx; loading it also registers the protocols the file declares.
	/// </summary>
	public class ProtocolElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "protocol.png";
			WorkspaceData.LoadProtocol(info.FullName);
		}

		public ProtocolElement(IWorkspaceItem parent) : base(parent) {}
	}

	/// <summary>
	/// Leaf node for watermark.utx.
	/// </summary>
	public class WatermarkElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "watermark.png";
		}

		public WatermarkElement(IWorkspaceItem parent) : base(parent) {}
	}

	/// <summary>
	/// Leaf node for the state machine file named after its folder.
	/// </summary>
	public class StateMachineElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "statemachine.png";
		}

		public StateMachineElement(IWorkspaceItem parent) : base(parent) {}
	}

	/// <summary>
	/// Leaf node for the test environment file of the manual tests.
	/// </summary>
	public class TestEnvironmentElement : WorkspaceFile
	{
		public override void Load(FileInfo info, ILoggingStream log)
		{
			LoadInternal(info.FullName, log);
			this.Title = info.Name;
			this.Icon = "testenvironment.png";
		}

		public TestEnvironmentElement(IWorkspaceItem parent) : base(parent) {}
	}
}
