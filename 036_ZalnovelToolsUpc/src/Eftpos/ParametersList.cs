/*
 * Edits a protocol command's parameters in a grid bound straight to the command's own parameter
 * list, keeping an empty last row where new parameters are typed. SetCurrentCommand has to be
 * called first. Each handler then changes both the command and the list view so the two stay in
 * step. After a change the handler calls UpdateCommand, which raises OnCommandUpdated with the
 * command's ToString text. The length column is coloured and given a tooltip according to each
 * parameter's length limit type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Eftpos
{
    public class ParametersList: UserControl
    {
        /// <summary>
        /// Null until SetCurrentCommand runs; most handlers use it without a null check.
        /// </summary>
        private IProtocolCommand FCurrentCommand;

        private BrightIdeasSoftware.ObjectListView listParams;
        private BrightIdeasSoftware.OlvColumn olvName;
        private BrightIdeasSoftware.OlvColumn olvValue;
        private BrightIdeasSoftware.OlvColumn olvLength;
        private BrightIdeasSoftware.OlvColumn olvEsc;
        private BrightIdeasSoftware.OlvColumn olvEnabled;
        private ContextMenuStrip menuParams;
        private ToolStripMenuItem menuParamsDelete;
        private ToolStripMenuItem menuParamsDeleteAll;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem menuParamsProperties;
        private IContainer components = null;

        /// <summary>
        /// Receives the full command text after a delete, a properties dialog, a cell edit or a
        /// checkbox click.
        /// </summary>
        public event Action<string> OnCommandUpdated;

        public ParametersList()
        {
            InitializeComponent();
            // Tab moves the editor one column right and, past the last column, on to the next row,
            // so parameters can be typed in row by row.
            listParams.CellEditKeyEngine.SetKeyBehaviour(Keys.Tab,
                BrightIdeasSoftware.CellEditCharacterBehaviour.ChangeColumnRight,
                BrightIdeasSoftware.CellEditAtEdgeBehaviour.ChangeRow);

            listParams.CellToolTipShowing += listParams_CellToolTipShowing;
        }

        /// <summary>
        /// Tooltips appear only on the length column. Fixed and Max put the parameter's limit into
        /// the text; any other type leaves the tooltip as it was.
        /// </summary>
        private void listParams_CellToolTipShowing(object sender, BrightIdeasSoftware.ToolTipShowingEventArgs e)
        {
            var param = e.Item.RowObject as IProtocolParameter;
            if (param == null) return;

            if (e.Column != olvLength) return;
            switch (param.LengthLimitType)
            {
                case ParameterLengthType.Any: 
                    e.Text = "Параметр может иметь любую длину, допустимую протоколом EFTPOS.\r\n Возможно, вам следует поставить ESCAPE-символ!";
                    break;
                case ParameterLengthType.Fixed:
                    e.Text = $"Параметр имеет фиксированную длину в {param.LengthLimit} байт";
                    break;
                case ParameterLengthType.Max:
                    e.Text = $"Параметр имеет ограничение по длине в {param.LengthLimit} байт";
                    break;
            }
        }

        public string CommandText {
            get {
                // Gives an empty string rather than failing when no command is bound.
                if (FCurrentCommand == null)
                    return "";
                return FCurrentCommand.ToString();
            }
        }

        /// <summary>
        /// The grid shows the command's own collection, so later changes to the command need only a
        /// rebuild or refresh of the view.
        /// </summary>
        public virtual void SetCurrentCommand(IProtocolCommand command)
        {
            FCurrentCommand = command;
            listParams.SetObjects(FCurrentCommand.ParametersEnumerable);
            ParamsCheckLastRow();
        }

        private void listParams_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode==Keys.Delete) {
                DeleteParamsSelected();
            }
        }

        /// <summary>
        /// Keeps one empty parameter at the end. An empty list gets one added to both command and
        /// view. Otherwise a last parameter with a name or value gets an empty one appended after
        /// it, e.g. three filled rows become four.
        /// </summary>
        private void ParamsCheckLastRow()
        {
            if (FCurrentCommand.ParametersEnumerable.Count==0) {
                FCurrentCommand.AddEmptyParameter();
                // Index 0 is the parameter just added, since the list was empty.
                listParams.AddObject(FCurrentCommand.ParametersEnumerable[0]);
            }
            else {
                var lastParam = FCurrentCommand.ParametersEnumerable.Last();
                if (!String.IsNullOrEmpty(lastParam.ParameterValue) ||
                    !String.IsNullOrEmpty(lastParam.ParameterName))
                {
                    FCurrentCommand.AddEmptyParameter();
                    listParams.BuildList();
                }
            }
        }

        public void EditFirstParam()
        {
            // Relies on ParamsCheckLastRow having left at least one parameter.
            listParams.EditModel(FCurrentCommand.ParametersEnumerable[0]);
        }

        /// <summary>
        /// The selection is copied first, then removed from the view and the command. If the empty
        /// last row was among those deleted, ParamsCheckLastRow adds it back.
        /// </summary>
        private void DeleteParamsSelected()
        {
            var toRemove = new List<IProtocolParameter>();
            foreach (var o in listParams.SelectedObjects)
            {
                toRemove.Add((IProtocolParameter)o);
            }

            listParams.RemoveObjects(toRemove);
            FCurrentCommand.RemoveParameters(p => toRemove.Contains(p));
            ParamsCheckLastRow();
            UpdateCommand();
        }

        private void UpdateCommand()
        {
            if (OnCommandUpdated != null)
                OnCommandUpdated(CommandText);
        }

        private void menuParamsDelete_Click(object sender, EventArgs e)
        {
            DeleteParamsSelected();
        }

        private void menuParams_Opening(object sender, CancelEventArgs e)
        {
            // A properties dialog needs a selected row, and -1 means none is selected.
            if (listParams.SelectedIndex == -1)
            {
                menuParamsDelete.Enabled = true;
                menuParamsProperties.Enabled = false;
            }
            else {
                menuParamsDelete.Enabled = true;
                menuParamsProperties.Enabled = true;
            }
        }

        private void menuParamsDeleteAll_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Вы хотите удалить все параметры?", "Подтверждение",
                MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Clearing everything and then adding one empty parameter keeps the empty last row
                // without calling ParamsCheckLastRow.
                FCurrentCommand.RemoveParameters(p => true);
                FCurrentCommand.AddEmptyParameter();
                listParams.BuildList();
                UpdateCommand();
            }
        }

        private void menuParamsProperties_Click(object sender, EventArgs e)
        {
            if (listParams.SelectedIndex == -1) return;
            // The view's selected index is used as an index into the command's list, which assumes
            // both keep the same order.
            var param = FCurrentCommand.ParametersEnumerable[listParams.SelectedIndex];
            var frm = new FormParamProps(param);
            // ShowDialog blocks until the form closes, so the correction and refresh below see the
            // edited values.
            frm.ShowDialog();
            param.CorrectAfterInput();
            UpdateCommand();
            listParams.RefreshObject(param);
        }

        private void listParams_CellEditFinishing(object sender, BrightIdeasSoftware.CellEditEventArgs e)
        {
            // Escape cancels the edit: the typed text is dropped and nothing changes.
            if (e.Cancel) return;
            IProtocolParameter rowObject = (IProtocolParameter) e.RowObject;
            // Any finished edit on the empty last row makes it a real parameter, so a fresh empty
            // one is added to the command and put at the end of the view.
            if ((object)FCurrentCommand.ParametersEnumerable.Last() == e.RowObject) {
                var p=FCurrentCommand.AddEmptyParameter();
                listParams.InsertObjects(listParams.Items.Count, new []{p});
            }

            // Only the value column is stored by hand here. When CorrectAfterInput reports a
            // change, the corrected text replaces e.NewValue so the cell shows it in place of what
            // was typed.
            if (e.Column.AspectName == "ParameterValue") {
                rowObject.ParameterValue = (string)e.NewValue;
                if (rowObject.CorrectAfterInput()) {
                    e.NewValue = rowObject.ParameterValue;
                }
            }
            UpdateCommand();
        }

        private void listParams_SubItemChecking(object sender, BrightIdeasSoftware.SubItemCheckingEventArgs e)
        {
            // Posted with BeginInvoke so UpdateCommand runs once this checking event has returned.
            BeginInvoke(new MethodInvoker(() => UpdateCommand()));
        }

        private void listParams_FormatCell(object sender, BrightIdeasSoftware.FormatCellEventArgs e)
        {
            // Only the length cell is coloured: orange for Fixed, light green for Max, white for
            // Any or any other value.
            if (olvLength.Index != e.ColumnIndex) return;
            var param = e.Model as IProtocolParameter;
            switch (param.LengthLimitType)
            {
                case ParameterLengthType.Any:
                    e.SubItem.BackColor = Color.White;
                    break;
                case ParameterLengthType.Fixed:
                    e.SubItem.BackColor = Color.Orange;                    
                    break;
                case ParameterLengthType.Max:
                    e.SubItem.BackColor = Color.LightGreen;
                    break;
                default:
                    e.SubItem.BackColor = Color.White;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The five columns bind to parameter properties by AspectName. Length is read-only, and
        /// Esc and on/off show only a checkbox because their format string prints a space. A single
        /// click always starts editing.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.listParams = new BrightIdeasSoftware.ObjectListView();
            this.olvName = new BrightIdeasSoftware.OlvColumn();
            this.olvValue = new BrightIdeasSoftware.OlvColumn();
            this.olvLength = new BrightIdeasSoftware.OlvColumn();
            this.olvEsc = new BrightIdeasSoftware.OlvColumn();
            this.olvEnabled = new BrightIdeasSoftware.OlvColumn();
            this.menuParams = new ContextMenuStrip(this.components);
            this.menuParamsDelete = new ToolStripMenuItem();
            this.menuParamsDeleteAll = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.menuParamsProperties = new ToolStripMenuItem();
            ((ISupportInitialize)(this.listParams)).BeginInit();
            this.menuParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // listParams
            // 
            this.listParams.AllColumns.Add(this.olvName);
            this.listParams.AllColumns.Add(this.olvValue);
            this.listParams.AllColumns.Add(this.olvLength);
            this.listParams.AllColumns.Add(this.olvEsc);
            this.listParams.AllColumns.Add(this.olvEnabled);
            this.listParams.CellEditActivation = BrightIdeasSoftware.ObjectListView.CellEditActivateMode.SingleClickAlways;
            this.listParams.Columns.AddRange(new ColumnHeader[] {
                this.olvName,
                this.olvValue,
                this.olvLength,
                this.olvEsc,
                this.olvEnabled});
            this.listParams.Dock = DockStyle.Fill;
            this.listParams.FullRowSelect = true;
            this.listParams.GridLines = true;
            this.listParams.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listParams.Location = new Point(0, 0);
            this.listParams.Name = "listParams";
            this.listParams.ShowFilterMenuOnRightClick = false;
            this.listParams.ShowGroups = false;
            this.listParams.ShowImagesOnSubItems = true;
            this.listParams.Size = new Size(250, 241);
            this.listParams.SortGroupItemsByPrimaryColumn = false;
            this.listParams.TabIndex = 13;
            this.listParams.UseCellFormatEvents = true;
            this.listParams.UseCompatibleStateImageBehavior = false;
            this.listParams.UseSubItemCheckBoxes = true;
            this.listParams.View = View.Details;
            this.listParams.CellEditFinishing += new BrightIdeasSoftware.CellEditEventHandler(this.listParams_CellEditFinishing);
            this.listParams.SubItemChecking += new EventHandler<BrightIdeasSoftware.SubItemCheckingEventArgs>(this.listParams_SubItemChecking);
            this.listParams.FormatCell += new EventHandler<BrightIdeasSoftware.FormatCellEventArgs>(this.listParams_FormatCell);
            this.listParams.KeyUp += new KeyEventHandler(this.listParams_KeyUp);
            // 
            // olvName
            // 
            this.olvName.AspectName = "ParameterName";
            this.olvName.AutoCompleteEditor = false;
            this.olvName.AutoCompleteEditorMode = AutoCompleteMode.None;
            this.olvName.Text = "Название";
            this.olvName.Width = 83;
            // 
            // olvValue
            // 
            this.olvValue.AspectName = "ParameterValue";
            this.olvValue.AutoCompleteEditor = false;
            this.olvValue.AutoCompleteEditorMode = AutoCompleteMode.None;
            this.olvValue.Text = "Значение";
            this.olvValue.Width = 215;
            // 
            // olvLength
            // 
            this.olvLength.AspectName = "Length";
            this.olvLength.IsEditable = false;
            this.olvLength.Text = "Длина";
            // 
            // olvEsc
            // 
            this.olvEsc.AspectName = "EscapeSymbol";
            this.olvEsc.AspectToStringFormat = " ";
            this.olvEsc.CheckBoxes = true;
            this.olvEsc.Text = "Esc";
            // 
            // olvEnabled
            // 
            this.olvEnabled.AspectName = "Enabled";
            this.olvEnabled.AspectToStringFormat = " ";
            this.olvEnabled.CheckBoxes = true;
            this.olvEnabled.Text = "on/off";
            // 
            // menuParams
            // 
            this.menuParams.Items.AddRange(new ToolStripItem[] {
                this.menuParamsDelete,
                this.menuParamsDeleteAll,
                this.toolStripSeparator2,
                this.menuParamsProperties});
            this.menuParams.Name = "menuParams";
            this.menuParams.Size = new Size(140, 76);
            this.menuParams.Opening += new CancelEventHandler(this.menuParams_Opening);
            // 
            // menuParamsDelete
            // 
            this.menuParamsDelete.Name = "menuParamsDelete";
            this.menuParamsDelete.Size = new Size(139, 22);
            this.menuParamsDelete.Text = "Удалить";
            this.menuParamsDelete.Click += new EventHandler(this.menuParamsDelete_Click);
            // 
            // menuParamsDeleteAll
            // 
            this.menuParamsDeleteAll.Name = "menuParamsDeleteAll";
            this.menuParamsDeleteAll.Size = new Size(139, 22);
            this.menuParamsDeleteAll.Text = "Удалить всё";
            this.menuParamsDeleteAll.Click += new EventHandler(this.menuParamsDeleteAll_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(136, 6);
            // 
            // menuParamsProperties
            // 
            this.menuParamsProperties.Name = "menuParamsProperties";
            this.menuParamsProperties.Size = new Size(139, 22);
            this.menuParamsProperties.Text = "Свойства";
            this.menuParamsProperties.Click += new EventHandler(this.menuParamsProperties_Click);
            // 
            // ParametersList
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ContextMenuStrip = this.menuParams;
            this.Controls.Add(this.listParams);
            this.Name = "ParametersList";
            this.Size = new Size(250, 241);
            ((ISupportInitialize)(this.listParams)).EndInit();
            this.menuParams.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
