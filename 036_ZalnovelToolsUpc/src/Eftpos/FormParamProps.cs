/*
 * A fixed dialog edits a parameter's length rule: a drop-down picks Any, Fixed or Max, and a
 * number box holds the limit in bytes. Both start from the parameter's current values. Only the OK
 * button's click handler writes them back, so Cancel or closing the window leaves the parameter as
 * it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Edits the length limit of one parameter; OK writes the kind and the limit back to it.
    /// </summary>
    public class FormParamProps : Form
    {
        private readonly IProtocolParameter FParam;
        private readonly ComboBox comboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly NumericUpDown numLength = new NumericUpDown { Maximum = 65535, Width = 120 };

        public FormParamProps(IProtocolParameter param)
        {
            FParam = param;
            Text = "Свойства параметра " + param.ParameterName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 110);
            comboType.Items.AddRange(new object[] { ParameterLengthType.Any, ParameterLengthType.Fixed, ParameterLengthType.Max });
            comboType.SelectedItem = param.LengthLimitType;
            // Math.Max lifts a negative limit to 0, the box's default Minimum, because
            // NumericUpDown rejects a Value outside Minimum..Maximum (0..65535).
            numLength.Value = Math.Max(0, param.LengthLimit);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(90, 75) };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(175, 75) };
            // Click is raised before ShowDialog returns OK, so the caller finds the new kind and
            // limit already stored in the parameter.
            ok.Click += (s, e) =>
            {
                FParam.LengthLimitType = (ParameterLengthType)comboType.SelectedItem;
                FParam.LengthLimit = (int)numLength.Value;
            };
            Controls.Add(new Label { Text = "Длина", Location = new Point(10, 13), AutoSize = true });
            comboType.Location = new Point(130, 10);
            Controls.Add(comboType);
            Controls.Add(new Label { Text = "Ограничение, байт", Location = new Point(10, 43), AutoSize = true });
            numLength.Location = new Point(130, 40);
            Controls.Add(numLength);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
