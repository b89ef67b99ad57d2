namespace Zalnovel.Ide.Plugins.CodeManagement {
	using System.Collections.Generic;
	using Zalnovel.Model;
	using Zalnovel.Parsing;

	/// <summary>
	/// One .dsl file: "Dsl" names the construct, "Header" its arguments (a value is the default),
	/// "Template" the handler code it stands for, where "&lt;Argument&gt;" is replaced by the
	/// argument; "Chain : True" lets another step follow it, "VariableContent : True" allows
	/// arguments beyond the header.
	/// </summary>
	public class DslTemplate {
		public string DslString { get; private set; }
		public MetaTextLine Header { get; private set; }
		public MetaTextLine Template { get; private set; }
		public bool IsChain { get; private set; }
		public bool IsVariableContent { get; private set; }

		public static DslTemplate Load(string file) {
			var root = MetaTextParser.ParseFile(file) ?? new MetaTextLine(0, "");
			return new DslTemplate {
				DslString = root.GetSubkeyValue("Dsl"),
				Header = root.QueryNode("Header") ?? new MetaTextLine("Header"),
				Template = root.QueryNode("Template") ?? new MetaTextLine("Template"),
				IsChain = root.GetSubkeyValue("Chain") == "True",
				IsVariableContent = root.GetSubkeyValue("VariableContent") == "True"
			};
		}

		public bool IsApplicable(MetaTextLine line, Dictionary<string, IList<string>> objectTypes) {
			return IsApplicable(line.Key, objectTypes);
		}

		/// <summary>
		/// The line's key must be the construct's name; a trailing ":" in the name stands for the
		/// divider.
		/// </summary>
		public bool IsApplicable(string line, Dictionary<string, IList<string>> objectTypes) {
			return !string.IsNullOrEmpty(DslString) && line.Trim() == DslString.TrimEnd(':').Trim();
		}

		/// <summary>
		/// Puts the template's steps, filled with the arguments of ev, into ev's parent; a chain
		/// template is followed there by the next step.
		/// </summary>
		public void Transform(MetaTextLine ev, MetaTextLine next) {
			var args = new Dictionary<string, MetaTextLine>();
			foreach (var h in Header.Nodes) args["<" + h.Key + ">"] = ev.QueryNode(h.Key) ?? h;
			foreach (var step in Template.Nodes) Fill(step.Clone(), args, ev.Parent);
			if (IsChain && next != null) ev.Parent.AddChild(next);
		}

		static void Fill(MetaTextLine step, Dictionary<string, MetaTextLine> args, MetaTextLine parent) {
			MetaTextLine arg;
			// A step that is only an argument's name takes that argument's block.
			if (args.TryGetValue(step.Key, out arg) && arg.Nodes.Count > 0) {
				foreach (var n in arg.Nodes) parent.AddChild(n.Clone());
				return;
			}
			foreach (var a in args) step.Replace(a.Key, a.Value.KeyValue);
			step.Parent = parent;
			parent.AddChild(step);
		}
	}
}
