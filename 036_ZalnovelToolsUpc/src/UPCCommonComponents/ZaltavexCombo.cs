/*
 * Wraps a ComboBox whose entries may carry a label after a hex code. On selection and when focus
 * leaves, the text is cut down to the first run of hex digits found in it, or set to DefaultValue
 * when there is none. Typing, selecting and validating each raise OnDataChanged, so a listener
 * sees every text change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
namespace UPCCommonComponents
{
    public class ZaltavexCombo: UserControl
    {
        private ComboBox combo;
        private IContainer components = null;

        public delegate void ZaltavexDataChanged();
        public event ZaltavexDataChanged OnDataChanged;

        /// <summary>
        /// The attribute only informs the designer. The property itself stays null until set, and
        /// that value replaces text with no hex digits.
        /// </summary>
        [Category("Data")]
        [Description("Default value")]
        [DefaultValue("0")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// The pattern is not anchored, so Match takes the first hex run anywhere: "1A - card"
        /// gives "1A", and "zone" gives "e".
        /// </summary>
        private readonly Regex FNumbers=new Regex(@"([0-9a-fA-F]+).*");

        public ZaltavexCombo()
        {
            InitializeComponent();
        }

        [Localizable(true)]
        [MergableProperty(false)]
        [Editor("System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ComboBox.ObjectCollection Items { get { return combo.Items; } }

        /// <summary>
        /// Declared with new, so it hides Control.Text only when called through a ZaltavexCombo
        /// reference.
        /// </summary>
        public new string Text {
            get {
                return combo.Text;
            }
            set {
                combo.Text=value;
            }
        }

        private void combo_TextUpdate(object sender, EventArgs e)
        {
            if (OnDataChanged != null)
                OnDataChanged();
        }

        private void combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection (index -1) causes no trimming or notification.
            if (combo.SelectedIndex != -1)
            {
                // Posted with BeginInvoke so the trimming runs after the selection event has
                // returned.
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    var m=FNumbers.Match(combo.Text);
                    if (m.Success)
                        combo.Text = m.Groups[1].Value;
                    else
                        combo.Text= DefaultValue;
                    if (OnDataChanged != null)
                        OnDataChanged();
                }));                
            }
        }

        /// <summary>
        /// Typed text is trimmed the same way when focus leaves. e.Cancel is never set, so
        /// validation never holds focus.
        /// </summary>
        private void combo_Validating(object sender, CancelEventArgs e)
        {
            var m = FNumbers.Match(combo.Text);
            if (m.Success)
                combo.Text = m.Groups[1].Value;
            else
                combo.Text = DefaultValue;

            if (OnDataChanged != null)
                OnDataChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.combo = new ComboBox();
            this.SuspendLayout();
            // 
            // combo
            // 
            this.combo.Dock = DockStyle.Fill;
            this.combo.Location = new Point(0, 0);
            this.combo.Name = "combo";
            this.combo.Size = new Size(230, 21);
            this.combo.TabIndex = 0;
            this.combo.SelectedIndexChanged += new EventHandler(this.combo_SelectedIndexChanged);
            this.combo.TextUpdate += new EventHandler(this.combo_TextUpdate);
            this.combo.Validating += new CancelEventHandler(this.combo_Validating);
            // 
            // ZaltavexCombo
            // 
            this.Controls.Add(this.combo);
            this.Name = "ZaltavexCombo";
            this.Size = new Size(230, 23);
            this.ResumeLayout(false);
        }
    }
}
