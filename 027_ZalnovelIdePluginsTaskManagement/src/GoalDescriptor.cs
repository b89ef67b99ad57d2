/*
 * Keeps one goal in sync with a metatext tree. LoadFrom fills the fields from a goal node whose
 * key is the id and whose key value is the name, and SerializeTo writes the same layout back. In
 * text, the status is only Active, Paused, Completed or Cancelled; for Active, ParseStatus works
 * out the stage from which stage-date fields are filled, so those fields must be loaded first.
 * LastUpdateTime, IsActive and CompareTo then build on Status and the stage dates. Authors and
 * Tags are created once in the constructor and are changed in place afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
	public class GoalDescriptor : UniTextDescriptor, IComparable<GoalDescriptor>
	{
		string id;
		string name;
		string description;
		string successCriterio;
		List<string> tags;
		GoalStatus status;
		string statement;
		string design;
		string planning;
		string development;
		string review;
		string acceptance;
		List<GoalAuthor> authors;
		string customer;
		string supporter;
		string componentName;
		string parentGoal; // id
		bool isCommerce;
		bool hideFromDailyReport;
		int min;
		int max;
		string comment;

		public GoalDescriptor()
		{
			Authors = new List<GoalAuthor>();
			Tags = new List<string>();
		}

		/// <summary>
		/// Any text other than the four listed values becomes Paused. For Active, the stage dates
		/// are checked in the order Statement, Planning, Design, Development, Review, and the first
		/// empty one names the stage. For example, Statement and Planning set with Design empty
		/// gives Design, and all five set gives Acceptance.
		/// </summary>
		internal GoalStatus ParseStatus(string p)
		{
			switch(p)
			{
				case "Active":
					if(string.IsNullOrEmpty(Statement))
						return GoalStatus.Define;
					if(string.IsNullOrEmpty(Planning))
						return GoalStatus.Planning;
					if(string.IsNullOrEmpty(Design))
						return GoalStatus.Design;
					if(string.IsNullOrEmpty(Development))
						return GoalStatus.Development;
					if(string.IsNullOrEmpty(Review))
						return GoalStatus.Review;
					return GoalStatus.Acceptance;
				case "Paused":
					return GoalStatus.Paused;
				case "Cancelled":
					return GoalStatus.Cancelled;
				case "Completed":
					return GoalStatus.Completed;
			}
			return GoalStatus.Paused;
		}

		/// <summary>
		/// Missing text nodes become empty strings. A missing Status node leaves Status and the
		/// stage dates as they were. Supporter falls back to Leader only after Authors are loaded.
		/// </summary>
		internal void LoadFrom(MetaTextLine src)
		{
			var q = src.QueryNode("Description");
			if(q!=null) {
				Description = q.KeyValue;
		        // The @nonutx marker means the text lives in the child lines. Each child Value
		        // loses its first four characters, which is the four-space indent SerializeTo
		        // writes, and the lines are joined with newlines.
		        if(Description.Trim()=="@nonutx") {
		        	var s = "";
					foreach(var r in q.Nodes) {
						var l = r;
		        		s = s + l.Value.Substring(4)+Environment.NewLine;
					}
		        	Description = s;
		        }
			}
			else
				Description = "";

			var w = src.QueryNode("Comment");
			if(w!=null) {
				Comment = w.KeyValue;
		        if(Comment.Trim()=="@nonutx") {
		        	var s = "";
					foreach(var r in w.Nodes) {
						var l = r;
		        		s = s + l.Value.Substring(4)+Environment.NewLine;
					}
		        	Comment = s;
		        }
			}
			else
				Comment = "";

			var r1 = src.QueryNode("SuccessCriterio");
			if(r1!=null) {
				SuccessCriterio = r1.KeyValue;
		        if(SuccessCriterio.Trim()=="@nonutx") {
		        	var s = "";
					foreach(var r in r1.Nodes) {
						var l = r;
		        		s = s + l.Value.Substring(4)+Environment.NewLine;
					}
		        	SuccessCriterio = s;
		        }
			}
			else
				SuccessCriterio = "";
			

			Customer = TryGetValue(src, "Customer", "");
			Supporter = TryGetValue(src, "Supporter", "");
			// Only the exact text True sets the flag; a missing node or any other text gives
			// false.
			IsCommerce = TryGetValue(src, "IsCommerce", "")=="True";
			HideFromDailyReport = TryGetValue(src, "HideFromDailyReport", "")=="True";

			Name = src.KeyValue;
			Id = src.Key;
				
			// A missing or non-numeric value becomes 0 through atoi.
			Min = atoi( TryGetValue(src, "Min", "") );
			Max = atoi( TryGetValue(src, "Max", "") );
			ParentGoal = TryGetValue(src, "Parent", "");

			var k = src.QueryNode("Status");
			if(k!=null) {
				Statement = TryGetValue(k, "Statement", "");
				Design = TryGetValue(k, "Design", "");
				Planning = TryGetValue(k, "Planning", "");
				Development = TryGetValue(k, "Development", "");
				Review = TryGetValue(k, "Review", "");
				Acceptance = TryGetValue(k, "Acceptance", "");
				// This must come after the stage reads above, because ParseStatus inspects them
				// when the value is Active.
				Status = ParseStatus(k.KeyValue);
			}
			
			var g = src.QueryNode("Authors");
			if(g!=null) {
				// The list is cleared only when an Authors node exists, so a goal without one
				// keeps its earlier authors.
				Authors.Clear();
				foreach(var r in g.Nodes) {
					var l = r;
					var a = new GoalAuthor();
					a.LoadFrom(l);
					Authors.Add(a);
				}
			}

			var o = src.QueryNode("Tags");
			if(o!=null) {
				// Tags are appended without clearing, so a second LoadFrom on the same instance
				// adds the same tags again.
				var s = ParseArrayValue(o);
				foreach(var r in s) {
					Tags.Add(r);
				}
			}
			// With no authors, Leader returns its fixed text, so Supporter becomes "Not assigned".
			if(string.IsNullOrEmpty(Supporter))
				Supporter = Leader;
		}

		/// <summary>
		/// The last entry in Authors is taken as the current lead.
		/// </summary>
		public string Leader {
			get {
				if(Authors.Count>0) {
					return Authors[Authors.Count-1].AuthorId; // Last Author
				}
				else
					return "Not assigned";
			}
		}
		
		/// <summary>
		/// For a working stage, this returns the date of the stage before it, in ParseStatus order;
		/// for example, Review returns Development and Design returns Planning. Planned, Cancelled
		/// and Paused take the latest filled date, searching from Acceptance back to Statement.
		/// </summary>
		public string LastUpdateTime {
			get {
				switch(Status) {
					case GoalStatus.Acceptance:
						return Review;
					case GoalStatus.Completed:
						return Acceptance;
					case GoalStatus.Define:
						return Statement;
					case GoalStatus.Design:
						return Planning;
					case GoalStatus.Development:
						return Design;
					case GoalStatus.Planning:
						return Statement;
					case GoalStatus.Review:
						return Development;
					case GoalStatus.Planned:
					case GoalStatus.Cancelled:
					case GoalStatus.Paused:
						if(!string.IsNullOrEmpty(Acceptance))
							return Acceptance;
						if(!string.IsNullOrEmpty(Review))
							return Review;
						if(!string.IsNullOrEmpty(Development))
							return Development;
						if(!string.IsNullOrEmpty(Design))
							return Design;
						if(!string.IsNullOrEmpty(Planning))
							return Planning;
						if(!string.IsNullOrEmpty(Statement))
							return Statement;
						break;
				}
				// This line is reached for Initial, and for Planned, Cancelled or Paused goals
				// with no stage date. The current time is formatted in the current culture.
				return DateTime.Now.ToString();
			}
		}

		internal void SerializeTo(TextWriter w)
		{
			w.WriteLine(Id + " : " + Name);
			w.WriteLine("  Authors ; Список ведущих по цели");
			var n = 1;
			foreach(var a in Authors) {
				// The author number is padded to two digits, so 1 becomes "01" and 12 stays "12".
				w.WriteLine("    " + n.ToString().PadLeft(2, '0') + " : \"" + a.AssignDateTime + "\" ; Дата и время принятия цели ведущим");
				w.WriteLine("      AuthorId : \"" + a.AuthorId + "\"");
				++n;
			}
				w.WriteLine("  Supporter : \"" + Supporter + "\"");
				w.WriteLine("  Customer : \"" + Customer + "\"");
				w.WriteLine("  Parent : \"" + ParentGoal + "\"");
			w.WriteLine("  IsCommerce : {0}", IsCommerce ? "True" : "False");
			w.WriteLine("  HideFromDailyReport : {0}", HideFromDailyReport ? "True" : "False");
				w.WriteLine("  Min : {0}", Min);
				w.WriteLine("  Max : {0}", Max);
			// Every status besides Cancelled, Completed and Paused is written as Active, including
			// Define, Planned and Initial. On reload, ParseStatus rebuilds the stage from the
			// dates below.
			switch(Status) {
				case GoalStatus.Cancelled:
					w.WriteLine("  Status : Cancelled ; Статус цели (может быть \"Active\", \"Paused\", \"Completed\", \"Cancelled\")");
					break;
				case GoalStatus.Completed:
					w.WriteLine("  Status : Completed ; Статус цели (может быть \"Active\", \"Paused\", \"Completed\", \"Cancelled\")");
					break;
				case GoalStatus.Paused:
					w.WriteLine("  Status : Paused ; Статус цели (может быть \"Active\", \"Paused\", \"Completed\", \"Cancelled\")");
					break;
				default:
					w.WriteLine("  Status : Active ; Статус цели (может быть \"Active\", \"Paused\", \"Completed\", \"Cancelled\")");
					break;
			}
				// The stage dates are nested under the Status line, which is where LoadFrom
				// queries them.
				w.WriteLine("    Statement   : \"" + Statement + "\" ; Дата постановки задачи");
				w.WriteLine("    Design      : \"" + Design + "\" ; Дата завершения проектирования");
				w.WriteLine("    Planning    : \"" + Planning + "\" ; Дата завершения планирования и оценки");
				w.WriteLine("    Development : \"" + Development + "\" ; Дата завершения разработки");
				w.WriteLine("    Review      : \"" + Review + "\" ; Дата завершения ревью");
				w.WriteLine("    Acceptance  : \"" + Acceptance + "\" ; Дата приёмки");
			w.WriteLine("  Tags : {" + MakeTagsList() + "}");
	        w.WriteLine("  Description  : @nonutx");
	        // Lines are split on '\n' and blank ones are dropped, so empty lines inside the text
	        // are lost on a round trip.
	        if(Description!="@nonutx") {
				foreach(var x1 in  Description.Split('\n')) {
					var x = x1;
	        		if(!string.IsNullOrWhiteSpace(x))
						w.WriteLine("    " + x);
				}
			}
			w.WriteLine("  SuccessCriterio : @nonutx");
			if(SuccessCriterio!="@nonutx") {
				foreach(var x1 in  SuccessCriterio.Split('\n')) {
					var x = x1;
	        		if(!string.IsNullOrWhiteSpace(x))
						w.WriteLine("    " + x);
				}
			}
			w.WriteLine("  Comment : @nonutx");
			if(!string.IsNullOrEmpty(Comment) && Comment!="@nonutx") {
				foreach(var x1 in  Comment.Split('\n')) {
					var x = x1;
	        		if(!string.IsNullOrWhiteSpace(x))
						w.WriteLine("    " + x);
				}
			}
		}
		
		/// <summary>
		/// Each tag gets a ", " prefix and the first prefix is cut off. For example, [a, b] builds
		/// ", a, b", which becomes "a, b"; an empty list gives "".
		/// </summary>
		internal string MakeTagsList()
		{
			var r = "";
			foreach(var x in Tags) {
				r += ", ";
				r += x;
			}
			if(!string.IsNullOrEmpty(r))
				r = r.Substring(2);
			return r;
		}

		/// <summary>
		/// Goals sort by the numeric order of GoalStatus first and then by Id, compared ordinally.
		/// </summary>
		public int CompareTo(GoalDescriptor other)
		{
			var c = Comparer<GoalStatus>.Default.Compare(this.Status, other.Status);
			return c==0 ? string.CompareOrdinal(this.Id, other.Id) : c;
		}

		/// <summary>
		/// A completed goal counts only on the day it was accepted. The acceptance text is read in
		/// the current culture, as StatusEditor writes it.
		/// </summary>
		public bool IsActive(DateTime dt)
		{
			switch(Status) {
				case GoalStatus.Completed:
					DateTime last;
					// For a completed goal, LastUpdateTime is the Acceptance text. Empty or
					// unparsable text counts as inactive, and only the calendar date is compared.
					return DateTime.TryParse(LastUpdateTime, out last) && last.Date == dt.Date;
				case GoalStatus.Acceptance:
				case GoalStatus.Review:
				case GoalStatus.Development:
				case GoalStatus.Planning:
				case GoalStatus.Design:
					return true;
				case GoalStatus.Define:
				case GoalStatus.Planned:
				case GoalStatus.Cancelled:
				case GoalStatus.Paused:
				case GoalStatus.Initial:
					return false;
			}
			// Reached only for values outside the listed enum members.
			return false;
		}
		
		/// <summary>
		/// Returns 0 for null, empty, non-numeric or out-of-range text, since int.TryParse fails on
		/// all of these.
		/// </summary>
		public static int atoi(string x)
		{
			int r;
			if(int.TryParse(x, out r))
				return r;
			else
				return 0;
		}
		
		public string Id {
			get { return id; }
			set { id = value; }
		}
		
		public string Name {
			get { return name; }
			set { name = value; }
		}
		
		public string Description {
			get { return description; }
			set { description = value; }
		}
		
		public string SuccessCriterio {
			get { return successCriterio; }
			set { successCriterio = value; }
		}
		
		/// <summary>
		/// The setter is used only by the constructor; LoadFrom and callers change the list in
		/// place.
		/// </summary>
		public List<string> Tags {
			get { return tags; }
			private set { tags = value; }
		}
		
		public GoalStatus Status {
			get { return status; }
			set { status = value; }
		}
		
		public string Statement {
			get { return statement; }
			set { statement = value; }
		}
		
		public string Design {
			get { return design; }
			set { design = value; }
		}
		
		public string Planning {
			get { return planning; }
			set { planning = value; }
		}
		
		public string Development {
			get { return development; }
			set { development = value; }
		}
		
		public string Review {
			get { return review; }
			set { review = value; }
		}
		
		public string Acceptance {
			get { return acceptance; }
			set { acceptance = value; }
		}
		
		/// <summary>
		/// As with Tags, the list instance is set once in the constructor.
		/// </summary>
		public List<GoalAuthor> Authors {
			get { return authors; }
			private set { authors = value; }
		}
		
		public string Customer {
			get { return customer; }
			set { customer = value; }
		}
		
		public string Supporter {
			get { return supporter; }
			set { supporter = value; }
		}
		
		public string ComponentName {
			get { return componentName; }
			set { componentName = value; }
		}
		
		public string ParentGoal {
			get { return parentGoal; }
			set { parentGoal = value; }
		}
		
		public bool IsCommerce {
			get { return isCommerce; }
			set { isCommerce = value; }
		}
		
		public bool HideFromDailyReport {
			get { return hideFromDailyReport; }
			set { hideFromDailyReport = value; }
		}
		
		public int Min {
			get { return min; }
			set { min = value; }
		}
		
		public int Max {
			get { return max; }
			set { max = value; }
		}
		
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}
	}
}
