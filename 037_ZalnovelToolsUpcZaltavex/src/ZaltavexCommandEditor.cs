/*
 * Swaps the base class and code fields for three ZaltavexCombo boxes, bound by getter and setter
 * pairs to a ZaltavexCommand's type, source and destination.
 */
using System;
using UPCCommonComponents;
using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    /// <summary>
    /// Type, source and destination of the message, each kept to its hex digits by ZaltavexCombo.
    /// </summary>
    public class ZaltavexCommandEditor : CommandEditor
    {
        protected override void AddFields()
        {
            AddCombo("Тип", "0", c => c.ZaltavexType, (c, v) => c.ZaltavexType = v);
            AddCombo("Источник", "00", c => c.ZaltavexSource, (c, v) => c.ZaltavexSource = v);
            AddCombo("Получатель", "00", c => c.ZaltavexDest, (c, v) => c.ZaltavexDest = v);
        }

        private void AddCombo(string caption, string defaultValue, Func<ZaltavexCommand, string> get, Action<ZaltavexCommand, string> set)
        {
            var combo = new ZaltavexCombo { DefaultValue = defaultValue, Width = 60 };
            // Store skips the write while SetCurrentCommand is loading the combo or no command is
            // set, so loading a value is not echoed back as an edit.
            combo.OnDataChanged += () => Store(() => set((ZaltavexCommand)Command, combo.Text));
            AddField(caption, combo, () => combo.Text = get((ZaltavexCommand)Command));
        }
    }
}
