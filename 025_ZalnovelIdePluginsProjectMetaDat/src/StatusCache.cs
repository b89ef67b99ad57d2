using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Last known test status per script file. The statuses are kept in teststatus.cache in the
	/// TemporaryFiles folder (when it exists), one "status|file" line each, so they outlive the
	/// session (without a controller they are kept in memory only); the tree node of the file is
	/// updated when its status changes.
	/// </summary>
	public class StatusCache
	{
		private static readonly StatusCache FInstance = new StatusCache();
		private readonly Dictionary<string, TestStatus> FStatus = new Dictionary<string, TestStatus>();
		private string FFile;

		public static StatusCache Instance
		{
			get { return FInstance; }
		}

		public void Load(IIdeController controller)
		{
			lock (FStatus)
			{
				FStatus.Clear();
				var dir = controller != null ? controller.QueryOption("TemporaryFiles") : null;
				FFile = Directory.Exists(dir ?? "") ? Path.Combine(dir, "teststatus.cache") : null;
				if (FFile == null || !File.Exists(FFile)) return;
				foreach (var line in File.ReadAllLines(FFile))
				{
					var ix = line.IndexOf('|');
					TestStatus status;
					if (ix > 0 && Enum.TryParse(line.Substring(0, ix), out status)) FStatus[line.Substring(ix + 1)] = status;
				}
			}
		}

		public TestStatus GetStatus(string file)
		{
			lock (FStatus)
			{
				TestStatus status;
				return FStatus.TryGetValue(file, out status) ? status : TestStatus.Unknown;
			}
		}

		public void SetStatus(string file, TestStatus status)
		{
			lock (FStatus)
			{
				FStatus[file] = status;
				if (FFile != null) File.WriteAllLines(FFile, FStatus.Select(x => x.Value + "|" + x.Key));
			}
			var item = WorkspaceData.Select(file);
			if (item != null) item.Update();
		}
	}
}
