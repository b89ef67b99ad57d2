// Stand-in for ObjectListView (BrightIdeasSoftware): a Windows Forms ListView over model objects, with the members UPC's ParametersList and ScriptEditor call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// Each row shows one model object; a column reads and writes its model through AspectName (a
    /// property or field). A click on a check-box column toggles a bool aspect, a click on another
    /// editable column opens a text editor over the cell.
    /// </summary>
    public class ObjectListView : ListView, ISupportInitialize
    {
        public enum CellEditActivateMode { None, SingleClick, DoubleClick, F2Only, SingleClickAlways }

        private IEnumerable FSource = new object[0];
        private List<object> FRows = new List<object>();
        private readonly ToolTip FToolTip = new ToolTip();
        private TextBox FEditor;
        private object FEditModel;
        private OlvColumn FEditColumn;
        private ListViewItem.ListViewSubItem FTipCell;

        public List<OlvColumn> AllColumns { get; } = new List<OlvColumn>();
        public CellEditActivateMode CellEditActivation { get; set; }
        public CellEditKeyEngine CellEditKeyEngine { get; } = new CellEditKeyEngine();
        /// <summary>
        /// This flag and the next two are stored but never read here, so setting them changes
        /// nothing. In the library they turn on the header filter menu on right click, images in
        /// sub-item cells and sorting of grouped items by the primary column.
        /// </summary>
        public bool ShowFilterMenuOnRightClick { get; set; }
        public bool ShowImagesOnSubItems { get; set; }
        public bool SortGroupItemsByPrimaryColumn { get; set; }
        public bool UseCellFormatEvents { get; set; }
        public bool UseSubItemCheckBoxes { get; set; }

        public event CellEditEventHandler CellEditFinishing;
        public event EventHandler<SubItemCheckingEventArgs> SubItemChecking;
        public event EventHandler<FormatCellEventArgs> FormatCell;
        public event EventHandler<ToolTipShowingEventArgs> CellToolTipShowing;

        public void BeginInit() { }
        public void EndInit() { }

        public IList SelectedObjects => SelectedItems.Cast<OLVListItem>().Select(i => i.RowObject).ToList();

        public int SelectedIndex => SelectedIndices.Count == 1 ? SelectedIndices[0] : -1;

        /// <summary>
        /// The collection is kept, so BuildList shows what it holds at that time.
        /// </summary>
        public void SetObjects(IEnumerable objects)
        {
            FSource = objects ?? new object[0];
            BuildList();
        }

        public void BuildList()
        {
            FRows = FSource.Cast<object>().ToList();
            ShowRows();
        }

        public void AddObject(object model)
        {
            InsertObjects(FRows.Count, new[] { model });
        }

        public void InsertObjects(int index, ICollection models)
        {
            FRows.InsertRange(Math.Min(index, FRows.Count), models.Cast<object>().Where(m => !FRows.Contains(m)));
            ShowRows();
        }

        public void RemoveObjects(ICollection models)
        {
            foreach (var m in models) FRows.Remove(m);
            ShowRows();
        }

        public void RefreshObject(object model)
        {
            var i = FRows.IndexOf(model);
            if (i >= 0 && i < Items.Count) Items[i] = MakeItem(model);
        }

        public void EditModel(object model)
        {
            var col = Columns.OfType<OlvColumn>().FirstOrDefault(c => c.IsEditable && !c.CheckBoxes);
            if (col != null) StartCellEdit(model, col);
        }

        private void ShowRows()
        {
            BeginUpdate();
            Items.Clear();
            foreach (var m in FRows) Items.Add(MakeItem(m));
            EndUpdate();
        }

        private OLVListItem MakeItem(object model)
        {
            var item = new OLVListItem(model) { UseItemStyleForSubItems = false };
            for (var c = 0; c < Columns.Count; c++)
            {
                var text = (Columns[c] as OlvColumn)?.GetStringValue(model) ?? "";
                if (c == 0) item.Text = text;
                else item.SubItems.Add(text);
                if (UseCellFormatEvents)
                    FormatCell?.Invoke(this, new FormatCellEventArgs { ColumnIndex = c, Model = model, SubItem = item.SubItems[c] });
            }
            return item;
        }

        private OlvColumn HitColumn(Point p, out OLVListItem item, out ListViewItem.ListViewSubItem cell)
        {
            item = null;
            cell = null;
            // Mono's HitTest throws for a point outside the list, as while dragging out of it.
            if (!ClientRectangle.Contains(p)) return null;
            var hit = HitTest(p);
            item = hit.Item as OLVListItem;
            cell = hit.SubItem;
            if (item == null || cell == null) return null;
            return Columns[item.SubItems.IndexOf(cell)] as OlvColumn;
        }

        /// <summary>
        /// Here any mode but None starts an edit on a single click, whereas the library waits for a
        /// double click in DoubleClick mode and for F2 in F2Only mode.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var col = HitColumn(e.Location, out var item, out _);
            if (col == null) return;
            if (col.CheckBoxes && UseSubItemCheckBoxes)
            {
                if (!(col.GetValue(item.RowObject) is bool value)) return;
                SubItemChecking?.Invoke(this, new SubItemCheckingEventArgs(item.RowObject, col));
                col.PutValue(item.RowObject, !value);
                RefreshObject(item.RowObject);
            }
            else if (CellEditActivation != CellEditActivateMode.None)
                StartCellEdit(item.RowObject, col);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var col = HitColumn(e.Location, out var item, out var cell);
            if (cell == FTipCell) return;
            FTipCell = cell;
            var args = new ToolTipShowingEventArgs { Item = item, Column = col };
            if (col != null) CellToolTipShowing?.Invoke(this, args);
            FToolTip.SetToolTip(this, args.Text);
        }

        private void StartCellEdit(object model, OlvColumn col)
        {
            FinishCellEdit();
            var row = FRows.IndexOf(model);
            if (row < 0 || !col.IsEditable || col.CheckBoxes) return;
            var itemBounds = Items[row].Bounds;
            var x = Columns.Cast<ColumnHeader>().Take(col.Index).Sum(c => c.Width);
            FEditModel = model;
            FEditColumn = col;
            FEditor = new TextBox { Bounds = new Rectangle(x, itemBounds.Y, col.Width, itemBounds.Height), Text = col.GetStringValue(model) };
            FEditor.PreviewKeyDown += (s, e) => e.IsInputKey |= e.KeyCode == Keys.Tab;
            FEditor.KeyDown += Editor_KeyDown;
            FEditor.LostFocus += (s, e) => FinishCellEdit();
            Controls.Add(FEditor);
            FEditor.Focus();
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                FinishCellEdit(true);
            else if (e.KeyCode == Keys.Enter)
                FinishCellEdit();
            else if (CellEditKeyEngine.Behaviours.ContainsKey(e.KeyCode))
            {
                // Next editable column to the right; past the last one, the first of the next row.
                var model = FEditModel;
                var cols = Columns.OfType<OlvColumn>().Where(c => c.IsEditable && !c.CheckBoxes).ToList();
                var next = cols.IndexOf(FEditColumn) + 1;
                FinishCellEdit();
                var row = FRows.IndexOf(model);
                if (next < cols.Count) StartCellEdit(model, cols[next]);
                else if (row + 1 < FRows.Count) StartCellEdit(FRows[row + 1], cols[0]);
            }
            else return;
            e.Handled = e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Escape finishes with Cancel set; a cancelled edit, or one a handler cancels, writes nothing.
        /// </summary>
        private void FinishCellEdit(bool cancel = false)
        {
            if (FEditor == null) return;
            var editor = FEditor;
            FEditor = null;
            var args = new CellEditEventArgs(FEditModel, FEditColumn, editor.Text) { Cancel = cancel };
            CellEditFinishing?.Invoke(this, args);
            if (!args.Cancel) FEditColumn.PutValue(FEditModel, args.NewValue);
            Controls.Remove(editor);
            editor.Dispose();
            RefreshObject(FEditModel);
        }
    }

    public class OlvColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        /// <summary>
        /// Neither auto-complete setting is read here, so the cell editor never auto-completes. In
        /// the library, AutoCompleteEditor makes the editor suggest values taken from the column.
        /// </summary>
        public bool AutoCompleteEditor { get; set; }
        public AutoCompleteMode AutoCompleteEditorMode { get; set; }
        public bool IsEditable { get; set; } = true;
        public string AspectToStringFormat { get; set; }
        public bool CheckBoxes { get; set; }

        /// <summary>
        /// A model without the aspect gives null.
        /// </summary>
        public object GetValue(object model)
        {
            var t = model?.GetType();
            var prop = t?.GetProperty(AspectName ?? "");
            if (prop != null) return prop.GetValue(model);
            return t?.GetField(AspectName ?? "")?.GetValue(model);
        }

        public void PutValue(object model, object value)
        {
            var t = model.GetType();
            var prop = t.GetProperty(AspectName ?? "");
            if (prop != null && prop.CanWrite)
                prop.SetValue(model, Convert.ChangeType(value, prop.PropertyType));
            var field = t.GetField(AspectName ?? "");
            if (prop == null && field != null)
                field.SetValue(model, Convert.ChangeType(value, field.FieldType));
        }

        public string GetStringValue(object model)
        {
            var v = GetValue(model);
            if (CheckBoxes) return v is bool b ? (b ? "[x]" : "[ ]") : "";
            return v == null ? "" : string.Format(AspectToStringFormat ?? "{0}", v);
        }
    }

    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object model)
        {
            RowObject = model;
        }

        public object RowObject { get; }
    }

    public enum CellEditCharacterBehaviour { ChangeColumnRight }

    public enum CellEditAtEdgeBehaviour { ChangeRow }

    public class CellEditKeyEngine
    {
        internal readonly Dictionary<Keys, CellEditAtEdgeBehaviour> Behaviours = new Dictionary<Keys, CellEditAtEdgeBehaviour>();

        /// <summary>
        /// The normal behaviour is ignored here. Any registered key moves the editor right and,
        /// past the last editable column, to the next row, whatever is passed, whereas the
        /// library's engine acts on both behaviours.
        /// </summary>
        public void SetKeyBehaviour(Keys key, CellEditCharacterBehaviour normal, CellEditAtEdgeBehaviour atEdge)
        {
            Behaviours[key] = atEdge;
        }
    }

    public delegate void CellEditEventHandler(object sender, CellEditEventArgs e);

    public class CellEditEventArgs : EventArgs
    {
        public CellEditEventArgs(object rowObject, OlvColumn column, object newValue)
        {
            RowObject = rowObject;
            Column = column;
            NewValue = newValue;
        }

        public object RowObject { get; }
        public OlvColumn Column { get; }
        public object NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public class SubItemCheckingEventArgs : EventArgs
    {
        public SubItemCheckingEventArgs(object rowObject, OlvColumn column)
        {
            RowObject = rowObject;
            Column = column;
        }

        public object RowObject { get; }
        public OlvColumn Column { get; }
    }

    public class FormatCellEventArgs : EventArgs
    {
        public int ColumnIndex { get; set; }
        public object Model { get; set; }
        public ListViewItem.ListViewSubItem SubItem { get; set; }
    }

    public class ToolTipShowingEventArgs : EventArgs
    {
        public OLVListItem Item { get; set; }
        public OlvColumn Column { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Drag data carrying the dragged model objects.
    /// </summary>
    public class OLVDataObject : DataObject
    {
        public OLVDataObject(IList modelObjects)
        {
            ModelObjects = modelObjects;
        }

        public IList ModelObjects { get; }
    }
}
