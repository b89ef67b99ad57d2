/*
 * A script editor built on FastColoredTextBox. Each edit sets a Modified flag and re-highlights
 * only the changed range. An autocomplete menu offers the built-in script commands. A
 * CommandTemplate dragged in from an ObjectListView becomes a Call line inserted at the start of
 * the line under the cursor. InitializeComponent must run before the menu is built, because it
 * creates the icon list the menu uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Tools.Upc.Common;

namespace Zalnovel.Tools.Upc.Scripter
{
    public class ScriptEditor : FastColoredTextBox
    {
        private readonly AutocompleteMenu FAcMenu;
        private readonly Style FInnerFunctionStyle = new TextStyle(Brushes.DimGray, null, FontStyle.Bold);
        private readonly Style FStringnStyle = new TextStyle(Brushes.DarkOrange, null, FontStyle.Regular);
        private readonly Style FDigitStyle = new TextStyle(Brushes.OrangeRed, null, FontStyle.Bold);
        /// <summary>
        /// Image index 1 selects the icon keyed "method" in iconsList.
        /// </summary>
        private readonly List<AutocompleteItem> FAcItems = new List<AutocompleteItem>
        {
                new AutocompleteItem("Print", 1, "Print", "Печать в лог", ""),
                new AutocompleteItem("Sleep", 1, "Sleep", "Задержка", ""),
                new AutocompleteItem("Call", 1, "Call", "Послать команду", ""),
                new AutocompleteItem("Read", 1, "Read", "Прочитать ответ", ""),
                new AutocompleteItem("OpenConnection", 1, "OpenConnection", "Установить соединение", ""),
                new AutocompleteItem("CloseConnection", 1, "CloseConnection", "Прервать соединение", ""),
                new AutocompleteItem("SetParam", 1, "SetParam", "SetParam(string name, string val)", "name - имя устанавливаемого параметра\nval - значение "),
        };
        private IContainer components = null;
        private ImageList iconsList;

        public bool Modified { get; set; }

        public ScriptEditor()
        {
            InitializeComponent();

            Modified = false;
            TextChanged += OnTextChanged;
            FAcMenu = new AutocompleteMenu(this)
            {
                ImageList = iconsList,
                MinFragmentLength = 1
            };
            FAcMenu.Items.SetAutocompleteItems(FAcItems);
            // A fragment may contain word characters, dots and quotes. With MinFragmentLength 1,
            // the menu opens after a single such character.
            FAcMenu.SearchPattern = @"[\w\.\""]";
        }

        private void OnTextChanged(Object sender, TextChangedEventArgs args)
        {
            Modified = true;
            // Old styles are cleared first so that text that no longer matches loses its colour.
            args.ChangedRange.ClearStyle();
            args.ChangedRange.SetStyle(FInnerFunctionStyle, @"(Print|Call|Sleep)");
            // The named group "range" colours only the digits, not the non-word character before
            // them. Digits at the very start of the changed range have nothing before them, so
            // they are not matched.
            args.ChangedRange.SetStyle(FDigitStyle, @"[^\w](?<range>\d+)");
            // Because of the greedy match, Call("a", "b") is coloured from the first quote to the
            // last as one span.
            args.ChangedRange.SetStyle(FStringnStyle, @"\"".*\""");
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            if (e.Data is OLVDataObject)
            {
                var dataObject = e.Data as OLVDataObject;
                // Only the first dragged object is used.
                var dropItem = dataObject.ModelObjects[0];
                if (dropItem is CommandTemplate)
                {
                    var ct = dropItem as CommandTemplate;
                    var charIndex = PointToPosition(new Point(e.X, e.Y));
                    var charPlace = PointToPlace(new Point(e.X, e.Y));

                    // Subtracting the column moves to the line start. For example, a drop at index
                    // 45 on column 5 gives 40, so the new Call line goes above the existing text.
                    charIndex -= charPlace.Column;
                    SelectionStart = charIndex;
                    SelectionLength = 0;

                    InsertText($"Call(\"{ct.Name}\");\n");
                }
            }
            else
            {
                base.OnDragDrop(e);
            }
        }

        private void ScriptEditor_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data is OLVDataObject)
            {
                var dataObject = e.Data as OLVDataObject;
                var dropItem = dataObject.ModelObjects[0];
                if (dropItem is CommandTemplate)
                {
                    // For any other data the effect is left unchanged.
                    e.Effect = DragDropEffects.Link;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ScriptEditor));
            this.iconsList = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // iconsList
            this.iconsList.ImageStream =
                ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconsList.ImageStream")));
            this.iconsList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconsList.Images.SetKeyName(0, "class");
            this.iconsList.Images.SetKeyName(1, "method");
            // ScriptEditor
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScrollMinSize = new System.Drawing.Size(27, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.AllowDrop = true;
            this.Name = "ScriptEditor";
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ScriptEditor_DragEnter);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
