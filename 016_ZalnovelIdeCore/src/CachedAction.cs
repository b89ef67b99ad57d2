/*
 * Re-parses a file only when its last write time differs from the one recorded at the previous
 * check. It then hands each parsed node except the one keyed "<root>" to a handler. Both Scan
 * overloads share FLastChanged, so a scan by one makes the other skip until the file changes.
 */
using System;
using System.IO;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Core
{
	public class CachedAction
	{
		private DateTime FLastChanged = DateTime.MinValue;

		public void Scan(string source, Action<MetaTextLine> handler)
		{
			if (CheckActionNeeded(source))
			{
				MetaTextLine LLines = MetaTextParser.ParseFile(source, Terminator.Instance);
				foreach (MetaTextLine LLine in LLines.Nodes)
				{
					if (LLine.Key != "<root>")
						handler(LLine);
				}
			}
		}

		private bool CheckActionNeeded(string source)
		{
			try
			{
				DateTime LDate = File.GetLastWriteTime(source);
				if (File.Exists(source) && FLastChanged != LDate)
				{
					FLastChanged = LDate;
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				FLastChanged = DateTime.Now;
				return false;
			}
		}

		public void Scan(string source, IMetaTextLoggingStream reporter, Action<IMetaTextLoggingStream, MetaTextLine> handler)
		{
			if (CheckActionNeeded(source))
			{
				MetaTextLine LLines = MetaTextParser.ParseFile(source, Terminator.Instance);
				foreach (MetaTextLine LLine in LLines.Nodes)
				{
					if (LLine.Key != "<root>")
						handler(reporter, LLine);
				}
			}
		}
	}
}
