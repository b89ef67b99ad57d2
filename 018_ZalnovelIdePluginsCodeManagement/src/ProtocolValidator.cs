/*
 * Checks protocol documents against a declarative pattern and a message table, both stored as
 * resources in the executing assembly. Pattern tags are mapped to handlers for namespace,
 * generations, flag, enum, message, protocol name, code and using lines. Each check begins with
 * BeforeCheck, which empties the collected names, message codes, documentation and generations.
 * The handlers then fill these collections while reporting problems, and AfterCheck rebuilds the
 * name regexes from them. Generation numbers on items are checked against FGenerations as it
 * stands at that moment, which is empty until the Generations handler has run. The collected
 * documentation texts are what QueryPossibleDocumentation draws on.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Zalnovel.Ai.Validator;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Platform;
using Zalnovel.Meta;
using System.Reflection;
using System.Globalization;
using Zalnovel.Ide.Plugins.CodeManagement.QuickFixes;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	/// <summary>
	/// Description of ProtocolValidator.
	/// </summary>
	public class ProtocolValidator : DeclarativeValidator
	{
		/// <summary>
		/// Holds the key of the protocol name line, and the Namespace handler warns when the
		/// namespace value equals it.
		/// </summary>
		string FProtocol;
		/// <summary>
		/// Reset to an empty list by BeforeCheck and replaced as a whole by each Generations line.
		/// </summary>
		List<int> FGenerations;
		/// <summary>
		/// Message codes already used. The list is also cleared whenever a protocol name line is
		/// handled, so duplicate codes are detected only within one protocol.
		/// </summary>
		readonly List<string> FCodes = new List<string>(); // ProtocolV1.1 item
		/// <summary>
		/// Maps an item key to its documentation text with the leading bar removed. When a key
		/// appears more than once, the last write wins.
		/// </summary>
		readonly Dictionary<string, string> FPossibleDocumentation = new Dictionary<string, string>();
		readonly List<string> FFlags = new List<string>();
		readonly List<string> FEnums = new List<string>();
		readonly List<string> FMessages = new List<string>();
		/// <summary>
		/// These regexes stay null until UpdateRegEx has run once.
		/// </summary>
		Regex FMessagesRegex;
		Regex FFlagsRegex;
		Regex FEnumsRegex;
		
		public ProtocolValidator() : 
			base(Assembly.GetExecutingAssembly(), 
			     "Zalnovel.Ide.Plugins.CodeManagement.MetaText.Protocol.pattern",
			     "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
		{
			AddValueValidationHandler("protocol:namespace", ValidateNamespaceHandler);
			AddValueValidationHandler("protocol:generations", ValidateGenerationsHandler);
			AddValueValidationHandler("protocol:flag", ValidateFlagHandler);
			AddValueValidationHandler("protocol:enum", ValidateEnumHandler);
			AddValueValidationHandler("protocol:message", ValidateMessageHandler);
			AddValueValidationHandler("protocol:name", ValidateProtocolNameHandler);
			AddValueValidationHandler("protocol:code", ValidateProtocolCodeHandler);
			AddValueValidationHandler("protocol:using", ValidateUsingHandler);
		}
		
		/// <summary>
		/// Clears the state from the previous run so that names and codes do not pile up across
		/// validations.
		/// </summary>
		protected override void BeforeCheck(IMetaTextLoggingStream reporter)
		{
			base.BeforeCheck(reporter);
			FEnums.Clear();
			FFlags.Clear();
			FPossibleDocumentation.Clear();
			FMessages.Clear();
			FCodes.Clear();
			FGenerations = new List<int>();
		}
		
		/// <summary>
		/// Rebuilds the highlighting regexes only after all handlers have added their names.
		/// </summary>
		protected override void AfterCheck(IMetaTextLoggingStream reporter)
		{
			base.AfterCheck(reporter);
			// Update enumeration and message regular expressions
			UpdateRegEx(); 
		}
		
		// Validates using section
		bool ValidateUsingHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			ValidateUsing(l, reporter);
			return true;
		}
		
		/// <summary>
		/// A Using line with no children is an error. Each child is then checked as one referenced
		/// protocol.
		/// </summary>
		void ValidateUsing(MetaTextLine line, IMetaTextLoggingStream reporter)
		{
			if(line == null)
				return;
			if(line.Nodes.Count == 0)
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Construction, line, GetErrorText("Error", "03000013"));
			foreach(var i in line.Nodes)
			{
				ValidateUsingSection(i, reporter);
			}
		}
		
		/// <summary>
		/// Each using section needs a value. Names listed under its Enumerations and Flags children
		/// are added to the local lists, so imported types are highlighted as well, while the
		/// Messages child is only checked for null.
		/// </summary>
		void ValidateUsingSection(MetaTextLine l, IMetaTextLoggingStream reporter)
		{
			if(string.IsNullOrEmpty(l.KeyValue))
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Construction, l, GetErrorText("Error", "03000014"));
			ValidateUsingEnumerations(l.QueryNode("Enumerations"));
			ValidateUsingFlags(l.QueryNode("Flags"));
			ValidateUsingMessages(l.QueryNode("Messages"));
		}
		
		static void ValidateUsingMessages(MetaTextLine line)
		{
			if(line == null)
				return;
		}
		
		void ValidateUsingFlags(MetaTextLine line)
		{
			if(line == null)
				return;
			// Fills flag name collection from another protocol referenced by Using command
			foreach(var i in line.Nodes)
			{
				FFlags.Add(i.Key);
			}
		}

		void ValidateUsingEnumerations(MetaTextLine line)
		{
			if(line == null)
				return;
			// Fills enumeration name collection from another protocol referenced by Using command
			foreach(var i in line.Nodes)
			{
				FEnums.Add(i.Key);
			}
		}
		
		// Validates Namespace construction
		bool ValidateNamespaceHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// Reports an empty value, a value containing "::" with a quick fix attached, and a
			// warning when the value equals the protocol name.
			if(string.IsNullOrEmpty(l.KeyValue))
				reporter.RegisterMessage(Severity.Error, 
				                         GetErrorText("Error", "03000009"));
			if(l.KeyValue.Contains("::"))
			{
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, 
					GetErrorText("Error", "03000012"),
				    new QuickFixes.NamespaceNameQuickFix(l));
			}
			
			if(l.KeyValue == FProtocol)
			{
				reporter.RegisterMessage(Severity.Warning, 
				                         MetaTextSelectionMode.Value, l, 
				                         GetErrorText("Warning", "03000005"));
			}
			return true;
		}
		
		// Validates Flag declaration
		bool ValidateFlagHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// Each child of a flag is a generation entry. Unless the value starts with "@link", it
			// must equal the number of items under it, so "2 : 3" with three items passes while "2
			// : 4" is reported. The key must be an integer listed in Generations.
			FFlags.Add(l.Key);
			ValidateDocComment(l, reporter);
			foreach(var i in l.Nodes)
			{
				var s = i.KeyValue.Trim();
				// Check enumerations count
				if(!s.StartsWith("@link"))
				if(s != i.Nodes.Count.ToString(CultureInfo.InvariantCulture))
				{
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, 
					                         i, GetErrorText("Error", "03000004"));
				}
				int k;
				// Check generation number
				if(int.TryParse(i.Key, out k))
				{
					if(!FGenerations.Contains(k))
					{
						// generation error
						reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i,
						                         GetErrorText("Error", "03000011")); 
					}
				}
				else
				{
					// generation error
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i,
					                         GetErrorText("Error", "03000010")); 
				}
				ValidateEnumItems(i.Nodes, reporter);
			}
			return true;
		}
		
		// Validates Enum declaration
		bool ValidateEnumHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// Performs the same checks as for flags, except that a count mismatch carries an
			// ElementsCountQuickFix.
			FEnums.Add(l.Key);
			ValidateDocComment(l, reporter);
			foreach(var i in l.Nodes)
			{
				var s = i.KeyValue.Trim();
				// Check enumerations count
				if(!s.StartsWith("@link"))
				if(s != i.Nodes.Count.ToString(CultureInfo.InvariantCulture))
				{
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, 
					                         i, GetErrorText("Error", "03000004"),
					                         new ElementsCountQuickFix(i));
				}
				int k;
				// Check generation number
				if(int.TryParse(i.Key, out k))
				{
					if(!FGenerations.Contains(k))
					{
						// generation error
						reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i,
						                         GetErrorText("Error", "03000011"));
					}
				}
				else // generation error
				{
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i,
					                         GetErrorText("Error", "03000010"));
				}
				ValidateEnumItems(i.Nodes, reporter);
			}
			return true;
		}
		
		// Validates Message declaration
		bool ValidateMessageHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// A message needs a code, and a code already used in this protocol is reported.
			FMessages.Add(l.Key);
			ValidateDocComment(l, reporter);
			if(string.IsNullOrEmpty(l.KeyValue))
			{
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Construction, l, GetErrorText("Error", "03000001"));
			}
			else // Message code check
			if(FCodes.IndexOf(l.KeyValue) != -1)
			{
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, 
				                         GetErrorText("Error", "03000002"));
			}
			else FCodes.Add(l.KeyValue.Trim());
			
			var code = 0;
			foreach(var i in l.Nodes)
			{
				var s = i.KeyValue.Trim();
				// A Priority child must parse as an integer, and it is skipped by the argument
				// count and generation checks below.
				if(i.Key == "Priority")
				{
					// Make sure the priority value is a valid integer
					if(!int.TryParse(s, out code))
					{
						reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i, 
					                         GetErrorText("Error", "03000015"));
					}
					continue;
				}
				
				// Unlike for flags and enums, a "@link" entry here also skips the generation
				// check.
				if(s.StartsWith("@link")) // Mnemonic value may be omited
					continue;
				if(s != i.Nodes.Count.ToString(CultureInfo.InvariantCulture))
				{
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, 
					                         i, GetErrorText("Error", "03000003"),
					                         new ArgumentsCountQuickFix(i));
				}
				int k;
				if(int.TryParse(i.Key, out k))
				{
					if(!FGenerations.Contains(k))
					{
						// generation error
						reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i,
						                         GetErrorText("Error", "03000011"));
					}
				}
				else // generation error
				{
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, i,
					                         GetErrorText("Error", "03000010"));
				}
				// Each argument needs a documentation comment, and it must have either a value or
				// an Alias child.
				foreach(var j in i.Nodes)
				{
					ValidateDocComment(j, reporter);
					// Check if some or all messsage arguments are optional
					if(string.IsNullOrEmpty(j.KeyValue) && 
					   (j.QueryNode("Alias") == null))
						reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Construction, j, GetErrorText("Error", "03000016"));
				}
			}
			return true;
		}
		
		/// <summary>
		/// Each enumeration or flag item needs a non-empty value and a documentation comment.
		/// </summary>
		void ValidateEnumItems(IEnumerable<MetaTextLine> l, IMetaTextLoggingStream reporter)
		{
			foreach(var i in l)
			{
				if(string.IsNullOrEmpty(i.KeyValue))
				{ // Empty description check
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Construction, i,
				                         GetErrorText("Error", "03000005"));
				}
				
				ValidateDocComment(i, reporter);
			} // for
		}
		
		/// <summary>
		/// Parses a list such as "{1, 2,3}". The braces become spaces, the string is split on
		/// commas, and since int.TryParse accepts surrounding whitespace the result is [1, 2, 3].
		/// For "1,x" the result is [1] and an error is reported. Any exception in the parsing also
		/// reports the same error. Whatever parsed successfully is returned.
		/// </summary>
		List<int> ValidateGenerations(MetaTextLine l, IMetaTextLoggingStream reporter)
		{
			var r = new List<int>();
			var s = l.KeyValue;
			
			// Check for an empty value
			if(string.IsNullOrEmpty(s))
			{
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, 
				                         GetErrorText("Error", "03000006"));
			}
			
			try
			{
				s = s.Trim();
				s = s.Replace('{', ' ');
				s = s.Replace('}', ' ');
				s = s.Trim();
				// Get generation number
				var gens = s.Split(new []{','});
				var error = false;
				foreach(var i in gens)
				{
					int k;
					if(int.TryParse(i, out k))
						r.Add(k); else error = true;
				}
				
				if(error)
					reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, 
				                         GetErrorText("Error", "03000006"));
			}
			catch(Exception)
			{
				reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, 
				                         GetErrorText("Error", "03000006"));
			}
			return r;
		}

		// Generations declaration checker
		bool ValidateGenerationsHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			FGenerations = ValidateGenerations(l, reporter);
			return true;
		}

		// Name of current protocol checker
		bool ValidateProtocolNameHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// Starting a protocol clears the codes seen so far.
			FProtocol = l.Key;
			FCodes.Clear();
			return true;
		}
		
		// Enclosing protocol checker
		static bool ValidateProtocolCodeHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// Do nothing
			return true;
		}
		
		/// <summary>
		/// A missing comment produces a warning with a quick fix that adds one. A bare "|", "|-" or
		/// "| -" produces the same warning without a quick fix. Any other text is stored with the
		/// bar removed, so "| Sets mode" is stored as "Sets mode".
		/// </summary>
		void ValidateDocComment(MetaTextLine line, IMetaTextLoggingStream reporter)
		{
			var d = line.Documentation;
			if(string.IsNullOrEmpty(d))
			{
				reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Construction,
				                         line, GetErrorText("Warning", "03000006"),
				                         new DocComentQuickFix(line));
				return;
			}
			
			d = d.Trim();
			if(d == "|" || d == "|-" || d == "| -")
				reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Construction, 
				                         line, GetErrorText("Warning", "03000006"));
			else
			{
				if(d.StartsWith("|"))
					d = d.Substring(1).TrimStart();
				FPossibleDocumentation[line.Key] = d;
			}
		}
		
		/// <summary>
		/// Returns the stored text for the item if there is one. For a name ending in "Answer", a
		/// fixed reply phrase naming the base message is built instead, with the base's text
		/// appended in parentheses when the base has one. In all other cases the item name itself
		/// is returned.
		/// </summary>
		public string QueryPossibleDocumentation(string item)
		{
			string r;
			if(FPossibleDocumentation.TryGetValue(item, out r))
				return r;
			if(item.EndsWith("Answer"))
			{
				if(FPossibleDocumentation.TryGetValue(item.Substring(0, item.Length - 6), out r))
					return "Отправляется в ответ на получение сообщения " + item.Substring(0, item.Length - 6) + "(" + r + ")";
				return "Отправляется в ответ на получение сообщения " + item.Substring(0, item.Length - 6);
			}
			return item;
		}
		
		public Regex MessagesRegex { get { return FMessagesRegex; } }

		public Regex FlagsRegex { get { return FFlagsRegex; } }
		
		public Regex EnumsRegex { get { return FEnumsRegex; } }
		
		internal void UpdateRegEx()
		{
			FMessagesRegex = RegexConstructor.Create(FMessages);
			FEnumsRegex = RegexConstructor.Create(FEnums);
			FFlagsRegex = RegexConstructor.Create(FFlags);
		}
		
		/// <summary>
		/// Reads the file with its detected encoding, and opens it with ReadWrite sharing so that a
		/// file another process is writing to can still be read. Splitting only on '\n' leaves any
		/// '\r' at the ends of lines. When parsing returns null, no validation is done.
		/// </summary>
		public void ValidateFile(string fname, IMetaTextLoggingStream reporter, bool adviceProcedures = true)
		{
			var enc = Core.EncodingType.GetType(fname);
			string s;
			using(var tr = new System.IO.StreamReader(System.IO.File.Open(fname, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite), enc))
			{
				s = tr.ReadToEnd();
			}
			
			var lst = new List<string>();
			lst.AddRange(s.Split('\n'));
			
			var r = MetaTextParser.Parse(lst, reporter);
			if(r != null)
				ValidateRoot(r, reporter);
		}
	}
}
