using System;
using Zalnovel.Tools.Upc.Bluepad;
using Zalnovel.Tools.Upc.Eftpos;

namespace UPCBundle_Bluepad
{
    /// <summary>
    /// The class byte is typed as two hex digits.
    /// </summary>
    public class BluepadCommandEditor : CommandEditor
    {
        protected override void AddFields()
        {
            AddField("Класс", () => ((BluepadCommand)Command).Class.ToString("X2"), v => ((BluepadCommand)Command).Class = Convert.ToByte(v, 16));
        }
    }
}
