/*
 * Holds one goal of the task list and turns it into, or reads it back from, the indented "key :
 * value" text that TaskList keeps in its goals file. SerializeTo writes the id line and then one
 * indented line per field. Milestones, the issue number, the sent flag and conclusions are written
 * as optional blocks. LoadFrom reads the same keys back from a parsed MetaTextLine. The stage
 * fields hold the date text that StatusEditor stamps when a stage is left, and LoadFrom uses which
 * of them are filled to move the stored status on to the next stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
    public class GoalDescriptor
    {
        /// <summary>
        /// Written as the value of the goal's header line; when it has the form "t" followed by
        /// digits, TaskList uses the number to choose the next new id.
        /// </summary>
        public string Id;
        public string Title;
        public GoalStatus Status;
        public string Definition;
        /// <summary>
        /// Statement through Acceptance each hold the time text, in the current culture, stamped by
        /// StatusEditor when the matching stage was left; null means that stage has not been
        /// passed.
        /// </summary>
        public string Statement;
        public string Planning;
        public string Design;
        public string Development;
        public string Review;
        public string Acceptance;
        /// <summary>
        /// Child lines taken from the conclusions node; LoadFrom appends to this list without
        /// clearing it, and SerializeTo writes them back at indent 4.
        /// </summary>
        public List<Zalnovel.Model.MetaTextLine> FConclusion = new List<Zalnovel.Model.MetaTextLine>();
        public string MilestoneFrom;
        public string MilestoneTo;
        public string Author;
        public string Assignee;
        /// <summary>
        /// Zero means no issue: SerializeTo skips it, and LoadFrom turns a missing key back into
        /// zero.
        /// </summary>
        public int IssueID;
        public bool SentToJira;
        
        /// <summary>
        /// Every field after the id line is written with leading spaces, and the milestone ends one
        /// level deeper, to match the node paths LoadFrom looks up with QueryNode.
        /// </summary>
        internal void SerializeTo(TextWriter w)
        {
            w.Write("id : ");
            w.WriteLine(Id);

            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Title, w, "  title : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Definition, w, "  definition : ");

            w.Write("  status : ");
            w.WriteLine(Status.ToString());

            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Definition, w, "  definition : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Statement, w, "  statement : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Planning, w, "  planning : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Design, w, "  design : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Development, w, "  development : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Review, w, "  review : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Acceptance, w, "  acceptance : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Author, w, "  author : ");
            Zalnovel.Parsing.MetaTextParser.SerializeStringTo(Assignee, w, "  assignee : ");

            // The milestones block is written only when both ends are set, so a goal with just one
            // end keeps it in memory but loses it on save.
            if (MilestoneFrom != null && MilestoneTo != null)
            {
                w.WriteLine("  milestones :");
                Zalnovel.Parsing.MetaTextParser.SerializeStringTo(MilestoneFrom, w, "   from : ");
                Zalnovel.Parsing.MetaTextParser.SerializeStringTo(MilestoneTo, w, "   to : ");
            }

            if (IssueID != 0)
            {
                w.Write("  JIRA issue ID : ");
                w.WriteLine(IssueID);
            }

            // Only true is written, because a missing key is read back as False.
            if (SentToJira)
            {
                w.Write("  SentToJira : ");
                w.WriteLine(SentToJira);
            }
            
            if(FConclusion.Count > 0) {
                w.WriteLine("  conclusions:");
                foreach (MetaTextLine l in FConclusion)
                    l.SerializeTo(w, 4);
            }
        }

        /// <summary>
        /// The title, definition and status children are read without a null check, so the node
        /// must contain them. Every other key is optional and leaves its field unchanged when it is
        /// absent.
        /// </summary>
        internal void LoadFrom(Model.MetaTextLine line)
        {
            Id = line.KeyValue;            
            Title = line.QueryNode("title").KeyValue;
            Definition = line.QueryNode("definition").KeyValue;

            string status = line.QueryNode("status").KeyValue;

            MetaTextLine x = line.QueryNode("definition");
            if(x != null)
                Definition = x.KeyValue;

            x = line.QueryNode("statement");
            if(x != null)
                Statement = x.KeyValue;

            x = line.QueryNode("planning");
            if(x != null)
                Planning = x.KeyValue;

            x = line.QueryNode("design");
            if(x != null)
                Design = x.KeyValue;

            x = line.QueryNode("development");
            if(x != null)
                Development = x.KeyValue;

            x = line.QueryNode("review");
            if(x != null)
                Review = x.KeyValue;

            x = line.QueryNode("acceptance");
            if(x != null)
                Acceptance = x.KeyValue;

            Int32 issueId;
            // A missing key falls back to "0", so IssueID becomes zero; text that is not a number
            // leaves IssueID as it was.
            if (Int32.TryParse(line.QueryNode("JIRA issue ID")?.KeyValue ?? "0", out issueId))
                IssueID = issueId;

            bool sendtojira;
            if (Boolean.TryParse(line.QueryNode("SentToJira")?.KeyValue ?? "False", out sendtojira))
                SentToJira = sendtojira;

            // Status still holds its value from before this call. A new descriptor starts at
            // Completed (0), so the chain runs; a descriptor already at Initial returns here and
            // also skips author, assignee, milestones and conclusions. In the chain, a stored
            // stage name whose date field is filled moves on one stage: for example, "Development"
            // with a Development date becomes Review. A name that matches no branch and no enum
            // member leaves Status at Completed, because Enum.TryParse sets its out value to the
            // default on failure.
            if (Status == GoalStatus.Initial)
                return;

            // The stored status text is compared with enum member names. A stage whose text is
            // still empty stays at the stored stage.
            if(Acceptance != null && status == GoalStatus.Acceptance.ToString())
                Status = GoalStatus.Completed;
            else if(Review != null && status == GoalStatus.Review.ToString())
                Status = GoalStatus.Acceptance;
            else if(Development != null && status == GoalStatus.Development.ToString())
                Status = GoalStatus.Review;
            else if(Design != null && status == GoalStatus.Design.ToString())
                Status = GoalStatus.Development;
            else if(Statement != null && status == GoalStatus.Planning.ToString())
                Status = GoalStatus.Design;
            else if(Statement != null && status == GoalStatus.Planned.ToString())
                Status = GoalStatus.Planning;
            else if(Definition != null && status == GoalStatus.Define.ToString())
                Status = GoalStatus.Planning;
            else if(status == GoalStatus.Cancelled.ToString())
                Status = GoalStatus.Cancelled;
            else if(status == GoalStatus.Paused.ToString())
                Status = GoalStatus.Paused;
            else if(status == GoalStatus.Initial.ToString())
                Status = GoalStatus.Initial;
            else
                Enum.TryParse(status, out Status);

            // Author, assignee, milestones and conclusions are read only when the early return
            // above is not taken.
            x = line.QueryNode("author");
            if(x != null)
                Author = x.KeyValue;
            x = line.QueryNode("assignee");
            if(x != null)
                Assignee = x.KeyValue;

            // The milestone ends are children of the milestones node, not of the goal line, and
            // each one is optional.
            MetaTextLine M = line.QueryNode("milestones");
            if(M != null)
            {
                x = M.QueryNode("from"  );
                if(x != null)
                    MilestoneFrom = x.KeyValue;

                x = M.QueryNode("to");
                if(x != null)
                    MilestoneTo = x.KeyValue;                    
            }

            // The conclusion child lines are added as they are, so the descriptor shares them with
            // the parsed tree.
            if(line.QueryNode(MetaTextParser.ConclusionKey) != null)
                foreach(MetaTextLine l in line.QueryNode(MetaTextParser.ConclusionKey).Nodes)
                    FConclusion.Add(l);
        }
    }
}
