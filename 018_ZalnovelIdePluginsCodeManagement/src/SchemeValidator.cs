/*
 * Validates a scheme document and builds its SchemeDescriptor: the scheme name, the schemes it
 * uses, its item instances and the links between instances. BeforeCheck resets the shared state
 * (descriptor, role map) and loads procedure templates from a Templates directory next to the
 * file. The value handlers registered in the constructor then fill the descriptor and report
 * per-line errors. AfterCheck cross-checks the collected links against each module's connections.
 * It then searches the scheme for places where a procedure template could apply, warning with a
 * quick fix at the first combination of instances and links that fits.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Ai;
using Zalnovel.Core;
using Zalnovel.Ai.Validator;

using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Meta;
using Zalnovel.Refactoring;
using Zalnovel.Ide.Plugins.CodeManagement.QuickFixes;
using H = Zalnovel.Core.MetaTextHelpers;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class SchemeValidator : DeclarativeValidator
	{
		/// <summary>
		/// Filled in LoadProcedures with the name of every accepted procedure.
		/// </summary>
		readonly HashSet<string> FNotUsedProcedures = new HashSet<string> ();
		/// <summary>
		/// Procedures keyed by name; only procedures with at least one step are kept, and instances
		/// whose module names one of them skip the property checks.
		/// </summary>
		readonly Dictionary<string, ProcedureDescriptor> FProcedures = new Dictionary<string, ProcedureDescriptor> ();
		
		string FContext;
		SchemeDescriptor FDescriptor;
		/// <summary>
		/// Maps an instance name to every role it was registered with as a link source; AfterCheck
		/// checks these roles against the module of that instance.
		/// </summary>
		readonly Dictionary<string, HashSet<string>> FRoles = new Dictionary<string, HashSet<string>> ();
		MetaTextLine FRoot;
		/// <summary>
		/// Set by the items handler; the instance handler's Links case and FindLine read it, so the
		/// items line must be handled before any item line that has Links.
		/// </summary>
		MetaTextLine FInstances;

		public SchemeValidator () : base (Assembly.GetExecutingAssembly (), "Zalnovel.Ide.Plugins.CodeManagement.MetaText.Scheme.pattern", "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
		{
			AddValueValidationHandler ("scheme:name", ValidateSchemeNameHandler);
			AddValueValidationHandler ("scheme:using", ValidateUsingHandler);
			AddValueValidationHandler ("scheme:items", ValidateInstancesHandler);
			AddValueValidationHandler ("scheme:item", ValidateInstanceHandler);
			AddValueValidationHandler ("scheme:link", ValidateLinkHandler);
		}

		/// <summary>
		/// Resets the descriptor and roles before the handlers run, since they write into
		/// FDescriptor without checking it; procedures are looked up in "Templates" under the
		/// file's directory unless that directory already ends with that name.
		/// </summary>
		protected override void BeforeCheck (IMetaTextLoggingStream reporter)
		{
			FContext = ProjectInfrastructure.ContextOf (FileName);
			FDescriptor = IdeCache.QueryDescriptor<SchemeDescriptor> (FileName);
			
			FDescriptor.Clear ();
			FDescriptor.Goal = ProjectInfrastructure.GoalOf (FileName);
			FRoles.Clear ();
			
			var dir = Path.GetDirectoryName (FileName);
			// A file name with no directory leaves FProcedures as it was from a previous run.
			if (String.IsNullOrEmpty (dir)) {
				return;
			}
			if (!dir.EndsWith ("Templates")) {
				dir = Path.Combine (dir, "Templates");
			}
			LoadProcedures (dir, reporter);
		}
		
		#region Handlers
		
		public SchemeDescriptor Descriptor {
			get {
				return FDescriptor;
			}
		}
		
		bool ValidateSchemeNameHandler (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			FDescriptor.Name = l.Key;
			FRoot = l;
			return true;
		}
		
		/// <summary>
		/// An unknown scheme is reported but still added to Using, so DetectInUsedSchemes and later
		/// steps see it and skip it when its lookup returns null.
		/// </summary>
		bool ValidateUsingHandler (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			if (WorkspaceData.QuerySchemeDescriptor (FContext, l.Key) == null) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, l, GetErrorText ("Error", "09000016") );
			}
			FDescriptor.Using.Add (l.Key);
			return true;
		}
	
		/// <summary>
		/// Flags every direct child of the line with the same error; with a factory, each message
		/// also gets one quick fix built for that child.
		/// </summary>
		static void ReportErrorOnAllChildren (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter, string error, IQuickFixActionFactory action = null)
		{
			if (action == null) {
				foreach (var n in l.Nodes) {
					var nn = n;
					reporter.RegisterMessage (Severity.Error, mode, nn, error);
				}
			} else {
				foreach (var n in l.Nodes) {
					var nn = n;
					reporter.RegisterMessage (Severity.Error, mode, nn, error, new IQuickFixAction [] { action.Create (nn) });
				}
			}
		}
	
		bool ValidateInstancesHandler (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			FInstances = l;
			return true;
		}
		
		/// <summary>
		/// Builds a SchemeItemDescriptor from the line (key is the instance name, value the module)
		/// and always adds it to the descriptor, even when errors are reported. The item-level
		/// checks are skipped when the module names a loaded procedure.
		/// </summary>
		bool ValidateInstanceHandler (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			var instance = new SchemeItemDescriptor () {
				Name = l.Key,
				Line = l.Index,
				Module = l.KeyValue
			};
	
			if (String.IsNullOrEmpty (l.KeyValue)) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, l, GetErrorText ("Error", "09000002"));
			}
			// The value "imported" needs no module; any other value must resolve to a module or be
			// a config reference.
			if (l.KeyValue != "imported") {
				if (WorkspaceData.QueryModuleDescriptor (FContext, l.KeyValue) == null && !H.IsConfigReference (l.KeyValue)) {
					reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, l, GetErrorText ("Error", "09000014"));
				}
			}
			if (HasProcedure (l.KeyValue)) {
				// procedures can have additional properties
			} else {
				foreach (var child in l.Nodes) {
					switch (child.Key) {
					// A non-numeric value falls back to 1, e.g. "abc" gives Generation 1;
					// Generation, Shared and Global take no child lines, so every child is
					// flagged.
					case "Generation":
						int count;
						if (!Int32.TryParse (child.KeyValue, out count)) {
							count = 1;
						}
						instance.Generation = count;
						ReportErrorOnAllChildren (child, MetaTextSelectionMode.Default, reporter, GetErrorText ("Error", "09000018"));
						break;
						
					// Accepts True, False, an expression or a link; anything else is flagged on
					// its value.
					case "Shared":
						if (child.KeyValue != "True"
						    && child.KeyValue != "False"
						    && !MetaText.IsExpression (child.KeyValue)
						    && !MetaText.IsLink (child.KeyValue)
						) {
							reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Value, child, GetErrorText ("Error", "09000017"));
						}
						ReportErrorOnAllChildren (child, MetaTextSelectionMode.Default, reporter, GetErrorText ("Error", "09000018"));
						break;
						
					case "Global":
						if (child.KeyValue != "True"
						    && child.KeyValue != "False"
						    && !MetaText.IsExpression (child.KeyValue)
						    && !MetaText.IsLink (child.KeyValue)
						) {
							reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Value, child, GetErrorText ("Error", "09000017"));
						}
						ReportErrorOnAllChildren (child, MetaTextSelectionMode.Default, reporter, GetErrorText ("Error", "09000018"));
						break;
						
					case "Observer":
						break;
						
					case "Properties":
						var props = child.GetChildKeyNames ();
						// The module is looked up at the generation given by the item's own
						// Generation child, defaulting to 1; properties the module reports as
						// unset are appended to the message as a list.
						var m = WorkspaceData.QueryModuleDescriptor (FContext, l.KeyValue, "", DetectGeneration (l));
						if (m != null) {
							var res = m.DetectUnsetProperties (props);
							if (res.Count > 0) {
								reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, child, GetErrorText ("Error", "09000010") + ProjectInfrastructure.MakeStringList (res));
							}
						}
						break;
						
					case "Create":
						break;
					// A quoted value is unquoted first, so "\"Mod\"" is looked up as Mod.
					case "Default":
						var vv = child.KeyValue;
						if (MetaText.IsString (vv)) {
							vv = vv.Substring (1, vv.Length - 2);
						}
						m = WorkspaceData.QueryModuleDescriptor (FContext, vv, "", DetectGeneration (l));
						if (m == null && !H.IsConfigReference (vv)) {
							reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, child, GetErrorText ("Error", "09000014"));
						}
						break;
					case "Links":
						// A link line with no value uses its own key as the role, so "Parent"
						// alone registers role Parent to instance Parent.
						foreach (var link in child.Nodes) {
							var from = String.IsNullOrEmpty (link.KeyValue) ? link.Key : link.KeyValue;
							RegisterLink (l.Key, from, link.Key);
							// DetectInUsedSchemes returns true when no used scheme has the item,
							// so a target missing both here and in every used scheme is reported.
							if (FInstances.QueryNode (link.Key) == null) {
								if (DetectInUsedSchemes (link.Key)) {
									reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, link, GetErrorText ("Error", "09000015"));
								}
							}
						}
						break;
					// Any other key must name an instance of the item's module; if the module
					// cannot be found, the key is flagged as well.
					default:
						var ll = WorkspaceData.QueryModuleDescriptor (FContext, instance.Module); 
						if (ll != null) {
							if (!ll.HasInstance (child.Key)) {
								reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, child, GetErrorText ("Error", "09000008"));
							}
						} else {
							reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, child, GetErrorText ("Error", "09000008"));
						}
						break;
					}
				}
			}
			
			FDescriptor.Items.Add (instance);
			return true;
		}
		
		/// <summary>
		/// A link needs From, To and Role, each a leaf line; Create is the only other child
		/// allowed. It is registered only when all three exist, even if one of them had children.
		/// </summary>
		bool ValidateLinkHandler (MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			var from = l.QueryNode ("From");
			if (from == null) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, l, GetErrorText ("Error", "09000004"));
			} else if (from.Nodes.Count > 0) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, from, GetErrorText ("Error", "09000007"));
			}
			var to = l.QueryNode ("To");
			if (to == null) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, l, GetErrorText ("Error", "09000003"));
			} else if (to.Nodes.Count > 0) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, to, GetErrorText ("Error", "09000007"));
			}
			var role = l.QueryNode ("Role");
			if (role == null) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, l, GetErrorText ("Error", "09000005"));
			} else if (role.Nodes.Count > 0) {
				reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, role, GetErrorText ("Error", "09000007"));
			}
			foreach (var child in l.Nodes) {
				if (child.Key != "Role"
				    && child.Key != "From"
				    && child.Key != "To"
				    && child.Key != "Create") {
					reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, child, GetErrorText ("Error", "09000006"));
				}
			}
			
			if (from != null && to != null && role != null) {
				RegisterLink (from.KeyValue, role.KeyValue, to.KeyValue);
			}
			
			return true;
		}
		
		/// <summary>
		/// Links are keyed "from|role", so the first target registered for a pair wins and later
		/// ones are dropped. The role is recorded in FRoles every time.
		/// </summary>
		void RegisterLink (string from, string role, string to)
		{
			if (!FDescriptor.Links.ContainsKey (from + "|" + role)) {
				FDescriptor.Links.Add (from + "|" + role, to);
			}
			HashSet<string> roles;
			if (!FRoles.TryGetValue (from, out roles)) {
				roles = new HashSet<string> ();
				FRoles [from] = roles;
			}
			roles.Add (role);
		}
		#endregion
		
		/// <summary>
		/// For each item whose module is known: each mandatory module connection without a
		/// registered from|role link is reported at the item's line, and each role used from the
		/// item that the module has no link for is reported without a line. Procedure templates are
		/// then matched against the whole scheme.
		/// </summary>
		protected override void AfterCheck (IMetaTextLoggingStream reporter)
		{
			foreach (var instance in FDescriptor.Items) {
				var m = WorkspaceData.QueryModuleDescriptor (FContext, instance.Module);
				if (m != null) {
					foreach (var link in m.Connections) {
						if (!FindLink (instance.Name, link.Key, link.Value)) {
							if (link.Value.IsMandatory) {
								reporter.RegisterMessage (Severity.Error, MetaTextSelectionMode.Default, FindLine (instance.Name), GetErrorText ("Error", "09000011")
								    + instance.Name
								    + ", роль " + link.Key
								);
							}
						}
					}
					
					HashSet<string> tmp;
					if (FRoles.TryGetValue (instance.Name, out tmp)) {
						foreach (var role in tmp) {
							if (!m.HasLink (
								    role
								                                   )) {
								reporter.RegisterMessage (Severity.Error, GetErrorText ("Error", "09000012")
								    + instance.Name
								    + ", роль " + role);
							}
						}
					}
				}
			}

			// FRoot is the line set by the scheme name handler and is passed on unchecked.
			foreach (var p in FProcedures) {
				FindPossibleTemplateEntry (FRoot, p.Value, reporter);
			}
		}
		
		MetaTextLine FindLine (string p)
		{
			return FInstances.QueryNode (p);
		}
		
		/// <summary>
		/// Reads every .utx file in the directory through the IDE cache. Procedures with zero steps
		/// are reported and left out, and names must be unique because Dictionary.Add throws on a
		/// repeated key.
		/// </summary>
		public void LoadProcedures (string incdir, IMetaTextLoggingStream reporter)
		{
			FProcedures.Clear ();
			if (!Directory.Exists (incdir)) {
				return;
			}
			foreach (var f in Directory.GetFiles (incdir, "*.utx")) {
				var proc = IdeCache.QueryDescriptor<ProcedureDescriptor> (f);
				if (proc.StepsCount == 0) {
					reporter.RegisterMessage (Severity.Error, GetErrorText ("Error", "09000066") + proc.Name);
				} else {
					FProcedures.Add (proc.Name, proc);
				}
			}
			if (FProcedures.Count > 0) {
				foreach (var p in FProcedures) {
					FNotUsedProcedures.Add (p.Value.Name);
				}
			}
		}
		
		bool HasProcedure (string p)
		{
			return FProcedures.ContainsKey (p);
		}
		
		/// <summary>
		/// True means no used scheme declares the item; a used scheme that cannot be found is
		/// ignored.
		/// </summary>
		bool DetectInUsedSchemes (string p)
		{
			foreach (var scheme in FDescriptor.Using) {
				var s = WorkspaceData.QuerySchemeDescriptor (FContext, scheme);
				if (s != null) {
					if (s.HasItem (p)) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Falls back to generation 1 when the line has no Generation child; otherwise
		/// ProjectInfrastructure.ToGeneration converts the value, using 1 as the fallback it is
		/// given.
		/// </summary>
		static int DetectGeneration (MetaTextLine l)
		{
			var g = l.QueryNode ("Generation");
			if (g != null) {
				return ProjectInfrastructure.ToGeneration (g.KeyValue, 1);
			}
			return 1;
		}

		bool FindLink (string from, string role, ConnectionInfo info)
		{
			return FDescriptor.Links.ContainsKey (from + "|" + role);
		}
		
		/// <summary>
		/// The procedure schema must have Template/Instances and the scheme must have Instances and
		/// Links; otherwise it returns silently.
		/// </summary>
		void FindPossibleTemplateEntry (MetaTextLine scheme, ProcedureDescriptor descriptor, IMetaTextLoggingStream reporter)
		{
			var schema = descriptor.Schema;
			if (schema == null) {
				return;
			}
			schema = schema.QueryNode ("Template");
			if (schema == null) {
				return;
			}
			var procInstances = schema.QueryNode ("Instances");
			if (procInstances == null) {
				return;
			}
			
			var matches = new Dictionary<string, List<MetaTextLine>> ();
			var schemeInstances = scheme.QueryNode ("Instances");
			var schemeLinks = scheme.QueryNode ("Links");
			if (schemeLinks == null || schemeInstances == null) {
				return;
			}
			// Candidates for each template instance are the scheme instances that fit its shape,
			// compared without variable binding.
			foreach (var procLine in procInstances.Nodes) {
				var l = procLine;
				matches [l.Key] = new List<MetaTextLine> ();
				foreach (var sl in schemeInstances.Nodes) {
					var sll = sl;
					if (CanBeMatched (sll, l)) {
						matches [l.Key].Add (sll);
					}
				}
			}
			
			var combinations = new Dictionary<string, int> ();
			foreach (var l in procInstances.Nodes) {
				combinations [l.Key] = 0;
				// If any template instance has no candidate, no combination can fit, so the search
				// stops before indexing links.
				if (matches [l.Key].Count == 0) {
					return;
				}
			}
			
			var schemesLinkMap = new Dictionary<string, List<MetaTextLine>> ();
			// Scheme links are grouped by their value, which FindLink compares against the
			// template link's value.
			foreach (var schemeLink in schemeLinks.Nodes) {
				var sl = schemeLink;
				List<MetaTextLine> list;
				if (!schemesLinkMap.TryGetValue (sl.KeyValue, out list)) {
					list = new List<MetaTextLine> ();
					schemesLinkMap.Add (sl.KeyValue, list);
				}
				list.Add (sl);
			}
			
			var linkDescriptions = schema.QueryNode ("Links");
			// Each pass picks one candidate per template instance from the current indexes. A
			// continue here jumps to the while condition, so it moves to the next combination; the
			// first combination whose links and bound properties fit gets a warning with a quick
			// fix on each of its lines, and the search ends.
			do {
				var curTemplateLine = new Dictionary<string, MetaTextLine> ();
				foreach (var c in combinations) {
					curTemplateLine.Add (c.Key, matches [c.Key] [c.Value]);
				}
				// A fresh variable table per combination, filled first by link matching and then
				// checked again by the property match.
				var args = new Dictionary<string, string> ();
				var links = CheckLinks (linkDescriptions, curTemplateLine, schemesLinkMap, args);
				if (links == null) {
					continue;
				}
				if (!ValidateProperties (curTemplateLine, procInstances, args)) {
					continue;
				}
				
				foreach (var loc in curTemplateLine) {
					reporter.RegisterMessage (Severity.Warning, MetaTextSelectionMode.Default, loc.Value, GetErrorText ("Warning", "09000001"), new UseSchemeTemplateQuickFix (descriptor, args, curTemplateLine, links, loc.Value));
				}
				break;
			} while (
				NextCombination (ref combinations, matches)
			);
		}
		
		static bool ValidateProperties (Dictionary<string, MetaTextLine> instToCheck, MetaTextLine items, Dictionary<string, string> args)
		{
			foreach (var i in instToCheck) {
				if (!CanBeMatched (i.Value, items.QueryNode (i.Key), args)) {
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// A pattern value that is a variable matches any item value; a literal must be equal. The
		/// two lines need the same child count, and each pattern child must exist on the item and
		/// match recursively.
		/// </summary>
		static bool CanBeMatched (MetaTextLine item, MetaTextLine pattern)
		{
			if (!MetaText.IsVariable (pattern.KeyValue)) {
				if (pattern.KeyValue != item.KeyValue) {
					return false;
				}
			}
			if (item.Nodes.Count != pattern.Nodes.Count) {
				return false;
			}
			foreach (var c in pattern.Nodes) {
				var i = item.QueryNode (c.Key);
				if (i == null) {
					return false;
				}
				if (!CanBeMatched (i, c)) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Same structural match as above, but it binds each variable in args and fails when a
		/// variable already bound has a different value, as judged by IsValuesEqual. Bindings made
		/// before a failure stay in args.
		/// </summary>
		static bool CanBeMatched (MetaTextLine item, MetaTextLine pattern, Dictionary<string, string> args)
		{
			if (!MetaText.IsVariable (pattern.KeyValue)) {
				if (pattern.KeyValue != item.KeyValue) {
					return false;
				}
			} else {
				// The name is wrapped in angle brackets when IsVariable does not accept it, so
				// each variable has one key form in args.
				var vname = Refactor.GetVariableName (pattern.KeyValue);
				if (!MetaText.IsVariable (vname)) {
					vname = "<" + vname + ">";
				}
				
				if (args.ContainsKey (vname)) {
					if (!IsValuesEqual (args [vname], item.KeyValue)) {
						return false;
					}
				}
				args [vname] = item.KeyValue;
			}
			if (item.Nodes.Count != pattern.Nodes.Count) {
				return false;
			}
			foreach (var c in pattern.Nodes) {
				var i = item.QueryNode (c.Key);
				if (i == null) {
					return false;
				}
				if (!CanBeMatched (i, c, args)) {
					return false;
				}
			}
			return true;
		}
		

		/// <summary>
		/// Steps the indexes like an odometer, with the first key changing fastest. For counts A=2
		/// and B=3, {A0,B0} becomes {A1,B0}, then {A0,B1}, and so on through all 6 combinations. It
		/// returns false once every index is at its last candidate.
		/// </summary>
		static bool NextCombination (ref Dictionary<string, int> combinations, IReadOnlyDictionary<string, List<MetaTextLine>> matches)
		{
			var toZeros = new List<string> ();
			foreach (var c in combinations) {
				if (c.Value + 1 < matches[c.Key].Count) {
					combinations [c.Key] = c.Value + 1;
					foreach (var z in toZeros) {
						combinations [z] = 0;
					}
					return true;
				}
				toZeros.Add (c.Key);
			}
			return false;
		}
		
		/// <summary>
		/// Resolves each template link's From and To to the key of the scheme instance matched for
		/// that template instance, then finds a scheme link of the same type. One missing link
		/// makes the whole combination fail with null. Each template link needs From, To and Role
		/// children.
		/// </summary>
		static List<MetaTextLine> CheckLinks (
		    MetaTextLine links,
		    Dictionary<string, MetaTextLine> instToCheck,
		    Dictionary<string, List<MetaTextLine>> schemeLinksIndex,
		    Dictionary<string, string> arguments
		)
		{
			var res = new List<MetaTextLine> ();
			foreach (var link in links.Nodes) {
				var tp = link.KeyValue;
				var from = link.QueryNode ("From").KeyValue;
				if (instToCheck.ContainsKey (from)) {
					from = instToCheck [from].Key;
				}
				var to = link.QueryNode ("To").KeyValue;
				if (instToCheck.ContainsKey (to)) {
					to = instToCheck [to].Key;
				}
				var role = link.QueryNode ("Role").KeyValue;
				
				var l = FindLink (schemeLinksIndex, tp, from, to, role, ref arguments);
				if (l == null) {
					return null; 
				}
				res.Add (l);
			}
			
			return res;
		}
		
		/// <summary>
		/// Literal ends must match exactly, and variable ends must agree with any earlier binding.
		/// The first link that fits binds its unbound variables and is returned; later candidates
		/// are not tried even if a later template link then fails.
		/// </summary>
		static MetaTextLine FindLink (IReadOnlyDictionary<string, List<MetaTextLine>> schemeLinksIndex, string type, string lFrom, string lTo, string lRole, ref Dictionary<string, string> arguments)
		{
			List<MetaTextLine> links;
			if (!schemeLinksIndex.TryGetValue (type, out links)) {
				return null;
			}
			var fv = MetaText.IsVariable (lFrom);
			var tv = MetaText.IsVariable (lTo);
			var rv = MetaText.IsVariable (lRole);
			foreach (var l in links) {
				var from = l.QueryNode ("From");
				if (!fv && from.KeyValue != lFrom) {
					continue;
				}
				var to = l.QueryNode ("To");
				if (!tv && to.KeyValue != lTo) {
					continue;
				}
				var role = l.QueryNode ("Role");
				if (!rv && role.KeyValue != lRole) {
					continue;
				}
				
				if (fv && arguments.ContainsKey (lFrom) && arguments [lFrom] != from.KeyValue) {
					continue;
				}
				if (tv && arguments.ContainsKey (lTo) && arguments [lTo] != to.KeyValue) {
					continue;
				}
				if (rv && arguments.ContainsKey (lRole) && arguments [lRole] != role.KeyValue) {
					continue;
				}
				
				if (fv && !arguments.ContainsKey (lFrom)) {
					arguments [lFrom] = from.KeyValue;
				}
				if (tv && !arguments.ContainsKey (lTo)) {
					arguments [lTo] = to.KeyValue;
				}
				if (rv && !arguments.ContainsKey (lRole)) {
					arguments [lRole] = role.KeyValue;
				}
				
				return l;
			}
			return null;
		}

		/// <summary>
		/// Treats a value and its double-quoted form as equal, e.g. abc and "\"abc\"" match in
		/// either order.
		/// </summary>
		static bool IsValuesEqual (string p1, string p2)
		{
			if (p1 == p2) {
				return true;
			}

			if (MetaText.IsString (p1)) {
				if (p1 == "\"" + p2 + "\"") {
					return true;
				}
			} else {
				if (MetaText.IsString (p2) && p2 == "\"" + p1 + "\"") {
					return true;
				}
			}
			
			return false;
		}
		
	}
}
