/*
 * Keeps the single in-memory list of goals for a root folder, loads it from and saves it to
 * Products\goals.utx under that root, and gives out new goal ids. LoadGoalList must run before
 * SaveGoals, since it sets the root that SaveGoals writes to and sets the highest numeric id that
 * CreateNewGoalId builds on. Goals returns the live list itself, not a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
    public class TaskList
    {
        /// <summary>
        /// Highest number seen in ids of the form "t" followed by digits; it only ever grows,
        /// through LoadGoalList and AddGoal.
        /// </summary>
        int FMaxGoalId;
        string FRoot;

        readonly List<GoalDescriptor> FGoals = new List<GoalDescriptor>();

        private TaskList() { }

        /// <summary>
        /// The one shared instance; the constructor is private, so every caller uses Instance.
        /// </summary>
        static readonly TaskList FInstance = new TaskList();
        public static TaskList Instance { get { return FInstance; } }
        
        public void LoadGoalList(string root)
        {
            FRoot = root;
            Goals.Clear();

            root += "\\Products\\goals.utx";

            MetaTextLine u = MetaTextParser.ParseFile(root);

            // If the file cannot be parsed into a tree the list stays empty, and the "<root>"
            // header line that SaveGoals writes is skipped rather than read as a goal.
            if (u != null)
                foreach (MetaTextLine line in u.Nodes)
                    if (line.Key != "<root>")
                    {
                        GoalDescriptor d = new GoalDescriptor();
                        d.LoadFrom(line);
                        Goals.Add(d);
                        UpdateMaxGoalId(d.Id);
                    }
        }

        /// <summary>
        /// For example, "t0042" yields 42 and raises the maximum if it is higher; ids such as "x12"
        /// or "tabc" are ignored.
        /// </summary>
        private void UpdateMaxGoalId(string p)
        {
            if (p.StartsWith("t"))
            {
                p = p.Substring(1);
                int gid;
                if (Int32.TryParse(p, out gid) && FMaxGoalId < gid)
                    FMaxGoalId = gid;
            }
        }

        internal void SaveGoals()
        {
            String path = FRoot;
            path += "\\Products\\goals.utx";

            // FileMode.Create replaces any existing file, and the text is written in code page
            // 1251, starting with the header line that LoadGoalList skips.
            using (TextWriter w = new StreamWriter(File.Open(path, FileMode.Create), Encoding.GetEncoding(1251)))
            {
                w.WriteLine("<root> : GoalList");

                foreach (GoalDescriptor d in Goals)
                    d.SerializeTo(w);
            }
        }

        internal void AddGoal(GoalDescriptor d)
        {
            FGoals.Add(d);
            UpdateMaxGoalId(d.Id);
        }

        public List<GoalDescriptor> Goals {
            get { return FGoals; }
        }

        internal string QueryStatistics()
        {
            Int32 cntdev = 0, cntclosed = 0, cntrev = 0;

            // Planned counts as development, Review and Acceptance count as review, and only
            // Completed counts as closed. Cancelled, Paused and Initial are in none of the counts
            // but are included in the total.
            foreach (GoalDescriptor d in Goals)
                switch (d.Status)
                {
                    case GoalStatus.Define:
                        cntdev++;
                        break;
                    case GoalStatus.Design:
                        cntdev++;
                        break;
                    case GoalStatus.Planning:
                        cntdev++;
                        break;
                    case GoalStatus.Development:
                        cntdev++;
                        break;
                    case GoalStatus.Review:
                        cntrev++;
                        break;
                    case GoalStatus.Acceptance:
                        cntrev++;
                        break;
                    case GoalStatus.Planned:
                        cntdev++;
                        break;
                    case GoalStatus.Cancelled:
                        break;
                    case GoalStatus.Completed:
                        cntclosed++;
                        break;
                    case GoalStatus.Paused:
                        break;
                }

            return "Разработка: " + cntdev + ". Ревью: " + cntrev + ". Закрыто: " + cntclosed + ". Всего: " + Goals.Count;
        }

        internal string CreateNewGoalId()
        {
            // For example, a maximum of 41 gives "t0042". Past 9999 the padding adds nothing, so
            // the next id is "t10000".
            return "t" + (FMaxGoalId + 1).ToString().PadLeft(4, '0');
        }

        internal GoalDescriptor QueryGoal(string g)
        {
            // Returns the first goal whose id matches exactly, or null when none does.
            return FGoals.Find(x => x.Id == g);
        }
    }
}
