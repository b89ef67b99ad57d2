using Zalnovel.Controls.MachineEditor;
using Zalnovel.Model;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalnovel.Controls.MachineEditor
{
    public class MachineDesigner : UserControl
    {
        public Action<string> OpenHandler;
        EditingControl editingControl1;
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public MachineDesigner()
        {
            InitializeComponent();
            editingControl1.ObjectSelected += editingControl1_ObjectSelected;
            editingControl1.OpenHandler += editingControl1_OpenHandler;
        }

        private void editingControl1_OpenHandler(string handler)
        {
            OpenHandler?.Invoke("+" + handler);
        }

        private void editingControl1_ObjectSelected(object sender, global::MachineEditor.ObjectSelectedEventArgs e)
        {
            ObjectSelected?.Invoke(this, e);
        }


        public event System.EventHandler<global::MachineEditor.ObjectSelectedEventArgs> ObjectSelected;

        public void ObjectPropertyChanged()
        {
            editingControl1.IsChanged = true;
            editingControl1.Invalidate();
        }

        /// <summary>
        /// True once the model has been edited since it was created or loaded.
        /// </summary>
        public bool IsChanged
        {
            get { return editingControl1.IsChanged; }
            set { editingControl1.IsChanged = value; }
        }


        internal void LoadFromFile(string p)
        {
            editingControl1.LoadFromFile(p);
        }

        public void SaveToFile(string p)
        {
            editingControl1.SaveToFile(p);
        }

        public void LoadStoredData(MetaTextLine designer)
        {
            editingControl1.LoadStoredData(designer);
        }

        public void WriteStateMachine(string fname)
        {
            editingControl1.WriteStateMachine(fname);
        }

        public void SavePng(string p)
        {
            editingControl1.SavePng(p);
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
            State state2 = new Zalnovel.Controls.MachineEditor.State();
            this.editingControl1 = new Zalnovel.Controls.MachineEditor.EditingControl();
            this.SuspendLayout();
            // 
            // editingControl1
            // 
            this.editingControl1.HighLightedState = null;
            this.editingControl1.Location = new System.Drawing.Point(0, 0);
            this.editingControl1.Name = "editingControl1";
            this.editingControl1.SelectedLink = null;
            state2.Height = 50F;
            state2.IsPostpone = false;
            state2.IsSelected = true;
            state2.Kind = Zalnovel.Controls.MachineEditor.StateKind.Initial;
            state2.Name = "Start";
            state2.Width = 50F;
            state2.X = 100F;
            state2.Y = 100F;
            this.editingControl1.SelectedState = state2;
            this.editingControl1.Size = new System.Drawing.Size(2048, 2048);
            this.editingControl1.TabIndex = 0;
            // 
            // MachineDesigner
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.editingControl1);
            this.Name = "MachineDesigner";
            this.Size = new System.Drawing.Size(582, 445);
            this.ResumeLayout(false);

        }
    }

    public enum HandlerKind
    {
        None, Cpp, Declarative
    }
    public enum StateKind
    {
        Initial, End, Intermidiate
    }
}
