/*
 * Reuses the common parameter behaviour, overriding the copy factory so it creates this derived
 * parameter type rather than the base type.
 */
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Eftpos
{
    [DataContract(Name = "Parameter", Namespace = "http://www.eldavel.ru")]

    public class EftposParameter : CommonParameter
    {
        protected override CommonParameter CreateCopy()
        {
            return new EftposParameter();
        }
    }
}
