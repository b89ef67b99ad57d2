/*
 * Keeps a most-recently-used file list. Load reads the entries from a meta-text file and remembers
 * its path. Add, RecentFileOpened and RecentFileRemoved change the list and then rewrite that same
 * file. Load must run first, because Save writes to the path it stores.
 */
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Core
{
	public class MostRecentFileListController
	{
		private string FSource;

		public void Load(string file)
		{
			FSource = file;
			FFiles.Clear();
			var root = MetaTextParser.ParseFile(file, Terminator.Instance);
			if (root != null)
			{
				foreach (var n in root.Nodes)
				{
					var f = new RecentFile();
					f.Name = n.QueryNode("Name").KeyValue;
					f.Plugin = n.QueryNode("Plugin").KeyValue;
					f.MetaInfo = n.QueryNode("MetaInfo").KeyValue;
					// Icon is the only value written in quotes by Save and is passed through
					// SimplifyString when read back.
					f.Icon = n.QueryNode("Icon").KeyValue.SimplifyString();
					FFiles.Add(f);
				}
			}
		}

		public void Add(IRecentFile file)
		{
			// Removing any entry with the same name first keeps names unique and moves a reopened
			// file to the front.
			FFiles.RemoveAll(x => x.Name == file.Name);
			FFiles.Insert(0, file);
			Save();
		}

		private void Save()
		{
			var seq = "00";
			var s = "";
			foreach (var f in FFiles)
			{
				// Each entry gets its own key, stepped from "00".
				seq = seq.IncreaseStep();
				s += seq;
				s += ":\n";
				s += "  Name : " + f.Name + "\n";
				s += "  Plugin : " + f.Plugin + "\n";
				s += "  MetaInfo : " + f.MetaInfo + "\n";
				s += "  Icon : \"" + f.Icon + "\"\n";
			}
			// Rewrites the whole file in code page 1251 each time.
			System.IO.File.WriteAllText(FSource, s, System.Text.Encoding.GetEncoding(1251));
		}

		private readonly System.Collections.Generic.List<IRecentFile> FFiles = new System.Collections.Generic.List<IRecentFile>();

		public System.Collections.Generic.IList<IRecentFile> Files
		{
			get { return FFiles; }
		}

		public void RecentFileOpened(string file)
		{
			var f = FFiles.Find(x => x.Name == file);
			if (f != null) Add(f);
		}

		public void RecentFileRemoved(IRecentFile file)
		{
			FFiles.Remove(file);
			Save();
		}
	}

}
