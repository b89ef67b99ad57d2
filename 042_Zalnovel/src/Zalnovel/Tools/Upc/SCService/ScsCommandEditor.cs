using System;
using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.SCService
{
    /// <summary>
    /// The command byte is typed as two hex digits; its parameters are hex strings in the list.
    /// </summary>
    public class ScsCommandEditor : CommandEditor
    {
        protected override void AddFields()
        {
            AddField("Команда", () => ((ScsCommand)Command).Command.ToString("X2"), v => ((ScsCommand)Command).Command = Convert.ToByte(v, 16));
        }
    }
}
