/*
 * Two dialogs for branching a unit. EditBranchOptions hosts the Windows Forms BranchOptions
 * control inside a WPF DialogHost. BranchUnit is a descriptor-based form that yields the new goal
 * and also carries Id and OldId fields. Callers pass context through Init, show the dialog and
 * then read ToBranch from the editor.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Forms.Integration;
using Zalnovel.Dialogs;

namespace Zalnovel.Ide.Plugins.TaskManagement.Dialogs
{
    internal class EditBranchOptions
    {
        protected readonly DialogHost FHost = new DialogHost();

        public readonly BranchOptions Editor = new BranchOptions();

        /// <summary>
        /// Sizes the host to 1000 by 800 and wraps the editor in a WindowsFormsHost so a Windows
        /// Forms control can sit in WPF content, then shows it modally. The result is true only for
        /// an explicit true; false and null both give false.
        /// </summary>
        public bool ShowDialog()
        {
            FHost.Width = 1000;
            FHost.Height = 800;
            var h = new WindowsFormsHost();
            h.Child = Editor;
            FHost.DialogContent.Child = h;
            var r = FHost.ShowDialog();
            return r.GetValueOrDefault() && r.HasValue;
        }

        public void Init(string workspace, string component, string goal)
        {
            Editor.Init(workspace, component, goal);
        }

        /// <summary>
        /// Exposes the editor's own dependency list, to be read once the dialog has closed.
        /// </summary>
        public List<Dependency> ToBranch { get { return Editor.ToBranch; } }
    }

    internal class BranchUnit : DescriptorEditor
    {
        public BranchUnit()
            : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TaskManagement.MetaText.branchunit.dialog", "Добавить модуль", "Добавить новую цель по разработке модуля", 600, 450)
        {
        }

        public string Id
        {
            get { return FData.QueryNode("Id").KeyValue; }
            set { FData.QueryNode("Id").KeyValue = value; }
        }

        public string OldId
        {
            get { return FData.QueryNode("OldId").KeyValue; }
            set { FData.QueryNode("OldId").KeyValue = value; }
        }

        /// <summary>
        /// Builds a goal in Initial status with the lead as its only author and the component name
        /// from UnitName; OldId is not part of the result.
        /// </summary>
        internal GoalDescriptor QueryGoalDescriptor()
        {
            return new GoalDescriptor
            {
                Id = Id,
                Name = FData.QueryNode("Name").KeyValue,
                Status = GoalStatus.Initial,
                Customer = FData.QueryNode("Customer").KeyValue,
                Authors = { new GoalAuthor(FData.QueryNode("Lead").KeyValue) },
                Description = FData.QueryNode("Goal").KeyValue,
                SuccessCriterio = FData.QueryNode("SuccessCriteria").KeyValue,
                ComponentName = FData.QueryNode("UnitName").KeyValue
            };
        }
    }
}
