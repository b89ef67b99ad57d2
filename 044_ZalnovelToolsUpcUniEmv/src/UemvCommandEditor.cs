using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.UniEmv
{
    /// <summary>
    /// Class, code and parameters, as for EFTPOS.
    /// </summary>
    public class UemvCommandEditor : CommandEditor
    {
    }
}
