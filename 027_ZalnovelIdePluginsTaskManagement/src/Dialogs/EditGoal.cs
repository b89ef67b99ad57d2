/*
 * Dialog that edits an existing goal descriptor in place. ShowGoal keeps the descriptor and copies
 * its fields into the form, creating any missing nodes. UserApprove then writes the edited values
 * back into that same object, so ShowGoal must be called before approval can work. The status
 * field uses a registered custom editor.
 */
using System;
using System.Reflection;

using Zalnovel.Dialogs;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TaskManagement.Dialogs
{
    public class EditGoal : DescriptorEditor
    {
        private GoalDescriptor FDescriptor;

        public EditGoal()
            : base(
                Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TaskManagement.MetaText.editgoal.dialog",
                "Редактировать цель", "Изменить состояние цели", 800, 600)
        {
            RegisterCustomEditor("status",new CustomEditorFactory<StatusEditor>());
        }

        /// <summary>
        /// The three SetKeyValue overloads update a node when the form has it and add one
        /// otherwise, so a dialog description without the field still receives the value.
        /// </summary>
        private void SetKeyValue(string name, string value)
        {
            var n = FData.QueryNode(name);
            if (n != null)
                n.KeyValue = value;
            else
                FData.AddChildren(name, value);
        }

        private void SetKeyValue(string name, int value)
        {
            var n = FData.QueryNode(name);
            if (n != null)
                n.KeyValue = value.ToString();
            else
                FData.AddChildren(name, value);
        }

        /// <summary>
        /// Booleans are stored as "True" or "False", the exact text UserApprove compares against.
        /// </summary>
        private void SetKeyValue(string name, bool value)
        {
            var n = FData.QueryNode(name);
            if (n != null)
                n.KeyValue = value ? "True" : "False";
            else
                FData.AddChildren(name, value);
        }

        internal void ShowGoal(GoalDescriptor d)
        {
            FDescriptor = d;

            SetKeyValue("Id", d.Id);
            SetKeyValue("Name", d.Name);
            SetKeyValue("Customer", d.Customer);
            SetKeyValue("Lead", d.Leader);

            // Side effect: an empty supporter is filled with the leader on the descriptor itself,
            // before the user approves anything.
            if (string.IsNullOrEmpty(d.Supporter))
                d.Supporter = d.Leader;
            SetKeyValue("Supporter", d.Supporter);

            SetKeyValue("Goal", d.Description);
            SetKeyValue("SuccessCriteria", d.SuccessCriterio);
            SetKeyValue("ParentGoal", d.ParentGoal);
            SetKeyValue("IsCommerce", d.IsCommerce);
            SetKeyValue("HideFromDailyReport", d.HideFromDailyReport);

            SetKeyValue("Min", d.Min);
            SetKeyValue("Max", d.Max);

            SetKeyValue("Comment", d.Comment);

            // With no tags set, a tag is suggested from the name's segment after "Eldavel.", e.g.
            // "X.Eldavel.Core.Io" gives "core". A prefix at position 0 is not matched.
            string tags = d.MakeTagsList();
            if (string.IsNullOrEmpty(tags))
            {
                string name = d.Name;
                const string component_prfix = "Eldavel.";
                var p = name.IndexOf(component_prfix, StringComparison.Ordinal);
                if (p > 0)
                {
                    name = name.Substring(p + component_prfix.Length);
                    p = name.IndexOf(".", StringComparison.Ordinal);
                    // The segment needs a following dot. When the name ends right after it, or the
                    // segment is empty, no tag is suggested.
                    if (p > 0)
                    {
                        name = name.Substring(0, p);
                        tags = name.ToLower();
                    }
                }
            }
            SetKeyValue("Tags", tags);
        }
        /// <summary>
        /// Writes the form back into the descriptor stored by ShowGoal. Text fields default to
        /// empty when missing, and Min and Max go through GoalDescriptor.atoi.
        /// </summary>
        protected override void UserApprove()
        {
            FDescriptor.Id = FData.GetSubkeyValue("Id", "");
            FDescriptor.Name = FData.GetSubkeyValue("Name", "");
            FDescriptor.Customer = FData.GetSubkeyValue("Customer", "");
            FDescriptor.Supporter = FData.GetSubkeyValue("Supporter", "");
            FDescriptor.Description = FData.GetSubkeyValue("Goal", "");
            FDescriptor.SuccessCriterio = FData.GetSubkeyValue("SuccessCriteria", "");
            FDescriptor.ParentGoal = FData.QueryNode("ParentGoal").KeyValue;
            FDescriptor.IsCommerce = FData.QueryNode("IsCommerce").KeyValue == "True";

            FDescriptor.Min = GoalDescriptor.atoi(FData.QueryNode("Min").KeyValue);
            FDescriptor.Max = GoalDescriptor.atoi(FData.QueryNode("Max").KeyValue);

            FDescriptor.Comment = FData.GetSubkeyValue("Comment", "");

            FDescriptor.HideFromDailyReport = FData.QueryNode("HideFromDailyReport").KeyValue == "True";

            // A changed lead is recorded by appending a new author, not by replacing the existing
            // ones.
            var new_leader = FData.GetSubkeyValue("Lead", "");
            if (new_leader != FDescriptor.Leader)
            {
                FDescriptor.Authors.Add(new GoalAuthor(new_leader));
            }

            // Tags are rebuilt from the comma-separated field, each one trimmed: "core, io" gives
            // core and io, while an empty field gives one empty tag.
            FDescriptor.Tags.Clear();
            foreach (var tag in FData.GetSubkeyValue("Tags","").Split( ','))
            {
                FDescriptor.Tags.Add(tag.Trim());
            }

        }
    }
}
