/*
 * Defines the Unipayment EMV parameter type; its only override makes copies come out as
 * UemvParameter.
 */
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.UniEmv
{
    public class UemvParameter : EftposParameter
    {
        #region Члены EftposParameter

        protected override CommonParameter CreateCopy()
        {
            return new UemvParameter();
        }

        #endregion
    }
}
