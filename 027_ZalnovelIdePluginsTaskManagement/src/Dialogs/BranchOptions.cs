/*
 * Init fills a two-column grid from the Dependencies node of a component goal's component.config
 * and records each loaded goal in FLoaded by component name. ToBranch compares every row's goal
 * cell with that record and returns only the rows that changed.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.TaskManagement.Dialogs
{
    /// <summary>
    /// Lists the dependencies of a component's goal from its component.config. A changed goal cell
    /// marks that dependency to be retargeted to the new goal in the branch.
    /// </summary>
    public class BranchOptions : UserControl
    {
        private readonly DataGridView FGrid = new DataGridView();
        private readonly Dictionary<string, string> FLoaded = new Dictionary<string, string>();

        public BranchOptions()
        {
            FGrid.Dock = DockStyle.Fill;
            // With no added rows and a read-only name column, each row's name stays a key that
            // Init stored in FLoaded, which ToBranch looks up.
            FGrid.AllowUserToAddRows = false;
            FGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            FGrid.Columns.Add("Name", "Компонент");
            FGrid.Columns.Add("Goal", "Цель");
            FGrid.Columns[0].ReadOnly = true;
            Controls.Add(FGrid);
        }

        public void Init(string workspace, string component, string goal)
        {
            FLoaded.Clear();
            FGrid.Rows.Clear();
            // Dots in the component name become folders: workspace C:\ws\, component A.B and goal
            // main give C:\ws\A\B\main\component.config. TrimEnd avoids a doubled backslash.
            var config = MetaTextParser.ParseFile(workspace.TrimEnd('\\') + "\\" + component.Replace(".", "\\") + "\\" + goal + "\\component.config");
            var dependencies = config == null ? null : config.QueryNode("Dependencies");
            // A file that cannot be read or has no Dependencies node leaves the grid empty, so
            // ToBranch returns an empty list.
            if (dependencies == null)
                return;
            foreach (var node in dependencies.Nodes)
            {
                // If a name repeats, FLoaded keeps the last goal read, so both rows are compared
                // with that goal.
                FLoaded[node.Key] = node.KeyValue;
                FGrid.Rows.Add(node.Key, node.KeyValue);
            }
        }

        public List<Dependency> ToBranch
        {
            get
            {
                var result = new List<Dependency>();
                foreach (DataGridViewRow row in FGrid.Rows)
                {
                    var name = (string)row.Cells[0].Value;
                    var goal = (string)row.Cells[1].Value;
                    if (goal != FLoaded[name])
                        result.Add(new Dependency { Name = name, Goal = goal });
                }
                return result;
            }
        }
    }
}
