using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Command editor: the command's own fields above the list of its parameters. This one edits
    /// the class and code of an EftposCommand header; other editors give their fields by overriding
    /// AddFields.
    /// </summary>
    public class CommandEditor : UserControl, IProtocolCommandEditor
    {
        private readonly ParametersList FParams = new ParametersList { Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel FFields = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly List<Action> FLoaders = new List<Action>();
        private bool FLoading;
        protected IProtocolCommand Command;

        public event Action<string> OnCommandUpdated;

        public CommandEditor()
        {
            Controls.Add(FParams);
            Controls.Add(FFields);
            FParams.OnCommandUpdated += text => OnCommandUpdated?.Invoke(text);
            AddFields();
        }

        protected virtual void AddFields()
        {
            AddField("Класс", () => Header.CmdClass.ToString(), v => Header.CmdClass = v[0]);
            AddField("Код", () => Header.Code.ToString(), v => Header.Code = v[0]);
        }

        private EftposHeader Header => ((EftposCommand)Command).Header;

        public virtual void SetCurrentCommand(IProtocolCommand command)
        {
            Command = command;
            FParams.SetCurrentCommand(command);
            FLoading = true;
            foreach (var load in FLoaders) load();
            FLoading = false;
        }

        public string CommandText => FParams.CommandText;

        public Control Control => this;

        /// <summary>
        /// A text box written to the command on each change.
        /// </summary>
        protected void AddField(string caption, Func<string> get, Action<string> set)
        {
            var box = new TextBox { Width = 60 };
            box.TextChanged += (s, e) => Store(() => set(box.Text));
            AddField(caption, box, () => box.Text = get());
        }

        protected void AddField(string caption, Control editor, Action load)
        {
            FFields.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            FFields.Controls.Add(editor);
            FLoaders.Add(load);
        }

        protected void Store(Action set)
        {
            if (FLoading || Command == null) return;
            try
            {
                set();
            }
            catch (Exception)
            {
                // Text that is not a value yet (empty, a half-typed hex number) leaves the command
                // as it was.
                return;
            }
            OnCommandUpdated?.Invoke(CommandText);
        }
    }
}
