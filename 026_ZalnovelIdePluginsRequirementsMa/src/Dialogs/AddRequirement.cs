/*
 * Dialog that edits one requirement of a group file and then writes the group back. One of the
 * SetGroup overloads must run first, because it parses the group file into FIndex, which
 * StoreGroup and SaveToFile use. The one-argument overload proposes the next Id from the group's
 * Prefix and its last requirement key. The two-argument overload loads an existing requirement's
 * name, author and details, then locks the Id field. StoreGroup merges the dialog values into the
 * parsed tree and rewrites the whole file.
 */
using Zalnovel.Dialogs;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Zalnovel.Ide.Plugins.RequirementsManagement.Dialogs
{
	public class AddRequirement : DescriptorEditor
	{
		private MetaTextLine FIndex;

		public AddRequirement()
			: base(Assembly.GetExecutingAssembly(),
				"Zalnovel.Ide.Plugins.RequirementsManagement.MetaText.addrequirement.dialog",
				"Добавить требование", "Добавить новое требование", 800, 600)
		{ }

		public string Id
		{
			get { return FData.QueryNode("Id").KeyValue; }
			set { FData.QueryNode("Id").KeyValue = value; }		
		}

		public string Name
		{
			get { return FData.QueryNode("Name").KeyValue; }
			private set { FData.QueryNode("Name").KeyValue = value; }
		}

		public string Author
		{
			get { return FData.QueryNode("Author").KeyValue; }
			private set { FData.QueryNode("Author").KeyValue = value; }
		}

		public string Description
		{
			get { return FData.QueryNode("Description").KeyValue; }
			private set { FData.QueryNode("Description").KeyValue = value; }
		}

		internal void SetGroup(string group)
		{
			int N;
			FIndex = MetaTextParser.ParseFile(group, Terminator.Instance);
			// If the file does not parse or has no Prefix, Id is left as the dialog set it.
			MetaTextLine prefix = FIndex != null ? FIndex.QueryNode("Prefix") : null;
			if (prefix != null)
			{
				MetaTextLine requirements = FIndex.QueryNode("Requirements");
				if (requirements != null && requirements.Nodes.Count > 0)
				{
					string last = requirements.Nodes[requirements.Nodes.Count - 1].Key;
					// Example: Prefix "REQ" with last key "00000041" gives N = 41 and Id
					// "REQ-00000042". A non-numeric last key leaves Id unchanged.
					if (int.TryParse(last, out N))
						Id = prefix.KeyValue + "-" + (N + 1).ToString().PadLeft(8, '0');
				}
				else
				{
					// An empty or missing Requirements section starts numbering at 1.
					Id = prefix.KeyValue + "-00000001";
				}
			}
		}

		internal void SetGroup(string group, string id)
		{
			FIndex = MetaTextParser.ParseFile(group, Terminator.Instance);
			if (FIndex != null)
			{
				MetaTextLine requirements = FIndex.QueryNode("Requirements");
				// The tree stores keys without the prefix, so "REQ-00000042" is looked up as
				// "00000042".
				MetaTextLine req = requirements.QueryNode(GetId(id));
				Id = id;
				Name = req.KeyValue;
				Author = GetAuthor(req);
				Description = GetDetails(req);
				// Editing an existing requirement must not change its key.
				Disable("Id");
			}
		}

		private static string GetAuthor(MetaTextLine l)
		{
			MetaTextLine details = l.QueryNode("Author");
			return details != null ? details.KeyValue : "";
		}

		private static string GetDetails(MetaTextLine l)
		{
			MetaTextLine details = l.QueryNode("Details");
			if (details != null)
			{
				string r = "";
				// Each detail child becomes one line. TrimEnd drops the newline after the last
				// one.
				foreach (MetaTextLine d in details.Nodes)
					r += d.Value + Environment.NewLine;
				return r.TrimEnd();
			}
			else return "";
		}

		internal void StoreGroup(string group)
		{
			MetaTextLine requirements = FIndex.QueryNode("Requirements");
			// Creates the section when a group file has no Requirements node yet.
			if (requirements == null)
				requirements = FIndex.AddChildren("Requirements", "");
			string id = GetId(Id);
			MetaTextLine req = requirements.QueryNode(id);
			if (req == null)
				req = requirements.AddChildren(id, Name);
			else req.KeyValue = Name;
			MetaTextLine details = req.QueryNode("Details");
			if (details == null)
				details = req.AddChildren("Details", "");
			else details.Clear();
			// The text is split on line feeds only, and empty pieces are skipped, so blank lines
			// are not kept.
			foreach (string l in Description.Split(new char[] { '\n' }))
			{
				if (!string.IsNullOrEmpty(l))
					details.AddNode(l);
			}
			MetaTextLine auth = req.QueryNode("Author");
			if (auth == null)
				req.AddChildren("Author", Author);
			else auth.KeyValue = Author;
			
			SaveToFile(group);
		}

		private static string GetId(string p)
		{
			// Returns the text after the first hyphen. With no hyphen, IndexOf gives -1 and the
			// whole string is returned.
			int ind = p.IndexOf("-", StringComparison.Ordinal);
			return p.Substring(ind + 1);
		}

		public void SaveToFile(string fname)
		{
			// Walks the tree depth-first in file order. Children are pushed in reverse so they pop
			// in their original order.
			Stack<MetaTextLine> stack = new Stack<MetaTextLine>();
			int count = FIndex.Nodes.Count;
			for (int i = 0; i < count; i++)
				stack.Push(FIndex.Nodes[count - i - 1]);

			// FileMode.Create overwrites the group file. Code page 1251 is the Windows Cyrillic
			// encoding.
			using (TextWriter writer = new StreamWriter(File.Open(fname, FileMode.Create), Encoding.GetEncoding(1251)))
			{
				while (stack.Count > 0)
				{
					MetaTextLine line = stack.Pop();
					if (line.Value != null)
						writer.WriteLine(line.Value.TrimEnd());
					count = line.Nodes.Count;
					for (int i = 0; i < count; i++)
					{
						MetaTextLine child = line.Nodes[count - i - 1];
						int indent = line.IdentSize + 2;
						// Nodes indented less than two spaces under their parent are re-indented
						// to exactly that depth. Example: parent at 2 and new child at 0 gives the
						// child 4 spaces.
						if (child.IdentSize < indent)
							child.Value = new string(' ', indent) + child.Value.TrimStart();
						stack.Push(child);
					}
				}
			}
		}
	}
}
