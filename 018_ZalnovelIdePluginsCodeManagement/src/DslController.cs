/*
 * Keeps DSL templates loaded from *.dsl files and answers which template applies to a line. It
 * also builds one alternation regex from all template keywords. LoadDsl has to run first, since
 * both lookups read the template list it fills.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement {
	using System.Collections.Generic;
	using System.IO;
	using System.Text.RegularExpressions;
	using Zalnovel.Core;
	using Zalnovel.Model;

	public class DslController {
		private Regex FDslRegex;

		/// <summary>
		/// Templates are tried in load order, and the first applicable one wins; null means no
		/// template matches.
		/// </summary>
		public DslTemplate IsDsl(MetaTextLine line, Dictionary<string, IList<string>> objectTypes) {
			foreach (var t in FDslTemplates) {
				if (t.IsApplicable(line, objectTypes)) return t;
			}
			return null;
		}
		
		public DslTemplate IsDsl(string line, Dictionary<string, IList<string>> objectTypes) {
			foreach (var t in FDslTemplates) {
				if (t.IsApplicable(line, objectTypes)) return t;
			}
			return null;
		}

		readonly List <DslTemplate> FDslTemplates = new List<DslTemplate>();
		
		public IEnumerable<DslTemplate> Templates {
			get { return FDslTemplates; }
		}
		
		/// <summary>
		/// The list is rebuilt from scratch. Folders that do not exist are skipped, leaving an
		/// empty list if both are missing.
		/// </summary>
		public void LoadDsl(string incdir) {
			FDslTemplates.Clear();
			
			if (Directory.Exists(incdir)) {
				foreach (var file in Directory.GetFiles(incdir, "*.dsl")) {
					var t = DslTemplate.Load(file);
					FDslTemplates.Add(t);
				}
			}
			
			// Three levels up from incdir, e.g. C:\a\b\c\d\inc gives C:\a\b\references\dsl. Its
			// templates follow the local ones, so local ones take precedence in IsDsl.
			var extdsl = incdir + "\\..\\..\\..\\references\\dsl";
			if (Directory.Exists(extdsl)) {
				foreach (var file in Directory.GetFiles(extdsl, "*.dsl")) {
					var t = DslTemplate.Load(file);
					FDslTemplates.Add(t);
				}
			}
		}
		
		public Regex GetDslRegEx() {
			// Once built, the regex is returned on every later call, even if LoadDsl has since
			// changed the templates. A null result is not cached, so it is retried.
			if (FDslRegex != null) return FDslRegex;
			
			if (FDslTemplates.Count > 0) {
				var regex = "\\b(";
				string dsl;
				string replaced;
				foreach (var t in FDslTemplates) {
					dsl = t.DslString;
					// A trailing colon is dropped and the rest trimmed, e.g. "Send Mail:" becomes
					// "Send Mail".
					if (dsl.EndsWith(":")) dsl = dsl.Substring(0, t.DslString.Length - 1).Trim();
					replaced = dsl.Replace(" ", @"\s").Replace("-", @"\-");
					regex = regex+replaced+"|";
					// Header child lines that have a non-empty value also add their key as an
					// alternative.
					foreach (MetaTextLine val in ((Node<string, MetaTextLine>)t.Header).Nodes) {
						if (!string.IsNullOrEmpty(val.KeyValue)) {
							replaced = val.Key.Replace(" ", @"\s").Replace("-", @"\-");
							regex = regex+replaced+"|";
						}
					}
				}
				// Removes the trailing "|", e.g. giving \b(Send\sMail|To)\b for one template "Send
				// Mail:" whose header has key To with a value.
				regex = regex.Substring(0, regex.Length-1);
				regex += ")\\b";
				return FDslRegex = new Regex(regex, RegexOptions.None);
			}
			return null;
		}
	}
}
